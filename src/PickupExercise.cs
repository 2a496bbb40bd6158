/*
 * Runs a collection drill in which the child pickup items are counted and hidden in Start, then
 * shown again by SetupExercise. Each PickUpItem call adds one pickup until all are taken, which
 * both ends and completes the exercise. The time limit depends on the difficulty, and no progress
 * bar is shown.
 */
using System;
using UnityEngine;

public class PickupExercise : MonoBehaviour, IExercise {
    [SerializeField] private string description;
    [SerializeField] private int timeLimitNormal;
    [SerializeField] private int timeLimitHardcore;

    private int pickupCount;
    private int itemsPickedUp;
    private TutorialPickupItem[] items;
    private bool isOver;

    private Transform shipSpawnPoint;
    /// <summary>
    /// true when the player is doing the exercise
    /// </summary>
    private bool isRunning;
    /// <summary>
    /// Dont start the exercise until this is true
    /// </summary>
    private bool exerciseReady;

    private AudioSource checkpointSFX;

    public event Action<float> OnProgressChange;

    private void Start() {
        items = GetComponentsInChildren<TutorialPickupItem>();
        shipSpawnPoint = transform.Find("ShipSpawnPoint");

        // The items start hidden; SetupExercise shows them again through SetInActiveColor.
        for (int i = 0; i < items.Length; i++) {
            items[i].Hide();
        }

        pickupCount = items.Length;

        checkpointSFX = AudioManager.instance.GetSoundSource("Checkpoint");
    }

    public void StartExercise() {
        // exerciseReady is set only by SetupExercise and cleared here, so each setup allows one
        // start.
        if (!isRunning && exerciseReady) {
            isRunning = true;
            exerciseReady = false;
        }
    }

    public void PickUpItem() {
        // The pitch rises after playing and setup resets it to 0.1, so the first pickup sounds at
        // 0.1 and the second at 0.15.
        checkpointSFX.Play();
        checkpointSFX.pitch += 0.05f;

        itemsPickedUp++;

        if (itemsPickedUp == pickupCount) {
            isOver = true;
        }
    }

    public void EndExercise() {
        for (int i = 0; i < items.Length; i++) {
            items[i].Hide();
        }
    }

    public void SetupExercise(SpaceShip ship) {
        checkpointSFX.pitch = 0.1f;

        itemsPickedUp = 0;
        isOver = false;
        isRunning = false;
        // Hiding every item first gives setup the same starting state whether the previous run
        // finished or was cut short.
        EndExercise();

        for (int i = 0; i < items.Length; i++) {
            items[i].SetInActiveColor();
        }

        exerciseReady = true;
    }

    public bool IsOver() {
        return isOver;
    }

    public bool IsComplete() {
        return pickupCount == itemsPickedUp;
    }

    public string GetDescription() {
        return description;
    }

    public int GetTimeLimit() {
        if (Singleton<GameManager>.instance.playerProfile.difficulty == PlayerProfile.Difficulty.Normal) {
            return timeLimitNormal;
        }

        return timeLimitHardcore;
    }

    public Transform GetSpawnTransform() {
        return shipSpawnPoint;
    }

    public bool ShowProgress() {
        // Returns false, so the trainer hides the progress bar; this class never raises
        // OnProgressChange.
        return false;
    }

    public GameObject GetWeaponPrefab() {
        return null;
    }
}
