/*
 * Runs the training sequence. It loads the exercise at the game manager's current index,
 * instantiates its prefab and takes it through setup, a player start and any restarts until it is
 * complete, then waits for the player before moving to the next index. Completion is found by
 * polling IsComplete, while UI events and the ship's destruction only set flags that the exercise
 * loop reads and resets. Past the last exercise it calls the UI's Back instead of loading.
 */
using System.Collections;
using UnityEngine;

public class Trainer : MonoBehaviour {
    [SerializeField] private SpaceShip playerShip;
    public DroneSpawner droneSpawner;
    public DroneEnvironment droneEnvironment;
    public TrainerUI trainerUI;

    bool playerReady;

    GameObject currentExercise;
    PlayerController playerController;
    IExercise currentIExercise;

    bool timerExpired;
    bool playerDestroyed;

    ExercisesData exercises;

    /// <summary>
    /// The ship and this trainer are registered in Awake, so exercises that read them in their own
    /// Start, such as the drone spawner lookup, can find them.
    /// </summary>
    void Awake() {
        Singleton<GameManager>.instance.gameInstances.playerOneShip = playerShip;
        Singleton<GameManager>.instance.gameInstances.trainer = this;

        trainerUI.OnPlayerNext += () => playerReady = true;
        trainerUI.OnPlayerStartExercise += StartExercise;

        trainerUI.OnTimerExpired += () => timerExpired = true;
        playerShip.OnDestroyedPostSlowMotion += () => playerDestroyed = true;

        exercises = Singleton<GameManager>.instance.exercises;
    }

    void Start() {
        playerController = Singleton<GameManager>.instance.gameInstances.playerController;
        Singleton<GameManager>.instance.gameInstances.playerController.isActive = true;

        LoadExercise();
    }

    private void OnDisable() {
        // Puts time back to normal speed in case it was left changed when this object is disabled.
        Time.timeScale = 1f;
    }

    IEnumerator GenericTrainingCoroutine() {
        // Waits in unscaled time, so a changed time scale does not stretch the wait, and lets the
        // exercise instantiated in LoadExercise run its Start before setup reads the fields it
        // fills.
        yield return new WaitForSecondsRealtime(0.1f);

        IExercise exercise = currentExercise.GetComponent<IExercise>();

        trainerUI.EnableBoost();
        trainerUI.EnableJoystick();

        StartCoroutine(trainerUI.DisplayMessageCoroutine(exercise.GetDescription(), 0));

        yield return StartCoroutine(ExerciseCoroutine(exercise));

        yield return new WaitForSeconds(1);

        trainerUI.SetNextExercisePanelState(true);

        yield return WaitForPlayerReadyCoroutine();

        Singleton<GameManager>.instance.currentExerciseIndex++;

        LoadExercise();
    }

    void LoadExercise() {
        int index = Singleton<GameManager>.instance.currentExerciseIndex;
        ExercisesData.Exercise exerciseData = exercises.GetExercise(index);

        if (index >= exercises.GetCount()) {
            trainerUI.Back();
            return;
        }

        // The ignore flag is reset right after, so it skips the tutorial popup for one load only.
        if (exerciseData.tutorialType != Tutorial.Type.None && !Singleton<GameManager>.instance.ignoreTutorial) {
            trainerUI.DisplayTutorialPopup();
        }

        Singleton<GameManager>.instance.ignoreTutorial = false;

        if (currentExercise != null) {
            // Destroying the old exercise lets it release its own hooks, as DroneExercise does
            // with the spawner in OnDestroy.
            Destroy(currentExercise);
            currentExercise = null;
        }

        if (exerciseData.type == ExercisesData.ExerciseType.Movement) {
            trainerUI.DisableAttack();
        }
        else {
            trainerUI.EnableAttack();
        }

        trainerUI.DisplayIntroScreen();

        currentExercise = Instantiate(exerciseData.prefab, Vector3.zero, Quaternion.identity);

        int categoryIndex = Singleton<GameManager>.instance.exercises.GetCategoryIndex(index);
        // Music clips are picked by category index plus one, so category 0 plays clip 1.
        AudioManager.instance.SetMusicClip(categoryIndex + 1);
        StartCoroutine(GenericTrainingCoroutine());
    }

    IEnumerator WaitForPlayerReadyCoroutine() {
        // Cleared before waiting because StartExercise also sets it during the exercise, and a
        // stale true would otherwise skip the next-exercise panel at once.
        playerReady = false;
        yield return new WaitUntil(() => playerReady);
        playerReady = false;
    }

    IEnumerator ExerciseCoroutine(IExercise exercise) {
        yield return null;

        currentIExercise = exercise;

        SetupExercise();

        while (true) {
            // Destruction, retry and an expired timer all lead to a restart and another pass of
            // the loop. Both flags are cleared so the next wait starts fresh.
            yield return new WaitUntil(() => currentIExercise.IsComplete() || playerDestroyed || trainerUI.IsRetry() || timerExpired);
            timerExpired = false;
            playerDestroyed = false;

            if (currentIExercise.IsComplete()) {
                EndExercise();
                break;
            }
            else {
                RestartExercise();
            }
        }
    }

    void SetupExercise() {
        if (currentIExercise.ShowProgress()) {
            trainerUI.SetProgressBarVisibility(true);
            // Removed first, so a setup again (a restart) does not add the handler twice.
            currentIExercise.OnProgressChange -= trainerUI.SetProgressBarFill;
            currentIExercise.OnProgressChange += trainerUI.SetProgressBarFill;
        }
        else {
            trainerUI.SetProgressBarVisibility(false);
        }

        // A limit of zero or less means untimed: the UI shows x, and this class never starts or
        // stops a countdown for it.
        if (currentIExercise.GetTimeLimit() > 0) {
            trainerUI.SetTimer(currentIExercise.GetTimeLimit().ToString());
        }
        else {
            trainerUI.SetTimer("x");
        }

        currentIExercise.SetupExercise(playerShip);

        // The controller stays off until the player starts the exercise through the UI, which
        // calls StartExercise.
        playerController.DeactivateController();

        //Equip exercise weapon
        playerShip.EquipWeapon(currentIExercise.GetWeaponPrefab());

        //Spawn player at correct location
        playerShip.SetPositionAndRotation(currentIExercise.GetSpawnTransform().position, currentIExercise.GetSpawnTransform().rotation);
        playerShip.Activate();

        trainerUI.SetupExercise();
    }

    void StartExercise() {
        playerReady = true;
        playerController.ActivateController();

        if (currentIExercise.GetTimeLimit() > 0) {
            trainerUI.StartTimerCountDown();
        }

        currentIExercise.StartExercise();
    }

    void EndExercise() {
        // The countdown ran only for a positive limit, so it is stopped only then.
        if (currentIExercise.GetTimeLimit() > 0) {
            trainerUI.StopTimerCountDown();
        }

        trainerUI.SetProgressBarVisibility(false);

        trainerUI.EndExercise();

        Destroy(GameObject.FindWithTag("GravityPickup"));
        Destroy(GameObject.FindWithTag("PlasmaMine"));

        currentIExercise.EndExercise();
        Singleton<GameManager>.instance.playerProfile.ClearedExercise();
    }

    void RestartExercise() {
        // Projectiles from the failed attempt are removed before the new setup places the ship
        // again.
        GameObject[] bullets = GameObject.FindGameObjectsWithTag("DroneProjectile");

        for (int i = 0; i < bullets.Length; i++) {
            Destroy(bullets[i]);
        }

        if (currentIExercise.GetTimeLimit() > 0) {
            trainerUI.StopTimerCountDown();
        }

        SetupExercise();
    }
}
