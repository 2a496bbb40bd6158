/*
 * Drives the trainer's shared drone spawner through a drone-clearing drill. Start builds spawn
 * points from a prefab, hands them to the spawner and listens for drone deaths. StartExercise
 * passes the configured spawn list, and every destroyed drone advances progress. Completion needs
 * one kill per spawn-settings entry, and the drill has no time limit.
 */
using System;
using UnityEngine;

public class DroneExercise : MonoBehaviour, IExercise {
    /// <summary>
    /// One entry per drone, giving its wait, its type and whether it waits until earlier drones are
    /// gone; the whole array is handed to the spawner in StartExercise.
    /// </summary>
    [System.Serializable]
    public struct SpawnSettings {
        public float wait;
        public DroneSpawner.DroneType type;
        public bool spawnAfterAllPreviousDronesDestroyed;
    }

    [SerializeField] private GameObject weaponPrefab;
    [SerializeField] private string description;

    private Transform[] spawnPoints;
    [SerializeField] private Transform shipSpawnPoint;
    private DroneSpawner droneSpawner;
    private int droneCount;
    private int dronesDestroyed;
    private GravityPickup gravityPickup;

    bool isNormalMode;

    [SerializeField] private GameObject droneSpawnPointsPrefab;
    [SerializeField] private SpawnSettings[] spawnSettings;
    private int failCount;
    
    public event Action<float> OnProgressChange;

    private void Start() {
        isNormalMode = Singleton<GameManager>.instance.playerProfile.difficulty == PlayerProfile.Difficulty.Normal;

        GameObject gravityPickupGO = GameObject.FindWithTag("GravityPickup");
        if (gravityPickupGO != null) {
            gravityPickup = gravityPickupGO.GetComponent<GravityPickup>();
        }

        GameObject spawnPointsRoot = Instantiate(droneSpawnPointsPrefab);
        spawnPoints = new Transform[spawnPointsRoot.transform.childCount];
        int i = 0;
        // Each direct child of the instantiated root must have a child of its own, and that
        // grandchild becomes the spawn point.
        foreach (Transform child in spawnPointsRoot.transform) {
            spawnPoints[i] = child.GetChild(0);
            i++;
        }

        droneSpawner = Singleton<GameManager>.instance.gameInstances.trainer.droneSpawner;
        droneSpawner.SetSpawnPoints(spawnPoints);

        droneCount = spawnSettings.Length;
        // The spawner belongs to the trainer and outlives each exercise instance, so OnDestroy
        // removes this again.
        droneSpawner.OnDroneDestroyed += OnDroneDestroyedCallback;
    }

    private void OnDestroy() {
        droneSpawner.OnDroneDestroyed -= OnDroneDestroyedCallback;
    }

    private void OnDroneDestroyedCallback() {
        dronesDestroyed++;

        // Both counts are cast to float so the division is not integer: 3 of 12 drones gives 0.25.
        OnProgressChange?.Invoke((float)dronesDestroyed / (float)droneCount);
    }

    public void EndExercise() {
        droneSpawner.Clear();

        Destroy(GameObject.FindWithTag("GravityPickup"));
        Destroy(GameObject.FindWithTag("PlasmaMine"));
    }

    public string GetDescription() {
        return description;
    }

    public Transform GetSpawnTransform() {
        return shipSpawnPoint;
    }

    public int GetTimeLimit() {
        // A value not above zero makes the trainer show the exercise as untimed and skip its
        // countdown.
        return -1;
    }

    public bool IsComplete() {
        return dronesDestroyed >= droneCount;
    }

    public void SetupExercise(SpaceShip ship) {
        // Removes drones left from an earlier attempt before the kill count restarts.
        droneSpawner.Clear();

        dronesDestroyed = 0;
        OnProgressChange?.Invoke(0);
    }

    public bool ShowProgress() {
        return true;
    }

    public void StartExercise() {
        droneSpawner.ActivateSpawner(spawnSettings);
    }

    public GameObject GetWeaponPrefab() {
        return weaponPrefab;
    }
}
