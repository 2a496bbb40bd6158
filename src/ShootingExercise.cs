/*
 * Runs a wave drill in which the drone waves among its children, inactive ones included, play one
 * at a time. Each cleared wave starts the next, and the last one marks the exercise complete and
 * over. SetupExercise must run before StartExercise, since it raises the ready flag, deactivates
 * every wave, removes drone projectiles and rewinds to the first wave.
 */
using System;
using UnityEngine;

[Obsolete]
public class ShootingExercise : MonoBehaviour, IExercise {
    [SerializeField] private GameObject weaponPrefab;

    [SerializeField] private string description;
    [SerializeField] private int timeLimit;

    private DroneWave[] waves;
    private bool isOver;

    private Transform shipSpawnPoint;
    private bool isRunning; //true when the player is doing the exercise
    private bool exerciseReady; //Dont start the exercise until this is true
    private int currentWaveIndex;
    private bool allWavesCleared;

    public event Action<float> OnProgressChange;

    private void Start() {
        // Searches the whole scene by name, so the spawn point used is whichever object Find
        // returns, not necessarily one under this object.
        shipSpawnPoint = GameObject.Find("ShipSpawnPoint").transform;
        waves = GetComponentsInChildren<DroneWave>(true);

        if (waves.Length == 0) {
            Debug.LogError("Shooting Exercise must have atleast one wave");
        }

        for (int i = 0; i < waves.Length; i++) {
            waves[i].OnWaveCleared += OnWaveClearedCallback;
        }
    }

    public void StartExercise() {
        if (!isRunning && exerciseReady) {
            isRunning = true;
            exerciseReady = false;
            waves[currentWaveIndex].ActivateWave();
        }
    }

    public void EndExercise() {
        // Removes every drone projectile in the scene, so none carries over into a new setup or
        // outlives the exercise.
        GameObject[] bullets = GameObject.FindGameObjectsWithTag("DroneProjectile");

        for (int i = 0; i < bullets.Length; i++) {
            Destroy(bullets[i]);
        }
    }

    public void SetupExercise(SpaceShip ship) {
        exerciseReady = true;
        for (int i = 0; i < waves.Length; i++) {
            waves[i].DeactivateWave();
        }
        isOver = false;
        isRunning = false;

        EndExercise();

        currentWaveIndex = 0;
        allWavesCleared = false;
    }

    public bool IsComplete() {
        return allWavesCleared;
    }

    private void OnWaveClearedCallback() {
        // With three waves, clearing waves 0 and 1 activates waves 1 and 2, and clearing wave 2
        // raises the index to 3, which ends the run.
        currentWaveIndex++;
        if (currentWaveIndex >= waves.Length) {
            allWavesCleared = true;
            EndExercise();
            isOver = true;
        }
        else {
            waves[currentWaveIndex].ActivateWave();
        }
    }





    public string GetDescription() {
        return description;
    }

    public int GetTimeLimit() {
        return timeLimit;
    }

    public Transform GetSpawnTransform() {
        return shipSpawnPoint;
    }

    public bool ShowProgress() {
        return false;
    }

    public GameObject GetWeaponPrefab() {
        return weaponPrefab;
    }
}
