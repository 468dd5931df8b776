// Stand-in for the Unity engine (UnityEngine): Engine, the driver that does what the Unity player
// does around the scripts (not a Unity type): live objects, messages by name (Awake, OnEnable,
// Start, Update, OnDisable, OnApplicationPause/Quit, OnLevelWasLoaded), the frame loop with
// coroutines, Invoke and deferred Destroy, scenes registered by the host, Instantiate's deep copy,
// the serialized-field fill with blank placeholders, and the device log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

#pragma warning disable SYSLIB0050 // Unity's serialization rules read the [Serializable]/[NonSerialized] flags

namespace UnityEngine
{
    public static class Engine
    {
        const BindingFlags AllDeclared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        [ThreadStatic] internal static GameObject s_ConstructingFor;
        static readonly Assembly s_StubsAssembly = typeof(Engine).Assembly;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        static readonly List<Behaviour> s_StartQueue = new List<Behaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<SceneEntry> s_Scenes = new List<SceneEntry>();
        static readonly List<PendingLoad> s_PendingLoads = new List<PendingLoad>();

        static int s_Suppress;          // > 0 while messages are held back (scene build, placeholder fill, cloning)
        static bool s_Loading;
        static bool s_InFrame;
        static bool s_EndOfFramePhase;
        static bool s_FirstLoadDone;

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public MethodInfo method;
            public float due;
            public float rate;
            public bool repeat;
            public bool cancelled;
        }

        sealed class SceneEntry
        {
            public string name;
            public int index;
            public Action build;
        }

        sealed class PendingLoad
        {
            public SceneEntry scene;
            public AsyncOperation op;
            public int frame;
        }

        // ---------------------------------------------------------------- public driver API

        /// <summary>Set by Application.Quit().</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>When true, Log also prints each line to standard output (the host turns it on).</summary>
        public static bool Echo { get; set; }

        /// <summary>One line per call to a device or service stand-in.</summary>
        public static readonly List<string> DeviceLog = new List<string>();

        /// <summary>Errors Unity would have logged: exceptions thrown by scripts, missing receivers, and the like.</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>Runs once a frame after Update, Invoke and the coroutines (Loom drains its queue here).</summary>
        public static event Action FrameHook;

        /// <summary>Runs at the end of Reset.</summary>
        public static event Action ResetHook;

        public static string ActiveSceneName { get; private set; }
        public static int ActiveSceneBuildIndex { get; private set; } = -1;

