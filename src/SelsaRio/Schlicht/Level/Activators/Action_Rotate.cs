using System.Collections;
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Activators
{
    /// <summary>
    /// Class that represents an action that slowly rotates an object
    /// </summary>
    public class Action_Rotate : Action_Base
    {
        /// <summary>
        /// The rotation XYZ vector
        /// </summary>
        public Vector3 rotationVector;

        /// <summary>
        /// The speed of the rotation
        /// </summary>
        public float rotationSpeed = 6f;

        /// <summary>
        /// The object that is to be rotated
        /// </summary>
        public Transform targetObject;

        /// <summary>
        /// Whether to rotate clock- or anti clockwise
        /// </summary>
        public bool clockwise = true;

        private Coroutine rotationRoutine;


        /// <summary>
        /// If the target transform is not set, the transform of this script 
        /// is being used
        /// </summary>
        private void Start()
        {
            if (targetObject == null)
                targetObject = transform;
        }

        /// <summary>
        /// Start rotating the object
        /// </summary>
        public override void Start_Action()
        {
            // A running rotation is not started again, so the one in this field is the only one.
            if (rotationRoutine == null)
                rotationRoutine = StartCoroutine(RotationUpdate());
        }

        /// <summary>
        /// Stop rotating the object
        /// </summary>
        public override void Stop_Action()
        {
            if (rotationRoutine != null)
            {
                StopCoroutine(rotationRoutine);
                rotationRoutine = null;
            }
        }

        /// <summary>
        /// A repeating update function.
        ///
        /// Every update cycle, the rotation vector is being
        /// multiplied with the speed and applies it to the object
        /// </summary>
        private IEnumerator RotationUpdate()
        {
            while (true)
            {
                // The amount is applied per step rather than scaled by time, so the rotation speed
                // depends on the frame rate.
                targetObject.Rotate(rotationVector * rotationSpeed);
                // The wait uses the last frame time, so each step lasts about one frame.
                yield return new WaitForSeconds(Time.deltaTime);
            }
        }
    }
}
