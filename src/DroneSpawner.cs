/*
 * Creates pools for the ordinary drone kinds and single hidden instances of both mega drones, then
 * spawns drones by type at random spawn points. ActivateSpawner runs a coroutine over a list of
 * spawn settings and waits out each entry's delay. When an entry asks, it also waits until enough
 * kills have come in through DroneDestroyed, which Drone.Die calls. SetSpawnPoints must run before
 * any spawn. Clear stops the sequence, hides every active drone and resets the count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EZObjectPools;

public class DroneSpawner : MonoBehaviour
{
    [SerializeField] private GameObject followDronePrefab;
    [SerializeField] private GameObject shooterDronePrefab;
    [SerializeField] private GameObject linkDronePrefab;
    [SerializeField] private GameObject megaDronePrefab;
    [SerializeField] private GameObject megaDrone2Prefab;
    [SerializeField] private GameObject liteDronePrefab;

    private Transform[] spawnPoints;

    private EZObjectPool followDronePool;
    private EZObjectPool shooterDronePool;
    private EZObjectPool liteDronePool;

    [HideInInspector] public EZObjectPool linkDronePool;


    private MegaDrone megaDrone;
    private MegaDrone2 megaDrone2;

    public System.Action OnDroneDestroyed;
    public System.Action<Transform> OnDroneSpawned;

    private int lastSpawnPointIndex;
    private int dronesDestroyed;

    public enum DroneType { follow, shooter, link, megaDrone, megaDrone2, lite }

    private void Awake()
    {
        // The pool sizes are 10, 5, 10 and 10; the link pool is public so DroneEnvironment can
        // list its drones.
        followDronePool = EZObjectPool.CreateObjectPool(followDronePrefab, "FollowDrones", 10, false, true, false);
        shooterDronePool = EZObjectPool.CreateObjectPool(shooterDronePrefab, "ShooterDrones", 5, false, true, false);
        linkDronePool = EZObjectPool.CreateObjectPool(linkDronePrefab, "LinkDrones", 10, false, true, false);
        liteDronePool = EZObjectPool.CreateObjectPool(liteDronePrefab, "LiteDrones", 10, false, true, false);

        megaDrone = Instantiate(megaDronePrefab, Vector3.zero, Quaternion.identity).GetComponent<MegaDrone>();
        megaDrone.gameObject.SetActive(false);

        megaDrone2 = Instantiate(megaDrone2Prefab, Vector3.zero, Quaternion.identity).GetComponent<MegaDrone2>();
        megaDrone2.gameObject.SetActive(false);
    }

    public void SetSpawnPoints(Transform[] points)
    {
        spawnPoints = points;
    }

    /// <summary>
    /// A spawn point is drawn even for the mega types, which take the whole spawn point array
    /// instead. When a pool hands back no object, nothing spawns and OnDroneSpawned is not raised.
    /// </summary>
    public void SpawnDrone(DroneType droneType)
    {
        GameObject drone;
        Drone droneScript;

        Transform spawnPoint = GetSpawnPoint();

        if (droneType == DroneType.follow)
            if (followDronePool.TryGetNextObject(spawnPoint.position, spawnPoint.rotation, out drone))
            {
                droneScript = drone.GetComponent<Drone>();
                droneScript.Init();
                if (OnDroneSpawned != null)
                    OnDroneSpawned(drone.transform);
            }

        if (droneType == DroneType.shooter)
            if (shooterDronePool.TryGetNextObject(spawnPoint.position, spawnPoint.rotation, out drone))
            {
                droneScript = drone.GetComponent<Drone>();
                droneScript.Init();
                if (OnDroneSpawned != null)
                    OnDroneSpawned(drone.transform);
            }

        if (droneType == DroneType.link)
            if (linkDronePool.TryGetNextObject(spawnPoint.position, spawnPoint.rotation, out drone))
            {
                droneScript = drone.GetComponent<Drone>();
                droneScript.Init();
                if (OnDroneSpawned != null)
                    OnDroneSpawned(drone.transform);
            }

        if (droneType == DroneType.megaDrone)
        {
            megaDrone.gameObject.SetActive(true);
            megaDrone.Spawn(spawnPoints);
        }

        if (droneType == DroneType.megaDrone2)
        {
            megaDrone2.gameObject.SetActive(true);
            megaDrone2.Spawn(spawnPoints);
        }

        if (droneType == DroneType.lite)
            if (liteDronePool.TryGetNextObject(spawnPoint.position, spawnPoint.rotation, out drone))
            {
                droneScript = drone.GetComponent<Drone>();
                droneScript.Init();
                if (OnDroneSpawned != null)
                    OnDroneSpawned(drone.transform);
            }
    }

    public void DroneDestroyed()
    {
        dronesDestroyed += 1;

        if (OnDroneDestroyed != null)
            OnDroneDestroyed();
    }

    public void Clear()
    {
        StopAllCoroutines();

        // FindGameObjectsWithTag returns only active objects, so this hides the drones now in
        // play. Being hidden without Die, they add nothing to the kill count.
        GameObject[] drones = GameObject.FindGameObjectsWithTag("Drone");
        foreach (GameObject drone in drones)
            drone.SetActive(false);

        dronesDestroyed = 0;
    }

    /// <summary>
    /// Each call starts its own coroutine; all such coroutines share dronesDestroyed, and each
    /// resets it to zero when it starts.
    /// </summary>
    public void ActivateSpawner(DroneExercise.SpawnSettings[] spawnSettings)
    {
        StartCoroutine(SpawnCoroutine(spawnSettings));
    }

    private IEnumerator SpawnCoroutine(DroneExercise.SpawnSettings[] spawnSettings)
    {
        dronesDestroyed = 0;

        for (int i = 0; i < spawnSettings.Length; ++i)
        {
            if (spawnSettings[i].spawnAfterAllPreviousDronesDestroyed)
                yield return new WaitUntil(() => dronesDestroyed >= i);

            yield return new WaitForSeconds(spawnSettings[i].wait);

            SpawnDrone(spawnSettings[i].type);
        }
    }

    private Transform GetSpawnPoint()
    {
        // Re-rolls to avoid the previous point; a single spawn point is used every time.
        int index = UnityEngine.Random.Range(0, spawnPoints.Length);

        // lastSpawnPointIndex starts at 0, so with several points the first spawn never uses index
        // 0; an empty array makes the lookup at index 0 throw.
        while(index == lastSpawnPointIndex && spawnPoints.Length > 1)
            index = UnityEngine.Random.Range(0, spawnPoints.Length);

        lastSpawnPointIndex = index;

        return spawnPoints[index];
    }
}
