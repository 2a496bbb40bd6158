/*
 * Runs the game's start-up through the test host: Boot.Game starts the game, and Host.Seconds or
 * Host.Frames advance simulated time before the assertions read the managers' singletons and
 * PlayerPrefs. The first test boots twice, so the second boot reads what the first stored, with
 * two values changed in between. The others check that an old Android SDK level turns
 * post-processing off with a notice, and that reloading scene 0 leaves exactly the first managers
 * in place.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void FirstRunStoresDefaultsAndASecondRunReadsThem()
    {
        Boot.Game();
        Host.Seconds(1);
        PlayerProfile profile = GameManager.instance.playerProfile;
        HomeUI home = Find<HomeUI>();
        Assert.True(profile.isSFXEnabled && profile.isMusicEnabled);
        Assert.Equal(1, PlayerPrefs.GetInt("IsSFXEnabled"));
        Assert.Equal(1, PlayerPrefs.GetInt("IsMusicEnabled"));
        // One stored hardcore badge per exercise: the bool array is as long as Boot.Exercises
        // counts.
        Assert.Equal(Boot.Exercises.GetCount(), PlayerPrefsX.GetBoolArray("HardcoreBadges").Length);
        Assert.Equal("Menu", AudioManager.instance.musicSource.clip.name);
        Assert.True(AudioManager.instance.musicSource.isPlaying);
        Assert.False(home.options.activeSelf);
        // With both sounds on, neither toggle component is enabled; the second run shows the music
        // toggle enabled once music is stored as off.
        Assert.False(home.SFXToggle.enabled || home.MusicToggle.enabled);
        Assert.Equal(2f, AudioListener.volume);

        // Changed between the runs, so the second boot has to read these values rather than write
        // defaults over them.
        PlayerPrefs.SetInt("IsMusicEnabled", 0);
        PlayerPrefs.SetInt("SelectedShipIndex", 2);
        Boot.Game();
        Host.Seconds(1);
        Assert.False(GameManager.instance.playerProfile.isMusicEnabled);
        Assert.Equal(2, GameManager.instance.playerProfile.selectedShipIndex);
        Assert.True(Find<HomeUI>().MusicToggle.enabled);
        Assert.False(Find<HomeUI>().SFXToggle.enabled);
        Assert.False(AudioManager.instance.musicSource.isPlaying);
        NoErrors();
    }

    [Fact]
    public void AnOldAndroidLosesPostProcessingWithANotice()
    {
        Host.SdkLevel = 22;
        Boot.Game();
        Host.Frames(1);
        var profile = GameManager.instance.playerProfile.postProcessingProfile;
        Assert.False(profile.bloom.enabled || profile.colorGrading.enabled || profile.grain.enabled);
        GameObject notice = (GameObject)UIHelper.instance.Get("notify");
        Assert.True(notice.activeSelf);
        Assert.StartsWith("Some features are unsupported", notice.GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void AReloadedHomeKeepsTheFirstManagers()
    {
        Boot.Game();
        Host.Frames(2);
        GameManager gm = GameManager.instance;
        AudioManager audio = AudioManager.instance;
        Helper helper = Helper.instance;
        UIHelper ui = UIHelper.instance;
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        Host.Frames(3);
        Assert.Same(gm, Assert.Single(FindAll<GameManager>()));
        Assert.Same(audio, Assert.Single(FindAll<AudioManager>()));
        Assert.Same(helper, Assert.Single(FindAll<Helper>()));
        Assert.Same(ui, Assert.Single(FindAll<UIHelper>()));
        Assert.Same(gm, GameManager.instance);
        // One AudioSource per sound effect and per song; a reload that added its sources again
        // would raise this count.
        Assert.Equal(Boot.SoundEffects.Length + Boot.Songs.Length, audio.GetComponents<AudioSource>().Length);
        NoErrors();
    }
}
