using UnityEngine;

namespace SelsaRio.Schlicht.Level.Activators
{
    

    /// <summary>
    /// Class that represents the scaling transition of an object
    /// </summary>
    public class Action_Scale : Action_Base
    {
        private Vector3 startPosition;

        private Vector3 startScale;

        /// <summary>
        /// The target scale the object should achieve
        /// </summary>
        public Vector3 targetScale = Vector3.one;

        public Vector3 targetPosition = Vector3.zero;

        /// <summary>
        /// The time it should take to reach the target scale
        /// </summary>
        public float transitionTime = 2;

        private void Awake()
        {
            startScale = transform.localScale;
            // The start position is stored in world space because MoveTo is given world
            // coordinates.
            startPosition = transform.position;
            Transform getTarget = transform.Find("TargetSize");
            // Vector3.one and Vector3.zero act as "unset", so a real target of exactly one or zero
            // is replaced by the child's values.
            if (targetScale == Vector3.one)
                targetScale = getTarget.lossyScale;
            if (targetPosition == Vector3.zero)
                targetPosition = getTarget.position;
            // The "TargetSize" child must exist; it only marks the goal in the editor and is
            // removed once read.
            Destroy(getTarget.gameObject);
        }


        /// <summary>
        /// Scale towards the targetScale
        /// </summary>
        public override void Start_Action()
        {
            iTween.ScaleTo(gameObject, targetScale, transitionTime);
            iTween.MoveTo(gameObject, targetPosition, transitionTime);
        }

        /// <summary>
        /// Scale back towards the startScale
        /// </summary>
        public override void Stop_Action()
        {
            iTween.ScaleTo(gameObject, startScale, transitionTime);
            iTween.MoveTo(gameObject, startPosition, transitionTime);
        }
    }
}
