/*
 * Starts a single tween at Start using animationTime, easeType and loopType with the inherited
 * animation coroutines. ROTATE objects turn by rotationAngle about one axis from their current
 * rotation, starting immediately. Any other type moves by OffsetToPos from its current world
 * position after DelayTime seconds.
 */
using System;
using System.Collections;
using SelsaRio.Schlicht.Tools;
using UnityEngine;

namespace SelsaRio.Schlicht
{
    public class Movable : iTweenable
    {
        public iTween.LoopType loopType;

        //how far from current position the object will move after [DelayTime] seconds
        public Vector3 OffsetToPos;

        public ObstacleType type;

        [Range(0, 60)]
        public float animationTime = 1.0f;

        public RotationAxis axis = RotationAxis.Z;

        [Range(0, 60)]
        public float DelayTime = 1.0f;

        public iTween.EaseType easeType = iTween.EaseType.linear;

        [Range(-360, 360)]
        public float rotationAngle = 90;

        private IEnumerator MoveWithDelay(Vector3 toPos, float delay)
        {
            // A delay of zero skips the wait, so the move starts in the same frame.
            if (delay > 0)
                yield return new WaitForSeconds (delay);
            yield return StartCoroutine(MoveToAnimation(animationTime, toPos, false, easeType, loopType));
        }

        // Use this for initialization
        private void Start ()
        {
            Initialize();
        }

        // Update is called once per frame
        private void Update ()
        {
        
        }

        private void Initialize()
        {
            if (type == ObstacleType.ROTATE)
            {
                Vector3 rotationDestination = Vector3.zero;
                if (axis == RotationAxis.X)
                    rotationDestination.x = rotationAngle;
                if (axis == RotationAxis.Y)
                    rotationDestination.y = rotationAngle;
                if (axis == RotationAxis.Z)
                    rotationDestination.z = rotationAngle;

                // Adds the angle to the current rotation. For example, Euler (0, 0, 30) with axis
                // Z and an angle of 90 gives a target of (0, 0, 120).
                Vector3 rotationToAngle = transform.rotation.eulerAngles + rotationDestination;
                this.StartCoroutine(RotateToAnimation(this.animationTime, rotationToAngle, false, easeType, loopType));
            }
            else
            {
                // The offset is added in world space, so it does not follow the object's rotation.
                Vector3 toPos = this.transform.position + OffsetToPos;
                this.StartCoroutine(MoveWithDelay(toPos, DelayTime));
            }
             
        }
    }
}
