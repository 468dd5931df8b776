// Part of a stand-in for the Unity engine (UnityEngine): the device and OS parts the scripts call.
// Each call is recorded with Engine.Log and answered as a device with nothing installed would:
// Handheld's movie, the Java bridge (AndroidJavaClass/AndroidJavaObject), Social.localUser, and
// the SystemLanguage/TextAnchor enums.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public enum FullScreenMovieControlMode
    {
        Hidden = 3,
    }

    public enum FullScreenMovieScalingMode
    {
        AspectFit = 1,
    }

    public class Handheld
    {
        /// <summary>Records the request; there is no player, so the movie "ends" at once.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Engine.Log("PlayFullScreenMovie " + path);
            return true;
        }
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
    }

    public enum TextAnchor
    {
        MiddleRight = 5,
    }

    /// <summary>
    /// A proxy for a Java object. Every call is recorded ("AndroidJava &lt;object&gt; &lt;Call|CallStatic|GetStatic&gt;
    /// &lt;name&gt; &lt;args&gt;"); a call answers default(T), "" for a string, and a new proxy for an
    /// AndroidJavaObject, so chains go on being recorded. The Java side answers for real where the
    /// game needs it: java.util.Locale's getDefault().getLanguage() is the machine's language
    /// (env GAME_DEVICE_LANGUAGE overrides it), android.content.Intent's constants are Android's,
    /// and the Magnet ad facade has an ad to give while Ads.AdNetwork.VideoAvailable is on.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        const string LocaleClass = "java.util.Locale";
        const string MagnetFacadeClass = "ir.magnet.facade.MagnetUnityFacade";

        const string IntentClass = "android.content.Intent";

        // android.content.Intent's constants the share intent reads (their values in Android).
        static readonly Dictionary<string, string> IntentConstants = new Dictionary<string, string>
        {
            { "ACTION_SEND", "android.intent.action.SEND" },
            { "EXTRA_TEXT", "android.intent.extra.TEXT" },
            { "EXTRA_SUBJECT", "android.intent.extra.SUBJECT" },
            { "EXTRA_STREAM", "android.intent.extra.STREAM" },
        };

        static string s_MagnetListener;

        static AndroidJavaObject()
        {
            Engine.ResetHook += () => s_MagnetListener = null;
        }

        internal readonly string m_ClassName;
        internal readonly string m_Label;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = Normalize(className);
            m_Label = m_ClassName;
            Engine.Log("AndroidJava " + m_Label + " new" + Format(args));
        }

        internal AndroidJavaObject(string className, string label)
        {
            m_ClassName = Normalize(className);
            m_Label = label;
        }

        public void Call(string methodName, params object[] args)
        {
            Record("Call", methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            Record("Call", methodName, args);
            if (typeof(ReturnType) == typeof(string) && m_ClassName == LocaleClass && methodName == "getLanguage")
                return (ReturnType)(object)DeviceLanguage();
            return Answer<ReturnType>(m_Label + "." + methodName + "()", null);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Record("CallStatic", methodName, args);
            if (m_ClassName == MagnetFacadeClass) MagnetFacade(methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            Record("CallStatic", methodName, args);
            if (m_ClassName == MagnetFacadeClass)
            {
                MagnetFacade(methodName, args);
                if (methodName == "IsAdReady" && typeof(ReturnType) == typeof(string))
                    return (ReturnType)(object)"false";
            }
            string javaType = m_ClassName == LocaleClass && methodName == "getDefault" ? LocaleClass : null;
            return Answer<ReturnType>(m_Label + "." + methodName + "()", javaType);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            Record("GetStatic", fieldName, null);
            string constant;
            if (typeof(FieldType) == typeof(string) && m_ClassName == IntentClass && IntentConstants.TryGetValue(fieldName, out constant))
                return (FieldType)(object)constant;
            return Answer<FieldType>(m_Label + "." + fieldName, null);
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return m_Label;
        }

        /// <summary>Stand-in for the Java side's UnityPlayer.UnitySendMessage: at the next frame,
        /// sends method(arg) to the active GameObject named gameObjectName.</summary>
        public static void UnitySendMessage(string gameObjectName, string method, string arg)
        {
            Engine.Log("UnitySendMessage " + gameObjectName + " " + method + " " + arg);
            Deferred.Add(null, () =>
            {
                foreach (GameObject go in Engine.AllObjects())
                {
                    if (go.name != gameObjectName || !go.activeInHierarchy) continue;
                    go.SendMessage(method, arg);
                    return;
                }
                Debug.LogError("SendMessage: object " + gameObjectName + " not found!");
            });
        }

        // The Magnet facade: the listener set by setUnityAdListener hears that the interstitial
        // loaded while ads are available (Ads.AdNetwork.VideoAvailable), else that none did.
        static void MagnetFacade(string methodName, object[] args)
        {
            if (methodName == "setUnityAdListener" && args != null && args.Length > 1)
                s_MagnetListener = args[1] as string;
            else if (methodName == "LoadInterstitial" && s_MagnetListener != null)
            {
                string adUnitId = args != null && args.Length > 1 ? args[1] as string : "";
                UnitySendMessage(s_MagnetListener, "onMagnetEventReceived", Ads.AdNetwork.VideoAvailable
                    ? "RECEIVED|" + adUnitId : "FAILED|" + adUnitId + "|no ad available");
            }
        }

        static T Answer<T>(string label, string javaType)
        {
            if (typeof(T) == typeof(string)) return (T)(object)"";
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(javaType ?? label, label);
            return default(T);
        }

        void Record(string kind, string name, object[] args)
        {
            Engine.Log("AndroidJava " + m_Label + " " + kind + " " + name + Format(args));
        }

        static string Format(object[] args)
        {
            if (args == null || args.Length == 0) return "";
            var sb = new StringBuilder();
            foreach (object a in args) sb.Append(' ').Append(a == null ? "null" : a.ToString());
            return sb.ToString();
        }

        static string Normalize(string className)
        {
            return (className ?? "").Replace('/', '.');
        }

        static string DeviceLanguage()
        {
            string env = Environment.GetEnvironmentVariable("GAME_DEVICE_LANGUAGE");
            if (!string.IsNullOrEmpty(env)) return env.Trim().ToLowerInvariant();
            string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            return string.IsNullOrEmpty(lang) || lang == "iv" ? "en" : lang;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, (className ?? "").Replace('/', '.'))
        {
        }
    }

    public static class Social
    {
        static LocalUser s_LocalUser = new LocalUser();

        static Social()
        {
            Engine.ResetHook += () => s_LocalUser = new LocalUser();
        }

        public static ILocalUser localUser
        {
            get { return s_LocalUser; }
        }

        /// <summary>The platform user: the one the device is signed in to, named by the device setting
        /// GAME_PLATFORM_USER (without it signing in fails), with an id that is the user's own on every
        /// device ("local-" + the user's name).</summary>
        sealed class LocalUser : ILocalUser
        {
            bool m_Authenticated;
            string m_Name;

            public string userName
            {
                get { return m_Authenticated ? m_Name : ""; }
            }

            public string id
            {
                get { return m_Authenticated ? "local-" + m_Name : ""; }
            }

            public void Authenticate(Action<bool> callback)
            {
                m_Name = Environment.GetEnvironmentVariable("GAME_PLATFORM_USER");
                m_Authenticated = !string.IsNullOrEmpty(m_Name);
                Engine.Log("Social Authenticate " + (m_Authenticated ? m_Name : "failed: no platform user"));
                if (callback != null) callback(m_Authenticated);
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
    }
}
