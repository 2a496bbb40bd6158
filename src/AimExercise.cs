/*
 * Runs an aiming drill in which one child target at a time is lit, and each hit on it scores a
 * point, reports progress as a fraction and moves the focus to a different random target. The
 * drill ends once the difficulty's required points are reached. Start collects the targets,
 * records their start positions and subscribes to each target's hit event. SetupExercise locks the
 * ship and resets the score, focus and positions, StartExercise lights the first target, and
 * EndExercise unlocks the ship.
 */
using System;
using UnityEngine;

public class AimExercise : MonoBehaviour, IExercise {
    [SerializeField] private GameObject weaponPrefab;
    [SerializeField] private int timeLimit;

    [SerializeField] private float pointsRequiredNormal;
    [SerializeField] private float pointsRequiredHardcore;
    float pointsRequired;

    private bool isRunning, exerciseReady;

    private AimExerciseTarget[] targets;
    private Vector3[] startPositions;
    private int randomTargetIndex = 0;

    public event Action<float> OnProgressChange;

    private int pointsScored;
    private bool isOver;

    private Transform shipSpawnPoint;
    
    private AudioSource targetHitSFX;



    #region MonoBehaviour Functions



    private void Start() {
        targetHitSFX = AudioManager.instance.GetSoundSource("AimTargetHit");

        shipSpawnPoint = transform.Find("ShipSpawnPoint");

        targets = GetComponentsInChildren<AimExerciseTarget>();
        startPositions = new Vector3[targets.Length];
        for (int i = 0; i < targets.Length; i++) {
            targets[i].OnHit += TargetHitCallback;
            startPositions[i] = targets[i].transform.position;
        }

        // Chosen once in Start from the profile's difficulty, so a later difficulty change does
        // not reach this instance.
        pointsRequired = Singleton<GameManager>.instance.playerProfile.difficulty == PlayerProfile.Difficulty.Normal ? pointsRequiredNormal : pointsRequiredHardcore;
    }

    #endregion

        #region IExercise Functions

    SpaceShip ship;
    public void SetupExercise(SpaceShip _ship) {
        ship = _ship;

        // Every hit raises the pitch by 0.05 before playing, so after this reset the first hit of
        // a run plays at 1.05.
        targetHitSFX.pitch = 1;

        ship.lockPosition = true;

        pointsScored = 0;
        OnProgressChange?.Invoke(0);

        isOver = false;

        for (int i = 0; i < targets.Length; i++) {
            targets[i].RemoveFocus();
           // Restores the positions recorded in Start, undoing any drift left by the targets'
           // shake after a hit.
           targets[i].transform.position = startPositions[i];
        }
    }

    public void StartExercise() {
        SetRandomTargetIndex();
        targets[randomTargetIndex].SetFocus();
    }

    private void TargetHitCallback() {
        pointsScored++;
        targetHitSFX.pitch += 0.05f;
        targetHitSFX.Play();

        // pointsRequired is a float, so this is a real fraction: with 10 required, the third hit
        // reports 0.3.
        OnProgressChange?.Invoke(pointsScored / pointsRequired);

        if (pointsScored >= pointsRequired) {
            EndExercise();
        }
        else {
            SetRandomTargetIndex();
            targets[randomTargetIndex].SetFocus();
        }
    }

    /// <summary>
    /// The loop ends only when it draws an index different from the current one, so the same target
    /// is never lit twice in a row and at least two targets are needed. Before the first pick the
    /// current index is 0, so target 0 is never lit first.
    /// </summary>
    private void SetRandomTargetIndex() {
        int i = randomTargetIndex;
        while (i == randomTargetIndex) {
            i = UnityEngine.Random.Range(0, targets.Length);
        }
        randomTargetIndex = i;
    }

    public void EndExercise() {
        isOver = true;
        ship.lockPosition = false;
    }

    public string GetDescription() {
        return "hit all targets before the timer runs out";
    }

    public bool IsComplete() {
        return pointsScored >= pointsRequired;
    }

    public bool IsOver() {
        return isOver;
    }



    public int GetTimeLimit() {
        return timeLimit;
    }

    public Transform GetSpawnTransform() {
        return shipSpawnPoint;
    }

    public bool ShowProgress() {
        return true;
    }

    public GameObject GetWeaponPrefab() {
        return weaponPrefab;
    }

    #endregion
}
