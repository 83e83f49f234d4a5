/*
 * Arms the paired AnimPlayerNPCCol colliders at indices 0 and 1 of StoryCollider, so the next NPC
 * vehicle entering either advances their shared stage.
 */
using UnityEngine;

public class AnimStoryActivator : MonoBehaviour {

    [Header("Needs 2 StoryCollider")]
    public GameObject[] StoryCollider;

    public void ActivateStoryCollider()
    {
        StoryCollider[0].GetComponent<AnimPlayerNPCCol>().ActivateCollision = true;
        StoryCollider[1].GetComponent<AnimPlayerNPCCol>().ActivateCollision = true;
    }

}
