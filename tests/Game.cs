using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a fresh stand-in phone (its own PlayerPrefs file, Wi-Fi, a current Android
/// level), and helpers to find what the game made.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Host.PrefsPath = Path.Combine(Path.GetTempPath(), "standin-prefs-" + Guid.NewGuid().ToString("N") + ".txt");
        Host.SdkLevel = 28;
        Host.WifiAddress = "127.0.0.1";
    }

    public void Dispose()
    {
        File.Delete(Host.PrefsPath);
        Host.Reset();
    }

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    protected static T[] FindAll<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();
    protected static bool Playing(string sound) => AudioManager.instance.GetSoundSource(sound).isPlaying;
    protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    /// <summary>No message or coroutine threw.</summary>
    protected static void NoErrors() => Assert.Empty(Host.Errors);
}
