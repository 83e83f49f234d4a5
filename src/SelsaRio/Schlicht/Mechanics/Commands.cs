/*
 * Enumerates the vehicle mechanics and the menu commands.
 */
using SelsaRio.Schlicht.Level.Player;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    /// <summary>
    /// None comes last with the value 3, so a default VehicleMechanic is Transfer.
    /// </summary>
    public enum VehicleMechanic
    {
        Transfer,
        Split,
        Reflect,
        None
    }

    /// <summary>
    /// Nothing is 0, the default.
    /// </summary>
    public enum Commands
    {
        Nothing,
        Menu_navigate,
        Menu_confirm,
        Menu_back,
        Menu_pause
    }
}
