/*
 * Drives the home screen through its public handlers under xUnit and checks both what appears on
 * screen and what ends up in PlayerPrefs. StartGame boots the game with the scenes the home
 * buttons load. Calling StartGame a second time within a test acts as a restart, so the asserts
 * after it show which settings and names survive. Audio checks go through AudioManager's sound
 * list. Most tests end with NoErrors after the flow they drive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HomeTests : GameTest
{
    /// <summary>
    /// Scene names paired with setup actions that add nothing. StartGame passes them to Boot.Game
    /// so the four home buttons have a scene to load.
    /// </summary>
    static readonly (string, Action)[] ButtonScenes = { ("ShipSelect", () => { }), ("ExerciseSelect", () => { }),
        ("TestGround", () => { }), ("LANSetupAdvanced", () => { }) };

    static HomeUI Home => Find<HomeUI>();
    static AudioManager Audio => AudioManager.instance;
    static PlayerProfile Profile => GameManager.instance.playerProfile;
    /// <summary>
    /// A property, so every read fetches the notice by its UIHelper key and reaches the live
    /// UIHelper, including after a restart.
    /// </summary>
    static GameObject Notice => (GameObject)UIHelper.instance.Get("notify");

    /// <summary>
    /// Runs one second of host time after booting, so start-up work is done before the test acts.
    /// PlayerPrefs set by an earlier call carry over into the next boot.
    /// </summary>
    static void StartGame() { Boot.Game(ButtonScenes); Host.Seconds(1); }

    [Fact]
    public void OptionsMuteMusicAndEffectsPickAColourAndHoldAfterARestart()
    {
        StartGame();
        // The options panel toggles, so two calls return it to hidden.
        Home.ToggleOptions();
        Assert.True(Home.options.activeSelf);
        Home.ToggleOptions();
        Assert.False(Home.options.activeSelf);

        Home.ToggleMusic();
        // MusicToggle.enabled is the inverse of the setting: true here means music is off, and the
        // saved flag becomes 0.
        Assert.True(Home.MusicToggle.enabled);
        Assert.All(Audio.sounds.Where(s => s.isMusic), s => Assert.Equal(0f, s.source.volume));
        Assert.False(Audio.musicSource.enabled);
        Assert.Equal(0, PlayerPrefs.GetInt("IsMusicEnabled"));
        Home.ToggleMusic();
        Assert.False(Home.MusicToggle.enabled);
        // Turning music back on restores each music sound to its own configured volume, not to a
        // fixed level.
        Assert.All(Audio.sounds.Where(s => s.isMusic), s => Assert.Equal(s.volume, s.source.volume));
        Assert.True(Audio.musicSource.enabled);
        Assert.Equal(1, PlayerPrefs.GetInt("IsMusicEnabled"));

        Home.ToggleSFX();
        Assert.True(Home.SFXToggle.enabled);
        Assert.All(Audio.sounds.Where(s => s.isSFX), s => Assert.Equal(0f, s.source.volume));
        Assert.Equal(0, PlayerPrefs.GetInt("IsSFXEnabled"));
        Home.ToggleSFX();
        Assert.False(Home.SFXToggle.enabled);
        Assert.All(Audio.sounds.Where(s => s.isSFX), s => Assert.Equal(s.volume, s.source.volume));
        Assert.Equal(1, PlayerPrefs.GetInt("IsSFXEnabled"));

        // Black is set first so the assert reflects the colour RandomizeColor chose. The cast lets
        // it be compared against the Color32 palette.
        GameManager.instance.color = Color.black;
        Home.RandomizeColor();
        Assert.Contains((Color32)GameManager.instance.color, Colors.GameColors);

        // Both channels end muted before the restart. The next block then checks that the muted
        // state is reloaded into the profile, both toggles and every sound source.
        Home.ToggleMusic();
        Home.ToggleSFX();
        StartGame();
        Assert.False(Profile.isMusicEnabled || Profile.isSFXEnabled);
        Assert.True(Home.MusicToggle.enabled && Home.SFXToggle.enabled);
        Assert.All(Audio.sounds, s => Assert.Equal(0f, s.source.volume));
        Assert.False(Audio.musicSource.enabled);
        // Re-enabling music after the restart starts the Menu clip playing, not just the source.
        Home.ToggleMusic();
        Assert.Equal(("Menu", true), (Audio.musicSource.clip.name, Audio.musicSource.isPlaying));
        NoErrors();
    }

    [Fact]
    public void DifficultyStartsNormalThenSavesEachChoiceAndItsIcon()
    {
        StartGame();
        DifficultySelectUI panel = Home.difficultySelectUI;
        Image icon = (Image)panel.Get("difficultyIcon");
        GameObject normal = ((Image)panel.Get("normalSelected")).gameObject, hardcore = ((Image)panel.Get("hardcoreSelected")).gameObject;
        // Options are opened first so the asserts below can show that opening the difficulty panel
        // closes them.
        Home.ToggleOptions();
        Home.OnClickDifficultySelect();
        // One frame lets the panel become active before its state is read.
        Host.Frames(1);
        Assert.False(Home.options.activeSelf);
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal(PlayerProfile.Difficulty.Normal, Profile.difficulty);
        // A fresh profile defaults to Normal, saved as 1. Hardcore is saved as 2.
        Assert.Equal(1, PlayerPrefs.GetInt("Difficulty"));
        Assert.True(normal.activeSelf && !hardcore.activeSelf);
        // The displayed icon must be the same sprite object as the panel's normalIcon, compared by
        // reference.
        Assert.Same(panel.Get("normalIcon"), icon.sprite);

        panel.OnClickHardcore();
        Assert.Equal(2, PlayerPrefs.GetInt("Difficulty"));
        Assert.True(hardcore.activeSelf && !normal.activeSelf);
        Assert.Same(panel.Get("hardcoreIcon"), icon.sprite);
        Assert.True(Playing("Accept"));
        // Escape closes the panel and plays Back.
        Host.PressKey(KeyCode.Escape);
        Host.Frames(1);
        Assert.False(panel.gameObject.activeSelf);
        Assert.True(Playing("Back"));

        // After the restart the panel is fetched again, and the Hardcore choice comes back from
        // PlayerPrefs together with its icon.
        StartGame();
        panel = Home.difficultySelectUI;
        Home.OnClickDifficultySelect();
        Host.Frames(1);
        Assert.Equal(PlayerProfile.Difficulty.Hardcore, Profile.difficulty);
        Assert.Same(panel.Get("hardcoreIcon"), ((Image)panel.Get("difficultyIcon")).sprite);
        panel.OnClickNormal();
        Assert.Equal(1, PlayerPrefs.GetInt("Difficulty"));
        Assert.Equal(PlayerProfile.Difficulty.Normal, Profile.difficulty);
        Assert.True(((Image)panel.Get("normalSelected")).gameObject.activeSelf && !((Image)panel.Get("hardcoreSelected")).gameObject.activeSelf);
        Assert.Same(panel.Get("normalIcon"), ((Image)panel.Get("difficultyIcon")).sprite);
        NoErrors();
    }

    [Fact]
    public void TheNamePanelGivesAGuestNameAndSavesTheTypedOne()
    {
        StartGame();
        // Opening the panel with no saved name generates a guest name, saves it, and puts it in
        // the field and the profile.
        Home.NameSelect();
        Host.Frames(1);
        NameSelectUI panel = Find<NameSelectUI>();
        InputField field = Find<InputField>();
        string guest = PlayerPrefs.GetString("DisplayName");
        Assert.Matches("^guest[0-9]+$", guest);
        // Substring(5) drops the five-letter guest prefix. The rest must be a number from 0 to
        // 998; for example, guest412 gives 412.
        Assert.InRange(int.Parse(guest.Substring(5)), 0, 998);
        Assert.Equal(guest, field.text);
        Assert.Equal(guest, Profile.displayName);

        field.text = "Ace";
        // Confirm saves the typed text, hides the panel and plays Accept.
        panel.Confirm();
        Assert.False(panel.gameObject.activeSelf);
        Assert.True(Playing("Accept"));
        Assert.Equal("Ace", PlayerPrefs.GetString("DisplayName"));
        Home.NameSelect();
        Host.Frames(1);
        Assert.Equal("Ace", field.text);
        field.text = "Zed";
        // Escaping after typing does not save the new text, which the check after the restart
        // confirms.
        Host.PressKey(KeyCode.Escape);
        Host.Frames(1);
        Assert.False(panel.gameObject.activeSelf);

        StartGame();
        Assert.Equal("Ace", Profile.displayName);
        Home.NameSelect();
        Host.Frames(1);
        Assert.Equal("Ace", Find<InputField>().text);
        NoErrors();
    }

    [Fact]
    public void AnEmptyNameIsRefusedWithAShakeAndNothingSaved()
    {
        // A name saved before booting means no guest name is generated.
        PlayerPrefs.SetString("DisplayName", "Ace");
        StartGame();
        Home.NameSelect();
        Host.Frames(1);
        InputField field = Find<InputField>();
        Vector3 start = field.transform.position;
        field.text = "";
        Find<NameSelectUI>().Confirm();
        Assert.True(Playing("Error"));
        var offsets = new List<float>();
        // Thirty frames sample the shake. The field moves only along x, never along y.
        for (int i = 0; i < 30; i++)
        {
            Host.Frames(1);
            offsets.Add(field.transform.position.x - start.x);
            Assert.Equal(start.y, field.transform.position.y);
        }
        // The shake must move more than 5 units at some frame and stay within ±50. The field must
        // then end exactly where it started, and the saved name stays unchanged.
        Assert.Contains(offsets, d => Mathf.Abs(d) > 5);
        Assert.All(offsets, d => Assert.InRange(d, -50f, 50f));
        Assert.Equal(start, field.transform.position);
        Assert.True(field.gameObject.activeInHierarchy);
        Assert.Equal("Ace", PlayerPrefs.GetString("DisplayName"));
        Assert.Equal("Ace", Profile.displayName);
        NoErrors();
    }

    [Fact]
    public void ANoticeShowsItsTextAndCloses()
    {
        StartGame();
        // Notify shows the text in the notice's child Text and plays Notification. CloseNotify
        // hides the notice again.
        UIHelper.instance.Notify("hello pilot");
        Assert.True(Notice.activeSelf);
        Assert.Equal("hello pilot", Notice.GetComponentInChildren<Text>().text);
        Assert.True(Playing("Notification"));
        UIHelper.instance.CloseNotify();
        Assert.False(Notice.activeSelf);
        NoErrors();
    }

    [Fact]
    public void FeedbackOpensAMailWithAnEscapedSubject()
    {
        StartGame();
        Find<Feedback>().SendEmail();
        Assert.True(Playing("Accept"));
        // Exactly one URL is opened: a mailto link whose subject has its spaces percent-encoded as
        // %20.
        Assert.Equal("mailto:feedback@gamestudio.example?subject=Space%20Arena%20Feedback", Assert.Single(Host.OpenedUrls));
    }

    [Fact]
    public void HomeButtonsLoadTheirScenes()
    {
        // A saved name is needed here because LAN without one opens the name panel instead of
        // loading its scene, as the last test shows.
        PlayerPrefs.SetString("DisplayName", "Ace");
        foreach (var (press, scene) in new (Action<HomeUI>, string)[] { (h => h.ShipSelect(), "ShipSelect"),
            (h => h.ExerciseSelect(), "ExerciseSelect"), (h => h.TestingGround(), "TestGround"), (h => h.LAN(), "LANSetupAdvanced") })
        {
            // Each button gets a fresh boot, because the previous press left the home scene.
            StartGame();
            press(Home);
            Host.Frames(1);
            Assert.Equal(scene, Scene);
            Assert.True(Playing("SceneChange"));
            NoErrors();
        }
    }

    [Fact]
    public void LANWithoutWifiNoticesAndWithoutANameAsksForOne()
    {
        // An all-zero Wi-Fi address counts as no connection, so LAN stays on Home and shows the
        // wifi notice.
        Host.WifiAddress = "0.0.0.0";
        StartGame();
        Home.LAN();
        Host.Frames(1);
        Assert.Equal("Home", Scene);
        Assert.True(Notice.activeSelf);
        Assert.Equal("you must be connected to wifi", Notice.GetComponentInChildren<Text>().text);

        // With an address but no saved name, LAN still stays on Home and opens the name panel
        // instead.
        Host.WifiAddress = "127.0.0.1";
        Home.LAN();
        Host.Frames(1);
        Assert.Equal("Home", Scene);
        Assert.True(Find<NameSelectUI>().gameObject.activeSelf);
        NoErrors();
    }
}
