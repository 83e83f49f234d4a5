// Stand-in for InControl's InputManager (attached devices, the active device, attach/detach
// events) and InControlManager (the component whose Update runs the manager each frame: devices
// first, then every live PlayerActionSet).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        static int s_LastFrame = -1;
        internal static readonly List<PlayerActionSet> ActionSets = new List<PlayerActionSet>();

        static InputManager() => Engine.ResetHooks += Reset;

        public static ReadOnlyCollection<InputDevice> Devices { get; } = s_Devices.AsReadOnly();
        /// <summary>The device last used, or a device without input when none has been.</summary>
        public static InputDevice ActiveDevice { get; private set; } = InputDevice.Null;

        public static event Action<InputDevice> OnDeviceAttached;
        public static event Action<InputDevice> OnDeviceDetached;

        public static void AttachDevice(InputDevice device)
        {
            if (device == null || s_Devices.Contains(device)) return;
            s_Devices.Add(device);
            OnDeviceAttached?.Invoke(device);
        }

        /// <summary>Removes a device (a host unplugging a gamepad).</summary>
        public static void DetachDevice(InputDevice device)
        {
            if (!s_Devices.Remove(device)) return;
            if (ActiveDevice == device) ActiveDevice = InputDevice.Null;
            OnDeviceDetached?.Invoke(device);
        }

        /// <summary>One update a frame: devices, the active device, then the action sets.</summary>
        internal static void Update()
        {
            if (s_LastFrame == Time.frameCount) return;
            s_LastFrame = Time.frameCount;
            foreach (var device in s_Devices) device.Update();
            if (!ActiveDevice.HasInput) ActiveDevice = s_Devices.FirstOrDefault(d => d.HasInput) ?? ActiveDevice;
            foreach (var set in ActionSets.ToList()) set.Update();
        }

        static void Reset()
        {
            s_Devices.Clear();
            ActionSets.Clear();
            ActiveDevice = InputDevice.Null;
            OnDeviceAttached = OnDeviceDetached = null;
            s_LastFrame = -1;
        }
    }

    public class InControlManager : MonoBehaviour
    {
        void Update() => InputManager.Update();
    }
}
