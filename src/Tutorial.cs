/*
 * Runs a click-through training sequence for the exercise the game manager currently has selected.
 * Awake registers the player ship with the manager and wires the UI's Next button to a ready flag.
 * Start activates the controller and ship, reads the current exercise's tutorial type and launches
 * the matching coroutine. Each coroutine may equip a weapon, then alternates showing a message
 * with waiting on that flag. At the end it sets the manager's ignoreTutorial flag and loads the
 * Exercise scene. WaitForPlayerReadyCoroutine is the shared gate that turns one click into one
 * step.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class Tutorial : MonoBehaviour
{
    public enum Type
    {
        None,
        Movement,
        AssaultWeapon,
        GravityWeapon,
        PlasmaMineLauncher
    }

    /// <summary>
    /// Filled in Start from the current exercise, not set in the Inspector.
    /// </summary>
    [HideInInspector]
    public Type type;

    [SerializeField] private TutorialUI tutorialUI;
    [SerializeField] private SpaceShip playerShip;
    [SerializeField] private GameObject assaultWeaponPrefab;
    [SerializeField] private GameObject gravityWeaponPrefab;
    [SerializeField] private GameObject plasmaMineLauncherPrefab;

    /// <summary>
    /// Raised by the UI's Next callback and cleared by WaitForPlayerReadyCoroutine; it is the only
    /// link between clicks and the step sequence.
    /// </summary>
    private bool isPlayerReady;
    private ExercisesData exercises;
    private bool isGravityObjectPickedUp;

    private void Awake()
    {
        // Registered in Awake so the ship is in place before Start methods in the scene run.
        Singleton<GameManager>.instance.gameInstances.playerOneShip = playerShip;

        // The callback only raises the flag. A click made while no wait is pending is discarded,
        // because the next wait clears the flag first.
        tutorialUI.OnPlayerNext += () =>
        {
            isPlayerReady = true;
        };

        exercises = Singleton<GameManager>.instance.exercises;
    }

    private void Start()
    {
        Singleton<GameManager>.instance.gameInstances.playerController.ActivateController();
        playerShip.Activate();

        // For Type.None, no branch matches, so no coroutine starts and the scene stays in free
        // play with no scene change.
        type = Singleton<GameManager>.instance.exercises.GetExercise(Singleton<GameManager>.instance.currentExerciseIndex).tutorialType;

        if (type == Type.Movement)
        {
            StartCoroutine(MovementTutorialCoroutine());
        }
        else if (type == Type.AssaultWeapon)
        {
            StartCoroutine(AssaultWeaponTutorialCoroutine());
        }
        else if (type == Type.GravityWeapon)
        {
            StartCoroutine(GravityWeaponTutorialCoroutine());
        }
        else if (type == Type.PlasmaMineLauncher)
        {
            StartCoroutine(PlasmaMineTutorialCoroutine());
        }
    }

    private IEnumerator MovementTutorialCoroutine()
    {
        // Movement training equips no weapon, so the action button is turned off.
        tutorialUI.SetActionButtonState(false);
        // Each step first waits for the message coroutine to finish, then waits for a fresh Next
        // click before moving on.
        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("welcome to training. click next to begin", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("we have designed a series of exercises that will help you master the arena", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("get comfortable with the movement before proceeding", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("some exercises might seem impossible but there is always a strategy", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        // The flag is set before the load, so it already holds when the Exercise scene starts.
        Singleton<GameManager>.instance.ignoreTutorial = true;
        SceneManager.LoadScene("Exercise");
    }

    private IEnumerator AssaultWeaponTutorialCoroutine()
    {
        // The weapon is equipped before the first message, so the player can try it while reading
        // the instructions.
        playerShip.EquipWeapon(assaultWeaponPrefab);

        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("we have equipped you with the laser gun. tap to use its primary attack", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("now try its secondary attack. hold to charge, fires on release", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("Charge shots deals massive damage", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        Singleton<GameManager>.instance.ignoreTutorial = true;
        SceneManager.LoadScene("Exercise");
    }

    private IEnumerator PlasmaMineTutorialCoroutine()
    {
        // The mine launcher is equipped up front, just as in the other weapon tutorials.
        playerShip.EquipWeapon(plasmaMineLauncherPrefab);

        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("we have equipped you with the plasma mine launcher", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("fire the plasma mine, it will stick to surfaces", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("once the mine is in place, fire again to detonate", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("You can now proceed to the exercises", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        Singleton<GameManager>.instance.ignoreTutorial = true;
        SceneManager.LoadScene("Exercise");
    }

    private IEnumerator GravityWeaponTutorialCoroutine()
    {
        // The gravity gun is equipped before its first message appears.
        playerShip.EquipWeapon(gravityWeaponPrefab);
        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("we have equipped your ship with the gravity gun", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("You can only pick up the gravity ball when it is in your line of sight", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        yield return StartCoroutine(tutorialUI.DisplayMessageCoroutine("Get a feel for the weapon before proceeding to the exercises", 0f));
        yield return StartCoroutine(WaitForPlayerReadyCoroutine());

        Singleton<GameManager>.instance.ignoreTutorial = true;
        SceneManager.LoadScene("Exercise");
    }

    private IEnumerator WaitForPlayerReadyCoroutine()
    {
        // Cleared first so a click that landed during the preceding message does not skip this
        // step.
        isPlayerReady = false;
        yield return new WaitUntil(() => isPlayerReady);
        // Cleared again after the wait so the flag never stays true between steps.
        isPlayerReady = false;
    }
}
