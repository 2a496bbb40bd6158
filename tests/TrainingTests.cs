/*
 * Plays training exercises end to end through TrainerUI and TutorialUI: the intro screen, set-up,
 * the 3-2-1 countdown, clearing and unlocking, time-outs, death, pause and restart, the laser aim
 * exercise, hardcore badges and the tutorial scene. Launch saves the difficulty and boots with
 * Exercise and Tutorial scenes; the statically imported Training helpers (Put, Play, Pickup, Aim,
 * Spawn, Toward) build and open the exercise under test, and Ready then picks up the HUD and ship.
 * The ui and ship fields go stale after every scene load, so tests call Ready or Find again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;
using static Training;
using Type = ExercisesData.ExerciseType;

public class TrainingTests : GameTest
{
    TrainerUI ui;
    SpaceShip ship;
    /// <summary>
    /// The HUD is read through Get by field name and cast, so each helper fixes the type it expects
    /// that field to hold.
    /// </summary>
    GameObject UI(string field) => (GameObject)ui.Get(field);
    bool Shown(string field) => UI(field).activeSelf;
    string Text(string field) => ((Text)ui.Get(field)).text;
    /// <summary>
    /// The timer's text lives on its child named Count; the tests expect "x" where no countdown is
    /// running, as after clearing or in the aim exercise.
    /// </summary>
    string Timer => UI("timer").transform.Find("Count").GetComponent<Text>().text;
    string Intro => Text("introScreenCategory") + " " + Text("introScreenNumber");
    /// <summary>
    /// The progress bar is the parent of its fill image, so the parent's active state tells whether
    /// the bar is shown.
    /// </summary>
    GameObject Bar => ((Image)ui.Get("progressBarFill")).transform.parent.gameObject;
    bool Controls => GameManager.instance.gameInstances.playerController.isActive;

    static void Launch(PlayerProfile.Difficulty difficulty = PlayerProfile.Difficulty.Normal)
    {
        // The difficulty is written before booting so the booted game starts with it.
        PlayerPrefs.SetInt("Difficulty", (int)difficulty);
        Boot.Game(("Exercise", ExerciseScene()), ("Tutorial", TutorialScene));
        Host.Frames(1);
    }

    /// <summary>Finds the opened exercise's HUD and ship and waits until it is set up.</summary>
    void Ready(float wait = 0.3f)
    {
        ui = Find<TrainerUI>();
        ship = GameManager.instance.gameInstances.playerOneShip;
        // The default 0.3 s lets the intro screen close; passing 0 lets a test look at the intro
        // while it is still up.
        Host.Seconds(wait);
    }

    /// <summary>
    /// Starts the countdown and waits out its three 0.3 s beats, so controls are live when it
    /// returns.
    /// </summary>
    void Begin() { ui.StartExerciseButton(); Host.Seconds(1); }

    /// <summary>
    /// A freshly set-up exercise has the ship alive at Spawn, the start button shown, controls off
    /// and the timer back at its full count.
    /// </summary>
    void AssertSetUp(string timer)
    {
        Assert.Equal((Vector3)Spawn, ship.transform.position);
        Assert.True(ship.isActive && Shown("startExerciseBtn") && !Controls);
        Assert.Equal(timer, Timer);
    }

    [Fact]
    public void AnExerciseIntroducesItselfCountsInAndClearingTheHighestUnlocksTheNextUntilHome()
    {
        // Exercises up to 3 are unlocked, so clearing 3, the highest, must raise the saved value
        // to 4.
        PlayerPrefs.SetInt("MaxUnlockedExerciseNormal", 3);
        Launch();
        Put(3, Pickup(5, 3, new Vector2(50, 0)), type: Type.Movement);
        Put(4, Pickup(5, 3, new Vector2(50, 0)), Tutorial.Type.GravityWeapon);
        Play(3);
        Ready(0);
        Assert.True(Shown("introScreen") && !Shown("attack") && !Shown("tutorialPopup"));
        Assert.Equal("weapons 2", Intro);
        Assert.Equal("weapons", AudioManager.instance.musicSource.clip.name);

        Host.Seconds(0.3f);
        AssertSetUp("5");
        // The stick is pushed before the countdown to show the ship stays at Spawn until controls
        // go live.
        Ships.Stick(0, 1);
        Assert.True(Shown("joystick") && Shown("boost") && !Shown("nextBtn") && !Bar.activeSelf);
        string typed = Text("message");
        // The message is typed out: a short prefix just after set-up, the full line a second
        // later.
        Assert.True(typed.Length > 2 && typed.Length < 20 && "fly through every checkpoint".StartsWith(typed));
        Host.Seconds(1);
        Assert.Equal("fly through every checkpoint", Text("message"));
        Assert.Equal((Vector3)Spawn, ship.transform.position);
        Assert.Equal(Vector3.zero, UI("introScreen").transform.localScale);

        // 3-2-1 in 0.3 s beats, then the controls and the timer start.
        ui.StartExerciseButton();
        Text count = UI("startExerciseCountDown").GetComponentInChildren<Text>();
        var beats = new List<string>();
        // Sampling starts halfway into the first beat, so each read lands mid-beat, with Kick
        // playing and controls still off.
        Host.Seconds(0.15f);
        for (int i = 0; i < 3; i++) { beats.Add(count.text); Assert.True(Playing("Kick") && !Controls); Host.Seconds(0.3f); }
        Assert.Equal(new[] { "3", "2", "1" }, beats);
        Assert.True(Controls && Playing("ExerciseStart") && !Shown("startExerciseCountDown"));

        // Clearing shows Next within 3 s, stops the timer at "x", saves the unlock and records one
        // level_complete event with the new number; the next-exercise panel and its sound come
        // only about a second later.
        Assert.True(Host.Until(() => Shown("nextBtn"), 3));
        Assert.Equal("x", Timer);
        Assert.Equal(4, PlayerPrefs.GetInt("MaxUnlockedExerciseNormal"));
        Assert.Equal(new[] { "level_complete 4" }, AnalyticsEvent.recorded);
        Assert.False(Shown("nextExercisePanel"));
        Host.Seconds(1.1f);
        Assert.True(Shown("nextExercisePanel") && Playing("ExerciseCleared") && !Shown("trainingEndScreen"));

        // Next: the last exercise, with its tutorial offered.
        ui.NextButton();
        Host.Frames(2);
        GameObject popup = UI("tutorialPopup");
        // Next opens index 4, the last, which offers its tutorial popup, and the single
        // PickupExercise left shows the previous one was removed.
        Assert.True(popup.activeSelf && Shown("attack") && !Shown("nextExercisePanel"));
        Assert.Equal("Gravity Gun Training", popup.transform.Find("Title*").GetComponent<Text>().text);
        Assert.Equal("weapons 3", Intro);
        Assert.Single(FindAll<PickupExercise>());
        ui.OnClickTutorialPopupClose();
        // Closing the popup plays Back and leads into the normal set-up.
        Assert.True(!popup.activeSelf && Playing("Back"));
        Host.Seconds(0.3f);
        AssertSetUp("5");
        Begin();
        Assert.True(Host.Until(() => Shown("nextBtn"), 3));
        // Clearing the last exercise still raises the unlock to 5, and the end screen replaces the
        // next panel; Next from there returns Home.
        Assert.Equal(5, GameManager.instance.playerProfile.maxUnlockedExercise);
        Host.Seconds(1.1f);
        Assert.True(Shown("trainingEndScreen"));
        ui.NextButton();
        Host.Frames(2);
        Assert.Equal("Home", Scene);
        NoErrors();
    }

    [Fact]
    public void TimeOutDeathAndRetrySetUpAgainAndPauseWaitsOutCountdownAndSlowMotion()
    {
        Launch();
        Put(1, Pickup(3, 2, new Vector2(50, 0), new Vector2(0, 80)), type: Type.Movement);
        Play(1);
        Ready();
        ui.StartExerciseButton();
        // Escape during the countdown is ignored: time keeps full speed and no pause menu appears.
        Host.PressKey(KeyCode.Escape);
        Host.Frames(1);
        Assert.True(Time.timeScale == 1 && !Shown("pauseMenu"));
        Host.Seconds(1);
        Ships.Stick(0, 1);
        // Flying only along +x does not collect every item before the timer runs out; the Error
        // sound marks the time-out and two frames later the exercise is set up again with its full
        // 3.
        Assert.True(Host.Until(() => Playing("Error"), 3));
        Host.Frames(2);
        AssertSetUp("3");

        Begin();
        // A loose object tagged DroneProjectile must be destroyed by the reset that follows the
        // death.
        GameObject bullet = Boot.Obj("DroneProjectile");
        bullet.tag = "DroneProjectile";
        ship.TakeDamage(1000);
        // Escape during the death slow motion is ignored too: timeScale stays above zero.
        Host.PressKey(KeyCode.Escape);
        Host.Frames(1);
        Assert.True(Time.timeScale > 0 && !Shown("pauseMenu") && !ship.isActive);
        Host.Seconds(2.1f);
        Assert.True(bullet == null);
        AssertSetUp("3");

        Begin();
        Host.Seconds(1);
        Host.PressKey(KeyCode.Escape);
        Host.Frames(1);
        // A real pause sets timeScale 0 and freezes the timer, so another second still leaves it
        // at 2.
        Assert.True(Time.timeScale == 0 && Shown("pauseMenu") && Playing("Click"));
        Host.Seconds(1);
        Assert.Equal("2", Timer);
        ui.RestartExercise();
        Host.Frames(2);
        // Back to the speed before the pause (full speed after the slow motion).
        Assert.True(Time.timeScale == 1 && !Shown("pauseMenu"));
        AssertSetUp("3");

        ui.TogglePause();
        // Back from the pause menu goes Home with time at full speed.
        ui.Back();
        Host.Frames(1);
        Assert.True(Scene == "Home" && Time.timeScale == 1);
        NoErrors();
    }

    [Fact]
    public void TheLaserScoresOnlyOnTheLitTargetAndASetUpAgainPutsTheTargetsBack()
    {
        Launch();
        // Index 2 is an aim exercise armed with the laser gun and three targets.
        Put(2, Aim(Ships.LaserGun(), 3, 5, new Vector2(60, 0), new Vector2(-60, 0), new Vector2(0, -60)));
        Play(2);
        Ready();
        AimExerciseTarget[] targets = Find<AimExercise>().GetComponentsInChildren<AimExerciseTarget>();
        Vector3[] start = targets.Select(t => t.transform.position).ToArray();
        Image fill = (Image)ui.Get("progressBarFill");
        AudioSource sfx = AudioManager.instance.GetSoundSource("AimTargetHit");
        // The lit target is the one painted the game colour; once started, exactly one is lit at a
        // time.
        AimExerciseTarget Lit() => targets.Single(t => t.GetComponent<SpriteRenderer>().color == GameManager.instance.color);
        // Turns the ship toward the target, waits 1.1 s, taps fire and gives the shot 0.2 s.
        void Shoot(AimExerciseTarget t) { Toward(ship, t.transform.position); Host.Seconds(1.1f); Ships.Tap(); Host.Seconds(0.2f); }
        void Grey() => Assert.All(targets, t => Assert.Equal(Color.grey, t.GetComponent<SpriteRenderer>().color));

        // Before starting, the bar is shown empty, there is no countdown and the ship is held by
        // lockPosition.
        Assert.True(Bar.activeSelf && fill.fillAmount == 0 && Timer == "x" && ship.lockPosition);
        Assert.True(ship.GetComponentInChildren<LaserGun>() != null && ship.GetComponentInChildren<MomentumGun>() == null);
        Grey();
        Begin();
        AimExerciseTarget lit = Lit();
        Quaternion turn = lit.transform.rotation;
        Host.Frames(3);
        // The lit target keeps rotating from frame to frame.
        Assert.NotEqual(turn, lit.transform.rotation);

        Shoot(targets.First(t => t != lit));
        Assert.True(fill.fillAmount == 0 && sfx.pitch == 1 && Lit() == lit);   // a grey target ignores the hit

        // Run 0 scores two hits and restarts; run 1 scores all three and clears. Each hit adds 1/3
        // to the bar and 0.05 to the hit pitch, so the third gives 1.15; the hit target moves off
        // its start x, and before the last hit another target lights while the ship stays at
        // Spawn.
        for (int run = 0; run < 2; run++)
        {
            for (int hit = 1; hit <= 2 + run; hit++)
            {
                AimExerciseTarget before = Lit();
                Shoot(before);
                Assert.Equal(hit / 3f, fill.fillAmount, 4);
                Assert.Equal(1 + 0.05f * hit, sfx.pitch, 4);
                Assert.True(sfx.isPlaying);
                Assert.NotEqual(start[System.Array.IndexOf(targets, before)].x, before.transform.position.x);
                if (hit < 3) Assert.True(before != Lit() && ship.transform.position == (Vector3)Spawn);
            }
            if (run == 1) break;
            Host.Seconds(1);
            ui.TogglePause();
            ui.RestartExercise();
            Host.Frames(2);
            // A restart returns every target to its start and resets bar, pitch and colours.
            Assert.Equal(start, targets.Select(t => t.transform.position));
            Assert.True(fill.fillAmount == 0 && sfx.pitch == 1);
            Grey();
            Begin();
        }
        Assert.True(Host.Until(() => Shown("nextBtn"), 1));
        // Clearing hides the bar and releases the ship's lock.
        Assert.False(Bar.activeSelf || ship.lockPosition);
        NoErrors();
    }

    [Fact]
    public void OnHardcoreEachArmedItemCountsOnceAndAReplayEarnsTheBadgeButUnlocksNothing()
    {
        PlayerPrefs.SetInt("MaxUnlockedExerciseNormal", 3);
        // A two-entry badge array comes back with five entries, index 2 set and the old entries
        // kept.
        PlayerPrefsX.SetBoolArray("HardcoreBadges", new[] { true, false });   // saved when there were two exercises
        Launch(PlayerProfile.Difficulty.Hardcore);
        Put(2, Pickup(9, 6, new Vector2(50, 0), new Vector2(-50, 0)), type: Type.Movement);
        Play(2);
        SpriteRenderer[] items = Find<PickupExercise>().GetComponentsInChildren<SpriteRenderer>();
        // Before set-up the items are invisible; during it they fade in grey and blink, which many
        // distinct alpha values over 30 frames show.
        Assert.All(items, i => Assert.Equal(Color.clear, i.color));
        Ready();
        Assert.Equal("6", Timer);
        var alphas = new HashSet<float>();
        for (int i = 0; i < 30; i++) { Host.Frames(1); alphas.Add(items[0].color.a); }
        Assert.True(alphas.Count > 5);
        Assert.All(items, i => Assert.True(i.color.r == Color.grey.r && i.GetComponent<Blink>().enabled));

        Begin();
        AudioSource checkpoint = AudioManager.instance.GetSoundSource("Checkpoint");
        Ships.Stick(0, 1);
        Assert.True(Host.Until(() => checkpoint.isPlaying, 1));
        // The first pickup plays Checkpoint at pitch 0.15, and the item turns the game colour with
        // its blink stopped.
        Assert.Equal(0.15f, checkpoint.pitch, 4);
        Host.Frames(1);
        Assert.True(items[0].color == GameManager.instance.color && !items[0].GetComponent<Blink>().enabled);
        // Back across the collected item to the other one.
        Ships.Stick(0, -1);
        Assert.True(Host.Until(() => Shown("nextBtn"), 4));
        // Flying back over the collected item does not count it again: the pitch rises once more
        // by 0.05, to 0.2, for the second item only.
        Assert.Equal(0.2f, checkpoint.pitch, 4);
        Assert.All(items, i => Assert.Equal(Color.clear, i.color));
        Assert.Equal(new[] { true, false, true, false, false }, PlayerPrefsX.GetBoolArray("HardcoreBadges"));
        // Replaying exercise 2, below the unlocked 3, earns only its badge: the saved unlock stays
        // 3 and no analytics event is recorded.
        Assert.Equal(3, PlayerPrefs.GetInt("MaxUnlockedExerciseNormal"));
        Assert.Empty(AnalyticsEvent.recorded);
        NoErrors();
    }

    [Fact]
    public void AnAcceptedTutorialTypesEachMessageWaitsForNextAndReturnsWithoutThePopup()
    {
        Launch();
        GameObject exercise = Pickup(9, 6, new Vector2(50, 0));
        Put(0, exercise, Tutorial.Type.Movement, Type.Movement);
        Play(0);
        Find<TrainerUI>().OnClickTutorialPopupAccept();
        Host.Frames(1);
        Assert.Equal("Tutorial", Scene);
        TutorialUI tutorial = Find<TutorialUI>();
        Text message = (Text)tutorial.Get("message");
        AudioSource hit = AudioManager.instance.GetSoundSource("Hit");
        Host.Frames(1);
        Assert.False(((GameObject)tutorial.Get("actionButton")).activeSelf);
        // While a message types, the Hit sound loops at pitch 2 and the action button stays
        // hidden.
        Assert.True(hit.isPlaying && hit.loop && hit.pitch == 2);
        Assert.True(message.text.Length > 0 && message.text.Length < 10);
        tutorial.OnClickNextButton();
        var shown = new List<string>();
        // Each pass waits for the typing loop to stop, records the full message and presses Next;
        // the loop ends when Next leaves the Tutorial scene, after four messages.
        while (Scene == "Tutorial")
        {
            Assert.True(Host.Until(() => !hit.isPlaying));
            Host.Seconds(0.5f);
            shown.Add(message.text);
            tutorial.OnClickNextButton();
            Host.Frames(2);
        }
        Assert.Equal(4, shown.Count);
        Assert.Equal("welcome to training. click next to begin", shown[0]);
        Assert.Equal("some exercises might seem impossible but there is always a strategy", shown[3]);
        Host.Frames(1);
        ui = Find<TrainerUI>();
        // Back in the exercise the tutorial popup is not offered again.
        Assert.False(Shown("tutorialPopup"));

        // The weapon tutorials equip their weapon first and leave the action button on.
        foreach (var (type, weapon) in new[] { (Tutorial.Type.AssaultWeapon, typeof(LaserGun)),
            (Tutorial.Type.GravityWeapon, typeof(GravityWeapon)), (Tutorial.Type.PlasmaMineLauncher, typeof(PlasmaMineLauncher)) })
        {
            Put(0, exercise, type);
            Play(0);
            Find<TrainerUI>().OnClickTutorialPopupAccept();
            // 0.7 s lets the scene load and the first message begin typing.
            Host.Seconds(0.7f);
            tutorial = Find<TutorialUI>();
            Assert.Equal(weapon, GameManager.instance.gameInstances.playerOneShip.GetComponentInChildren<IWeapon>().GetType());
            Assert.True(((GameObject)tutorial.Get("actionButton")).activeSelf);
            Assert.StartsWith("we have equipped", ((Text)tutorial.Get("message")).text);
        }
        // Back from a tutorial goes Home.
        tutorial.OnClickBack();
        Host.Frames(1);
        Assert.Equal("Home", Scene);
        NoErrors();
    }
}
