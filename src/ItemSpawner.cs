using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ItemSpawner : NetworkBehaviour
{
    [SerializeField] Transform[] spawnPoints;
    [SerializeField] Powerup[] powerups;
    Powerup[] powerupsUnshuffled;
    [SerializeField] GameObject spawnVFX;
    [SerializeField] Vector2 minMaxDuration;

    int currentPowerupIndex = 0;

    [SerializeField] bool isSinglePlayer = false;

    float timeElapsedWaitingForNextPowerup;

    List<Vector3> availableSpawnPositions;

    public event Action<SpriteRenderer> OnPowerupPickedUp;

    private void Start()
    {
        // Keeps the inspector order, because pickup events report an index into this order and the
        // array below gets shuffled.
        powerupsUnshuffled = new Powerup[powerups.Length];

        for (int i = 0; i < powerups.Length; i++)
        {
            powerupsUnshuffled[i] = powerups[i];
            powerups[i].EventOnPowerupPickedUp += OnPowerUpPickedUp;
            powerups[i].OnSpawnPointFreed += OnSpawnPointFreed;
        }
        MyMath.Shuffle(powerups);

        // Holds spawn positions with no powerup on them; a point is removed when used and added
        // back when freed.
        availableSpawnPositions = new List<Vector3>();

        for (int i = 0; i < spawnPoints.Length; i++)
        {
            availableSpawnPositions.Add(spawnPoints[i].position);
        }
    }

    public override void OnStartServer()
    {
        if (!isServer)
        {
            return;
        }

        // Only the server drives spawning; clients receive activation through the RPC.
        StartCoroutine(SpawnPowerups());
    }

    #region HANDLE EVENTS
    private void OnPowerUpPickedUp(int index)
    {
        if(OnPowerupPickedUp != null)
        {
            OnPowerupPickedUp(powerupsUnshuffled[index].sr);
        }
    }

    private Vector3 GetSpawnPoint()
    {
        // Callers must make sure the list is not empty, since Range(0, 0) returns 0 and indexing
        // would throw.
        int rndIndex = UnityEngine.Random.Range(0, availableSpawnPositions.Count);
        Vector3 rndSpawnPos = availableSpawnPositions[rndIndex];

        availableSpawnPositions.RemoveAt(rndIndex);
        return rndSpawnPos;
    }

    private Powerup GetNextPowerup()
    {
        GameObject[] existingPowerups = GameObject.FindGameObjectsWithTag("Powerup");

        bool powerupAvailable = false;
        while (!powerupAvailable)
        {
            // Assume the next candidate is usable unless the scan below finds an active copy on
            // the field.
            powerupAvailable = true; // yes we just take the powerup that is at curentPowerupIndex
            //pick another powerupIndex
            currentPowerupIndex++;
            if (currentPowerupIndex >= powerups.Length) // First picked up and reshuffled at the end of the array
            {
                // Last entry of the old order, so after reshuffling it cannot come out first and
                // repeat straight away.
                Powerup lastPickedUpPowerUp = powerups[powerups.Length-1];
                currentPowerupIndex = 0; // reset
                MyMath.Shuffle(powerups);
                // Just dont spawn the same thing twice
                if (powerups[0].name == lastPickedUpPowerUp.name)
                {
                    // Swap the repeat to the end; with one powerup this is a no-op.
                    powerups[0] = powerups[powerups.Length - 1];
                    powerups[powerups.Length - 1] = lastPickedUpPowerUp;
                }
            }

            // But first, lest loop trough all the exisiting powerups to check if its the same as the one we want to spawn
            // if it is, we want to ignore the one at the current index and take the next one.
            // we dont want to spawn the same powerups. Ever. NEVER.
            for (int i = 0; i < existingPowerups.Length; i++)
            {
                if (existingPowerups[i].GetComponent<Powerup>().isReadyToUse)
                {
                    if (existingPowerups[i].name == powerups[currentPowerupIndex].name)
                    {
                        // SpawnPowerups asks only while one type is not on the field, so this loop ends.
                        powerupAvailable = false; // go through the process again
                    }
                }
            }
        }
        return powerups[currentPowerupIndex];
    }

    private void OnSpawnPointFreed(Vector3 pos)
    {
        if(pos == Vector3.zero)
        {// spaceregg destroyed sends a zero vec3, ignore.
            return;
        }
        // Positions are compared within 100 units instead of exactly, so a position near an
        // existing one is not added twice.
        if (!ReliableVectorContain(availableSpawnPositions, pos))
        {
            availableSpawnPositions.Add(pos);
        }
    }

    IEnumerator SpawnPowerups()
    {
        while (true)
        {
            float waitDuration = UnityEngine.Random.Range(minMaxDuration.x, minMaxDuration.y);
            timeElapsedWaitingForNextPowerup = 0;
            // Counts frame time manually so ClearPowerups can restart the wait by zeroing the
            // counter.
            while (timeElapsedWaitingForNextPowerup < waitDuration)
            {
                timeElapsedWaitingForNextPowerup += Time.deltaTime;
                yield return null;
            }
            // When every point is taken, or every powerup is already on the field, this round is
            // skipped and a new random wait begins.
            if (availableSpawnPositions.Count > 0 && Array.Exists(powerups, p => !p.isReadyToUse))
            {
                Vector3 spawnPoint = GetSpawnPoint();
                if (isSinglePlayer)
                {
                    GetNextPowerup().Activate(spawnPoint);
                }
                else
                {
                    GetNextPowerup().CallRpcActivate(spawnPoint);
                }
                GameObject spawnedVFX = Instantiate(spawnVFX, spawnPoint, Quaternion.identity);
                NetworkServer.Spawn(spawnedVFX);
                // The effect is network-spawned for all clients and removed after two seconds.
                Destroy(spawnedVFX, 2);
            }
        }
    }

    public void ClearPowerups()
    {
        // Restarts the current wait so nothing appears right after clearing.
        timeElapsedWaitingForNextPowerup = 0;
        GameObject[] existingPowerups = GameObject.FindGameObjectsWithTag("Powerup");
        for (int i = 0; i < existingPowerups.Length; i++)
        {
            existingPowerups[i].GetComponent<Powerup>().Clear();
        }
    }
    #endregion
    bool ReliableVectorContain(List<Vector3> vec, Vector3 pos)
    {
        for(int i = 0; i < vec.Count; i++)
        {
            if(Vector3.Distance(vec[i], pos) < 100f)
            {
                return true;
            }
        }
        return false;
    }
}
