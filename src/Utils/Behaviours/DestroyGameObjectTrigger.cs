/*
 * When an object in gameObjectsThatTrigger enters this trigger, every object in
 * gameObjectsToDestroy is destroyed. Then either this component's own game object is removed, or
 * the target list is emptied so that later triggers destroy nothing further.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Utils.Behaviours
{
    public class DestroyGameObjectTrigger : MonoBehaviour
    {
        [Tooltip("The game objects that trigger.")]
        public List<GameObject> gameObjectsThatTrigger;

        [Tooltip("The game objects to destroy.")]
        public List<GameObject> gameObjectsToDestroy;

        [Tooltip("Determines wheter the script destroys itself.")]
        public bool DestroySelf = true;

        private void OnTriggerEnter(Collider collider)
        {
            if (gameObjectsThatTrigger.Contains(collider.gameObject))
            {
                foreach (var gameObject in this.gameObjectsToDestroy)
                {
                    // Skips entries left empty in the inspector or already destroyed, since
                    // destroyed Unity objects compare equal to null.
                    if (gameObject != null)
                    {
                        Destroy(gameObject);
                    }
                }
                if (DestroySelf)
                    Destroy(this.gameObject);
                else
                {
                    // An empty list means a repeat trigger finds nothing to destroy.
                    gameObjectsToDestroy.Clear();
                }
            }
        }
    }
}
