using SelsaRio.Schlicht.Level.Player;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    /// <summary>
    /// Base class for all Player mechanics.
    /// </summary>
    public abstract class PlayerMechanic : IMechanic
    {
        public PlayerControl Player;
        public Vector2 VectorValue = Vector2.zero;
        /// <summary>
        /// Additional optional Inputvalue you would need to switch between Mechanics (if needed).
        /// </summary>
        public float FloatValue;
        /// <summary>
        ///  Execute when the Input device gets Pressed. (On Pressed)
        /// </summary>
        public abstract void ExecuteOnPressed();
        /// <summary>
        /// Execute while the Input device is Pressed. (Is Pressed)
        /// </summary>
        public abstract void ExecuteIsPressed();
        /// <summary>
        /// Execute if the Input device is Release. (On Release)
        /// </summary>
        public abstract void ExecuteOnRelease();
    }
}
