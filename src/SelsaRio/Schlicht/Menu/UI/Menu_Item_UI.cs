/*
 * Type and style enums for menu items.
 */
using SelsaRio.Schlicht.Settings;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SelsaRio.Schlicht.Menu.UI
{
    public enum elementTypes
    {
        normal,
        challenge,
        back
    }

    public enum elementStyles
    {
        /// <summary>
        /// In LevelState, locked is 0, but here unlocked is 0.
        /// </summary>
        unlocked,
        locked,
        complete
    }
}
