using UnityEngine;

// Use this script to animate something with an INT value
public class AnimParameter : MonoBehaviour
{

    public string Parameter; // Name of the int in animator
    public int Value; // Integer number for the animation stages

    // Use this animation on START
    private void Start()
    {
        // Requires an Animator on the same GameObject.
        gameObject.GetComponent<Animator>().SetInteger(Parameter, Value);
    }

    // To Update the animation, use:
   
    private void UpdateAnim()
    {
        gameObject.GetComponent<Animator>().SetInteger(Parameter, Value);
    }
}
