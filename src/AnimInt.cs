using UnityEngine;

// Use this script to animate something with an INT value
public class AnimInt : MonoBehaviour
{

    public string Parameter;
    public int Value;

    // Use this animation on START
    private void Start()
    {
        // Requires an Animator on the same GameObject. Parameter must name an int parameter.
        gameObject.GetComponent <Animator>().SetInteger(Parameter, Value);
    }

    // To Update the animation, use:
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            UpdateAnim();
        }
    } 

    private void UpdateAnim()
    {
        Value = Value + 1;
        gameObject.GetComponent <Animator>().SetInteger(Parameter, Value);
    }
}
