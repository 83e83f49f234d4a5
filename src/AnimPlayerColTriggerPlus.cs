/*
 * Raises an integer state by one when the player collides with or stays in this object and writes
 * it to every animator in Anim; NextAnim then blocks further steps for AnimDelay seconds.
 */
using UnityEngine;
using System.Collections;
using SelsaRio.Schlicht.Level.Player;

public class AnimPlayerColTriggerPlus : MonoBehaviour {

    public Animator[] Anim;

    public string AnimParameter; // Name of the int in Anim

    public int AnimState = 0; // current state of the animations

    public float AnimDelay; // Delay for the next Animation

    private bool NextAnim = true;

    void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.transform.GetComponent<PlayerControl>() != null && NextAnim == true)
        {
            NextAnim = false;
            AnimState = AnimState + 1;
            StartCoroutine(AnimActionDelay());
        }
    }

    void OnTriggerStay2D(Collider2D col)
    {
        // GetComponentInParent also finds the player from a child collider, while the collision
        // check above looks only on the hit object itself.
        if (col.gameObject.transform.GetComponentInParent<PlayerControl>() != null && NextAnim == true)
        {
            NextAnim = false;
            AnimState = AnimState + 1;
            StartCoroutine(AnimActionDelay());
        }
    }

    IEnumerator AnimActionDelay()
    {
        for (int i = 0; i < Anim.Length; i++)
        {
            Anim[i].SetInteger(AnimParameter, AnimState);
        }

        yield return new WaitForSeconds(AnimDelay);
        NextAnim = true;
    }
}
