// Stand-in for InControl's bindings: BindingSource, DeviceBindingSource (a control of the
// device), KeyBindingSource (a key read from UnityEngine.Input), the Key enum and
// BindingListenOptions (named by the vendored BindingSourceListener).
using System;
using UnityEngine;

namespace InControl
{
    /// <summary>The keys of the engine's keyboard (Key0..Key9 are the number row, Pad0..Pad9 the keypad).</summary>
    public enum Key
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9, PadEnter,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Space, Return, Escape, Tab, Backspace, Delete, Insert, Home, End, PageUp, PageDown,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    public class BindingListenOptions { }

    public abstract class BindingSource : InputControlSource
    {
        public abstract float GetValue(InputDevice inputDevice);
        public bool GetState(InputDevice inputDevice) => GetValue(inputDevice) != 0f;
    }

    public class DeviceBindingSource : BindingSource
    {
        readonly InputControlType m_Control;

        public DeviceBindingSource(InputControlType control) => m_Control = control;

        public override float GetValue(InputDevice inputDevice) =>
            inputDevice == null || m_Control == InputControlType.None ? 0f : inputDevice.GetControl(m_Control).Value;
    }

    /// <summary>1 while the key is held, whatever device the action set reads.</summary>
    public class KeyBindingSource : BindingSource
    {
        readonly KeyCode m_Code;

        public KeyBindingSource(Key key) => m_Code = ToKeyCode(key);

        public override float GetValue(InputDevice inputDevice) => m_Code != KeyCode.None && Input.GetKey(m_Code) ? 1f : 0f;

        static KeyCode ToKeyCode(Key key)
        {
            if (key >= Key.Key0 && key <= Key.Key9) return KeyCode.Alpha0 + (key - Key.Key0);
            if (key >= Key.Pad0 && key <= Key.Pad9) return KeyCode.Keypad0 + (key - Key.Pad0);
            if (key == Key.PadEnter) return KeyCode.KeypadEnter;
            return Enum.TryParse(key.ToString(), out KeyCode code) ? code : KeyCode.None;
        }
    }
}
