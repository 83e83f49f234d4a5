// Stand-in for InControl's controls: InputControlType, InputControlState, OneAxisInputControl,
// InputControl (a device's button or axis, whose value the host sets) and TwoAxisInputControl
// (a stick or d-pad vector with circular dead zones).
using UnityEngine;

namespace InControl
{
    /// <summary>The controls of a gamepad. Each stick's four directions run Up, Down, Left, Right.</summary>
    public enum InputControlType
    {
        None,
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        LeftTrigger, RightTrigger, LeftBumper, RightBumper,
        Action1, Action2, Action3, Action4,
        Back, Start
    }

    public struct InputControlState
    {
        public float Value;
    }

    /// <summary>A value that each update commits; pressed while it is not zero.</summary>
    public class OneAxisInputControl
    {
        InputControlState m_Last;

        /// <summary>The state the control reports until the next update moves it to the last
        /// state (the game's replay writer sets it by name).</summary>
        public InputControlState nextState;

        public float Value => nextState.Value;
        public bool IsPressed => nextState.Value != 0f;
        public bool WasPressed => IsPressed && m_Last.Value == 0f;
        public bool WasReleased => !IsPressed && m_Last.Value != 0f;
        public bool HasChanged => nextState.Value != m_Last.Value;

        internal void Commit(float value)
        {
            m_Last = nextState;
            nextState.Value = value;
        }
    }

    /// <summary>One control of a device. The host sets its raw value; it holds until set again.</summary>
    public class InputControl : OneAxisInputControl
    {
        /// <summary>The raw value the next device update takes.</summary>
        internal float m_Set;

        internal InputControl(InputControlType target) => Target = target;

        internal InputControlType Target { get; }
        /// <summary>The value last taken, before the stick's dead zones.</summary>
        public float RawValue { get; private set; }

        /// <summary>Host API: the control's raw value from the next update on (buttons 0 or 1, axes 0 to 1).</summary>
        public void SetValue(float value) => m_Set = value;

        internal void Update(float value)
        {
            RawValue = m_Set;
            Commit(value);
        }
    }

    /// <summary>A vector with a circular dead zone: below LowerDeadZone it is zero, from UpperDeadZone on its length is 1.</summary>
    public class TwoAxisInputControl
    {
        /// <summary>The current value (the game's replay writer sets it by name).</summary>
        public Vector2 thisValue;
        Vector2 m_Last;

        public float LowerDeadZone { get; set; }
        public float UpperDeadZone { get; set; } = 1f;
        public Vector2 Value => thisValue;
        public Vector2 Vector => thisValue;
        public bool IsPressed => thisValue != Vector2.zero;
        public bool WasPressed => IsPressed && m_Last == Vector2.zero;
        public bool WasReleased => !IsPressed && m_Last != Vector2.zero;
        public bool HasChanged => thisValue != m_Last;

        internal void Commit(Vector2 raw)
        {
            m_Last = thisValue;
            float m = raw.magnitude;
            float span = UpperDeadZone - LowerDeadZone;
            float length = span > 0f ? Mathf.Clamp01((m - LowerDeadZone) / span) : 1f;
            thisValue = m > LowerDeadZone ? raw / m * length : Vector2.zero;
        }

        public static implicit operator Vector2(TwoAxisInputControl control) => control.Value;
    }
}
