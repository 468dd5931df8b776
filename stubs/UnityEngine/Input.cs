// Stand-in for the Unity engine (UnityEngine): keyboard Input fed by Engine.PressKey
// (a pressed key is down during the next Engine.Frame only, up the frame after).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106,
        K = 107, L = 108, M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116,
        U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260,
        Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadEnter = 271,
    }

    public class Input
    {
        static readonly object s_Lock = new object();
        static readonly HashSet<KeyCode> s_Queued = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { lock (s_Lock) return s_Down.Contains(key); }
        /// <summary>
        /// This reads the same set as GetKeyDown, so a held key is true only in the one frame after
        /// it is queued, unlike Unity, where GetKey stays true every frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { lock (s_Lock) return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { lock (s_Lock) return s_Up.Contains(key); }

        internal static void Queue(KeyCode key) { lock (s_Lock) s_Queued.Add(key); }

        // Start of a frame: last frame's keys go up, queued keys go down.
        internal static void BeginFrame()
        {
            lock (s_Lock)
            {
                s_Up.Clear();
                s_Up.UnionWith(s_Down);
                s_Down.Clear();
                s_Down.UnionWith(s_Queued);
                s_Queued.Clear();
            }
        }

        internal static void ResetAll()
        {
            lock (s_Lock) { s_Queued.Clear(); s_Down.Clear(); s_Up.Clear(); }
        }
    }
}