        public static void Log(string line)
        {
            lock (DeviceLog) DeviceLog.Add(line);
            if (Echo) Console.Out.WriteLine(line);
        }

        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray()) MarkDestroyed(go);
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_StartQueue.Clear();
            foreach (Coroutine c in s_Coroutines) c.m_Done = true;
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            s_Scenes.Clear();
            s_PendingLoads.Clear();
            s_Suppress = 0;
            s_Loading = false;
            s_InFrame = false;
            s_EndOfFramePhase = false;
            s_FirstLoadDone = false;
            ActiveSceneName = null;
            ActiveSceneBuildIndex = -1;
            QuitRequested = false;
            Time.ResetAll();
            Input.ResetAll();
            Application.ResetAll();
            PlayerPrefs.Unload();
            SystemInfo.Unload();
            lock (DeviceLog) DeviceLog.Clear();
            lock (Errors) Errors.Clear();
            ResetHook?.Invoke();
        }

        public static void RegisterScene(string name, int buildIndex, Action build)
        {
            s_Scenes.RemoveAll(s => s.name == name || s.index == buildIndex);
            s_Scenes.Add(new SceneEntry { name = name, index = buildIndex, build = build });
        }

        public static void LoadScene(int buildIndex) { RequestLoad(null, buildIndex, null); }

        public static void LoadScene(string name) { RequestLoad(name, -1, null); }

        public static void PressKey(KeyCode key) { Input.Queue(key); }

        public static void SetPaused(bool paused)
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
                if (!b.m_Destroyed && b.m_GameObject != null && b.m_GameObject.activeInHierarchy)
                    CallMessage(b, "OnApplicationPause", paused, typeof(bool));
        }

        public static void SendQuit()
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
                if (!b.m_Destroyed && b.m_GameObject != null && b.m_GameObject.activeInHierarchy)
                    CallMessage(b, "OnApplicationQuit");
        }

        public static IEnumerable<GameObject> AllObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in s_Objects) if (!go.m_Destroyed) list.Add(go);
            return list;
        }

        public static string PathOf(GameObject go)
        {
            if (ReferenceEquals(go, null)) return null;
            var parts = new List<string>();
            for (Transform t = go.m_Transform; t != null; t = t.m_Parent) parts.Add(t.gameObject.name);
            parts.Reverse();
            return string.Join("/", parts);
        }

        public static GameObject FindByPath(string path)
        {
            if (path == null) return null;
            int slash = path.LastIndexOf('/');
            string last = slash < 0 ? path : path.Substring(slash + 1);
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.name == last && PathOf(go) == path) return go;
            return null;
        }

        public static void Frame(float deltaTime)
        {
            if (s_InFrame) throw new InvalidOperationException("Engine.Frame called from inside a frame");
            s_InFrame = true;
            s_EndOfFramePhase = false;
            try
            {
                Time.Advance(deltaTime);
                Input.BeginFrame();

                RunStarts();
                // Coroutines waiting on WaitForFixedUpdate resume here exactly once per Frame
                // call, at its start. Unity resumes them after each fixed physics step instead,
                // and that step can run zero or several times in one rendered frame, depending on
                // Time.fixedDeltaTime.
                RunCoroutines(Coroutine.Wait.FixedUpdate);

                // Update is the only per-frame message this loop sends. Unity also calls
                // FixedUpdate, LateUpdate and OnGUI on enabled behaviours, but none of those
                // methods is ever called here, so script code placed in them never runs under this
                // engine.
                foreach (Behaviour b in s_Behaviours.ToArray())
                    if (!b.m_Destroyed && b.m_Started && b.m_EnabledSent)
                        CallMessage(b, "Update");

                RunInvokes();
                RunCoroutines(Coroutine.Wait.NextFrame);

                try { FrameHook?.Invoke(); }
                catch (Exception e) { ReportException(e, "Engine.FrameHook"); }

                // Behaviours enabled during Update, Invoke or the coroutines start before the frame's
                // LateUpdate, so before its end, as Unity's do.
                RunStarts();
                s_EndOfFramePhase = true;
                RunCoroutines(Coroutine.Wait.EndOfFrame);
                RunDestroys();
                RunPendingLoads();
                Compact();
            }
            finally
            {
                s_InFrame = false;
                s_EndOfFramePhase = false;
            }
        }

        // ---------------------------------------------------------------- errors

        internal static void ReportError(string message)
        {
            lock (Errors) Errors.Add(message);
            Debug.Write("Error", message);
        }

        internal static void ReportException(Exception e, string where)
        {
            if (e is TargetInvocationException tie && tie.InnerException != null) e = tie.InnerException;
            ReportError("Exception in " + where + ": " + e);
        }

        // ---------------------------------------------------------------- objects and components

        internal static void Register(GameObject go) { s_Objects.Add(go); }

        internal static Component CreateComponent(GameObject go, Type type)
        {
            GameObject prev = s_ConstructingFor;
            s_ConstructingFor = go;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = go;
                return c;
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
            finally
            {
                s_ConstructingFor = prev;
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (go.m_Destroyed) throw new MissingReferenceException("AddComponent on a GameObject that is destroyed already");
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                ReportError("AddComponent: '" + type.FullName + "' is not a component that can be added");
                return null;
            }
            if (type == typeof(RectTransform))
                return go.m_Transform is RectTransform r ? r : ReplaceTransform(go);
            if (typeof(Transform).IsAssignableFrom(type)) return null;

            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (rt == null || go.GetComponent(rt) != null) continue;
                    if (rt == typeof(RectTransform)) ReplaceTransform(go);
                    else if (!typeof(Transform).IsAssignableFrom(rt) && !rt.IsAbstract && !rt.IsInterface) AddComponent(go, rt);
                }

            Component c = CreateComponent(go, type);
            go.m_Components.Add(c);
            if (c is Behaviour b)
            {
                s_Behaviours.Add(b);
                if (s_Suppress == 0 && go.activeInHierarchy) ActivateBehaviour(b);
            }
            return c;
        }

        static RectTransform ReplaceTransform(GameObject go)
        {
            Transform old = go.m_Transform;
            var rt = (RectTransform)CreateComponent(go, typeof(RectTransform));
            rt.CopyFrom(old);
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                int i = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[i] = rt;
            }
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform ch in rt.m_Children) ch.m_Parent = rt;
            old.m_Children.Clear();
            old.m_Parent = null;
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        internal static IEnumerable<Component> ComponentsInChildren(GameObject go, Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(go, type, includeInactive, list);
            return list;
        }

        static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            foreach (Transform ch in go.m_Transform.m_Children.ToArray())
                CollectInChildren(ch.gameObject, type, includeInactive, list);
        }

        internal static IEnumerable<Object> FindActive(Type type, bool first)
        {
            var list = new List<Object>();
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { list.Add(go); if (first) return list; continue; }
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) { list.Add(c); if (first) return list; }
            }
            return list;
        }

        // ---------------------------------------------------------------- activation and messages

        internal static void ActivateTree(GameObject go)
        {
            if (s_Suppress > 0) return;
            ActivateTreeInner(go);
        }

        static void ActivateTreeInner(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is Behaviour b) || b.m_Destroyed) continue;
                if (go.m_Destroyed || !go.activeInHierarchy) return;
                ActivateBehaviour(b);
            }
            Transform self = go.m_Transform;
            foreach (Transform ch in self.m_Children.ToArray())
                if (ReferenceEquals(ch.m_Parent, self)) ActivateTreeInner(ch.gameObject);
        }

        static void ActivateBehaviour(Behaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                CallMessage(b, "Awake");
            }
            if (b.m_Destroyed || b.m_GameObject.m_Destroyed) return;
            if (b.m_Enabled && !b.m_EnabledSent && b.m_GameObject.activeInHierarchy)
            {
                b.m_EnabledSent = true;
                CallMessage(b, "OnEnable");
                QueueStart(b);
            }
        }

        static void QueueStart(Behaviour b)
        {
            if (b.m_Started || b.m_StartQueued) return;
            b.m_StartQueued = true;
            s_StartQueue.Add(b);
        }

        // go has just become inactive in the hierarchy (or is being destroyed).
        internal static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb) StopCoroutines(mb, co => true);
                if (c is Behaviour b && b.m_EnabledSent)
                {
                    b.m_EnabledSent = false;
                    CallMessage(b, "OnDisable");
                }
            }
            foreach (Transform ch in go.m_Transform.m_Children.ToArray())
                if (ch.gameObject.m_ActiveSelf) DeactivateTree(ch.gameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_Destroyed || b.m_GameObject == null) return;
            if (b.m_Enabled)
            {
                if (s_Suppress == 0 && b.m_Awoken && !b.m_EnabledSent && b.m_GameObject.activeInHierarchy)
                {
                    b.m_EnabledSent = true;
                    CallMessage(b, "OnEnable");
                    QueueStart(b);
                }
            }
            else if (b.m_EnabledSent)
            {
                b.m_EnabledSent = false;
                CallMessage(b, "OnDisable");
            }
        }

        static readonly Dictionary<(Type, string, Type), MethodInfo> s_MethodCache = new Dictionary<(Type, string, Type), MethodInfo>();

        // The most derived method of that name taking exactly (argType) or () when argType is null.
        static MethodInfo FindMethod(Type type, string name, Type argType)
        {
            var key = (type, name, argType);
            lock (s_MethodCache)
            {
                if (s_MethodCache.TryGetValue(key, out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(AllDeclared))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        ParameterInfo[] ps = m.GetParameters();
                        if (argType == null ? ps.Length == 0 : (ps.Length == 1 && ps[0].ParameterType == argType)) { found = m; break; }
                    }
                s_MethodCache[key] = found;
                return found;
            }
        }

        // For SendMessage: a method taking the value (or nothing).
        static MethodInfo FindReceiver(Type type, string name, object value, bool hasValue)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                MethodInfo zero = null;
                foreach (MethodInfo m in t.GetMethods(AllDeclared))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) zero = zero ?? m;
                    else if (ps.Length == 1 && hasValue)
                    {
                        Type pt = ps[0].ParameterType;
                        if (value == null ? !pt.IsValueType : pt.IsInstanceOfType(value)) return m;
                    }
                }
                if (zero != null) return zero;
            }
            return null;
        }

        static object Call(Object target, MethodInfo m, object[] args, string where)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException ?? e, where);
            }
            catch (Exception e)
            {
                ReportException(e, where);
            }
            return null;
        }

        // A message: called if the behaviour (or a base class) declares it; an IEnumerator result runs as a coroutine.
        internal static bool CallMessage(Behaviour b, string name, object arg = null, Type argType = null)
        {
            MethodInfo m = FindMethod(b.GetType(), name, argType);
            if (m == null) return false;
            object r = Call(b, m, argType == null ? null : new[] { arg }, b.GetType().Name + "." + name);
            if (r is IEnumerator e && b is MonoBehaviour mb && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
                StartCoroutine(mb, e, name);
            return true;
        }

        static bool SendToObject(GameObject go, string name, object value, bool hasValue)
        {
            bool any = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is Behaviour b) || b.m_Destroyed) continue;
                MethodInfo m = FindReceiver(b.GetType(), name, value, hasValue);
                if (m == null) continue;
                any = true;
                object r = Call(b, m, m.GetParameters().Length == 0 ? null : new[] { value }, b.GetType().Name + "." + name);
                if (r is IEnumerator e && b is MonoBehaviour mb && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
                    StartCoroutine(mb, e, name);
            }
            return any;
        }

        internal static void SendMessage(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            bool any = !go.m_Destroyed && go.activeInHierarchy && SendToObject(go, name, value, hasValue);
            if (!any && options == SendMessageOptions.RequireReceiver)
                ReportError("SendMessage " + name + " has no receiver!");
        }

        internal static void BroadcastMessage(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            bool any = Broadcast(go, name, value, hasValue);
            if (!any && options == SendMessageOptions.RequireReceiver)
                ReportError("BroadcastMessage " + name + " has no receiver!");
        }

        static bool Broadcast(GameObject go, string name, object value, bool hasValue)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return false;
            bool any = SendToObject(go, name, value, hasValue);
            foreach (Transform ch in go.m_Transform.m_Children.ToArray())
                any |= Broadcast(ch.gameObject, name, value, hasValue);
            return any;
        }

        internal static void SendMessageUpwards(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            bool any = false;
            for (Transform t = go.m_Transform; t != null; t = t.m_Parent)
            {
                GameObject g = t.gameObject;
                if (!g.m_Destroyed && g.activeInHierarchy) any |= SendToObject(g, name, value, hasValue);
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
                ReportError("SendMessageUpwards " + name + " has no receiver!");
        }

        // ---------------------------------------------------------------- Start

        static void RunStarts()
        {
            for (int pass = 0; pass < 100 && s_StartQueue.Count > 0; pass++)
            {
                Behaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (Behaviour b in batch)
                {
                    b.m_StartQueued = false;
                    if (b.m_Destroyed || b.m_Started || !b.m_EnabledSent) continue;
                    b.m_Started = true;
                    CallMessage(b, "Start");
                }
            }
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (mb.m_Destroyed || mb.m_GameObject == null || mb.m_GameObject.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
            {
                ReportError("StartCoroutine: '" + mb.name + "' is inactive or destroyed, so the coroutine does not run");
                return null;
            }
            var co = new Coroutine { m_Owner = mb, m_Routine = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, string methodName, object value, bool hasValue)
        {
            MethodInfo m = null;
            for (Type t = mb.GetType(); t != null && t != typeof(object) && m == null; t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(AllDeclared))
                {
                    if (mi.Name != methodName || !typeof(IEnumerator).IsAssignableFrom(mi.ReturnType)) continue;
                    int n = mi.GetParameters().Length;
                    if (n == 0 || (n == 1 && hasValue)) { m = mi; break; }
                }
            if (m == null)
            {
                ReportError("StartCoroutine: no coroutine method '" + methodName + "' to run");
                return null;
            }
            object r = Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { value }, mb.GetType().Name + "." + methodName);
            if (!(r is IEnumerator e)) return null;
            return StartCoroutine(mb, e, methodName);
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in s_Coroutines)
                if (!co.m_Done && ReferenceEquals(co.m_Owner, mb) && which(co)) co.m_Done = true;
        }

        static bool OwnerAlive(Coroutine co)
        {
            MonoBehaviour mb = co.m_Owner;
            return !mb.m_Destroyed && mb.m_GameObject != null && !mb.m_GameObject.m_Destroyed && mb.m_GameObject.activeInHierarchy;
        }

        static void Step(Coroutine co)
        {
            while (true)
            {
                if (co.m_Done) return;
                if (!OwnerAlive(co) || co.m_Stack.Count == 0) { co.m_Done = true; return; }
                IEnumerator e = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = e.MoveNext();
                }
                catch (Exception ex)
                {
                    ReportException(ex, "coroutine " + co.m_Owner.GetType().Name + "." + (co.m_MethodName ?? e.GetType().Name));
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done) return;
                if (!moved) { co.m_Stack.Pop(); continue; }

                object cur = e.Current;
                int next = Time.frameCount + 1;
                co.m_Until = null;
                switch (cur)
                {
                    case null:
                        co.m_Wait = Coroutine.Wait.NextFrame;
                        co.m_ResumeFrame = next;
                        return;
                    case WaitForSeconds w:
                        co.m_Wait = Coroutine.Wait.Seconds;
                        co.m_ResumeFrame = next;
                        co.m_ResumeTime = Time.time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_Wait = Coroutine.Wait.EndOfFrame;
                        co.m_ResumeFrame = (s_InFrame && !s_EndOfFramePhase) ? Time.frameCount : next;
                        return;
                    case WaitForFixedUpdate _:
                        co.m_Wait = Coroutine.Wait.FixedUpdate;
                        co.m_ResumeFrame = next;
                        return;
                    case Coroutine other:
                        co.m_Wait = Coroutine.Wait.Until;
                        co.m_ResumeFrame = next;
                        co.m_Until = () => other.m_Done || ReferenceEquals(other, co);
                        return;
                    case AsyncOperation op:
                        co.m_Wait = Coroutine.Wait.Until;
                        co.m_ResumeFrame = next;
                        co.m_Until = () => op.isDone;
                        return;
                    case WWW www:
                        co.m_Wait = Coroutine.Wait.Until;
                        co.m_ResumeFrame = next;
                        co.m_Until = () => www.isDone;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    default:
                        co.m_Wait = Coroutine.Wait.NextFrame;
                        co.m_ResumeFrame = next;
                        return;
                }
            }
        }

        // phase: FixedUpdate, NextFrame (also Seconds and Until), EndOfFrame
        static void RunCoroutines(Coroutine.Wait phase)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (!OwnerAlive(co)) { co.m_Done = true; continue; }
                if (Time.frameCount < co.m_ResumeFrame) continue;
                bool ready;
                switch (co.m_Wait)
                {
                    case Coroutine.Wait.FixedUpdate: ready = phase == Coroutine.Wait.FixedUpdate; break;
                    case Coroutine.Wait.EndOfFrame: ready = phase == Coroutine.Wait.EndOfFrame; break;
                    case Coroutine.Wait.NextFrame: ready = phase == Coroutine.Wait.NextFrame; break;
                    case Coroutine.Wait.Seconds: ready = phase == Coroutine.Wait.NextFrame && Time.time >= co.m_ResumeTime; break;
                    default: ready = phase == Coroutine.Wait.NextFrame && (co.m_Until == null || co.m_Until()); break;
                }
                if (ready) Step(co);
            }
        }

        // ---------------------------------------------------------------- Invoke

        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float repeatRate)
        {
            if (repeatRate > 0f && repeatRate <= 0.00001f)
            {
                ReportError("InvokeRepeating: a repeat rate of 0.00001 s or less is refused");
                return;
            }
            MethodInfo m = FindMethod(mb.GetType(), name, null);
            if (m == null)
            {
                ReportError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            s_Invokes.Add(new InvokeEntry
            {
                owner = mb, name = name, method = m, due = Time.time + time,
                rate = repeatRate, repeat = repeatRate > 0f,
            });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (ReferenceEquals(e.owner, mb) && (name == null || e.name == name)) e.cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour mb, string name)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (!e.cancelled && ReferenceEquals(e.owner, mb) && (name == null || e.name == name)) return true;
            return false;
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.cancelled) continue;
                if (e.owner.m_Destroyed) { e.cancelled = true; continue; }
                if (Time.time < e.due) continue;
                if (e.repeat) e.due += e.rate;
                else e.cancelled = true;
                Call(e.owner, e.method, null, e.owner.GetType().Name + "." + e.name);
            }
        }

        // ---------------------------------------------------------------- Destroy

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, t)));
        }

        static void RunDestroys()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var due = new List<Object>();
                for (int i = s_Destroys.Count - 1; i >= 0; i--)
                    if (s_Destroys[i].Value <= Time.time) { due.Add(s_Destroys[i].Key); s_Destroys.RemoveAt(i); }
                if (due.Count == 0) return;
                due.Reverse();
                foreach (Object o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.IsNull(o)) return;
            switch (o)
            {
                case GameObject go:
                    if (go.activeInHierarchy) DeactivateTree(go);
                    if (go.m_Destroyed) return;
                    SendDestroy(go);
                    Transform t = go.m_Transform;
                    if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
                    MarkDestroyed(go);
                    break;
                case Transform _:
                    ReportError("Destroy: a Transform cannot be destroyed on its own; destroy its GameObject");
                    break;
                case Component c:
                    if (c is Behaviour b)
                    {
                        if (b.m_EnabledSent) { b.m_EnabledSent = false; CallMessage(b, "OnDisable"); }
                        if (b.m_Awoken) CallMessage(b, "OnDestroy");
                    }
                    if (c is MonoBehaviour mb) StopCoroutines(mb, co => true);
                    c.m_GameObject?.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                default:
                    o.m_Destroyed = true;
                    break;
            }
        }

        static void SendDestroy(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
                if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed) CallMessage(b, "OnDestroy");
            foreach (Transform ch in go.m_Transform.m_Children.ToArray()) SendDestroy(ch.gameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour mb) StopCoroutines(mb, co => true);
            }
            foreach (Transform ch in go.m_Transform.m_Children) MarkDestroyed(ch.gameObject);
        }

        static void Compact()
        {
            s_Objects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
            s_Invokes.RemoveAll(e => e.cancelled);
        }

        // ---------------------------------------------------------------- scenes

        internal static void RequestLoad(string name, int index, AsyncOperation op)
        {
            SceneEntry scene = s_Scenes.Find(s => name != null ? s.name == name : s.index == index);
            if (scene == null)
            {
                ReportError("LoadScene: '" + (name ?? index.ToString()) + "' is not among the scenes the host registered");
                return;
            }
            // A plain LoadScene requested during a Frame is carried out at the end of that same
            // Frame. One requested outside any frame loads at once, before the call returns.
            // Unity's SceneManager.LoadScene does not load immediately; it finishes the load in
            // the next frame.
            if (op != null) s_PendingLoads.Add(new PendingLoad { scene = scene, op = op, frame = Time.frameCount });
            else if (s_InFrame) s_PendingLoads.Add(new PendingLoad { scene = scene, frame = -1 });
            else DoLoad(scene);
        }

        static void RunPendingLoads()
        {
            foreach (PendingLoad p in s_PendingLoads.ToArray())
            {
                if (p.op != null && Time.frameCount <= p.frame) continue;
                s_PendingLoads.Remove(p);
                DoLoad(p.scene);
                p.op?.Complete();
            }
        }

        static void DoLoad(SceneEntry scene)
        {
            s_Loading = true;
            try
            {
                foreach (GameObject go in s_Objects.ToArray())
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
                s_Destroys.RemoveAll(d => Object.IsNull(d.Key));
                Compact();
                var kept = new HashSet<GameObject>(Roots());

                var fresh = new List<GameObject>();
                s_Suppress++;
                try
                {
                    scene.build?.Invoke();
                    ActiveSceneName = scene.name;
                    ActiveSceneBuildIndex = scene.index;
                    foreach (GameObject root in Roots()) if (!kept.Contains(root)) fresh.Add(root);
                    var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
                    foreach (GameObject root in fresh) FillTree(root, visited);
                }
                finally
                {
                    s_Suppress--;
                }

                Time.s_LevelLoadTime = Time.s_Time;
                foreach (GameObject root in fresh) ActivateTreeInner(root);

                if (s_FirstLoadDone)
                    foreach (Behaviour b in s_Behaviours.ToArray())
                        if (!b.m_Destroyed && b.m_GameObject.activeInHierarchy)
                            CallMessage(b, "OnLevelWasLoaded", scene.index, typeof(int));
                s_FirstLoadDone = true;
            }
            finally
            {
                s_Loading = false;
            }
        }

        static List<GameObject> Roots()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in s_Objects)
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) list.Add(go);
            return list;
        }

        // ---------------------------------------------------------------- Instantiate

        internal static Object InstantiateObject(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            if (src == null)
            {
                Object copy = original.ShallowClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root;
            s_Suppress++;
            try
            {
                root = CloneTree(src, map, pairs);
                foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
                root.name = src.name + "(Clone)";
                Transform rt = root.m_Transform, st = src.m_Transform;
                if (position.HasValue)
                {
                    rt.SetParentRaw(parent);
                    rt.position = position.Value;
                    rt.rotation = rotation ?? Quaternion.identity;
                }
                else if (parent == null)
                {
                    rt.m_LocalPosition = st.position;
                    rt.m_LocalRotation = st.rotation;
                }
                else if (worldPositionStays)
                {
                    rt.SetParentRaw(parent);
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
                else
                {
                    rt.SetParentRaw(parent);
                }
            }
            finally
            {
                s_Suppress--;
            }
            if (s_Suppress == 0) ActivateTreeInner(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.name, src.m_Transform is RectTransform ? new[] { typeof(RectTransform) } : null);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.m_Transform.CopyFrom(src.m_Transform);
            map[src] = dst;
            map[src.m_Transform] = dst.m_Transform;
            foreach (Component c in src.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = CreateComponent(dst, c.GetType());
                dst.m_Components.Add(cc);
                if (cc is Behaviour b)
                {
                    b.m_Enabled = ((Behaviour)c).m_Enabled;
                    s_Behaviours.Add(b);
                }
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform ch in src.m_Transform.m_Children.ToArray())
            {
                if (ch.gameObject.m_Destroyed) continue;
                GameObject cg = CloneTree(ch.gameObject, map, pairs);
                cg.m_Transform.SetParentRaw(dst.m_Transform);
            }
            return dst;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);
        }

        // Game scripts: the fields Unity serializes. Stand-in components: all their fields.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool stub = t.Assembly == s_StubsAssembly;
                foreach (FieldInfo f in t.GetFields(AllDeclared))
                {
                    if (f.IsLiteral) continue;
                    if (!stub && (!IsSerializedField(f) || !IsSerializableType(f.FieldType))) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), map, 0, stub));
                }
            }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth, bool stub)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Delegate) return v;
            if (IsUnityEvent(t))
            {
                // A cloned UnityEvent field gets a new, empty instance of the event. Unity's
                // Instantiate copies the event's serialized persistent listeners into the clone,
                // though not the runtime listeners added through AddListener.
                try { return Activator.CreateInstance(t, true); }
                catch { return v; }
            }
            if (depth > 8) return v;
            if (v is Array a && t.GetArrayRank() == 1)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map, depth + 1, stub), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object x in (IList)v) nl.Add(CloneValue(x, map, depth + 1, stub));
                return nl;
            }
            if (IsSerializableClass(t))
            {
                object n = NewInstance(t);
                if (n == null) return v;
                for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
                    foreach (FieldInfo f in k.GetFields(AllDeclared))
                        if (IsSerializedField(f) && IsSerializableType(f.FieldType))
                            f.SetValue(n, CloneValue(f.GetValue(v), map, depth + 1, stub));
                return n;
            }
            return v;
        }

        static object NewInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch
            {
                try { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
                catch { return null; }
            }
        }

        static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly) return false;
            if ((f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (IsUnityEvent(t)) return true;
            return IsSerializableClass(t);
        }

        static bool IsSerializableClass(Type t)
        {
            if (!t.IsClass || t.IsAbstract || t.IsGenericType || t == typeof(string)) return false;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if ((t.Attributes & TypeAttributes.Serializable) == 0) return false;
            string ns = t.Namespace ?? "";
            return !(ns == "System" || ns.StartsWith("System.") || ns.StartsWith("Microsoft.") || ns.StartsWith("Newtonsoft."));
        }

        static bool IsUnityEvent(Type t)
        {
            for (Type k = t; k != null; k = k.BaseType)
                if (k.Name == "UnityEventBase" && k.Namespace == "UnityEngine.Events") return true;
            return false;
        }

        static bool DerivesFromNamed(Type t, string name)
        {
            for (Type k = t; k != null; k = k.BaseType)
                if (k.Name == name) return true;
            return false;
        }

        // ---------------------------------------------------------------- serialized-field fill

        /// <summary>
        /// Fills what Unity's deserializer leaves non-null in the game scripts under root: strings "",
        /// arrays and Lists empty, [Serializable] classes new, UnityEngine.Object fields blank placeholders.
        /// </summary>
        public static void FillSerializedFields(GameObject root)
        {
            if (Object.IsNull(root)) return;
            s_Suppress++;
            try
            {
                FillTree(root, new HashSet<object>(ReferenceEqualityComparer.Instance));
            }
            finally
            {
                s_Suppress--;
            }
            if (s_Suppress == 0 && !s_Loading) ActivateTreeInner(root);
        }

        static void FillTree(GameObject go, HashSet<object> visited)
        {
            if (go.m_Destroyed) return;
            foreach (Component c in go.m_Components.ToArray())
                if (!c.m_Destroyed && c.GetType().Assembly != s_StubsAssembly && visited.Add(c))
                    FillFields(c, c.GetType(), go, new List<Type>(), visited);
            for (int i = 0; i < go.m_Transform.m_Children.Count; i++)
                FillTree(go.m_Transform.m_Children[i].gameObject, visited);
        }

        static void FillFields(object target, Type type, GameObject owner, List<Type> stack, HashSet<object> visited)
        {
            for (Type t = type; t != null && t != typeof(object) && t.Assembly != s_StubsAssembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AllDeclared))
                {
                    if (!IsSerializedField(f)) continue;
                    object v = f.GetValue(target);
                    if (v == null)
                    {
                        object nv = MakeDefault(f.FieldType, f.Name, owner, stack, visited);
                        if (nv != null) f.SetValue(target, nv);
                    }
                    else FillExisting(v, owner, stack, visited);
                }
        }

        static object MakeDefault(Type ft, string name, GameObject owner, List<Type> stack, HashSet<object> visited)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return ft.GetArrayRank() == 1 && IsSerializableType(ft.GetElementType()) ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(ft.GetGenericArguments()[0]) ? Activator.CreateInstance(ft) : null;
            // An unassigned UnityEngine.Object field gets a live object here rather than null. It
            // may be a new child GameObject with a RectTransform, a new component on such a child,
            // an existing component of that type found anywhere in the scene, or a new asset
            // instance. In a Unity player such a field stays null, so script null checks on it
            // give the opposite result.
            if (typeof(Object).IsAssignableFrom(ft)) return MakePlaceholder(ft, name, owner);
            if (IsUnityEvent(ft)) return NewInstance(ft);
            if (IsSerializableClass(ft))
            {
                if (stack.Contains(ft) || stack.Count > 7) return null;
                object inst = NewInstance(ft);
                if (inst == null) return null;
                visited.Add(inst);
                stack.Add(ft);
                FillFields(inst, ft, owner, stack, visited);
                stack.RemoveAt(stack.Count - 1);
                return inst;
            }
            return null;
        }

        static void FillExisting(object v, GameObject owner, List<Type> stack, HashSet<object> visited)
        {
            if (v is Object || v is string) return;
            Type t = v.GetType();
            if (t.IsValueType) return;
            if (v is Array a && t.GetArrayRank() == 1)
            {
                Type et = t.GetElementType();
                for (int i = 0; i < a.Length; i++)
                {
                    object x = a.GetValue(i);
                    if (x == null)
                    {
                        if (et == typeof(string)) a.SetValue("", i);
                        else if (IsSerializableClass(et)) a.SetValue(MakeDefault(et, "", owner, stack, visited), i);
                    }
                    else FillExisting(x, owner, stack, visited);
                }
                return;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                for (int i = 0; i < list.Count; i++)
                {
                    object x = list[i];
                    if (x == null)
                    {
                        if (et == typeof(string)) list[i] = "";
                        else if (IsSerializableClass(et)) list[i] = MakeDefault(et, "", owner, stack, visited);
                    }
                    else FillExisting(x, owner, stack, visited);
                }
                return;
            }
            if (IsSerializableClass(t) && !stack.Contains(t) && stack.Count <= 7 && visited.Add(v))
            {
                stack.Add(t);
                FillFields(v, t, owner, stack, visited);
                stack.RemoveAt(stack.Count - 1);
            }
        }

        static Object MakePlaceholder(Type ft, string name, GameObject owner)
        {
            if (ft.IsAbstract || ft.IsInterface || ft.ContainsGenericParameters || IsEngineBase(ft)) return null;
            if (ft == typeof(GameObject)) return NewChild(name, owner, false);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (typeof(Transform).IsAssignableFrom(ft)) return NewChild(name, owner, false).m_Transform;
                if (ft.Assembly != s_StubsAssembly)
                {
                    // A script component field reuses the first component of exactly that type
                    // found anywhere among the live objects, or else the first one of a derived
                    // type. In Unity, a serialized reference points only at the object assigned to
                    // it, and an unassigned one stays null.
                    Component existing = FindExisting(ft);
                    if (existing != null) return existing;
                }
                GameObject child = NewChild(name, owner, DerivesFromNamed(ft, "BaseWindow"));
                try
                {
                    Component comp = AddComponent(child, ft);
                    if (comp != null) return comp;
                }
                catch (Exception e)
                {
                    ReportException(e, "placeholder " + ft.Name + " for " + name);
                }
                Transform ct = child.m_Transform;
                if (ct.m_Parent != null) { ct.m_Parent.m_Children.Remove(ct); ct.m_Parent = null; }
                MarkDestroyed(child);
                return null;
            }
            try
            {
                var asset = (Object)Activator.CreateInstance(ft, true);
                asset.name = name;
                return asset;
            }
            catch (Exception e)
            {
                ReportException(e, "placeholder " + ft.Name + " for " + name);
                return null;
            }
        }

        // Placeholders carry a RectTransform: the scripts treat their objects as UI.
        static GameObject NewChild(string name, GameObject owner, bool inactive)
        {
            var g = new GameObject(name, typeof(RectTransform));
            if (inactive) g.m_ActiveSelf = false;
            g.m_Transform.SetParentRaw(owner.m_Transform);
            return g;
        }

        static Component FindExisting(Type ft)
        {
            Component sub = null;
            foreach (GameObject go in s_Objects)
            {
                if (go.m_Destroyed) continue;
                foreach (Component c in go.m_Components)
                {
                    if (c.m_Destroyed) continue;
                    if (c.GetType() == ft) return c;
                    if (sub == null && ft.IsInstanceOfType(c)) sub = c;
                }
            }
            return sub;
        }
    }
}
