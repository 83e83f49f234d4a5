/*
 * Each frame moves this object to the linked transform's position plus Offset, in local or world
 * space depending on UseLocalPosition.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Player
{
    /// <summary>
    /// Used to link the Position of two GameObjekts.
    /// </summary>
    public class PositionSyncer : MonoBehaviour {
        
        [Header("Transform with to keep in Sync")]
        public Transform linkedTransform;

        public Vector3 Offset = new Vector3();

        public bool UseLocalPosition = false;
    	
    	void Update () {
            if (UseLocalPosition)
            {
                // Local positions are measured from each object's own parent, so this mode lines
                // the two up only when their parents share the same frame.
                transform.localPosition = linkedTransform.localPosition + Offset;
            }
            else
            {
                transform.position = linkedTransform.position + Offset;
            }
            
        }
    }
}
