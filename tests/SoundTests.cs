/*
 * Checks AudioManager: one AudioSource per Sound mirroring its settings, a shuffled song list,
 * HomeUI mute toggles, music clip switching with a pitch fade-in, the scene change sound, warnings
 * for unknown names, and the CustomPitchShifter tone. Tests boot the game, step Host frames or
 * seconds, and compare sources, logs and raw audio buffers against exact expected values.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SoundTests : GameTest
{
    [Fact]
    public void SoundsGetTheirSourcesSongsShuffleAndOptionsMute()
    {
        // Random.InitState runs after Boot.Game but before the first frame, so the shuffle must
        // happen on that frame for the seed to reach it; twelve seeds giving six distinct orders,
        // each a permutation of Boot.Songs, show the order comes from Random.
        string[] orders = Enumerable.Range(0, 12).Select(seed =>
        {
            Boot.Game();
            Random.InitState(seed);
            Host.Frames(1);
            return string.Join(",", (string[])AudioManager.instance.Get("songs"));
        }).Distinct().ToArray();
        Assert.Equal(6, orders.Length);
        Assert.All(orders, o => Assert.Equal(Boot.Songs, o.Split(',').OrderBy(s => s)));
        AudioManager a = AudioManager.instance;
        HomeUI home = Find<HomeUI>();
        // As many distinct sources as sounds means no two sounds share an AudioSource.
        Assert.Equal(a.sounds.Length, a.sounds.Select(s => s.source).Distinct().Count());
        foreach (Sound s in a.sounds)
            Assert.Equal((s.clip, s.volume, s.pitch, s.loop, s, s.source), (s.source.clip, s.source.volume, s.source.pitch, s.source.loop, a.GetSound(s.name), a.GetSoundSource(s.name)));
        a.Play("Kick");
        Assert.True(Playing("Kick"));
        // With both toggles off every source is silent and music is disabled; SFX back on restores
        // only sounds flagged isSFX, and music back on restores the rest and restarts the music
        // source.
        home.ToggleMusic(); home.ToggleSFX();
        Assert.All(a.sounds, s => Assert.Equal(0f, s.source.volume));
        Assert.False(a.musicSource.enabled || a.musicSource.isPlaying);
        home.ToggleSFX();
        Assert.All(a.sounds, s => Assert.Equal(s.isSFX ? s.volume : 0, s.source.volume));
        home.ToggleMusic();
        Assert.All(a.sounds, s => Assert.Equal(s.volume, s.source.volume));
        Assert.True(a.musicSource.isPlaying);
        NoErrors();
    }

    [Fact]
    public void MusicSwitchesClipFadingPitchInAndSceneLoadsSound()
    {
        Boot.Game(("Exercise", () => { }));
        Host.Seconds(2);
        AudioSource music = AudioManager.instance.musicSource;
        AudioManager.instance.SetMusicClip(1);
        // A new clip starts at pitch 0 and volume 0.7; the pitch then climbs, between 0.5 and 1
        // after one second and exactly 1 a little after two.
        Assert.Equal(("movement", 0f, 0.7f, true), (music.clip.name, music.pitch, music.volume, music.isPlaying));
        Host.Seconds(1);
        Assert.InRange(music.pitch, 0.5f, 0.999f);
        AudioManager.instance.SetMusicClip(2);
        Assert.Equal(("weapons", 0f), (music.clip.name, music.pitch));
        Host.Seconds(2.1f);
        Assert.Equal(1f, music.pitch);
        AudioManager.instance.SetMusicClip(-1);
        // Clip -1 stops the music without the SceneChange sound; loading Exercise plays that sound
        // on the next frame, and Home brings back the Menu clip.
        Assert.False(music.isPlaying || Playing("SceneChange"));
        SceneManager.LoadScene("Exercise");
        Host.Frames(1);
        Assert.True(Playing("SceneChange"));
        SceneManager.LoadScene("Home");
        Host.Frames(2);
        Assert.Equal(("Menu", 0.7f, true), (music.clip.name, music.volume, music.isPlaying));
        NoErrors();
    }

    [Fact]
    public void AnUnknownSoundWarnsAndTheSameClipTwiceDoesNothing()
    {
        Boot.Game();
        Host.Seconds(2);
        AudioManager a = AudioManager.instance;
        a.Play("Laser");
        Assert.Null(a.GetSoundSource("Laser") ?? (object)a.GetSound("Laser"));
        // Play, GetSoundSource and GetSound on the missing name each log the same warning, and
        // both getters return null.
        Assert.Equal(3, Host.Logs.Count(l => l == "Warning: Sound : Laser not found."));
        Assert.DoesNotContain(a.sounds, s => s.source.isPlaying);
        a.SetMusicClip(1);
        Host.Seconds(2.5f);
        float played = a.musicSource.time;
        // Asking again for the clip already playing leaves pitch and playback time alone and
        // starts no iTween on the manager.
        a.SetMusicClip(1);
        Assert.Equal((1f, played, 0), (a.musicSource.pitch, a.musicSource.time, iTween.Count(a.gameObject)));
        NoErrors();
    }

    [Fact]
    public void TheToneFadesInAsASineOnBothChannelsUnlessEffectsAreOff()
    {
        Boot.Game();
        Host.Build(() => Boot.Obj("Tone", null, true, typeof(AudioSource)).AddComponent<CustomPitchShifter>());
        // 9600 interleaved stereo samples make 4800 frames per AudioStep.
        var data = new float[9600];
        for (int step = 0, n = 1; step < 3; step++)
        {
            Host.Frames(1);
            Host.AudioStep(data, 2);
            for (int i = 0; i < data.Length; i += 2, n++)
            {
                // The left channel must be a 440 Hz sine at 48000 Hz scaled by game time capped at
                // 0.05; n keeps counting across the three buffers, so the phase must run on
                // continuously between calls.
                Assert.InRange(data[i] - Mathf.Min(Time.time, 0.05f) * System.Math.Sin(2 * System.Math.PI * 440 * n / 48000), -1e-5, 1e-5);
                // The right channel must copy the left.
                Assert.Equal(data[i], data[i + 1]);
            }
        }
        Find<HomeUI>().ToggleSFX();
        // With effects off the filter must leave the buffer as it was; filling it with 0.25 first
        // makes any write show.
        System.Array.Fill(data, 0.25f);
        Host.AudioStep(data, 2);
        Assert.All(data, v => Assert.Equal(0.25f, v));
        NoErrors();
    }
}
