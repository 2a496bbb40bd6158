using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SoundTests : GameTest
{
    [Fact]
    public void EachSoundHasItsSourceAndTheOptionsMuteMusicAndEffects()
    {
        var orders = new HashSet<string>();
        for (int seed = 0; seed < 12; seed++)
        {
            Boot.Game();
            Random.InitState(seed);
            Host.Frames(1);
            var songs = (string[])AudioManager.instance.Get("songs");
            Assert.Equal(Boot.Songs, songs.OrderBy(s => s));
            orders.Add(string.Join(",", songs));
        }
        Assert.Equal(6, orders.Count);

        AudioManager audio = AudioManager.instance;
        HomeUI home = Find<HomeUI>();
        Assert.Equal(audio.sounds.Length, audio.sounds.Select(s => s.source).Distinct().Count());
        foreach (Sound s in audio.sounds)
        {
            Assert.Equal((s.clip, s.volume, s.pitch, s.loop), (s.source.clip, s.source.volume, s.source.pitch, s.source.loop));
            Assert.Same(s, audio.GetSound(s.name));
            Assert.Same(s.source, audio.GetSoundSource(s.name));
        }
        audio.Play("Kick");
        Assert.True(Playing("Kick"));

        home.ToggleMusic();
        home.ToggleSFX();
        Assert.All(audio.sounds, s => Assert.Equal(0f, s.source.volume));
        Assert.False(audio.musicSource.enabled || audio.musicSource.isPlaying);
        home.ToggleSFX();
        Assert.All(audio.sounds, s => Assert.Equal(s.isSFX ? s.volume : 0, s.source.volume));
        home.ToggleMusic();
        Assert.All(audio.sounds, s => Assert.Equal(s.volume, s.source.volume));
        Assert.True(audio.musicSource.isPlaying);
        NoErrors();
    }

    [Fact]
    public void MusicSwitchesClipWithAPitchFadeStopsAndEverySceneLoadSounds()
    {
        Boot.Game(("Exercise", () => { }));
        Host.Seconds(2);
        AudioManager audio = AudioManager.instance;
        AudioSource music = audio.musicSource;
        audio.SetMusicClip(1);
        Assert.Equal(("movement", 0f, 0.7f), (music.clip.name, music.pitch, music.volume));
        Assert.True(music.isPlaying);
        Host.Seconds(1);
        Assert.InRange(music.pitch, 0.5f, 0.999f);
        audio.SetMusicClip(2);
        Assert.Equal(("weapons", 0f), (music.clip.name, music.pitch));
        Host.Seconds(1);
        Assert.InRange(music.pitch, 0.5f, 0.999f);
        Host.Seconds(1.1f);
        Assert.Equal(1f, music.pitch);
        audio.SetMusicClip(-1);
        Assert.False(music.isPlaying);

        Assert.False(Playing("SceneChange"));
        SceneManager.LoadScene("Exercise");
        Host.Frames(1);
        Assert.True(Playing("SceneChange"));
        SceneManager.LoadScene("Home");
        Host.Frames(2);
        Assert.Same(audio, AudioManager.instance);
        Assert.True(music.isPlaying);
        Assert.Equal(("Menu", 0.7f), (music.clip.name, music.volume));
        NoErrors();
    }

    [Fact]
    public void AnUnknownSoundWarnsAndTheSameClipTwiceDoesNothing()
    {
        Boot.Game();
        Host.Seconds(2);
        AudioManager audio = AudioManager.instance;
        audio.Play("Laser");
        Assert.Null(audio.GetSoundSource("Laser"));
        Assert.Null(audio.GetSound("Laser"));
        Assert.Equal(3, Host.Logs.Count(l => l == "Warning: Sound : Laser not found."));
        Assert.DoesNotContain(audio.sounds, s => s.source.isPlaying);

        audio.SetMusicClip(1);
        Host.Seconds(2.5f);
        float played = audio.musicSource.time;
        audio.SetMusicClip(1);
        Assert.Equal((1f, played), (audio.musicSource.pitch, audio.musicSource.time));
        Assert.Equal(0, iTween.Count(audio.gameObject));
        NoErrors();
    }

    [Fact]
    public void TheToneFadesInAsASineOnBothChannelsUnlessEffectsAreOff()
    {
        Boot.Game();
        CustomPitchShifter tone = Host.Build(() => Boot.Obj("Tone", null, true, typeof(AudioSource)).AddComponent<CustomPitchShifter>());
        var data = new float[2 * 4800];
        for (int step = 0, n = 0; step < 3; step++)
        {
            Host.Frames(1);
            Host.AudioStep(data, 2);
            float gain = Mathf.Min(Time.time, 0.05f);
            for (int i = 0; i < 4800; i++, n++)
            {
                Assert.InRange(data[2 * i] - gain * System.Math.Sin(2 * System.Math.PI * 440 * (n + 1) / 48000), -1e-5, 1e-5);
                Assert.Equal(data[2 * i], data[2 * i + 1]);
            }
        }
        Find<HomeUI>().ToggleSFX();
        System.Array.Fill(data, 0.25f);
        Host.AudioStep(data, 2);
        Assert.All(data, v => Assert.Equal(0.25f, v));
        NoErrors();
    }
}
