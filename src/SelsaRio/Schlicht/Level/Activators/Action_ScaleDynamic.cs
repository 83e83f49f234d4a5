using UnityEngine;

namespace SelsaRio.Schlicht.Level.Activators
{

    /// <summary>
    /// This class represents an action that scales an objects size
    /// with each attached stream mechanic
    /// </summary>
    public class Action_ScaleDynamic : Action_Base
    {
        /// <summary>
        /// Linked particle systems
        /// </summary>
        public ParticleSystem[] linkedSystems;

        /// <summary>
        /// The direction of scaling per additional stream mechanic
        /// </summary>
        public bool direction = true;
        public Vector3 scalePerSystem = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// The transition time it should take to scale the object
        /// </summary>
        public float transitionTime = 2f;
        public Vector3 startScale;

        private void Awake()
        {
            startScale = transform.localScale;
            linkedSystems = GetComponentsInChildren<ParticleSystem>();
        }

        public override void Start_Action(int id)
        {
            // Growing adds one step more than the stream count; with 2 streams and a step of 1,
            // the start scale of 1 becomes 4. Shrinking takes away exactly id steps.
            var result = direction ? startScale + scalePerSystem * (id + 1) : startScale - scalePerSystem * id;
            // The result is scaled by 0.9, so even the rest scale ends 10% below the scale the
            // object had in the editor.
            iTween.ScaleTo(gameObject,
                iTween.Hash("scale", result * 0.9f, "time", transitionTime));
        }

        /// <summary>
        /// Scale back to start
        /// </summary>
        public override void Stop_Action()
        {
            // The same 0.9 factor applies here, so stopping does not restore the original scale.
            iTween.ScaleTo(gameObject,
                iTween.Hash("scale", startScale * 0.9f, "time", transitionTime));
        }

        public override void Reset()
        {
            base.Reset();
        }
    }
}
