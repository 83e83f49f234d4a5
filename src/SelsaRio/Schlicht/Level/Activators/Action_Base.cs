/*
 * Base for level actions: every hook is an empty virtual method, so a subclass overrides only the
 * events it reacts to. Start_Action with an id forwards to the parameterless version, so
 * overriding that one handles both calls.
 */
using UnityEngine;
using SelsaRio.Schlicht.Tools;

namespace SelsaRio.Schlicht.Level.Activators
{
    public class Action_Base : iTweenable
    {

        #region main actions

        public virtual void Reset() { }

        public virtual void Action() { }

        public virtual void Start_Action(int id) { Start_Action(); }
        public virtual void Start_Action() { }
        public virtual void Stop_Action() { }

        public virtual void Hit_Action(GameObject _particle, GameObject _hitObject, ParticleCollisionEvent _collisionData) { }
        public virtual void Hit_Action_End() { }

        #endregion

        #region support actions

        public virtual void BlackStart() { }

        public virtual void BlackStop() { }

        public virtual void WhiteStart() { }

        public virtual void WhiteStop() { }

        #endregion
    }
}
