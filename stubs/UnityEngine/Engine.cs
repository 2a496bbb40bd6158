// Stand-in for the engine's player loop: object lifecycle messages, the frame loop, Time,
// coroutines, delayed destroys, scene loading through the host's build list, and Host, the
// stand-in's own API for the program that plays the engine's part (tests, the example).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>What the host (the example or a test) drives: frames, scenes, prefabs, the phone's settings.</summary>
    public static class Host
    {
        /// <summary>The stand-in phone's Android SDK level (AndroidJavaClass "android.os.Build$VERSION".SDK_INT).</summary>
        public static int SdkLevel = 28;
        /// <summary>The stand-in phone's Wi-Fi address, "0.0.0.0" when it has none. Only ever a string: nothing calls it.</summary>
        public static string WifiAddress = "127.0.0.1";
        /// <summary>The file PlayerPrefs lives in; it survives Reset, as prefs survive a restart of the game.</summary>
        public static string PrefsPath = Environment.GetEnvironmentVariable("STANDIN_PREFS") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "standin-playerprefs.txt");
        /// <summary>Everything logged through Debug, and every exception a message or coroutine threw.</summary>
        public static readonly List<string> Logs = new List<string>();
        public static readonly List<Exception> Errors = new List<Exception>();
        /// <summary>The URLs Application.OpenURL was asked to open.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        internal static event Action OnReset;

        /// <summary>Registers a scene of the build list: its index is the order of registration.</summary>
        public static void AddScene(string name, Action build) => Engine.scenes.Add((name, build));

        /// <summary>A restart of the game: every object, scene, timer and key goes; PlayerPrefs are read again from their file.</summary>
        public static void Reset()
        {
            Engine.Reset();
            Logs.Clear(); Errors.Clear(); OpenedUrls.Clear();
            OnReset?.Invoke();
        }

        /// <summary>Loads a scene at once, as the player does at start-up.</summary>
        public static void Start(int buildIndex = 0) { SceneManagement.SceneManager.LoadScene(buildIndex); Engine.ProcessSceneLoad(); }

        public static void Frames(int count) { for (int i = 0; i < count; i++) Engine.Frame(); }
        /// <summary>Runs frames until this many seconds of unscaled time have passed.</summary>
        public static void Seconds(float seconds)
        {
            float end = Time.unscaledTime + seconds - 1e-4f;
            while (Time.unscaledTime < end) Engine.Frame();
        }
        /// <summary>Runs frames until the condition holds; false when it still fails after maxSeconds.</summary>
        public static bool Until(Func<bool> condition, float maxSeconds = 30)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition()) { if (Time.unscaledTime >= end) return false; Engine.Frame(); }
            return true;
        }

        /// <summary>Makes objects the way a scene's loader does: Awake and OnEnable run when the code returns.</summary>
        public static T Build<T>(Func<T> build) { Engine.BeginDefer(); try { return build(); } finally { Engine.EndDefer(); } }
        public static void Build(Action build) => Build(() => { build(); return 0; });

        /// <summary>Makes a prefab: kept out of the scene, it gets no messages and Find does not see it.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            Engine.BeginDefer();
            GameObject go;
            try { go = build(); Engine.SetPrefab(go, true); }
            finally { Engine.EndDefer(); }
            return go;
        }

        /// <summary>Presses a key for the next frame (Input.GetKeyDown).</summary>
        public static void PressKey(KeyCode key) => Input.pressed.Add(key);

        /// <summary>Runs the audio thread's step: OnAudioFilterRead on every live behaviour that has it.</summary>
        public static void AudioStep(float[] data, int channels)
        {
            foreach (MonoBehaviour mb in Engine.Live()) Engine.Send(mb, "OnAudioFilterRead", data, channels);
        }
    }

    public static class Time
    {
        internal static float frameDelta, frameTime, fixedTimeValue, unscaled;
        internal static bool inFixed;
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;
        public static float time => inFixed ? fixedTimeValue : frameTime;
        public static float deltaTime => inFixed ? fixedDeltaTime : frameDelta;
        public static float fixedTime => fixedTimeValue;
        /// <summary>
        /// Every frame advances by the fixed step chosen in Engine.Frame, so a frame at the default
        /// 60 gives 1/60 of a second here, whatever wall-clock time the frame took.
        /// </summary>
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime => unscaled;
        /// <summary>
        /// This is the sum of the frame steps, not wall-clock time as in Unity, so a slow frame
        /// here still adds only 1/60 of a second.
        /// </summary>
        public static float realtimeSinceStartup => unscaled;
        public static float timeSinceLevelLoad => frameTime - Engine.levelLoadTime;
        /// <summary>
        /// No smoothing is done here: the value always equals the current frame's deltaTime.
        /// </summary>
        public static float smoothDeltaTime => frameDelta;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForSecondsRealtime : YieldInstruction { internal float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitUntil : YieldInstruction { internal Func<bool> predicate; public WaitUntil(Func<bool> predicate) { this.predicate = predicate; } }
    public sealed class WaitWhile : YieldInstruction { internal Func<bool> predicate; public WaitWhile(Func<bool> predicate) { this.predicate = predicate; } }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitFor;
        float resumeAt;
        int lastFrame = -1;
        Action onDone;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

        internal void Stop()
        {
            if (done) return;
            done = true;
            owner.coroutines.Remove(this);
            onDone?.Invoke();
        }

        internal bool Ready()
        {
            if (done || lastFrame == Time.frameCount) return false;
            switch (waitFor)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case WaitForSecondsRealtime _: return Time.unscaledTime >= resumeAt;
                case WaitUntil w: return w.predicate();
                case WaitWhile w: return !w.predicate();
                case Coroutine _: return false;
                case WaitForEndOfFrame _: return false;
                // WaitForFixedUpdate also falls to this default, so the coroutine resumes in the
                // next frame's coroutine pass after Update, not just after the next FixedUpdate as
                // in Unity.
                default: return true;
            }
        }
        internal bool WaitsForEndOfFrame => !done && waitFor is WaitForEndOfFrame;

        internal void Step()
        {
            lastFrame = Time.frameCount;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Engine.Report(e); Stop(); return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitFor = y;
                if (y is WaitForSeconds s) resumeAt = Time.time + s.seconds;
                else if (y is WaitForSecondsRealtime r) resumeAt = Time.unscaledTime + r.seconds;
                else if (y is Coroutine child)
                {
                    if (child.done) continue;
                    child.onDone += () => { if (!done && waitFor == child) Step(); };
                }
                return;
            }
        }
    }

    internal static class Engine
    {
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        static readonly List<(MonoBehaviour mb, string method, float due, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<GameObject> deferred = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int deferDepth;
        static float fixedAccumulator;
        internal static int activeScene = -1, pendingScene = -1;
        internal static float levelLoadTime;
        internal static Action<float> physicsStep;

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); destroyQueue.Clear(); invokes.Clear(); deferred.Clear(); scenes.Clear();
            deferDepth = 0; fixedAccumulator = 0; activeScene = -1; pendingScene = -1; levelLoadTime = 0;
            Time.frameDelta = Time.frameTime = Time.fixedTimeValue = Time.unscaled = 0; Time.unscaledDeltaTime = 0; Time.frameCount = 0;
            Time.timeScale = 1; Time.fixedDeltaTime = 0.02f; Time.inFixed = false;
            Application.targetFrameRate = -1;
            Input.pressed.Clear(); Input.down.Clear();
            // The random generator restarts from seed 0 on every reset, so each run repeats the
            // same sequence, while Unity seeds it differently at each start-up.
            Random.InitState(0);
            PlayerPrefs.Load();
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Host.Errors.Add(e);
            Debug.LogException(e);
        }

        // ---- objects and their lifecycle ----

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (deferDepth > 0) deferred.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            RefreshComponent(c);
        }

        internal static void BeginDefer() => deferDepth++;
        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            while (deferred.Count > 0)
            {
                GameObject[] batch = deferred.ToArray();
                deferred.Clear();
                foreach (GameObject go in batch) Refresh(go);
            }
        }

        internal static void SetPrefab(GameObject root, bool isPrefab)
        {
            foreach (GameObject go in root.SelfAndDescendants(true)) { go.isPrefab = isPrefab; if (isPrefab) deferred.Remove(go); }
        }

        internal static bool IsLive(Behaviour b) => !b.destroyed && b.gameObject != null && !b.gameObject.isPrefab && b.enabled && b.gameObject.activeInHierarchy && (!(b is MonoBehaviour m) || m.awoken);

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed && !g.isPrefab && g.activeInHierarchy).ToArray();
        internal static IEnumerable<MonoBehaviour> Live() => behaviours.Where(IsLive).ToArray();

        internal static IEnumerable<Object> FindAll(Type type)
        {
            if (type == typeof(GameObject)) return LiveObjects();
            return LiveObjects().SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        internal static void Refresh(GameObject go)
        {
            if (go == null || go.isPrefab) return;
            if (deferDepth > 0) { if (!deferred.Contains(go)) deferred.Add(go); return; }
            foreach (GameObject g in go.SelfAndDescendants(true).ToArray())
                foreach (Component c in g.components.ToArray()) UpdateState(c);
        }

        internal static void RefreshComponent(Component c)
        {
            if (deferDepth > 0) { Refresh(c.gameObject); return; }
            UpdateState(c);
        }

        static void UpdateState(Component c)
        {
            GameObject go = c.gameObject;
            if (c.destroyed || go == null || go.destroyed || go.isPrefab) return;
            bool active = go.activeInHierarchy;
            if (!(c is MonoBehaviour mb))
            {
                bool live = active && (!(c is Behaviour b) || b.enabled);
                if (live && !c.engineAwoken) { c.engineAwoken = true; c.EngineAwake(); }
                else if (!live && c is Behaviour) c.engineAwoken = false;
                return;
            }
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
                if (mb.destroyed || !go.activeInHierarchy) return;
            }
            bool enable = active && mb.enabled && mb.awoken;
            if (enable && !mb.onEnabled) { mb.onEnabled = true; Send(mb, "OnEnable"); }
            else if (!enable && mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
            if (!active) mb.StopAllCoroutines();
        }

        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
            return methods[(type, name)] = m;
        }

        /// <summary>Sends a message by name, as the engine does; returns whether the behaviour had it.</summary>
        internal static bool Send(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = Method(mb.GetType(), name);
            if (m == null) return false;
            int n = m.GetParameters().Length;
            object[] pass = n == 0 ? null : args.Take(n).Concat(Enumerable.Repeat<object>(null, Math.Max(0, n - args.Length))).ToArray();
            try
            {
                if (m.Invoke(mb, pass) is IEnumerator routine && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (Exception e) { Report(e); }
            return true;
        }

        internal static void ScheduleDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                GameObject[] all = go.SelfAndDescendants(true).ToArray();
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken) { Send(mb, "OnDestroy"); mb.StopAllCoroutines(); }
                if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                if (c is MonoBehaviour mb)
                {
                    if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
                    if (mb.awoken) Send(mb, "OnDestroy");
                    mb.StopAllCoroutines();
                    behaviours.Remove(mb);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        internal static void ScheduleInvoke(MonoBehaviour mb, string method, float time, float repeat) => invokes.Add((mb, method, Time.time + time, repeat));
        internal static void CancelInvoke(MonoBehaviour mb, string method) => invokes.RemoveAll(i => i.mb == mb && (method == null || i.method == method));

        // ---- the frame ----

        internal static void Frame()
        {
            // Frame length comes from targetFrameRate, or 60 when that is zero or below, and never
            // from a clock; for example, targetFrameRate 30 gives step 0.0333 and two 0.02
            // FixedUpdates in some frames and one in others.
            float step = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            Time.frameCount++;
            Time.unscaledDeltaTime = step;
            Time.unscaled += step;
            Time.frameDelta = Mathf.Min(step, Time.maximumDeltaTime) * Time.timeScale;
            Time.frameTime += Time.frameDelta;
            Input.down.Clear(); Input.down.UnionWith(Input.pressed); Input.pressed.Clear();

            foreach (MonoBehaviour mb in Live())
                if (!mb.started && IsLive(mb)) { mb.started = true; Send(mb, "Start"); }

            fixedAccumulator += Time.frameDelta;
            while (Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixed = true;
                Time.fixedTimeValue += Time.fixedDeltaTime;
                try
                {
                    foreach (MonoBehaviour mb in Live()) if (mb.started && IsLive(mb)) Send(mb, "FixedUpdate");
                    physicsStep?.Invoke(Time.fixedDeltaTime);
                }
                finally { Time.inFixed = false; }
            }

            foreach (MonoBehaviour mb in Live()) if (mb.started && IsLive(mb)) Send(mb, "Update");

            foreach (var inv in invokes.ToArray())
            {
                if (Time.time < inv.due || !invokes.Contains(inv)) continue;
                invokes.Remove(inv);
                if (inv.mb == null) continue;
                if (inv.repeat > 0) invokes.Add((inv.mb, inv.method, inv.due + inv.repeat, inv.repeat));
                Send(inv.mb, inv.method);
            }

            foreach (Coroutine co in behaviours.SelectMany(b => b.coroutines).ToArray()) if (co.Ready()) co.Step();

            foreach (MonoBehaviour mb in Live()) if (mb.started && IsLive(mb)) Send(mb, "LateUpdate");

            GUILayout.labels.Clear();
            foreach (MonoBehaviour mb in Live()) if (mb.started && IsLive(mb)) Send(mb, "OnGUI");

            foreach (Coroutine co in behaviours.SelectMany(b => b.coroutines).ToArray()) if (co.WaitsForEndOfFrame) co.Step();

            foreach (var d in destroyQueue.ToArray())
                if (Time.frameTime >= d.due - 1e-5f) { destroyQueue.Remove(d); if (!d.obj.destroyed) DestroyNow(d.obj); }

            ProcessSceneLoad();
        }

        internal static void ProcessSceneLoad()
        {
            if (pendingScene < 0) return;
            int index = pendingScene;
            pendingScene = -1;
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && !go.isPrefab && go.transform.parent == null && !go.keptOnLoad) DestroyNow(go);
            activeScene = index;
            levelLoadTime = Time.frameTime;
            Host.Build(scenes[index].build);
            SceneManagement.SceneManager.RaiseLoaded();
            foreach (MonoBehaviour mb in Live()) Send(mb, "OnLevelWasLoaded", index);
        }
    }
}
