// Stand-in for UnityEngine.Input and KeyCode: the host presses and releases keys (Engine.Press and
// Release); GetKeyDown and GetKeyUp report the change on the first frame after it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Print = 316, SysReq, Break, Menu,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Prev = new HashSet<KeyCode>(), s_Now = new HashSet<KeyCode>();

        internal static void Reset() { s_Held.Clear(); s_Prev.Clear(); s_Now.Clear(); }
        internal static void SetKey(KeyCode key, bool down) { if (down) s_Held.Add(key); else s_Held.Remove(key); }
        internal static void NextFrame()
        {
            s_Prev = s_Now;
            s_Now = new HashSet<KeyCode>(s_Held);
        }

        public static bool GetKey(KeyCode key) => s_Now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Now.Contains(key) && !s_Prev.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_Now.Contains(key) && s_Prev.Contains(key);
        public static bool anyKey => s_Now.Count > 0;

        // The default input manager's axes and buttons.
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D);
                case "Vertical": return Axis(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W);
                default: throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }
        /// <summary>
        /// Each axis snaps straight to -1, 0 or 1 in the frame a key changes, and opposing keys
        /// held together give 0; Unity's GetAxis instead eases keyboard axes toward that value, as
        /// only GetAxisRaw does not.
        /// </summary>
        static float Axis(KeyCode neg, KeyCode neg2, KeyCode pos, KeyCode pos2) =>
            (GetKey(pos) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg) || GetKey(neg2) ? 1f : 0f);

        public static bool GetButtonDown(string buttonName)
        {
            switch (buttonName)
            {
                case "Submit": return GetKeyDown(KeyCode.Return) || GetKeyDown(KeyCode.KeypadEnter) || GetKeyDown(KeyCode.Space);
                case "Cancel": return GetKeyDown(KeyCode.Escape);
                case "Jump": return GetKeyDown(KeyCode.Space);
                case "Fire1": return GetKeyDown(KeyCode.LeftControl) || GetKeyDown(KeyCode.Mouse0);
                default: throw new System.ArgumentException("Input Button " + buttonName + " is not setup.");
            }
        }
    }
}
