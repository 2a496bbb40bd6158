// Stand-in for the EZ Camera Shake asset-store plugin: CameraShaker sums its live shake instances'
// smooth-noise offsets, scaled by magnitude and fade, into its transform's localPosition each frame.
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    public enum CameraShakeState { FadingIn, FadingOut, Sustained, Inactive }

    public class CameraShaker : MonoBehaviour
    {
        /// <summary>The last CameraShaker to wake (the scene's camera holds one).</summary>
        public static CameraShaker Instance;

        /// <summary>How far a unit of shake moves the transform on each axis.</summary>
        public Vector3 DefaultPosInfluence = new Vector3(0.15f, 0.15f, 0.15f);
        /// <summary>The localPosition the transform rests at: it is set to this plus the shake every frame.</summary>
        public Vector3 RestPositionOffset = Vector3.zero;

        readonly List<CameraShakeInstance> shakes = new List<CameraShakeInstance>();

        void Awake() { Instance = this; }

        /// <summary>A shake that fades in over fadeInTime, then out over fadeOutTime, and is removed.</summary>
        public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            var shake = new CameraShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime) { PositionInfluence = DefaultPosInfluence };
            shakes.Add(shake);
            return shake;
        }

        /// <summary>A shake that fades in over fadeInTime and holds until StartFadeOut.</summary>
        public CameraShakeInstance StartShake(float magnitude, float roughness, float fadeInTime)
        {
            var shake = new CameraShakeInstance(magnitude, roughness) { PositionInfluence = DefaultPosInfluence };
            shake.StartFadeIn(fadeInTime);
            shakes.Add(shake);
            return shake;
        }

        void Update()
        {
            Vector3 offset = Vector3.zero;
            foreach (CameraShakeInstance shake in shakes.ToArray())
            {
                offset += shake.UpdateShake(Time.deltaTime);
                if (shake.CurrentState == CameraShakeState.Inactive && shake.DeleteOnInactive) shakes.Remove(shake);
            }
            transform.localPosition = RestPositionOffset + offset;
        }
    }

    public class CameraShakeInstance
    {
        public float Magnitude, Roughness;
        /// <summary>Multiplies Magnitude (ShakeByDistance sets it from the distance).</summary>
        public float ScaleMagnitude = 1;
        public Vector3 PositionInfluence = new Vector3(0.15f, 0.15f, 0.15f);
        /// <summary>Whether the shaker drops the instance once it has faded out.</summary>
        public bool DeleteOnInactive;

        float fade, fadeInTime, fadeOutTime, tick;
        bool fadingIn, fadingOut, sustain;
        readonly Vector3 seed = new Vector3(Random.Range(-100f, 100f), Random.Range(-100f, 100f), Random.Range(-100f, 100f));

        /// <summary>A sustained shake, silent until StartFadeIn.</summary>
        public CameraShakeInstance(float magnitude, float roughness)
        {
            Magnitude = magnitude;
            Roughness = roughness;
            sustain = true;
        }

        /// <summary>A one-off shake: fades in, then out, then is deleted.</summary>
        public CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime) : this(magnitude, roughness)
        {
            sustain = false;
            DeleteOnInactive = true;
            this.fadeOutTime = fadeOutTime;
            FadeIn(fadeInTime);
        }

        public CameraShakeState CurrentState =>
            fadingIn ? CameraShakeState.FadingIn : fadingOut ? CameraShakeState.FadingOut : fade > 0 ? CameraShakeState.Sustained : CameraShakeState.Inactive;

        /// <summary>0 to 1: how far the shake has faded in.</summary>
        public float NormalizedFadeTime => fade;

        /// <summary>Fades in from the current strength over fadeInTime seconds (at once for 0) and holds.</summary>
        public void StartFadeIn(float fadeInTime)
        {
            sustain = true;
            FadeIn(fadeInTime);
        }

        void FadeIn(float time)
        {
            fadeInTime = time;
            fadingOut = false;
            fadingIn = time > 0 && fade < 1;
            if (!fadingIn) { fade = 1; if (!sustain) StartFadeOut(fadeOutTime); }
        }

        /// <summary>Fades out from the current strength over fadeOutTime seconds (at once for 0).</summary>
        public void StartFadeOut(float fadeOutTime)
        {
            sustain = false;
            this.fadeOutTime = fadeOutTime;
            fadingIn = false;
            fadingOut = fadeOutTime > 0 && fade > 0;
            if (!fadingOut) fade = 0;
        }

        internal Vector3 UpdateShake(float deltaTime)
        {
            if (fadingIn)
            {
                fade += deltaTime / fadeInTime;
                if (fade >= 1) { fade = 1; fadingIn = false; if (!sustain) StartFadeOut(fadeOutTime); }
            }
            else if (fadingOut)
            {
                fade -= deltaTime / fadeOutTime;
                if (fade <= 0) { fade = 0; fadingOut = false; }
            }
            tick += deltaTime * Roughness;
            Vector3 noise = new Vector3(Noise(seed.x + tick), Noise(seed.y + tick), Noise(seed.z + tick));
            return Vector3.Scale(noise, PositionInfluence) * (Magnitude * ScaleMagnitude * fade);
        }

        // Smooth value noise in [-0.5, 0.5]: hashed values at whole numbers, eased between them.
        static float Noise(float x)
        {
            int i = Mathf.FloorToInt(x);
            float f = x - i;
            return Mathf.Lerp(Lattice(i), Lattice(i + 1), f * f * (3 - 2 * f));
        }

        static float Lattice(int i)
        {
            uint h = (uint)i * 2654435761u;
            h ^= h >> 15; h *= 2246822519u; h ^= h >> 13;
            return (h & 0xFFFF) / 65535f - 0.5f;
        }
    }
}
