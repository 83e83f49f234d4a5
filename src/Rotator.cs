/*
 * Spins the object every physics step about the normalized RotationTo axis by Speed degrees, and
 * on start, if MoveTo is non-zero, starts a move tween toward MoveTo over AnimationTime.
 */
using UnityEngine;
using SelsaRio.Schlicht.Tools;

public class Rotator : iTweenable
{
    [Header("Use 1 for Roation on a Axis, 0 for not rotation")]
    public Vector3 RotationTo;
    public Vector3 MoveTo; 

    [Range(0.1f, 10)]
    public float Speed = 5;
    [Range(0.1f, 120)]
    public float AnimationTime = 5;

    // Use this for initialization
    void Start ()
    {
        RotationTo.Normalize();
        
        if(MoveTo != Vector3.zero)
        {
            StartCoroutine(MoveToAnimation(AnimationTime, MoveTo,false , StandardEasing, StandardLooping));
        }
    }

    void FixedUpdate ()
    {
        transform.Rotate(RotationTo * Speed);
    }
}
