// The device around the game: starts it as a fresh process would, runs frames, and takes taps,
// typing and keys by hierarchy path. Program.cs drives it from standard input; tests call it directly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public class GameHost
    {
        public const float FrameTime = 1f / 30f;

        /// <summary>Where the host writes what it says (the console for the program; tests may swap it).</summary>
        public TextWriter Output = Console.Out;

        /// <summary>
        /// Starts the game with that persistent folder and Parse server folder: statics as a new
        /// process has them, the splash scene loaded, frames run until MainScene2 has loaded the city
        /// (or 60 s of game time passed).
        /// </summary>
        public static GameHost Start(string dataDir, string serverDir)
        {
            var host = new GameHost();
            host.Boot(dataDir, serverDir);
            for (int i = 0; i < 60 * 30 && !host.CityLoaded(); i++)
            {
                Engine.Frame(FrameTime);
                if (Engine.ActiveSceneName == Scenes.MainName) InitAfterLoad();
            }
            return host;
        }

        /// <summary>Everything Start does but running frames: the program runs them in real time.
        /// A scene name starts that scene of the host's (ScenesTools) instead of the splash.</summary>
        internal void Boot(string dataDir, string serverDir, string scene = null)
        {
            if (dataDir != null)
            {
                Directory.CreateDirectory(dataDir);
                Application.SetPersistentDataPath(dataDir);
            }
            if (serverDir != null)
            {
                Directory.CreateDirectory(serverDir);
                Parse.Server.LocalServer.Folder = serverDir;
            }
            Engine.Reset();
            // The first start of a process finds the statics fresh; a later one resets them.
            if (s_booted) ResetGameStatics();
            s_booted = true;
            Scenes.Register();
            if (scene == null) Engine.LoadScene(0);
            else Engine.LoadScene(scene);
        }

        static bool s_booted;

        // Static initialisers that need the scene (they read GameManager.instance): re-run once it is loaded.
        static readonly List<Type> s_initAfterLoad = new List<Type>();

        /// <summary>The game's static fields as a new process has them: defaults, then the static initialisers re-run.</summary>
        public static void ResetGameStatics()
        {
            Type[] types;
            try { types = typeof(GameManager).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type type in types)
            {
                if (type.ContainsGenericParameters) continue;
                foreach (FieldInfo f in type.GetFields(flags))
                {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    try { f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null); }
                    catch (Exception) { }
                }
                try { RunInitializer(type); }
                catch (Exception) { s_initAfterLoad.Add(type); }
            }
        }

        internal static void InitAfterLoad()
        {
            foreach (Type type in s_initAfterLoad)
            {
                try { RunInitializer(type); }
                catch (Exception e) { Console.Error.WriteLine("host: static initialiser of " + type.Name + ": " + (e.InnerException ?? e).Message); }
            }
            s_initAfterLoad.Clear();
        }

        // Runs a type's static initialiser again. Reflection's Invoke of a type initializer does
        // nothing once it has run (.NET 8 and later), so a small method calls it instead.
        static void RunInitializer(Type type)
        {
            ConstructorInfo cctor = type.TypeInitializer;
            if (cctor == null) return;
            var method = new System.Reflection.Emit.DynamicMethod("rerun_" + type.Name, null, System.Type.EmptyTypes, type.Module, true);
            var il = method.GetILGenerator();
            il.Emit(System.Reflection.Emit.OpCodes.Call, cctor);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            ((Action)method.CreateDelegate(typeof(Action)))();
        }

        /// <summary>MainScene2 is loaded, a city is loaded into it, and the loading view is hidden.</summary>
        public bool CityLoaded()
        {
            if (Engine.ActiveSceneName != Scenes.MainName) return false;
            GameManager gm = GameManager.instance;
            GUIManager gui = GUIManager.instance;
            if (gm == null || gui == null || gui._cityLoadingView == null) return false;
            try
            {
                if (gm.GetCurrentCityOnlyForBotTest() == null) return false;
            }
            catch (Exception)
            {
                return false;
            }
            return !gui._cityLoadingView.gameObject.activeSelf;
        }

        /// <summary>Game time passes: fixed 1/30 s frames.</summary>
        public void Step(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames && !Engine.QuitRequested; i++) Engine.Frame(FrameTime);
        }

        static IEnumerable<GameObject> AtPath(string path)
        {
            path = path.Trim().Trim('/');
            foreach (GameObject go in Engine.AllObjects())
                if (go != null && Engine.PathOf(go) == path) yield return go;
        }

        /// <summary>Clicks the active, interactable Button at that path.</summary>
        public bool Tap(string path)
        {
            bool found = false;
            foreach (GameObject go in AtPath(path))
            {
                Button b = go.GetComponent<Button>();
                if (b == null || !go.activeInHierarchy || !b.isActiveAndEnabled) continue;
                found = true;
                if (!b.IsInteractable()) continue;
                b.onClick.Invoke();
                return true;
            }
            Output.WriteLine(found ? "not interactable: " + path : "no button at " + path);
            return false;
        }

        /// <summary>Fills the active, interactable InputField at that path and ends the edit.</summary>
        public bool Type(string path, string text)
        {
            bool found = false;
            foreach (GameObject go in AtPath(path))
            {
                InputField field = go.GetComponent<InputField>();
                if (field == null || !go.activeInHierarchy || !field.isActiveAndEnabled) continue;
                found = true;
                if (!field.IsInteractable()) continue;
                field.text = text;
                field.onEndEdit.Invoke(text);
                return true;
            }
            Output.WriteLine(found ? "not interactable: " + path : "no input field at " + path);
            return false;
        }

        /// <summary>A key down for the next frame (Escape is the phone's back button).</summary>
        public bool Key(string name)
        {
            KeyCode key;
            if (!Enum.TryParse(name.Trim(), true, out key))
            {
                Output.WriteLine("no key " + name);
                return false;
            }
            Engine.PressKey(key);
            return true;
        }

        /// <summary>The screen: every active object that shows text or a sprite or takes a tap, by path,
        /// with its text (a sprite: its name and position).</summary>
        public string Show()
        {
            var sb = new StringBuilder();
            foreach (GameObject root in Engine.AllObjects())
                if (root != null && root.transform.parent == null) ShowTree(root, sb);
            return sb.ToString();
        }

        static void ShowTree(GameObject go, StringBuilder sb)
        {
            if (!go.activeInHierarchy) return;
            string path = null;
            Button b = go.GetComponent<Button>();
            if (b != null && b.enabled)
                sb.Append("[button] ").Append(path = Engine.PathOf(go)).Append(b.IsInteractable() ? "" : " (disabled)").Append('\n');
            InputField input = go.GetComponent<InputField>();
            if (input != null && input.enabled)
                sb.Append("[input] ").Append(path ?? (path = Engine.PathOf(go))).Append(input.IsInteractable() ? "" : " (disabled)")
                    .Append(": ").Append(input.text).Append('\n');
            else
            {
                Text text = go.GetComponent<Text>();
                if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
                    sb.Append("[text] ").Append(path ?? Engine.PathOf(go)).Append(": ").Append(text.text.Replace("\n", " / ")).Append('\n');
            }
            SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
            if (sprite != null && sprite.enabled && sprite.sprite != null)
                sb.Append("[sprite] ").Append(path ?? Engine.PathOf(go)).Append(": ").Append(sprite.sprite.name)
                    .Append(string.Format(CultureInfo.InvariantCulture, " at ({0:0.##}, {1:0.##})", go.transform.position.x, go.transform.position.y)).Append('\n');
            for (int i = 0; i < go.transform.childCount; i++) ShowTree(go.transform.GetChild(i).gameObject, sb);
        }

        /// <summary>The player follows the link of the verification mail sent to that e-mail: the server marks it verified.</summary>
        public bool Verify(string email)
        {
            email = email.Trim();
            bool verified = Parse.Server.LocalServer.VerifyEmail(email);
            Output.WriteLine(verified ? "verified " + email : "no account has the e-mail " + email);
            return verified;
        }

        /// <summary>The app goes to the background.</summary>
        public void Pause() { Engine.SetPaused(true); }

        /// <summary>The app comes back.</summary>
        public void Resume() { Engine.SetPaused(false); }

        /// <summary>The player leaves: the app is paused, then quit.</summary>
        public void Quit()
        {
            Engine.SetPaused(true);
            Engine.SendQuit();
        }
    }
}
