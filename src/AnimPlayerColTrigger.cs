/*
 * Steps an integer animator parameter up by one each time the player touches this object, then
 * ignores further contact until AnimDelay seconds have passed.
 */
using UnityEngine;
using System.Collections;
using SelsaRio.Schlicht.Level.Player;

public class AnimPlayerColTrigger : MonoBehaviour
{
    public Animator Anim;

    public string AnimParameter; // Name of the int in Anim

    public int AnimState = 0; // current state of the animations

    public float AnimDelay; // Delay for the next Animation

    /// <summary>
    /// Cleared when a step starts and set again at the end of AnimActionDelay, so contact during
    /// the delay adds nothing.
    /// </summary>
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

    /// <summary>
    /// This runs on every physics step while the player overlaps, so the NextAnim gate is what
    /// limits it to one step per delay.
    /// </summary>
    void OnTriggerStay2D(Collider2D col)
    {
        if (col.gameObject.transform.GetComponentInParent<PlayerControl>() != null && NextAnim == true)
        {
            NextAnim = false;
            AnimState = AnimState + 1;
            StartCoroutine(AnimActionDelay());
        }
    }

    IEnumerator AnimActionDelay()
    {
        Anim.SetInteger(AnimParameter, AnimState);

        yield return new WaitForSeconds(AnimDelay);
        NextAnim = true;
    }
}
