// Stand-in for the engine's services the scripts call: Debug, Application, Input, Screen, PlayerPrefs,
// scene management, layers, the legacy Network.player address, WWW escaping, GUILayout, Gizmos,
// AndroidJavaClass (the phone's settings), Analytics (records, sends nothing) and the
// post-processing profile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates engine services with fixed values and in-memory stores. Logs go to Host.Logs and
    /// the console, PlayerPrefs persist to Host.PrefsPath, and a scene load only sets
    /// Engine.pendingScene.
    /// </summary>
    public static class Debug
    {
        static void Write(string level, object message)
        {
            string line = level + message;
            Host.Logs.Add(line);
            Console.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        /// <summary>
        /// Draws nothing, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
    }

    public enum RuntimePlatform { Android }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool runInBackground;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static void OpenURL(string url) => Host.OpenedUrls.Add(url);
        /// <summary>
        /// Only logs, unlike Unity, which closes the player.
        /// </summary>
        public static void Quit() => Debug.Log("Application.Quit");
    }

    public enum KeyCode { None, Escape, Space, Return, Backspace, A, D, S, W, LeftArrow, RightArrow, UpArrow, DownArrow }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Reads the same set as GetKeyDown, and GetKeyUp is always false, unlike Unity, where
        /// GetKey stays true while a key is held and GetKeyUp marks its release.
        /// </summary>
        public static bool GetKey(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool anyKeyDown => down.Count > 0;
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Screen
    {
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        public static int width = 1920, height = 1080;
        public static int sleepTimeout;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal static void Load()
        {
            values.Clear();
            if (!File.Exists(Host.PrefsPath)) return;
            foreach (string line in File.ReadAllLines(Host.PrefsPath))
            {
                string[] p = line.Split('\t');
                if (p.Length != 3) continue;
                string key = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                values[key] = p[0] == "i" ? int.Parse(v) : p[0] == "f" ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : (object)v;
            }
        }

        public static void Save()
        {
            File.WriteAllLines(Host.PrefsPath, values.Select(kv =>
                (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(kv.Key) + "\t" +
                Uri.EscapeDataString(Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture))));
        }

        /// <summary>
        /// Every change is written to the file at once, unlike Unity, which writes on Save or when
        /// the application quits.
        /// </summary>
        static void Set(string key, object value) { values[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) { values.Remove(key); Save(); }
        public static void DeleteAll() { values.Clear(); Save(); }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        /// <summary>
        /// A name not in the list is added and given the next index, unlike Unity, which returns
        /// -1; the first new name gets 8, and GetMask also sets bits for such names.
        /// </summary>
        public static int NameToLayer(string name)
        {
            int i = names.IndexOf(name);
            if (i >= 0) return i;
            names.Add(name);
            return names.Count - 1;
        }
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Count ? names[layer] : "";
        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (m, n) => m | 1 << NameToLayer(n));
    }

    public struct NetworkPlayer
    {
        public string ipAddress => Host.WifiAddress;
    }

    public static class Network
    {
        public static NetworkPlayer player => new NetworkPlayer();
    }

    public class WWW
    {
        public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);
        public static string UnEscapeURL(string s) => System.Net.WebUtility.UrlDecode(s);
    }

    public sealed class AndroidJavaClass : IDisposable
    {
        readonly string className;
        public AndroidJavaClass(string className) { this.className = className; }
        public T GetStatic<T>(string fieldName)
        {
            if (className == "android.os.Build$VERSION" && fieldName == "SDK_INT") return (T)(object)Host.SdkLevel;
            throw new InvalidOperationException("The stand-in phone has no " + className + "." + fieldName);
        }
        public void Dispose() { }
    }

    public class GUIStyleState { public Color textColor = Color.black; }
    public class GUIStyle
    {
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        /// <summary>
        /// Copies only fontSize, unlike Unity's copy constructor, which copies the whole style, so
        /// normal.textColor goes back to black.
        /// </summary>
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; }
    }
    public class GUILayoutOption { }
    public static class GUILayout
    {
        /// <summary>What the labels drawn this frame say, for the host to read.</summary>
        public static readonly List<string> labels = new List<string>();
        public static void Label(string text, params GUILayoutOption[] options) => labels.Add(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => labels.Add(text);
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name => buildIndex >= 0 && buildIndex < Engine.scenes.Count ? Engine.scenes[buildIndex].name : null;
        public bool IsValid() => buildIndex >= 0;
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        // A restart of the game drops every handler the old run's scripts added.
        static SceneManager() { Host.OnReset += () => sceneLoaded = null; }
        public static int sceneCountInBuildSettings => Engine.scenes.Count;
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            int index = Engine.scenes.FindIndex(s => s.name == sceneName);
            if (index < 0) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings."); return; }
            Engine.pendingScene = index;
        }
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.scenes.Count) { Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex); return; }
            Engine.pendingScene = sceneBuildIndex;
        }

        internal static void RaiseLoaded() => sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg); }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class AnalyticsEvent
    {
        /// <summary>The events recorded; nothing is sent.</summary>
        public static readonly List<string> recorded = new List<string>();
        // A restart of the game starts with none recorded.
        static AnalyticsEvent() { Host.OnReset += recorded.Clear; }
        /// <summary>
        /// Records only the level index and ignores eventData.
        /// </summary>
        public static AnalyticsResult LevelComplete(int levelIndex, IDictionary<string, object> eventData = null)
        {
            recorded.Add("level_complete " + levelIndex);
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.PostProcessing
{
    public class PostProcessingModel { public bool enabled = true; }

    public class PostProcessingProfile : ScriptableObject
    {
        public PostProcessingModel bloom = new PostProcessingModel();
        public PostProcessingModel colorGrading = new PostProcessingModel();
        public PostProcessingModel grain = new PostProcessingModel();
    }
}
