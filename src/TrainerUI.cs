/*
 * Drives the trainer scene's interface: it shows and hides the controls, the intro screen,
 * tutorial popup, progress dots, next-exercise panel and a countdown timer, and reports the
 * player's choices through three events. Start caches child components and links to the player
 * ship so pausing is blocked during its destruction slow motion. Other code steps the flow through
 * the public methods, for example SetupExercise, then StartExerciseButton raising
 * OnPlayerStartExercise, then EndExercise and NextButton raising OnPlayerNext. Pause toggles
 * Time.timeScale and is reached from Escape through UIHelper.OnEscape or from the retry button.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TrainerUI : MonoBehaviour {

  [SerializeField]
  private Text message;

  [SerializeField]
  private GameObject joystick;

  [SerializeField]
  private GameObject boost;

  [SerializeField]
  private GameObject timer;

  [SerializeField]
  private GameObject attack;

  [SerializeField]
  private GameObject startExerciseBtn;

  [SerializeField]
  private GameObject nextBtn;

  [SerializeField]
  private GameObject pauseMenu;

  [SerializeField]
  private GameObject startExerciseCountDown;

  [SerializeField]
  private GameObject exerciseProgress;

  [SerializeField]
  private GameObject nextExercisePanel;

  [SerializeField]
  private Image progressBarFill;

  [SerializeField]
  private GameObject introScreen;

  [SerializeField]
  private Text introScreenNumber;

  [SerializeField]
  private Text introScreenCategory;

  [SerializeField]
  private GameObject trainingEndScreen;

  /// <summary>
  /// Collected in Start including inactive children, in hierarchy order; SetProgress colors them by
  /// that index.
  /// </summary>
  private Image[] exerciseProgressDots;

  /// <summary>
  /// Keeps the running countdown so StopTimerCountDown can stop that same coroutine instance.
  /// </summary>
  private IEnumerator timerCountDownCoroutine;

  private Text timerCount;
  private Image timerImage;

  // STATE
  private bool isPaused;
  /// <summary>
  /// One-shot flag: RestartExercise sets it and the first IsRetry call returns true and clears it.
  /// </summary>
  private bool isRetry;

  public event Action OnTimerExpired;

  public event Action OnPlayerStartExercise;

  public event Action OnPlayerNext;

  private Tutorial.Type tutorialType;

  [SerializeField]
  private GameObject tutorialPopup;

  private Text tutorialPopupMessage;

  private SpaceShip ship;

  // state
  private bool isPauseAllowed;

  /// <summary>
  /// Read once in Start; an exercise index equal to exerciseCount - 1 counts as the last one.
  /// </summary>
  private int exerciseCount;

  // consts
  private readonly float characterDisplayInterval = 0.01f;

  private readonly float exerciseWarmUpCountdownInterval = 0.3f;

  private readonly float nextExercisePanelSlideDuration = 0.6f;

  /// <summary>
  /// Holds the timeScale from the moment of pausing, so unpausing restores it, for example a slowed
  /// 0.3 rather than 1.
  /// </summary>
  private float originalTimeScale = 1.0f;

  private void Start() {
    isPauseAllowed = true;

    ship = GameManager.instance.gameInstances.playerOneShip;
    // Pausing is refused from the ship's pre-slow-motion event until its post-slow-motion event.
    ship.OnDestroyedPreSlowMotion += () => isPauseAllowed = false;
    ship.OnDestroyedPostSlowMotion += () => isPauseAllowed = true;

    tutorialPopupMessage = tutorialPopup.transform.Find("Title*").GetComponent<Text>();
    exerciseProgressDots = exerciseProgress.GetComponentsInChildren<Image>(true);

    exerciseProgress.SetActive(false);
    joystick.SetActive(false);
    boost.SetActive(false);
    attack.SetActive(false);
    startExerciseBtn.SetActive(false);

    timerImage = timer.GetComponent<Image>();
    timerCount = timer.transform.Find("Count").GetComponent<Text>();

    SetNextExercisePanelState(false);
    tutorialPopup.SetActive(false);

    exerciseCount = GameManager.instance.exercises.GetCount();
  }

  public void DisplayIntroScreen() {
    introScreen.transform.localScale = Vector3.one;
    introScreen.SetActive(true);

    introScreenCategory.text = GameManager.instance.exercises.GetCategory(GameManager.instance.currentExerciseIndex);
    // The stored number is zero-based, so exercise number 0 is shown as "1".
    introScreenNumber.text = (GameManager.instance.exercises.GetNumber(GameManager.instance.currentExerciseIndex) + 1).ToString();

    iTween.PunchScale(introScreen, iTween.Hash("x", 0.7f, "y", 0.7f, "time", 0.5f));
    // The punch runs 0.5 s; after a 0.7 s delay the screen shrinks to zero over 0.3 s, so it
    // vanishes at about 1.0 s while staying active.
    iTween.ScaleTo(introScreen, iTween.Hash("scale", Vector3.zero, "time", 0.3f, "easetype", iTween.EaseType.easeInQuad, "delay", 0.7f));
  }

  public void DisplayTutorialPopup() {
    Tutorial.Type type = GameManager.instance.exercises.GetExercise(GameManager.instance.currentExerciseIndex).tutorialType;
    tutorialPopup.SetActive(true);

    // A type not listed here leaves whatever text the popup had before.
    if (type == Tutorial.Type.Movement)
      tutorialPopupMessage.text = "Movement Training";
    else if (type == Tutorial.Type.AssaultWeapon)
      tutorialPopupMessage.text = "Laser Gun Training";
    else if (type == Tutorial.Type.GravityWeapon)
      tutorialPopupMessage.text = "Gravity Gun Training";
    else if (type == Tutorial.Type.PlasmaMineLauncher)
      tutorialPopupMessage.text = "Plasma Mine Launcher Training";
  }

  public void OnClickTutorialPopupClose() {
    AudioManager.instance.Play("Back");
    tutorialPopup.SetActive(false);
  }

  public void OnClickTutorialPopupAccept() {
    AudioManager.instance.Play("Accept");
    SceneManager.LoadScene("Tutorial");
  }

  public void EndExercise() {
    nextBtn.SetActive(true);
  }

  public void SetupExercise() {
    startExerciseBtn.SetActive(true);
    nextBtn.SetActive(false);
  }

  public void SetProgressBarVisibility(bool isActive) {
    progressBarFill.transform.parent.gameObject.SetActive(isActive);
  }

  public void SetProgressBarFill(float pc) {
    progressBarFill.fillAmount = pc;
  }

  public bool IsRetry() {
    if (isRetry) {
      isRetry = false;
      return true;
    }
    return false;
  }

  /// <summary>
  /// Appends one character every 0.01 s, so a 50-character message types in about 0.5 s, then waits
  /// duration more; these waits use scaled time, so a timeScale of 0 halts typing.
  /// </summary>
  public IEnumerator DisplayMessageCoroutine(string _text, float duration = 0.0f) {
    message.text = string.Empty;

    for (int i = 0; i < _text.Length; i++) {

      message.text += _text[i];
      yield return new WaitForSeconds(characterDisplayInterval);
    }
    yield return new WaitForSeconds(duration);
  }

  public void EnableJoystick() {
    joystick.SetActive(true);
  }

  public void EnableBoost() {
    boost.SetActive(true);
  }

  public void EnableAttack() {
    attack.SetActive(true);
  }

  public void DisableAttack() {
    attack.SetActive(false);
  }

  public void SetTimer(string _count) {
    timerCount.text = _count;
  }

  public void StartTimerCountDown() {
    // The coroutine parses the timer text as its start value, so SetTimer must first set it to a
    // whole number.
    timerCountDownCoroutine = TimerCountDownCoroutine();
    StartCoroutine(timerCountDownCoroutine);
  }

  public void StopTimerCountDown() {
    StopCoroutine(timerCountDownCoroutine);
    timerCount.text = "x";
  }

  /// <summary>
  /// Dots with index below levelsCleared take the game color and the rest turn grey; with 2 cleared
  /// and 5 dots, dots 0 and 1 are colored. The message text is hidden while the dots show.
  /// </summary>
  public void SetProgress(int levelsCleared) {
    exerciseProgress.SetActive(true);
    message.gameObject.SetActive(false);

    var c1 = GameManager.instance.color;
    Color c2 = new Color32(193, 193, 193, 255);

    for (int i = 0; i < exerciseProgressDots.Length; i++) {
      exerciseProgressDots[i].color = i < levelsCleared ? c1 : c2;
    }
  }

  public void DisableProgress() {
    exerciseProgress.SetActive(false);
    message.gameObject.SetActive(true);
  }

  public void SetNextExercisePanelState(bool isActive) {
    if (isActive) {
      AudioManager.instance.Play("ExerciseCleared");
    }
    // On the last exercise the end screen is activated whether the panel is being shown or hidden.
    if (GameManager.instance.currentExerciseIndex == exerciseCount - 1) {
      trainingEndScreen.SetActive(true);
    }

    nextExercisePanel.SetActive(isActive);
  }

  // Button callbacks
  public void RestartExercise() {
    isRetry = true;
    TogglePause();
  }

  void OnEnable() {
    // Subscribed only while enabled, so an inactive UI does not react to Escape.
    UIHelper.instance.OnEscape += TogglePause;
  }

  void OnDisable() {
    UIHelper.instance.OnEscape -= TogglePause;
  }

  public void TogglePause() {
    if (!isPauseAllowed) {
      return;
    }

    AudioManager.instance.Play("Click");
    isPaused = !isPaused;
    if (isPaused) {
      // The current scale is saved before stopping time; the next line then sets 0 when pausing or
      // the saved value when resuming.
      originalTimeScale = Time.timeScale;
      Time.timeScale = 0.0f;

    }
    Time.timeScale = isPaused ? 0.0f : originalTimeScale;
    pauseMenu.SetActive(isPaused);
  }

  public void StartExerciseButton() {
    AudioManager.instance.Play("Click");
    startExerciseBtn.SetActive(false);
    StartCoroutine(StartExerciseWaitCoroutine());
  }

  public void Back() {
    AudioManager.instance.Play("Back");

    Time.timeScale = 1.0f;
    SceneManager.LoadScene("Home");
  }

  public void NextButton() {
    if (nextExercisePanel.activeSelf) {
      SetNextExercisePanelState(false);
    }

    AudioManager.instance.Play("SceneChange");
    if (OnPlayerNext != null) {
      OnPlayerNext();
    }
  }

  //Coroutines
  private IEnumerator StartExerciseWaitCoroutine() {
    // Counts 3, 2, 1 with 0.3 s between steps, blocking pause until the count ends, then raises
    // OnPlayerStartExercise.
    startExerciseCountDown.SetActive(true);
    var countDownText = startExerciseCountDown.GetComponentInChildren<Text>();
    int t = 3;
    isPauseAllowed = false;
    while (t > 0) {
      AudioManager.instance.Play("Kick");
      countDownText.text = t.ToString();
      yield return new WaitForSeconds(exerciseWarmUpCountdownInterval);
      t--;
    }
    isPauseAllowed = true;
    AudioManager.instance.Play("ExerciseStart");
    // custom action to invoke
    if (OnPlayerStartExercise != null) {
      OnPlayerStartExercise();
    }
    startExerciseCountDown.SetActive(false);
  }

  /// <summary>
  /// Ticks once per second of scaled time, updating the text; starting from "10" it ticks ten
  /// times, then raises OnTimerExpired, plays the error sound and waits 2 s.
  /// </summary>
  private IEnumerator TimerCountDownCoroutine() {
    int timeLeft = int.Parse(timerCount.text);
    while (timeLeft > 0) {
      yield return new WaitForSeconds(1.0f);
      AudioManager.instance.Play("TimerClick");
      timeLeft--;
      timerCount.text = timeLeft.ToString();
    }
    // custom action to invoke
    if (OnTimerExpired != null) {
      OnTimerExpired();
    }
    AudioManager.instance.Play("Error");
    yield return new WaitForSeconds(2.0f);
  }

}
