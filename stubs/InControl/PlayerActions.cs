// Stand-in for InControl's PlayerActionSet, PlayerAction and PlayerTwoAxisAction: actions hold
// bindings and take, each update, the strongest value among them from the set's device (the
// active device when it has none) and the keyboard.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        readonly List<PlayerAction> m_Actions = new List<PlayerAction>();
        readonly List<PlayerTwoAxisAction> m_TwoAxisActions = new List<PlayerTwoAxisAction>();

        protected PlayerActionSet()
        {
            Actions = m_Actions.AsReadOnly();
            InputManager.ActionSets.Add(this);
        }

        /// <summary>The device the bindings read; null reads the active device.</summary>
        public InputDevice Device { get; set; }
        public ReadOnlyCollection<PlayerAction> Actions { get; }

        public PlayerAction CreatePlayerAction(string name)
        {
            var action = new PlayerAction(name);
            m_Actions.Add(action);
            return action;
        }

        public PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            var action = new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
            m_TwoAxisActions.Add(action);
            return action;
        }

        /// <summary>Stops the set's updates.</summary>
        public void Destroy() => InputManager.ActionSets.Remove(this);

        internal void Update()
        {
            var device = Device ?? InputManager.ActiveDevice;
            foreach (var action in m_Actions) action.Update(device);
            foreach (var action in m_TwoAxisActions) action.Update();
        }
    }

    public class PlayerAction : OneAxisInputControl
    {
        readonly List<BindingSource> m_Bindings = new List<BindingSource>();

        internal PlayerAction(string name) => Name = name;

        public string Name { get; }

        public void AddDefaultBinding(Key key) => m_Bindings.Add(new KeyBindingSource(key));
        public void AddDefaultBinding(InputControlType control) => m_Bindings.Add(new DeviceBindingSource(control));

        internal void Update(InputDevice device)
        {
            float value = 0f;
            foreach (var binding in m_Bindings)
            {
                float v = binding.GetValue(device);
                if (Mathf.Abs(v) > Mathf.Abs(value)) value = v;
            }
            Commit(value);
        }
    }

    /// <summary>A vector from four actions: x is positive minus negative X, y likewise; its length is at most 1.</summary>
    public class PlayerTwoAxisAction : TwoAxisInputControl
    {
        readonly PlayerAction m_NegativeX, m_PositiveX, m_NegativeY, m_PositiveY;

        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            m_NegativeX = negativeX;
            m_PositiveX = positiveX;
            m_NegativeY = negativeY;
            m_PositiveY = positiveY;
        }

        internal void Update() =>
            Commit(new Vector2(m_PositiveX.Value - m_NegativeX.Value, m_PositiveY.Value - m_NegativeY.Value));
    }
}
