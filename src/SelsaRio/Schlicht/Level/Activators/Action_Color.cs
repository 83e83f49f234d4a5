/*
 * Shows an action's state on the object's own sprite: starting turns it green and stopping turns
 * it red.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Activators
{
    public class Action_Color : Action_Base
    {

        public SpriteRenderer _linkedImage;
        private void Awake()
        {
            // Replaces any renderer linked in the inspector with the one on this object.
            _linkedImage = GetComponent<SpriteRenderer>();
        }

        public override void Start_Action()
        {
            _linkedImage.color = Color.green;
        }

        public override void Stop_Action()
        {
            _linkedImage.color = Color.red;
        }
    }
}
