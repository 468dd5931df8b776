// Stand-in for iTween (global class iTween): the static tween calls and Hash keys the scripts use,
// doing real tweens over game time (UnityEngine.Time.deltaTime). As in iTween, each call adds an
// iTween component to the target that reads its arguments on Awake, waits its delay, builds its
// targets when it starts and updates them every frame with the named easing curve, looping or
// ping-ponging as asked; "onupdate"/"oncomplete" are sent by name with SendMessage to the
// "<callback>target" GameObject, else to the tweened object. Hash keys are lower-cased and int or
// double values turned into float (iTween's CleanArgs).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    // Same relative order as iTween's enum, so an unset serialized field reads easeInQuad.
    public enum EaseType
    {
        easeInQuad,
        easeOutQuad,
        easeInOutQuad,
        easeInCubic,
        easeOutCubic,
        easeInOutCubic,
        easeOutExpo,
        linear,
        spring,
        easeInOutBack,
        easeOutElastic
    }

    public enum LoopType
    {
        none,
        loop,
        pingPong
    }

    private const float DefaultTime = 1f;
    private const EaseType DefaultEaseType = EaseType.easeOutExpo;

    private static readonly List<Hashtable> tweens = new List<Hashtable>();

    public bool isRunning;

    private string id, type, method, _name;
    private float time, delay, runningTime, percentage, delayLeft;
    private EaseType easeType;
    private LoopType loopType;
    private bool isLocal, reverse, loop, disposed;
    private Hashtable tweenArguments;
    private Vector3[] vector3s;
    private float[] floats;
    private CRSpline path;
    private Action apply;

    static iTween()
    {
        Engine.ResetHook += () => tweens.Clear();
    }

    #region Static calls

    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        }
        Hashtable hashTable = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length - 1; i += 2)
        {
            hashTable.Add(args[i], args[i + 1]);
        }
        return hashTable;
    }

    public static void Init(GameObject target)
    {
        MoveAdd(target, Hash("amount", Vector3.zero, "time", 0));
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        args = CleanArgs(args);
        args["type"] = "move";
        args["method"] = "to";
        Launch(target, args);
    }

    public static void MoveAdd(GameObject target, Hashtable args)
    {
        args = CleanArgs(args);
        args["type"] = "move";
        args["method"] = "add";
        Launch(target, args);
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        ScaleTo(target, Hash("scale", scale, "time", time));
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        args = CleanArgs(args);
        args["type"] = "scale";
        args["method"] = "to";
        Launch(target, args);
    }

    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        args = CleanArgs(args);
        Vector3 original = target.transform.localScale;
        Vector3 from = original;
        if (args.Contains("scale"))
        {
            from = (Vector3)args["scale"];
        }
        else
        {
            from = AxisValues(args, from, false);
        }
        // The object jumps to the "from" scale and tweens back to where it was.
        target.transform.localScale = from;
        args["scale"] = original;
        args["type"] = "scale";
        args["method"] = "to";
        Launch(target, args);
    }

    public static void ScaleAdd(GameObject target, Hashtable args)
    {
        args = CleanArgs(args);
        args["type"] = "scale";
        args["method"] = "add";
        Launch(target, args);
    }

    public static void RotateTo(GameObject target, Vector3 rotation, float time)
    {
        Hashtable args = CleanArgs(Hash("rotation", rotation, "time", time));
        args["type"] = "rotate";
        args["method"] = "to";
        Launch(target, args);
    }

    public static void RotateAdd(GameObject target, Hashtable args)
    {
        args = CleanArgs(args);
        args["type"] = "rotate";
        args["method"] = "add";
        Launch(target, args);
    }

    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        PunchScale(target, Hash("amount", amount, "time", time));
    }

    public static void PunchScale(GameObject target, Hashtable args)
    {
        args = CleanArgs(args);
        args["type"] = "punch";
        args["method"] = "scale";
        Launch(target, args);
    }

    public static void PunchRotation(GameObject target, Hashtable args)
    {
        args = CleanArgs(args);
        args["type"] = "punch";
        args["method"] = "rotation";
        Launch(target, args);
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        args = CleanArgs(args);
        if (!args.Contains("onupdate") || !args.Contains("from") || !args.Contains("to"))
        {
            Debug.LogError("iTween Error: ValueTo() requires an 'onupdate' callback function and a 'from' and 'to' property.  The supplied 'onupdate' callback must accept a single argument that is the same type as the supplied 'from' and 'to' properties!");
            return;
        }
        // CleanArgs has turned int and double into float, the only kind of value the scripts tween.
        if (!(args["from"] is float))
        {
            Debug.LogError("iTween Error: ValueTo() only works with interpolating Vector3s, Vector2s, floats, ints, Rects and Colors!");
            return;
        }
        args["type"] = "value";
        args["method"] = "float";
        if (!args.Contains("easetype"))
        {
            args.Add("easetype", EaseType.linear);
        }
        Launch(target, args);
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween item in target.GetComponents<iTween>())
        {
            item.Dispose();
        }
    }

    public static void StopByName(GameObject target, string name)
    {
        foreach (iTween item in target.GetComponents<iTween>())
        {
            if (item._name == name)
            {
                item.Dispose();
            }
        }
    }

    public static void StopByName(GameObject target, string name, bool includechildren)
    {
        StopByName(target, name);
        if (includechildren)
        {
            Transform parent = target.transform;
            for (int i = 0; i < parent.childCount; i++)
            {
                StopByName(parent.GetChild(i).gameObject, name, true);
            }
        }
    }

    private static Hashtable CleanArgs(Hashtable args)
    {
        Hashtable cleaned = new Hashtable(args.Count);
        foreach (DictionaryEntry item in args)
        {
            object value = item.Value;
            if (value is int)
            {
                value = (float)(int)value;
            }
            else if (value is double)
            {
                value = (float)(double)value;
            }
            cleaned[item.Key.ToString().ToLower()] = value;
        }
        return cleaned;
    }

    private static void Launch(GameObject target, Hashtable args)
    {
        if (!args.Contains("id"))
        {
            args["id"] = Guid.NewGuid().ToString();
        }
        if (!args.Contains("target"))
        {
            args["target"] = target;
        }
        tweens.Insert(0, args);
        target.AddComponent<iTween>();
    }

    private static Vector3 AxisValues(Hashtable args, Vector3 values, bool add)
    {
        if (args.Contains("x"))
        {
            values.x = (add ? values.x : 0) + (float)args["x"];
        }
        if (args.Contains("y"))
        {
            values.y = (add ? values.y : 0) + (float)args["y"];
        }
        if (args.Contains("z"))
        {
            values.z = (add ? values.z : 0) + (float)args["z"];
        }
        return values;
    }

    #endregion

    #region Component life

    private void Awake()
    {
        foreach (Hashtable item in tweens)
        {
            if ((GameObject)item["target"] == gameObject)
            {
                tweenArguments = item;
                break;
            }
        }
        if (tweenArguments == null)
        {
            // Not added by a tween call (a copy made by Instantiate, for example).
            disposed = true;
            Destroy(this);
            return;
        }
        id = (string)tweenArguments["id"];
        type = (string)tweenArguments["type"];
        method = (string)tweenArguments["method"];
        _name = tweenArguments["name"] as string;
        time = tweenArguments.Contains("time") ? (float)tweenArguments["time"] : DefaultTime;
        delay = tweenArguments.Contains("delay") ? (float)tweenArguments["delay"] : 0f;
        loopType = tweenArguments.Contains("looptype") ? (LoopType)tweenArguments["looptype"] : LoopType.none;
        easeType = tweenArguments.Contains("easetype") ? (EaseType)tweenArguments["easetype"] : DefaultEaseType;
        isLocal = tweenArguments.Contains("islocal") && (bool)tweenArguments["islocal"];
    }

    private void Start()
    {
        if (disposed)
        {
            return;
        }
        if (delay > 0)
        {
            delayLeft = delay;
        }
        else
        {
            TweenStart();
        }
    }

    private void Update()
    {
        if (disposed)
        {
            return;
        }
        if (!isRunning)
        {
            if (delayLeft > 0)
            {
                delayLeft -= Time.deltaTime;
                if (delayLeft <= 0)
                {
                    TweenStart();
                }
            }
            return;
        }
        if (!reverse)
        {
            if (percentage < 1f)
            {
                TweenUpdate();
            }
            else
            {
                TweenComplete();
            }
        }
        else
        {
            if (percentage > 0)
            {
                TweenUpdate();
            }
            else
            {
                TweenComplete();
            }
        }
    }

    private void TweenStart()
    {
        if (!loop)
        {
            ConflictCheck();
            if (disposed)
            {
                return;
            }
            GenerateTargets();
            if (disposed)
            {
                return;
            }
        }
        isRunning = true;
    }

    private void TweenUpdate()
    {
        apply();
        CallBack("onupdate");
        runningTime += Time.deltaTime;
        percentage = reverse ? 1 - runningTime / time : runningTime / time;
    }

    private void TweenComplete()
    {
        isRunning = false;
        percentage = percentage > .5f ? 1f : 0f;
        apply();
        if (type == "value")
        {
            CallBack("onupdate");
        }
        if (loopType == LoopType.none)
        {
            Dispose();
        }
        else
        {
            TweenLoop();
        }
        CallBack("oncomplete");
    }

    private void TweenLoop()
    {
        if (loopType == LoopType.loop)
        {
            percentage = 0;
            runningTime = 0;
            apply();
        }
        else
        {
            reverse = !reverse;
            runningTime = 0;
        }
        loop = true;
        if (delay > 0)
        {
            delayLeft = delay;
        }
        else
        {
            TweenStart();
        }
    }

    // A new tween of the same kind replaces a running one, unless it is the very same tween again.
    private void ConflictCheck()
    {
        foreach (iTween item in GetComponents<iTween>())
        {
            if (item == this || item.disposed)
            {
                continue;
            }
            if (item.type == "value")
            {
                return;
            }
            if (item.isRunning && item.type == type)
            {
                if (item.method != method)
                {
                    return;
                }
                if (item.tweenArguments.Count != tweenArguments.Count)
                {
                    item.Dispose();
                    return;
                }
                foreach (DictionaryEntry currentProp in tweenArguments)
                {
                    if (!item.tweenArguments.Contains(currentProp.Key))
                    {
                        item.Dispose();
                        return;
                    }
                    if (!item.tweenArguments[currentProp.Key].Equals(currentProp.Value) && (string)currentProp.Key != "id")
                    {
                        item.Dispose();
                        return;
                    }
                }
                Dispose();
            }
        }
    }

    private void Dispose()
    {
        tweens.Remove(tweenArguments);
        disposed = true;
        Destroy(this);
    }

    private void CallBack(string callbackType)
    {
        if (!tweenArguments.Contains(callbackType))
        {
            return;
        }
        GameObject target = tweenArguments.Contains(callbackType + "target") ? (GameObject)tweenArguments[callbackType + "target"] : gameObject;
        string message = tweenArguments[callbackType] as string;
        if (message == null)
        {
            Debug.LogError("iTween Error: Callback method references must be passed as a String!");
            Destroy(this);
            return;
        }
        target.SendMessage(message, tweenArguments[callbackType + "params"], SendMessageOptions.DontRequireReceiver);
    }

    #endregion

    #region Targets

    private void GenerateTargets()
    {
        switch (type + "/" + method)
        {
            case "value/float":
                floats = new float[] { (float)tweenArguments["from"], (float)tweenArguments["to"], 0 };
                if (tweenArguments.Contains("speed"))
                {
                    time = Math.Abs(floats[1] - floats[0]) / (float)tweenArguments["speed"];
                }
                apply = ApplyFloatTargets;
                break;
            case "move/to":
                if (tweenArguments.Contains("path"))
                {
                    GenerateMoveToPathTargets();
                    apply = ApplyMoveToPathTargets;
                }
                else
                {
                    GenerateMoveToTargets();
                    apply = ApplyMoveToTargets;
                }
                break;
            case "move/add":
                vector3s = new Vector3[4];
                vector3s[0] = vector3s[1] = vector3s[3] = transform.position;
                vector3s[1] = tweenArguments.Contains("amount") ? vector3s[0] + (Vector3)tweenArguments["amount"] : AxisValues(tweenArguments, vector3s[0], true);
                UseSpeed(Vector3.Distance(vector3s[0], vector3s[1]));
                apply = ApplyMoveByTargets;
                break;
            case "scale/to":
                vector3s = new Vector3[3];
                vector3s[0] = vector3s[1] = transform.localScale;
                vector3s[1] = tweenArguments.Contains("scale") ? (Vector3)tweenArguments["scale"] : AxisValues(tweenArguments, vector3s[0], false);
                UseSpeed(Vector3.Distance(vector3s[0], vector3s[1]));
                apply = ApplyScaleToTargets;
                break;
            case "scale/add":
                vector3s = new Vector3[3];
                vector3s[0] = vector3s[1] = transform.localScale;
                vector3s[1] = tweenArguments.Contains("amount") ? vector3s[0] + (Vector3)tweenArguments["amount"] : AxisValues(tweenArguments, vector3s[0], true);
                UseSpeed(Vector3.Distance(vector3s[0], vector3s[1]));
                apply = ApplyScaleToTargets;
                break;
            case "rotate/to":
                vector3s = new Vector3[3];
                vector3s[0] = isLocal ? transform.localRotation.eulerAngles : transform.rotation.eulerAngles;
                vector3s[1] = tweenArguments.Contains("rotation") ? (Vector3)tweenArguments["rotation"] : AxisValues(tweenArguments, vector3s[0], false);
                // The shortest way round:
                vector3s[1] = new Vector3(Clerp(vector3s[0].x, vector3s[1].x, 1), Clerp(vector3s[0].y, vector3s[1].y, 1), Clerp(vector3s[0].z, vector3s[1].z, 1));
                UseSpeed(Vector3.Distance(vector3s[0], vector3s[1]));
                apply = ApplyRotateToTargets;
                break;
            case "rotate/add":
                vector3s = new Vector3[4];
                vector3s[0] = vector3s[1] = vector3s[3] = transform.rotation.eulerAngles;
                vector3s[1] = tweenArguments.Contains("amount") ? vector3s[0] + (Vector3)tweenArguments["amount"] : AxisValues(tweenArguments, vector3s[0], true);
                UseSpeed(Vector3.Distance(vector3s[0], vector3s[1]));
                apply = ApplyRotateAddTargets;
                break;
            case "punch/scale":
                vector3s = new Vector3[3];
                vector3s[0] = transform.localScale;
                vector3s[1] = tweenArguments.Contains("amount") ? (Vector3)tweenArguments["amount"] : AxisValues(tweenArguments, Vector3.zero, false);
                apply = ApplyPunchScaleTargets;
                break;
            case "punch/rotation":
                vector3s = new Vector3[4];
                vector3s[0] = transform.rotation.eulerAngles;
                vector3s[1] = tweenArguments.Contains("amount") ? (Vector3)tweenArguments["amount"] : AxisValues(tweenArguments, Vector3.zero, false);
                apply = ApplyPunchRotationTargets;
                break;
            default:
                Dispose();
                break;
        }
    }

    private void UseSpeed(float distance)
    {
        if (tweenArguments.Contains("speed"))
        {
            time = Math.Abs(distance) / (float)tweenArguments["speed"];
        }
    }

    private void GenerateMoveToTargets()
    {
        vector3s = new Vector3[3];
        vector3s[0] = vector3s[1] = isLocal ? transform.localPosition : transform.position;
        vector3s[1] = tweenArguments.Contains("position") ? (Vector3)tweenArguments["position"] : AxisValues(tweenArguments, vector3s[0], false);
        UseSpeed(Vector3.Distance(vector3s[0], vector3s[1]));
    }

    private void GenerateMoveToPathTargets()
    {
        Vector3[] suppliedPath;
        if (tweenArguments["path"] is Vector3[])
        {
            suppliedPath = (Vector3[])((Vector3[])tweenArguments["path"]).Clone();
        }
        else
        {
            Transform[] points = (Transform[])tweenArguments["path"];
            suppliedPath = new Vector3[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                suppliedPath[i] = points[i].position;
            }
        }
        if (suppliedPath.Length < 2)
        {
            Debug.LogError("iTween Error: Attempting a path movement with MoveTo requires an array of more than 1 entry!");
            Dispose();
            return;
        }
        // A path that does not start where the object is gets a first leg to it, unless
        // "movetopath" is false.
        bool plotStart = transform.position != suppliedPath[0] && (!tweenArguments.Contains("movetopath") || (bool)tweenArguments["movetopath"]);
        int offset = plotStart ? 2 : 1;
        vector3s = new Vector3[suppliedPath.Length + offset + 1];
        if (plotStart)
        {
            vector3s[1] = transform.position;
        }
        Array.Copy(suppliedPath, 0, vector3s, offset, suppliedPath.Length);
        path = new CRSpline(AddControlPoints(vector3s));
        if (tweenArguments.Contains("speed"))
        {
            time = PathLength(path.pts) / (float)tweenArguments["speed"];
        }
    }

    // Fills the first and last (control) entries of a Catmull-Rom point list; a closed path wraps.
    private static Vector3[] AddControlPoints(Vector3[] vector3s)
    {
        int last = vector3s.Length - 1;
        vector3s[0] = vector3s[1] + (vector3s[1] - vector3s[2]);
        vector3s[last] = vector3s[last - 1] + (vector3s[last - 1] - vector3s[last - 2]);
        if (vector3s[1] == vector3s[last - 1])
        {
            vector3s[0] = vector3s[last - 2];
            vector3s[last] = vector3s[2];
        }
        return vector3s;
    }

    // As iTween measures it: over the path with control points added once more.
    private static float PathLength(Vector3[] points)
    {
        Vector3[] controlled = new Vector3[points.Length + 2];
        Array.Copy(points, 0, controlled, 1, points.Length);
        CRSpline spline = new CRSpline(AddControlPoints(controlled));
        float pathLength = 0;
        Vector3 prevPt = spline.Interp(0);
        int smoothAmount = points.Length * 20;
        for (int i = 1; i <= smoothAmount; i++)
        {
            Vector3 currPt = spline.Interp((float)i / smoothAmount);
            pathLength += Vector3.Distance(prevPt, currPt);
            prevPt = currPt;
        }
        return pathLength;
    }

    #endregion

    #region Apply

    private void ApplyFloatTargets()
    {
        floats[2] = Ease(floats[0], floats[1], percentage);
        tweenArguments["onupdateparams"] = percentage == 1 ? floats[1] : floats[2];
    }

    private void ApplyMoveToTargets()
    {
        Vector3 value = EaseVector(vector3s[0], vector3s[1]);
        if (percentage == 1)
        {
            value = vector3s[1];
        }
        if (isLocal)
        {
            transform.localPosition = value;
        }
        else
        {
            transform.position = value;
        }
    }

    private void ApplyMoveToPathTargets()
    {
        // Eases that overshoot are clamped, as the spline is not defined outside 0..1.
        float t = Math.Clamp(Ease(0, 1, percentage), 0f, 1f);
        if (isLocal)
        {
            transform.localPosition = path.Interp(t);
        }
        else
        {
            transform.position = path.Interp(t);
        }
    }

    private void ApplyMoveByTargets()
    {
        vector3s[2] = EaseVector(vector3s[0], vector3s[1]);
        transform.position = transform.position + (vector3s[2] - vector3s[3]);
        vector3s[3] = vector3s[2];
    }

    private void ApplyScaleToTargets()
    {
        vector3s[2] = EaseVector(vector3s[0], vector3s[1]);
        transform.localScale = percentage == 1 ? vector3s[1] : vector3s[2];
    }

    private void ApplyRotateToTargets()
    {
        vector3s[2] = EaseVector(vector3s[0], vector3s[1]);
        Quaternion rotation = Quaternion.Euler(percentage == 1 ? vector3s[1] : vector3s[2]);
        if (isLocal)
        {
            transform.localRotation = rotation;
        }
        else
        {
            transform.rotation = rotation;
        }
    }

    private void ApplyRotateAddTargets()
    {
        vector3s[2] = EaseVector(vector3s[0], vector3s[1]);
        Vector3 step = vector3s[2] - vector3s[3];
        transform.Rotate(step.x, step.y, step.z);
        vector3s[3] = vector3s[2];
    }

    private void ApplyPunchScaleTargets()
    {
        vector3s[2] = new Vector3(Punch(vector3s[1].x, percentage), Punch(vector3s[1].y, percentage), Punch(vector3s[1].z, percentage));
        transform.localScale = vector3s[0] + vector3s[2];
    }

    private void ApplyPunchRotationTargets()
    {
        vector3s[3] = new Vector3(Punch(vector3s[1].x, percentage), Punch(vector3s[1].y, percentage), Punch(vector3s[1].z, percentage));
        Vector3 step = vector3s[3] - vector3s[2];
        transform.Rotate(step.x, step.y, step.z);
        vector3s[2] = vector3s[3];
    }

    #endregion

    #region Easing

    private Vector3 EaseVector(Vector3 start, Vector3 end)
    {
        return new Vector3(Ease(start.x, end.x, percentage), Ease(start.y, end.y, percentage), Ease(start.z, end.z, percentage));
    }

    private float Ease(float start, float end, float value)
    {
        switch (easeType)
        {
            case EaseType.easeInQuad:
                end -= start;
                return end * value * value + start;
            case EaseType.easeOutQuad:
                end -= start;
                return -end * value * (value - 2) + start;
            case EaseType.easeInOutQuad:
                value /= .5f;
                end -= start;
                if (value < 1) return end / 2 * value * value + start;
                value--;
                return -end / 2 * (value * (value - 2) - 1) + start;
            case EaseType.easeInCubic:
                end -= start;
                return end * value * value * value + start;
            case EaseType.easeOutCubic:
                value--;
                end -= start;
                return end * (value * value * value + 1) + start;
            case EaseType.easeInOutCubic:
                value /= .5f;
                end -= start;
                if (value < 1) return end / 2 * value * value * value + start;
                value -= 2;
                return end / 2 * (value * value * value + 2) + start;
            case EaseType.easeOutExpo:
                end -= start;
                return end * (-MathF.Pow(2, -10 * value / 1) + 1) + start;
            case EaseType.spring:
                value = Math.Clamp(value, 0f, 1f);
                value = (MathF.Sin(value * MathF.PI * (0.2f + 2.5f * value * value * value)) * MathF.Pow(1f - value, 2.2f) + value) * (1f + (1.2f * (1f - value)));
                return start + (end - start) * value;
            case EaseType.easeInOutBack:
                {
                    float s = 1.70158f;
                    end -= start;
                    value /= .5f;
                    if (value < 1)
                    {
                        s *= 1.525f;
                        return end / 2 * (value * value * ((s + 1) * value - s)) + start;
                    }
                    value -= 2;
                    s *= 1.525f;
                    return end / 2 * (value * value * ((s + 1) * value + s) + 2) + start;
                }
            case EaseType.easeOutElastic:
                {
                    end -= start;
                    float p = .3f;
                    if (value == 0) return start;
                    if (value == 1) return start + end;
                    float s = p * 0.25f;
                    return end * MathF.Pow(2, -10 * value) * MathF.Sin((value - s) * (2 * MathF.PI) / p) + end + start;
                }
            default:
                return start + (end - start) * value;
        }
    }

    // iTween's punch curve: a decaying shake that starts and ends at zero, signed like the amount.
    private static float Punch(float amplitude, float value)
    {
        if (amplitude == 0 || value == 0 || value == 1)
        {
            return 0;
        }
        float period = 0.3f;
        float shake = MathF.Abs(amplitude) * MathF.Pow(2, -10 * value) * MathF.Sin(value * (2 * MathF.PI) / period);
        return amplitude > 0 ? shake : -shake;
    }

    private static float Clerp(float start, float end, float value)
    {
        float half = 180f;
        if (end - start < -half)
        {
            return start + (360f - start + end) * value;
        }
        if (end - start > half)
        {
            return start - (360f - end + start) * value;
        }
        return start + (end - start) * value;
    }

    #endregion

    private class CRSpline
    {
        public readonly Vector3[] pts;

        public CRSpline(Vector3[] pts)
        {
            this.pts = pts;
        }

        public Vector3 Interp(float t)
        {
            int numSections = pts.Length - 3;
            int currPt = Math.Min((int)MathF.Floor(t * numSections), numSections - 1);
            float u = t * numSections - currPt;
            Vector3 a = pts[currPt];
            Vector3 b = pts[currPt + 1];
            Vector3 c = pts[currPt + 2];
            Vector3 d = pts[currPt + 3];
            return .5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
        }
    }
}
