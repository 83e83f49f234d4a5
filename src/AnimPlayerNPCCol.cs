/*
 * Two paired story colliders share one animation stage: when an NPC vehicle enters an armed
 * collider, the stage goes one above the larger of both counters, every animator gets it, and both
 * colliders are disarmed.
 */
using UnityEngine;
using SelsaRio.Schlicht.Level;

public class AnimPlayerNPCCol : MonoBehaviour {

    public Animator[] Anim;
    public string Parameter; // Name of the int in animator
    public int Value; // Integer number for the animation stages
    public GameObject otherStoryCollider;
    /// <summary>
    /// The same component on otherStoryCollider, looked up in Start; UpdateAnim and
    /// OnTriggerEnter2D need it to be set.
    /// </summary>
    private AnimPlayerNPCCol other;
    public AudioSource Force;
    public bool ActivateCollision = false;

    // Use this animation on START
    private void Start()
    {
        other = otherStoryCollider.GetComponent<AnimPlayerNPCCol>();
    }

    private void UpdateAnim()
    {
 
        // Example: this Value 2 and other Value 4 gives 5, while this 4 and other 2 also gives 5,
        // so the new stage is above both counters.
        if (other.Value > Value)
        {

            Value = other.Value;
            Value = Value +1;

        }
        else
        {
            Value = Value + 1;
        }

        for (int i = 0; i < Anim.Length; i++)
        {
            Anim[i].SetInteger(Parameter, Value);
        }
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (ActivateCollision == true && col.transform.parent.transform.GetComponent<NPC_VehicleControl>())
        {
            UpdateAnim();
            ActivateCollision = false;
            other.ActivateCollision = false;
            if (Force != null)
            {
                Force.Play();
            }
        }
    }
}
