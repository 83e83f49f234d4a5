/*
 * Forwards a ring index to the CircleInstantiate component on each object in the Object array.
 */
using UnityEngine;

public class AnimNPCRing : MonoBehaviour {

    public GameObject[] Object;

    public void AnimRing(int r)
    {
        for (int i = 0; i < Object.Length; i++)
        {
            Object[i].transform.GetComponent<CircleInstantiate>().NewRingPosition(r);
        }
    }
}
