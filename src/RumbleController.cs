/*
 * Vibrates the game controllers of the two player slots. Device changes reported by the input
 * adaptor refresh the cached NID0/NID1 and the player mode. The public calls turn a colour into a
 * device list through getNID and pass it to the private Rumble, which starts one RumbleRoutine
 * coroutine for each slot that is not already busy. Each routine sets its slot's busy flag for its
 * whole run, so a request for that slot that arrives meanwhile is dropped rather than queued.
 * allowRumble is checked on the way to every routine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelsaRio.InputHandling;
using InControl;
using SelsaRio;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Mechanics;

[System.Serializable]
public class RumbleSet
{
    public string Lable;

    public float Strength;
    public float Duration;
    public AnimationCurve RumbleEasing;
}

public class RumbleController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances leave it unchanged.
    /// </summary>
    public static RumbleController Instance;

    public AnimationCurve DefaultEasing;
    /// <summary>
    /// Searched by Lable in RumbleSetRumble; with duplicate labels the first entry wins.
    /// </summary>
    public List<RumbleSet> RumbleSets;

    private PlayerMode currentPlayerMode;

    /// <summary>
    /// Compared by reference against each requested device; the as-cast leaves a slot null when the
    /// device is not a NativeInputDevice.
    /// </summary>
    public NativeInputDevice NID0;
    public NativeInputDevice NID1;

    private bool nid0Rumbling;
    private bool nid1Rumbling;

    public bool allowRumble;

    public float InStreamStrength = .5f;
    public float TransferStrength = .4f;

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
    }

    private void OnEnable()
    {
        // Bootstraper.Instance must already exist when this component is enabled, since it is
        // dereferenced here and again in OnDisable.
        Bootstraper.Instance.InControlAdaptor.onDevicesChanged += UpdateControllerMode;
    }

    private void OnDisable()
    {
        Bootstraper.Instance.InControlAdaptor.onDevicesChanged -= UpdateControllerMode;
    }

    private void UpdateControllerMode(InControlAdaptor adaptor)
    {
        currentPlayerMode = adaptor.CurrentMode;
        // When fewer than two devices are reported, NID1 keeps whatever it held before; with none,
        // NID0 does too.
        if (adaptor.PlayerDevices.Count > 0)
        {
            var PD0 = adaptor.PlayerDevices[0];
            if (PD0 != null)
                NID0 = PD0.Device as NativeInputDevice;

            if (adaptor.PlayerDevices.Count > 1)
            {
                var PD1 = adaptor.PlayerDevices[1];
                if (PD1 != null)
                    NID1 = PD1.Device as NativeInputDevice;
            }
        }
    }

    /// <summary>
    /// Rumbles with DefaultEasing; allowRumble is checked only inside the private overload.
    /// </summary>
    public void Rumble(float strength, float duration, SchlichtColor playerColor)
    {
        var nid = getNID(playerColor);
        Rumble(strength, DefaultEasing, duration, nid, playerColor);
    }

    public void RumbleSetRumble(string rumbleSetLabel, SchlichtColor playerColor)
    {
        if (!allowRumble)
            return;

       var nid = getNID(playerColor);

        // Find returns null for an unknown label, which falls back to a short rumble of strength
        // 0.1 for 0.1 seconds with the default curve.
        RumbleSet rumbleSet = RumbleSets.Find(set => set.Lable == rumbleSetLabel);

        if (rumbleSet != null)
            Rumble(rumbleSet.Strength, rumbleSet.RumbleEasing, rumbleSet.Duration, nid, playerColor);
        else
            Rumble(0.1f, 0.1f, playerColor);
    }

    private void Rumble(float strength, float duration, List<NativeInputDevice> nid, SchlichtColor playerColor)
    {
        Rumble(strength, DefaultEasing, duration, nid, playerColor);
    }

    private void Rumble(float strength, AnimationCurve easing, float duration, List<NativeInputDevice> nid, SchlichtColor playerColor)
    {
        if (nid == null || nid.Count < 1)
        {
            Debug.Log("No Controller found to rumble.");
            return;
        }

        // StartCoroutine runs RumbleRoutine up to its first yield at once, so a slot's flag is
        // already set when a later entry in the same list is checked. A null entry still matches a
        // null slot, and its routine then holds the flag for one frame without vibrating.
        if (allowRumble)
        {
            foreach (var device in nid)
            {
                if (device == NID0 && nid0Rumbling == false)
                {
                    StartCoroutine(RumbleRoutine(strength, easing, device, playerColor, duration));
                }
                else if (device == NID1 && nid1Rumbling == false)
                {
                    StartCoroutine(RumbleRoutine(strength, easing, device, playerColor, duration));
                }
            }
        }
    }

    /// <summary>
    /// Strength ramps from 0 to the given strength following the curve over the duration. For
    /// example, duration 0.5 at t 0.25 gives progress 0.5, and f comes from the curve at that point.
    /// </summary>
    private IEnumerator RumbleRoutine(float strength, AnimationCurve easing, NativeInputDevice device, SchlichtColor playerColor, float duration)
    {
        // The slot is kept, so its flag is freed even when the devices change meanwhile.
        bool slot0 = device == NID0, slot1 = !slot0 && device == NID1;
        if (slot0)
        {
            nid0Rumbling = true;
        }
        else if (slot1)
        {
            nid1Rumbling = true;
        }

        float lM = 0;
        float rM = 0;

        if (device != null)
        {
            device.Vibrate(0, 0);

            float t = 0;
            // A duration of zero or less skips the loop, leaving only the two zero vibrations.
            while (t < duration)
            {
                float progress = Mathf.InverseLerp(0f, duration, t);
                float f = Utils.Ease.GetEase(easing, progress, 0, 1);

                lM = Mathf.Lerp(0, strength, f);
                rM = Mathf.Lerp(0, strength, f);

                device.Vibrate(lM, rM);

                // Time is added after the yield, so the first frame vibrates at the curve value
                // for t 0.
                yield return null;

                t += Time.deltaTime;
            }

            device.Vibrate(0, 0);
        }

        // The flag is cleared one frame after the vibration stops, so a request in that frame is
        // still dropped.
        yield return null;

        if (slot0)
        {
            nid0Rumbling = false;
        }
        else if (slot1)
        {
            nid1Rumbling = false;
        }
        yield break;
    }

    /// <summary>
    /// Twin-stick mode uses only device 0. WHITE uses device 1, BLACK uses device 0, and any other
    /// colour uses both. Entries may be null.
    /// </summary>
    private List<NativeInputDevice> getNID(SchlichtColor playerColor)
    {
        List<NativeInputDevice> nid = new List<NativeInputDevice>(2);
        if (currentPlayerMode == PlayerMode.TwinStickMode)
        {
            nid.Add(NID0);
        }
        else
        {
            switch (playerColor)
            {
                case SchlichtColor.BLACK:
                    nid.Add(NID0);
                    break;
                case SchlichtColor.WHITE:
                    nid.Add(NID1);
                    break;
                default:
                    nid.Add(NID0);
                    nid.Add(NID1);
                    break;
            }
        }
        return nid;
    }
}
