/*
 * Contract for switching the control layout between a one-player setup and a two-player setup.
 */
using InControl;
using SelsaRio.InputHandling;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Menu.UI;
using SelsaRio.Schlicht.Mechanics;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelsaRio.Platform
{
    public interface IDeviceChanger
    {
        void SetOnePlayerControls();
        void SetTwoPlayerControls();
    }
}
