// Stand-in for InControl's devices: InputDevice (its controls set by the host, not read from
// hardware), NativeInputDevice (a gamepad that keeps its motor values), UnityInputDevice and
// UnityInputDeviceProfile (the keyboard device: it counts as used while a key is held).
using System;
using System.Linq;
using UnityEngine;

namespace InControl
{
    public class InputDevice
    {
        const float StickLowerDeadZone = 0.2f, StickUpperDeadZone = 0.9f;
        internal static readonly InputDevice Null = new InputDevice("None") { DeviceClass = InputDeviceClass.Unknown };

        readonly InputControl[] m_Controls = Enum.GetValues<InputControlType>().Select(t => new InputControl(t)).ToArray();

        /// <summary>A gamepad; the host attaches it with InputManager.AttachDevice and sets its controls.</summary>
        public InputDevice(string name)
        {
            Name = Meta = name;
            DeviceClass = InputDeviceClass.Controller;
            foreach (var stick in new[] { LeftStick, RightStick, Direction })
            {
                stick.LowerDeadZone = StickLowerDeadZone;
                stick.UpperDeadZone = StickUpperDeadZone;
            }
        }

        public string Name { get; protected set; }
        public string Meta { get; protected set; }
        public InputDeviceClass DeviceClass { get; protected set; }
        public InputDeviceStyle DeviceStyle { get; protected set; }
        /// <summary>Every device that can be attached here runs on this platform.</summary>
        public bool IsSupportedOnThisPlatform => true;
        /// <summary>Whether the last update found input on the device.</summary>
        internal bool HasInput { get; set; }

        public TwoAxisInputControl LeftStick { get; } = new TwoAxisInputControl();
        public TwoAxisInputControl RightStick { get; } = new TwoAxisInputControl();
        public TwoAxisInputControl DPad { get; } = new TwoAxisInputControl();
        /// <summary>The left stick or the d-pad, whichever is pushed further.</summary>
        public TwoAxisInputControl Direction { get; } = new TwoAxisInputControl();
        public InputControl LeftTrigger => GetControl(InputControlType.LeftTrigger);
        public InputControl LeftBumper => GetControl(InputControlType.LeftBumper);
        public InputControl RightBumper => GetControl(InputControlType.RightBumper);

        public InputControl GetControl(InputControlType type) => m_Controls[(int)type];

        internal virtual void Update()
        {
            Vector2 left = Raw(InputControlType.LeftStickUp), dpad = Raw(InputControlType.DPadUp);
            LeftStick.Commit(left);
            RightStick.Commit(Raw(InputControlType.RightStickUp));
            DPad.Commit(dpad);
            Direction.Commit(left.sqrMagnitude >= dpad.sqrMagnitude ? left : dpad);
            foreach (var c in m_Controls) c.Update(Processed(c));
            HasInput = m_Controls.Any(c => c.IsPressed);
        }

        // The raw vector of the four directions starting at up (up, down, left, right).
        Vector2 Raw(InputControlType up) =>
            new Vector2(GetControl(up + 3).m_Set - GetControl(up + 2).m_Set,
                GetControl(up).m_Set - GetControl(up + 1).m_Set);

        // A stick direction takes its share of the stick's value after the dead zones.
        float Processed(InputControl c)
        {
            if (c.Target >= InputControlType.LeftStickUp && c.Target <= InputControlType.LeftStickRight)
                return Share(LeftStick.Value, c.Target - InputControlType.LeftStickUp);
            if (c.Target >= InputControlType.RightStickUp && c.Target <= InputControlType.RightStickRight)
                return Share(RightStick.Value, c.Target - InputControlType.RightStickUp);
            return c.m_Set;
        }

        static float Share(Vector2 v, int direction) =>
            Mathf.Max(0f, direction == 0 ? v.y : direction == 1 ? -v.y : direction == 2 ? -v.x : v.x);
    }

    public class NativeInputDevice : InputDevice
    {
        public NativeInputDevice(string name) : base(name) { }

        public float LeftMotor { get; private set; }
        public float RightMotor { get; private set; }

        public void Vibrate(float leftMotor, float rightMotor)
        {
            LeftMotor = leftMotor;
            RightMotor = rightMotor;
        }
    }

    public class UnityInputDeviceProfile
    {
        public string Name { get; protected set; }
        public string Meta { get; protected set; }
        public InputDeviceClass DeviceClass { get; protected set; }
        public InputDeviceStyle DeviceStyle { get; protected set; }
    }

    /// <summary>A device described by a profile. A keyboard one has input while any key is held
    /// (its keys reach actions through their key bindings).</summary>
    public class UnityInputDevice : InputDevice
    {
        public UnityInputDevice(UnityInputDeviceProfile profile) : base(profile.Name)
        {
            Meta = profile.Meta;
            DeviceClass = profile.DeviceClass;
            DeviceStyle = profile.DeviceStyle;
        }

        internal override void Update()
        {
            base.Update();
            if (DeviceClass == InputDeviceClass.Keyboard && Input.anyKey) HasInput = true;
        }
    }
}
