// The host's scene-building helpers: objects by path, fields set by name (the scene file's values),
// and the per-object sub-views a scene file would carry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public static class SceneKit
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>A new GameObject (with a RectTransform, as UI objects have) under parent.</summary>
        public static GameObject Obj(string name, GameObject parent = null, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent.transform, false);
            if (!active) go.SetActive(false);
            return go;
        }

        /// <summary>A new GameObject named name under parent carrying a T.</summary>
        public static T Add<T>(string name, GameObject parent = null, bool active = true) where T : Component
        {
            return Obj(name, parent, active).AddComponent<T>();
        }

        public static Component Add(Type type, string name, GameObject parent = null, bool active = true)
        {
            return Obj(name, parent, active).AddComponent(type);
        }

        static FieldInfo FindField(Type type, string field)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Fields);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, field);
        }

        /// <summary>Sets a (usually private, serialized) field, as the scene file would.</summary>
        public static void Set(object target, string field, object value)
        {
            FieldInfo f = FindField(target.GetType(), field);
            if (value is GameObject go && typeof(Component).IsAssignableFrom(f.FieldType))
                value = go.GetComponent(f.FieldType);
            else if (value is Component c && f.FieldType == typeof(GameObject))
                value = c.gameObject;
            f.SetValue(target, value);
        }

        public static T Get<T>(object target, string field)
        {
            return (T)FindField(target.GetType(), field).GetValue(target);
        }

        public static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        /// <summary>The serialized fields of a game behaviour, base classes included.</summary>
        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object) && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (IsSerialized(f)) yield return f;
        }

        public static bool IsGameBehaviour(Type t)
        {
            return typeof(MonoBehaviour).IsAssignableFrom(t) && t.Assembly != typeof(MonoBehaviour).Assembly && !t.IsAbstract;
        }

        public static bool DerivesFrom(Type t, string baseName)
        {
            for (; t != null; t = t.BaseType) if (t.Name == baseName) return true;
            return false;
        }

        /// <summary>
        /// A scene file gives each object its own sub-views (a floor its menus, a factory its money
        /// labels); the engine's fill would instead link every such field to one existing component.
        /// So every empty serialized field of a game behaviour type under root gets a child of its own
        /// named after the field, unless shared(type) says the scene's single one is meant (then the
        /// engine's fill links it, or shared returns the object to use).
        /// </summary>
        public static void OwnViews(IEnumerable<GameObject> roots, Func<Type, Component> shared)
        {
            // Repeated until nothing new appears: a window made on demand holds sub-views of its own.
            for (bool created = true; created;)
            {
                created = false;
                var work = new Stack<GameObject>(roots);
                while (work.Count > 0)
                {
                    GameObject go = work.Pop();
                    foreach (Component c in go.GetComponents<Component>())
                    {
                        if (c == null || !IsGameBehaviour(c.GetType())) continue;
                        foreach (FieldInfo f in SerializedFields(c.GetType()))
                        {
                            if (!IsGameBehaviour(f.FieldType) || !ReferenceEquals(f.GetValue(c), null)) continue;
                            Component s = shared(f.FieldType);
                            if (s != null) { f.SetValue(c, s); created = true; continue; }
                            // A field of the holder's own type points at a scene neighbour, not a new child.
                            if (IsShared(f.FieldType) || f.FieldType.IsAssignableFrom(c.GetType())) continue;
                            f.SetValue(c, Add(f.FieldType, f.Name, go, !DerivesFrom(f.FieldType, "BaseWindow")));
                            created = true;
                        }
                    }
                    for (int i = go.transform.childCount - 1; i >= 0; i--) work.Push(go.transform.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>Types the scene holds once (singletons and managers): the engine's fill links them.</summary>
        public static readonly HashSet<Type> SharedTypes = new HashSet<Type>();

        static bool IsShared(Type t)
        {
            foreach (Type s in SharedTypes) if (s.IsAssignableFrom(t)) return true;
            return false;
        }

        /// <summary>The game's data folder (game/data, copied to the output as data/).</summary>
        public static string DataDir
        {
            get
            {
                string copied = Path.Combine(AppContext.BaseDirectory, "data");
                if (Directory.Exists(copied)) return copied;
                for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
                {
                    string candidate = Path.Combine(dir, "game", "data");
                    if (Directory.Exists(candidate)) return candidate;
                }
                return copied;
            }
        }

        public static TextAsset ReadAsset(string file, string name)
        {
            string path = Path.Combine(DataDir, file);
            var asset = new TextAsset(File.Exists(path) ? File.ReadAllText(path) : "");
            asset.name = name;
            if (!File.Exists(path)) Console.Error.WriteLine("host: missing data file " + path);
            return asset;
        }

        public static Sprite Sprite(string name)
        {
            var s = new Sprite();
            s.name = name;
            return s;
        }
    }

    /// <summary>
    /// Scene data applied after the engine's fill and before any Awake (its object is the scene's
    /// first root): references the scene file leaves empty on purpose, which the fill would
    /// otherwise have linked to an existing component.
    /// </summary>
    public class SceneLinks : MonoBehaviour
    {
        internal readonly List<Action> afterFill = new List<Action>();

        void Awake()
        {
            foreach (Action a in afterFill) a();
        }
    }
}
