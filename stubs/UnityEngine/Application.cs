// Stand-in for the Unity engine (UnityEngine): Application and SystemInfo on an Android device.
// persistentDataPath comes from GAME_DATA_DIR (default ~/.idlecity/device) or SetPersistentDataPath;
// OpenURL and CaptureScreenshot are recorded in Engine.DeviceLog; Quit sets Engine.QuitRequested.
using System;
using System.IO;

namespace UnityEngine
{
    public class Application
    {
        static string s_PersistentDataPath;
        static string s_DataPath;

        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    s_PersistentDataPath = !string.IsNullOrEmpty(env) ? env
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".idlecity", "device");
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
        }

        // Stand-in only: the host and tests choose the device's data folder.
        public static void SetPersistentDataPath(string path)
        {
            s_PersistentDataPath = path;
            PlayerPrefs.Unload();
            SystemInfo.Unload();
        }

        public static string dataPath
        {
            get { return s_DataPath ?? Directory.GetCurrentDirectory(); }
        }

        // Stand-in only.
        public static void SetDataPath(string path) { s_DataPath = path; }

        // Player settings of the build
        public static string productName => "IdleCity";
        /// <summary>
        /// This value is fixed here, whereas Unity reads productName and identifier from the
        /// build's player settings.
        /// </summary>
        public static string identifier => "com.example.idlecity";

        /// <summary>
        /// Both flags are fixed in this stub, whereas Unity reports them for the platform the
        /// player actually runs on.
        /// </summary>
        public static bool isEditor => false;
        public static bool isMobilePlatform => true;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// In this stub the URL is only logged; on a device, Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Engine.Log("OpenURL " + url); }

        public static void Quit()
        {
            // In this stub Quit only raises a flag, whereas Unity's Quit ends the player on
            // Android.
            Engine.QuitRequested = true;
            Engine.Log("Application.Quit");
        }

        public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 0); }

        /// <summary>
        /// In this stub the file is always a blank 1x1 image and superSize is ignored, whereas
        /// Unity saves the rendered screen, scaled up by superSize.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
            File.WriteAllBytes(path, BlankPng());
            Engine.Log("CaptureScreenshot " + path);
        }

        // A valid 1x1 transparent PNG.
        static byte[] BlankPng()
        {
            return Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
        }

        internal static void ResetAll() { targetFrameRate = -1; }
    }

    public sealed class SystemInfo
    {
        static string s_Id;
        static readonly object s_Lock = new object();

        // A GUID made once per device folder and kept in it.
        public static string deviceUniqueIdentifier
        {
            get
            {
                lock (s_Lock)
                {
                    if (s_Id != null) return s_Id;
                    string file = Path.Combine(Application.persistentDataPath, "device-id.txt");
                    if (File.Exists(file)) s_Id = File.ReadAllText(file).Trim();
                    if (string.IsNullOrEmpty(s_Id))
                    {
                        s_Id = Guid.NewGuid().ToString("N");
                        File.WriteAllText(file, s_Id);
                    }
                    return s_Id;
                }
            }
        }

        internal static void Unload() { lock (s_Lock) s_Id = null; }
    }
}
