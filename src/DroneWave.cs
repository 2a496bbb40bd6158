/*
 * Keeps a fixed group of child drones, inactive ones included. At Start it records each drone's
 * starting position and rotation and can hide them. ActivateWave puts every drone back at its
 * recorded pose, shows it and calls Init. OnWaveCleared is raised when the kill count from the
 * drones' OnDestroyed events equals the group size.
 */
using UnityEngine;
using System;

[Obsolete]
public class DroneWave : MonoBehaviour
{
    [SerializeField] private bool enableAtStart;

    private Drone[] drones;
    public event Action OnWaveCleared;
    private int dronesDestroyed;
    private TransformData[] spawnPoints;

    [Serializable]
    public struct TransformData
    {
        public Vector3 pos;
        public Quaternion rot;

        public void SetPositionAndRotation(Vector3 _pos, Quaternion _rot)
        {
            pos = _pos;
            rot = _rot;
        }
    }

	void Start ()
    {
        drones = GetComponentsInChildren<Drone>(true);
        spawnPoints = new TransformData[drones.Length];

        // get spawn positions & rotations
        for(int i = 0; i < drones.Length; ++i)
        {
            spawnPoints[i].SetPositionAndRotation(drones[i].transform.position, drones[i].transform.rotation);
            drones[i].OnDestroyed += DroneDestroyedCallback;
            if (!enableAtStart)
                drones[i].gameObject.SetActive(false);
        }
    }

    public void ActivateWave()
    {
        //reset spawn positions & rotations
        for (int i = 0; i < drones.Length; ++i)
        {
            drones[i].transform.SetPositionAndRotation(spawnPoints[i].pos, spawnPoints[i].rot);
            drones[i].gameObject.SetActive(true);
            drones[i].Init();
        }

        dronesDestroyed = 0;
    }

    public void DeactivateWave()
    {
        for (int i = 0; i < drones.Length; ++i)
        {
            drones[i].gameObject.SetActive(false);
        }
    }

    private void DroneDestroyedCallback(int id)
    {
        dronesDestroyed += 1;

        // Drones hidden by ship contact raise no OnDestroyed, so they never add to this count.
        if (dronesDestroyed == drones.Length && OnWaveCleared != null)
            OnWaveCleared();
    }
}
