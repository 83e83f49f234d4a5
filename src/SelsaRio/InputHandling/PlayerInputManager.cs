/*
 * Delegate signatures for input events: confirm, move and transfer actions that carry the
 * PlayerDevice, device-set changes that pass the adaptor, and a parameterless controls-update
 * signal.
 */
using InControl;
using SelsaRio.Platform;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Mechanics;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelsaRio.InputHandling
{
    public delegate void OnConfirmAction(PlayerDevice device);

    public delegate void OnDevicesChanged(InControlAdaptor adaptor);

    /// <summary>
    /// The axis is passed as a Vector2 together with the device that produced it.
    /// </summary>
    public delegate void OnMoveAction(Vector2 axis, PlayerDevice device);

    public delegate void OnPlayerControlsUpdate();

    public delegate void OnTransferAction(PlayerDevice device);
}
