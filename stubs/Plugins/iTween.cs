// Stand-in for the iTween asset-store plugin (global namespace): each tween is an iTween component
// on its target GameObject, driven by its own Update over scaled time (Time.deltaTime) with delay,
// ease and loop type, and removed when it ends or on Stop.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
        easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
        easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
        easeInCirc, easeOutCirc, easeInOutCirc, linear, spring,
        easeInBounce, easeOutBounce, easeInOutBounce, easeInBack, easeOutBack, easeInOutBack,
        easeInElastic, easeOutElastic, easeInOutElastic, punch
    }

    public enum LoopType { none, loop, pingPong }

    enum Kind { Move, Scale, Rotate, Audio, PunchScale, ShakePosition, ShakeScale }

    // Private state is not copied by Instantiate: a copied component has ready false and removes itself.
    bool ready, begun, isLocal;
    Kind kind;
    Hashtable args;
    float time, delay, clock;
    EaseType ease;
    LoopType loop;
    AudioSource source;
    // Move/Scale/Rotate/Audio: the two ends (Audio: x pitch, y volume). Punch/Shake: to is the
    // amount, rest the value at the start and applied the offset added so far.
    Vector3 from, to, rest, applied;

    /// <summary>Pairs of key and value, as the tween methods take them. Keys are read ignoring case.</summary>
    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0) Debug.LogError("iTween.Hash needs an even number of arguments.");
        var hash = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    /// <summary>Readies an object for its first tween; nothing needs readying here.</summary>
    public static void Init(GameObject target) { }

    // Keys: position (world, local with islocal), x/y/z, time, delay, easetype, looptype.
    public static void MoveTo(GameObject target, Hashtable args) => Add(target, args, Kind.Move, false);
    public static void MoveFrom(GameObject target, Hashtable args) => Add(target, args, Kind.Move, true);
    // Keys: scale (localScale), x/y/z, time, delay, easetype, looptype.
    public static void ScaleTo(GameObject target, Hashtable args) => Add(target, args, Kind.Scale, false);
    public static void ScaleFrom(GameObject target, Hashtable args) => Add(target, args, Kind.Scale, true);
    // Keys: rotation (euler angles, world, local with islocal), x/y/z, time, delay, easetype, looptype.
    public static void RotateFrom(GameObject target, Hashtable args) => Add(target, args, Kind.Rotate, true);
    // Keys: audiosource (else the target's AudioSource), pitch, volume, time, delay, easetype, looptype.
    public static void AudioFrom(GameObject target, Hashtable args) => Add(target, args, Kind.Audio, true);
    // Keys: x/y/z (the punch's size added to localScale), time, delay, looptype. The ease is the punch's own.
    public static void PunchScale(GameObject target, Hashtable args) => Add(target, args, Kind.PunchScale, false);
    public static void ShakePosition(GameObject target, Vector3 amount, float time) => Add(target, Hash("amount", amount, "time", time), Kind.ShakePosition, false);
    public static void ShakeScale(GameObject target, Vector3 amount, float time) => Add(target, Hash("amount", amount, "time", time), Kind.ShakeScale, false);

    /// <summary>The tweens on the target (not its children).</summary>
    public static int Count(GameObject target) => Array.FindAll(target.GetComponents<iTween>(), t => t.ready).Length;

    public static void Stop(GameObject target) => Stop(target, false);
    /// <summary>Ends the target's tweens where they are (with includechildren, its children's too).</summary>
    public static void Stop(GameObject target, bool includechildren)
    {
        foreach (iTween tween in includechildren ? target.GetComponentsInChildren<iTween>(true) : target.GetComponents<iTween>())
            DestroyImmediate(tween);
    }

    static void Add(GameObject target, Hashtable hash, Kind kind, bool isFrom)
    {
        var args = new Hashtable(hash ?? new Hashtable(), StringComparer.OrdinalIgnoreCase);
        iTween tween = target.AddComponent<iTween>();
        tween.ready = true;
        tween.kind = kind;
        tween.args = args;
        tween.time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1;
        tween.delay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0;
        tween.ease = args["easetype"] is string e ? (EaseType)Enum.Parse(typeof(EaseType), e, true) : args["easetype"] is EaseType et ? et : EaseType.easeOutExpo;
        tween.loop = args["looptype"] is string l ? (LoopType)Enum.Parse(typeof(LoopType), l, true) : args["looptype"] is LoopType lt ? lt : LoopType.none;
        tween.isLocal = args["islocal"] is bool b && b;
        if (kind == Kind.Audio) tween.source = args["audiosource"] as AudioSource ?? target.GetComponent<AudioSource>();
        if (!isFrom) return;
        // A From tween jumps to the given value now and animates back to the current one.
        tween.to = tween.Get();
        tween.from = tween.Target(tween.to);
        tween.Set(tween.from);
        tween.begun = true;
    }

    // Called when the delay has passed: a To tween starts from the value the target has then.
    void Begin()
    {
        if (kind >= Kind.PunchScale) { to = Vec("amount", Vector3.zero); rest = Get(); return; }
        from = Get();
        to = Target(from);
    }

    Vector3 Target(Vector3 current)
    {
        switch (kind)
        {
            case Kind.Move: return Vec("position", current);
            case Kind.Scale: return Vec("scale", current);
            case Kind.Rotate:
                // Each angle turns the short way round.
                Vector3 r = Vec("rotation", current);
                return current + new Vector3(Mathf.DeltaAngle(current.x, r.x), Mathf.DeltaAngle(current.y, r.y), Mathf.DeltaAngle(current.z, r.z));
            default:
                return new Vector3(args.Contains("pitch") ? Convert.ToSingle(args["pitch"]) : current.x, args.Contains("volume") ? Convert.ToSingle(args["volume"]) : current.y, 0);
        }
    }

    // The value under key (a Vector3 or Vector2) else v, then any x/y/z keys over it.
    Vector3 Vec(string key, Vector3 v)
    {
        if (args[key] is Vector3 v3) v = v3;
        else if (args[key] is Vector2 v2) v = v2;
        if (args.Contains("x")) v.x = Convert.ToSingle(args["x"]);
        if (args.Contains("y")) v.y = Convert.ToSingle(args["y"]);
        if (args.Contains("z")) v.z = Convert.ToSingle(args["z"]);
        return v;
    }

    Vector3 Get()
    {
        switch (kind)
        {
            case Kind.Move: case Kind.ShakePosition: return isLocal ? transform.localPosition : transform.position;
            case Kind.Scale: case Kind.PunchScale: case Kind.ShakeScale: return transform.localScale;
            case Kind.Rotate: return isLocal ? transform.localEulerAngles : transform.eulerAngles;
            default: return source == null ? Vector3.zero : new Vector3(source.pitch, source.volume, 0);
        }
    }

    void Set(Vector3 v)
    {
        switch (kind)
        {
            case Kind.Move: case Kind.ShakePosition: if (isLocal) transform.localPosition = v; else transform.position = v; break;
            case Kind.Scale: case Kind.PunchScale: case Kind.ShakeScale: transform.localScale = v; break;
            case Kind.Rotate: if (isLocal) transform.localEulerAngles = v; else transform.eulerAngles = v; break;
            default: if (source != null) { source.pitch = v.x; source.volume = v.y; } break;
        }
    }

    // Punch and shake add an offset to the value, so overlapping tweens add up. At the end the value
    // is set back exactly to where it started, or, if something else changed it meanwhile, has just
    // this tween's offset taken away.
    void Offset(Vector3 offset, bool end)
    {
        Vector3 now = Get();
        if (end) Set((now - rest - applied).sqrMagnitude < 1e-6f ? rest : now - applied);
        else Set(now - applied + offset);
        applied = offset;
    }

    void Update()
    {
        if (!ready || (kind == Kind.Audio && source == null)) { DestroyImmediate(this); return; }
        clock += Time.deltaTime;
        if (clock < delay) return;
        if (!begun) { begun = true; Begin(); }
        float p = time > 0 ? (clock - delay) / time : 1;
        bool done = p >= 1 && (loop == LoopType.none || time <= 0);
        if (done) p = 1;
        else if (loop == LoopType.loop) p = Mathf.Repeat(p, 1);
        else if (loop == LoopType.pingPong) p = Mathf.PingPong(p, 1);

        if (done && kind >= Kind.PunchScale) Offset(Vector3.zero, true);
        else if (kind == Kind.PunchScale) Offset(to * Punch(p), false);
        else if (kind >= Kind.ShakePosition)
        {
            // A random offset within the amount, shrinking to nothing over the time.
            Vector3 a = to * (1 - p);
            Offset(new Vector3(UnityEngine.Random.Range(-a.x, a.x), UnityEngine.Random.Range(-a.y, a.y), UnityEngine.Random.Range(-a.z, a.z)), false);
        }
        else Set(done ? to : Vector3.LerpUnclamped(from, to, Ease(ease, p)));

        if (done) DestroyImmediate(this);
    }

    // A jolt out to about the full amount that wobbles back and dies away to exactly 0 at t = 1.
    static float Punch(float t) => t >= 1 ? 0 : Mathf.Sin(t * Mathf.PI * 6) * (1 - t) * (1 - t);

    static float Ease(EaseType type, float t)
    {
        if (type == EaseType.linear) return t;
        if (type == EaseType.spring) return 1 - Mathf.Cos(t * Mathf.PI * 4.5f) * Mathf.Pow(1 - t, 2.2f);
        if (type == EaseType.punch) return Punch(t);
        // The rest are easeIn, easeOut and easeInOut of a curve: out mirrors in, inOut joins both halves.
        string name = type.ToString();
        bool inOut = name.StartsWith("easeInOut"), isOut = name.StartsWith("easeOut");
        Func<float, float> curve = EaseIn(name.Substring(inOut ? 9 : isOut ? 7 : 6));
        if (inOut) return t < 0.5f ? curve(2 * t) / 2 : 1 - curve(2 - 2 * t) / 2;
        return isOut ? 1 - curve(1 - t) : curve(t);
    }

    static Func<float, float> EaseIn(string curve)
    {
        switch (curve)
        {
            case "Quad": return t => t * t;
            case "Cubic": return t => t * t * t;
            case "Quart": return t => t * t * t * t;
            case "Quint": return t => t * t * t * t * t;
            case "Sine": return t => 1 - Mathf.Cos(t * Mathf.PI / 2);
            case "Expo": return t => t <= 0 ? 0 : Mathf.Pow(2, 10 * (t - 1));
            case "Circ": return t => 1 - Mathf.Sqrt(Mathf.Max(0, 1 - t * t));
            case "Back": return t => t * t * (2.70158f * t - 1.70158f);
            case "Elastic": return t => t <= 0 || t >= 1 ? t : -Mathf.Pow(2, 10 * (t - 1)) * Mathf.Sin((t - 1.075f) * 2 * Mathf.PI / 0.3f);
            default: return t => 1 - BounceOut(1 - t);
        }
    }

    static float BounceOut(float t)
    {
        if (t < 1 / 2.75f) return 7.5625f * t * t;
        if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }
}
