// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in one JSON file
// (PlayerPrefs.json) in Application.persistentDataPath, written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly object s_Lock = new object();
        static Store s_Store;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                if (s_Store == null)
                {
                    string path = FilePath;
                    if (File.Exists(path))
                        s_Store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
                    if (s_Store == null) s_Store = new Store();
                    if (s_Store.ints == null) s_Store.ints = new Dictionary<string, int>();
                    if (s_Store.floats == null) s_Store.floats = new Dictionary<string, float>();
                    if (s_Store.strings == null) s_Store.strings = new Dictionary<string, string>();
                }
                return s_Store;
            }
        }

        // Stand-in only: forget the cache so the next call reads the file again.
        internal static void Unload() { lock (s_Lock) s_Store = null; }

        static void Write()
        {
            string path = FilePath;
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(s_Store, Formatting.Indented));
            File.Move(tmp, path, true);
        }

        static void Remove(Store d, string key)
        {
            d.ints.Remove(key);
            d.floats.Remove(key);
            d.strings.Remove(key);
        }

        /// <summary>
        /// Every setter, DeleteKey and DeleteAll rewrite the whole JSON file at once, unlike Unity,
        /// which keeps changes in memory until Save or until the application quits.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            lock (s_Lock) { var d = Data; Remove(d, key); d.ints[key] = value; Write(); }
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock) return Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static void SetFloat(string key, float value)
        {
            lock (s_Lock) { var d = Data; Remove(d, key); d.floats[key] = value; Write(); }
        }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock) return Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static void SetString(string key, string value)
        {
            lock (s_Lock) { var d = Data; Remove(d, key); d.strings[key] = value ?? ""; Write(); }
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock) return Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static bool HasKey(string key)
        {
            lock (s_Lock) { var d = Data; return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key); }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock) { Remove(Data, key); Write(); }
        }

        public static void DeleteAll()
        {
            lock (s_Lock) { s_Store = new Store(); Write(); }
        }

        public static void Save()
        {
            lock (s_Lock) { var d = Data; Write(); }
        }
    }
}
