// Stand-in for the engine's audio, rendering, particle and camera components: the state a player
// would see or hear (playing or not, colours, sprites, line points), with no output device.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
    }

    public static class AudioListener
    {
        public static float volume = 1;
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop, mute, playOnAwake = true, ignoreListenerPause;
        [NonSerialized] bool playing;
        [NonSerialized] float startedAt;
        [NonSerialized] public readonly List<AudioClip> oneShots = new List<AudioClip>();

        internal override void EngineAwake() { if (playOnAwake && clip != null) Play(); }

        public bool isPlaying => playing && enabled && gameObject.activeInHierarchy && clip != null
            && (loop || (Time.unscaledTime - startedAt) * Mathf.Abs(pitch) < clip.length);
        public float time => isPlaying ? (Time.unscaledTime - startedAt) * Mathf.Abs(pitch) % clip.length : 0;

        public void Play()
        {
            if (!enabled || !gameObject.activeInHierarchy) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            playing = clip != null;
            startedAt = Time.unscaledTime;
        }
        public void Stop() => playing = false;
        /// <summary>
        /// Pause only clears playing, as Stop does, and a later Play starts again at time zero;
        /// Unity keeps the paused position, and UnPause resumes from there.
        /// </summary>
        public void Pause() => playing = false;
        public void PlayOneShot(AudioClip c, float volumeScale = 1) { if (c != null) oneShots.Add(c); }
    }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public Material material = new Material();
        /// <summary>
        /// Unity's isVisible is true only while some camera renders the renderer, while this stub
        /// gives true for any enabled renderer on an active object.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }

    public class LineRenderer : Renderer
    {
        /// <summary>
        /// Being NonSerialized, the points are not copied by Instantiate here, so a cloned line
        /// starts with two points at the origin; Unity's clone keeps every position of the
        /// original.
        /// </summary>
        [NonSerialized] Vector3[] points = new Vector3[2];
        public Color startColor = Color.white, endColor = Color.white;
        public float startWidth = 1, endWidth = 1, widthMultiplier = 1;
        public bool useWorldSpace = true;
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public class TrailRenderer : Renderer
    {
        public Color startColor = Color.white, endColor = Color.white;
        public float time = 5;
        public bool emitting = true;
        public void Clear() { }
    }

    public class ParticleSystem : Component
    {
        public bool playOnAwake = true, loop = true;
        public float duration = 5;
        [NonSerialized] bool playing;
        [NonSerialized] public int clearedCount;
        internal bool emissionEnabled = true;
        internal MinMaxGradient startColorValue = new MinMaxGradient(Color.white);
        internal MinMaxGradient trailColorValue = new MinMaxGradient(Color.white);

        internal override void EngineAwake() { if (playOnAwake) Play(); }

        public bool isPlaying => playing && gameObject.activeInHierarchy;
        public bool isStopped => !playing;
        public bool isEmitting => isPlaying && emissionEnabled;
        /// <summary>
        /// The call without an argument affects only this system here, while in Unity withChildren
        /// defaults to true, so Play() and Stop() also reach the child systems.
        /// </summary>
        public void Play() => playing = true;
        public void Play(bool withChildren) { Play(); if (withChildren) foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) ps.playing = true; }
        public void Stop() => playing = false;
        public void Stop(bool withChildren) { Stop(); if (withChildren) foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) ps.playing = false; }
        public void Clear() => clearedCount++;
        public void Clear(bool withChildren) => Clear();
        public void Emit(int count) { }

        [Obsolete] public bool enableEmission { get => emissionEnabled; set => emissionEnabled = value; }
        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);
        public TrailModule trails => new TrailModule(this);

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
        }
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get => ps.startColorValue; set => ps.startColorValue = value; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
        }
        public struct TrailModule
        {
            readonly ParticleSystem ps;
            internal TrailModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient colorOverLifetime { get => ps.trailColorValue; set => ps.trailColorValue = value; }
        }
        [Serializable]
        public struct MinMaxGradient
        {
            public Color colorMin, colorMax, color;
            public MinMaxGradient(Color color) { this.color = colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; color = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public bool orthographic = true;
        public Color backgroundColor = Color.black;
        public static Camera main
        {
            // The camera's enabled flag is not checked here; Unity's Camera.main only returns an
            // enabled camera tagged MainCamera.
            get { GameObject go = GameObject.FindWithTag("MainCamera"); return go != null ? go.GetComponent<Camera>() : null; }
        }
    }
}
