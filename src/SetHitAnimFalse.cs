/*
 * Clears the Hit bool on the attached Animator when SetHitOnFalse is called.
 */
using UnityEngine;

public class SetHitAnimFalse : MonoBehaviour {

    Animator anim;

    void Start()
    {
        anim = GetComponent<Animator>();
    }

    public void SetHitOnFalse()
    {
        anim.SetBool("Hit", false);
    }
}
