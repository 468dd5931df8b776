// Stand-in for the Unity engine (UnityEngine): Debug logging. Quiet unless the
// environment variable GAME_DEBUG is "1"; then every line goes to standard error.
using System;

namespace UnityEngine
{
    public class Debug
    {
        internal static bool Enabled => Environment.GetEnvironmentVariable("GAME_DEBUG") == "1";

        internal static void Write(string kind, object message)
        {
            if (!Enabled) return;
            Console.Error.WriteLine("[" + kind + "] " + (message == null ? "Null" : message.ToString()));
        }

        public static void Log(object message) { Write("Log", message); }
        /// <summary>
        /// In this stub the context object is ignored, whereas Unity uses it to link the console
        /// entry to that object.
        /// </summary>
        public static void Log(object message, Object context) { Write("Log", message); }
        public static void LogFormat(string format, params object[] args) { Write("Log", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogWarning(object message, Object context) { Write("Warning", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning", string.Format(format, args)); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, Object context) { Write("Error", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception", exception); }
    }
}
