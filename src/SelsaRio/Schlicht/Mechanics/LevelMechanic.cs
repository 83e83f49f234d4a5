/*
 * Provides a base for level mechanics with an optional cooldown. Execute runs the subclass's
 * ExecuteMechanic and then, when HasCoolDown is set, starts a coroutine that flags the mechanic as
 * cooling down for CoolDown seconds. Awake calls Initialize, which zeroes CoolDown and clears
 * every flag, so any cooldown must be set after or by an override.
 */
using System.Collections;
using System.Collections.Generic;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Level;

namespace SelsaRio.Schlicht.Mechanics
{
    using UnityEngine;

    public abstract class LevelMechanic : MonoBehaviour
    {
        public float CoolDown;

        protected bool _HasCoolDown;
        protected bool _IsOnCoolDown;
        protected bool _IsOnTrigger;

        abstract protected void ExecuteMechanic();

        #region Core
        public bool HasCoolDown
        {
            get
            {
                return this._HasCoolDown;

            }
            protected set
            {
                this._HasCoolDown = value;

            }
        }

        public bool IsOnCoolDown
        {
            get
            {
                // Reports false whenever HasCoolDown is off, even if the underlying flag is still
                // set.
                return (this._HasCoolDown) ? this._IsOnCoolDown : false;
            }
            protected set
            {
                this._IsOnCoolDown = value;
            }
        }

        public bool IsOnTriggerMechanic
        {
            get
            {
                return this._IsOnTrigger;
            }
            protected set
            {
                this._IsOnTrigger = value;
            }
        }
        #endregion

        void Awake()
        {
            Initialize();
        }

        public virtual void Initialize()
        {
            CoolDown = 0;
            _HasCoolDown = false;
            _IsOnCoolDown = false;
            _IsOnTrigger = false;
        }

        /// <summary>
        /// Each call starts its own coroutine, so the flag is cleared CoolDown seconds after the
        /// latest start.
        /// </summary>
        protected void DoCoolDown()
        {
            if (this._HasCoolDown)
            {
                StartCoroutine(CoolingDown());
            }
        }

        private IEnumerator CoolingDown()
        {
            this._IsOnCoolDown = true;
            yield return new WaitForSeconds(CoolDown);
            this._IsOnCoolDown = false;
        }

        public void Execute()
        {
            ExecuteMechanic();
            DoCoolDown();
        }

        public bool IsActive()
        {
            // True only when the object itself is active and this component is enabled; activeSelf
            // ignores the parents' state.
            return gameObject.activeSelf && enabled;
        }
    }
}
