// Stand-in for iTween (the global class iTween): the tween calls and Hash keys the game's scripts
// use, played for real over game time (UnityEngine.Time.deltaTime). Each call puts an iTween
// component on the object. After its "delay" it eases the position, scale or rotation (or, for
// ValueTo, a number) to its goal in "time" seconds, or at "speed" units a second: once, over and
// over ("loop") or there and back ("pingPong"). A ValueTo hands its number to "onupdate" each
// frame; "oncomplete" is sent at the end of each run. Both go by SendMessage to the object given
// as "<callback>target", else to the tweened object. Keys are read in any case; int and double
// values count as float. Stop and StopByName end tweens without their callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    // easeInQuad stays first: an unset serialized field reads it.
    public enum EaseType { easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, linear, spring, easeInOutBack, easeOutElastic }

    public enum LoopType { none, loop, pingPong }

    /// <summary>True while the tween plays: not while it waits out its delay, nor once it has ended.</summary>
    public bool isRunning;

    // Null once the tween has ended. An Instantiate'd copy of the object gets this component with the
    // original's tween (it is not copied), so the copy drops it (see Live).
    Tween tween;

    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
        {
            Debug.LogError("iTween.Hash: keys and values must come in pairs");
            return null;
        }
        var hash = new Hashtable();
        for (int i = 0; i < args.Length; i += 2) hash.Add(args[i], args[i + 1]);
        return hash;
    }

    /// <summary>Nothing to prepare here: a tween is ready at its first call.</summary>
    public static void Init(GameObject target) { }

    /// <summary>To "position", or along "path" (Transforms or points; from where the object is unless "movetopath" is false).</summary>
    public static void MoveTo(GameObject target, Hashtable args) { Play(target, "move to", args); }

    /// <summary>By "amount", or by "x", "y", "z".</summary>
    public static void MoveAdd(GameObject target, Hashtable args) { Play(target, "move add", args); }

    public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }

    public static void ScaleTo(GameObject target, Hashtable args) { Play(target, "scale to", args); }

    /// <summary>The object jumps to "scale" and goes back to the size it had.</summary>
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        Hashtable a = Clean(args);
        Vector3 size = target.transform.localScale;
        target.transform.localScale = (Vector3)a["scale"];
        a["scale"] = size;
        Play(target, "scale to", a);
    }

    public static void ScaleAdd(GameObject target, Hashtable args) { Play(target, "scale add", args); }

    /// <summary>To the world rotation given in degrees, the shorter way round.</summary>
    public static void RotateTo(GameObject target, Vector3 rotation, float time) { Play(target, "rotate to", Hash("rotation", rotation, "time", time)); }

    public static void RotateAdd(GameObject target, Hashtable args) { Play(target, "rotate add", args); }

    public static void PunchScale(GameObject target, Vector3 amount, float time) { PunchScale(target, Hash("amount", amount, "time", time)); }

    /// <summary>A shake of the size by up to "amount" that dies away to the size it had.</summary>
    public static void PunchScale(GameObject target, Hashtable args) { Play(target, "punch scale", args); }

    public static void PunchRotation(GameObject target, Hashtable args) { Play(target, "punch rotation", args); }

    /// <summary>A number from "from" to "to" (linear unless "easetype" says otherwise), sent to "onupdate" as a float.</summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        Hashtable a = Clean(args);
        if (!(a["from"] is float && a["to"] is float) || !(a["onupdate"] is string))
        {
            Debug.LogError("iTween.ValueTo: give numbers as \"from\" and \"to\" and a method name as \"onupdate\"");
            return;
        }
        if (!a.ContainsKey("easetype")) a["easetype"] = EaseType.linear;
        Play(target, "value", a);
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween c in target.GetComponents<iTween>()) c.End();
    }

    public static void StopByName(GameObject target, string name)
    {
        foreach (iTween c in target.GetComponents<iTween>())
            if (c.tween != null && c.tween.name == name) c.End();
    }

    public static void StopByName(GameObject target, string name, bool includechildren)
    {
        StopByName(target, name);
        for (int i = 0; includechildren && i < target.transform.childCount; i++)
            StopByName(target.transform.GetChild(i).gameObject, name, true);
    }

    static void Play(GameObject target, string what, Hashtable args)
    {
        iTween c = target.AddComponent<iTween>();
        c.tween = new Tween(c, what, Clean(args));
    }

    // Keys in lower case, ints and doubles as floats.
    static Hashtable Clean(Hashtable args)
    {
        var clean = new Hashtable();
        foreach (DictionaryEntry e in args)
            clean[e.Key.ToString().ToLowerInvariant()] = e.Value is int i ? (float)i : e.Value is double d ? (float)d : e.Value;
        return clean;
    }

    void Start()
    {
        if (Live()) tween.Begin();
    }

    void Update()
    {
        if (Live()) tween.Frame();
    }

    bool Live()
    {
        if (tween != null && tween.owner != this) End();
        return tween != null;
    }

    void End()
    {
        tween = null;
        isRunning = false;
        Destroy(this);
    }

    sealed class Tween
    {
        public readonly iTween owner;
        public readonly string name;
        readonly string what;           // "move to", "scale add", "punch rotation", "value", ...
        readonly Hashtable args;
        readonly float delay;
        readonly EaseType? ease;        // none given: fast at first, slowing to the end
        readonly LoopType loop;
        readonly bool local;
        float time, wait, part;         // part: the share of the time gone (shown, then moved on, each frame)
        bool ready, back;               // back: a ping-pong on its way back
        Vector3 from, to, shown;        // shown: the offset a relative tween has applied so far
        Vector3[] path;                 // a move along points, in straight legs...
        float[] along;                  // ...each point this far along it

        public Tween(iTween owner, string what, Hashtable args)
        {
            this.owner = owner;
            this.what = what;
            this.args = args;
            name = args["name"] as string;
            time = args["time"] is float t ? t : 1f;
            delay = args["delay"] is float d ? d : 0f;
            ease = args["easetype"] as EaseType?;
            loop = args["looptype"] as LoopType? ?? LoopType.none;
            local = args["islocal"] is true;
        }

        Transform transform => owner.transform;

        public void Begin()
        {
            if (delay > 0) wait = delay;
            else Go();
        }

        public void Frame()
        {
            if (wait > 0)
            {
                wait -= Time.deltaTime;
                if (wait <= 0) Go();
                return;
            }
            if (!owner.isRunning) return;
            if (part < 1)
            {
                Show(back ? 1 - part : part);
                part += time > 0 ? Time.deltaTime / time : 1;
                return;
            }
            owner.isRunning = false;
            Show(back ? 0 : 1);
            if (loop == LoopType.none) owner.End();
            else
            {
                if (loop == LoopType.loop) Show(0);
                else back = !back;
                part = 0;
                Begin();
            }
            Send("oncomplete", null);
        }

        void Go()
        {
            if (!ready && !Ready()) return;
            ready = true;
            owner.isRunning = true;
        }

        // At the first start: a new goal for a running tween of the same kind on the object (not a
        // value) replaces it, while the very same tween again is dropped. Then start and goal are read.
        bool Ready()
        {
            foreach (iTween other in owner.GetComponents<iTween>())
            {
                if (what == "value" || other == owner || !other.isRunning || other.tween?.owner != other || other.tween.what != what) continue;
                if (!Same(other.tween.args, args))
                {
                    other.End();
                    break;
                }
                owner.End();
                return false;
            }
            switch (what)
            {
                case "move to":
                    from = local ? transform.localPosition : transform.position;
                    to = args["path"] == null ? (Vector3)args["position"] : from;
                    break;
                case "scale to": from = transform.localScale; to = (Vector3)args["scale"]; break;
                case "scale add": from = transform.localScale; to = from + Offset(); break;
                case "punch scale": from = transform.localScale; to = Offset(); break;
                case "rotate to":
                    from = transform.rotation.eulerAngles;
                    Vector3 r = (Vector3)args["rotation"];
                    to = from + new Vector3(Turn(from.x, r.x), Turn(from.y, r.y), Turn(from.z, r.z));
                    break;
                case "value": from.x = (float)args["from"]; to.x = (float)args["to"]; break;
                default: to = Offset(); break;
            }
            float length = Vector3.Distance(from, to);
            if (args["path"] != null) length = Path();
            if (args["speed"] is float speed) time = length / speed;
            return true;
        }

        Vector3 Offset()
        {
            if (args["amount"] is Vector3 amount) return amount;
            return new Vector3(args["x"] as float? ?? 0, args["y"] as float? ?? 0, args["z"] as float? ?? 0);
        }

        static float Turn(float from, float to)
        {
            float d = (to - from) % 360;
            return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
        }

        static bool Same(Hashtable a, Hashtable b)
        {
            if (a.Count != b.Count) return false;
            foreach (DictionaryEntry e in a)
                if (!Equals(e.Value, b[e.Key])) return false;
            return true;
        }

        float Path()
        {
            var points = new List<Vector3>();
            if (args["path"] is Transform[] marks) foreach (Transform m in marks) points.Add(m.position);
            else points.AddRange((Vector3[])args["path"]);
            if (!(args["movetopath"] is false) && points[0] != from) points.Insert(0, from);
            path = points.ToArray();
            along = new float[path.Length];
            for (int i = 1; i < path.Length; i++) along[i] = along[i - 1] + Vector3.Distance(path[i - 1], path[i]);
            return along[^1];
        }

        Vector3 OnPath(float e)
        {
            float d = Mathf.Clamp01(e) * along[^1];
            int i = 1;
            while (i < path.Length - 1 && along[i] < d) i++;
            float leg = i < path.Length ? along[i] - along[i - 1] : 0;
            return leg > 0 ? Vector3.Lerp(path[i - 1], path[i], (d - along[i - 1]) / leg) : path[^1];
        }

        // The tween at fraction f (0 to 1) of its way.
        void Show(float f)
        {
            float e = Ease(ease, f);
            Vector3 v = path != null ? OnPath(e) : f >= 1 ? to : from + (to - from) * e;
            switch (what)
            {
                case "move to":
                    if (local) transform.localPosition = v;
                    else transform.position = v;
                    break;
                case "scale to":
                case "scale add": transform.localScale = v; break;
                case "rotate to": transform.rotation = Quaternion.Euler(v); break;
                case "punch scale": transform.localScale = from + Punch(to, f); break;
                case "value": Send("onupdate", v.x); break;
                default:
                    // Moved or turned by the change of offset since the last frame.
                    Vector3 offset = what == "punch rotation" ? Punch(to, f) : v;
                    Vector3 step = offset - shown;
                    shown = offset;
                    if (what == "move add") transform.position += step;
                    else transform.Rotate(step);
                    break;
            }
        }

        void Send(string key, object value)
        {
            if (args[key] is string message)
                (args[key + "target"] as GameObject ?? owner.gameObject).SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
        }
    }

    // The share of the way done at fraction t of the time.
    static float Ease(EaseType? type, float t)
    {
        if (t >= 1) return 1;
        float u = 1 - t;
        switch (type)
        {
            case null: return 1 - MathF.Pow(2, -10 * t);
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return 1 - u * u;
            case EaseType.easeInOutQuad: return t < .5f ? 2 * t * t : 1 - 2 * u * u;
            case EaseType.easeInCubic: return t * t * t;
            case EaseType.easeOutCubic: return 1 - u * u * u;
            case EaseType.easeInOutCubic: return t < .5f ? 4 * t * t * t : 1 - 4 * u * u * u;
            // Past the goal and back, a few times, settling.
            case EaseType.spring: return 1 - MathF.Cos(t * 4.5f * MathF.PI) * u * u * u;
            // A little the wrong way at the start, and past the goal before the end.
            case EaseType.easeInOutBack: return t < .5f ? Back(2 * t) / 2 : 1 - Back(2 * u) / 2;
            // Over the goal at once, then swinging about it ever less.
            case EaseType.easeOutElastic: return 1 - MathF.Pow(2, -10 * t) * MathF.Cos(t * 20 * MathF.PI / 3);
            default: return t;
        }
    }

    static float Back(float t) => t * t * (3.6f * t - 2.6f);

    // A shake up to about the amount, either way, dying away to nothing at the end.
    static Vector3 Punch(Vector3 amount, float t) => amount * (MathF.Sin(t * 6 * MathF.PI) * MathF.Pow(1 - t, 3));
}
