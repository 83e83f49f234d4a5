/*
 * Plays a cage's sound and switches its animation: NoStream shows the NoStream layer in place of
 * the Cage layer for half a second, then restores both, and ChangeAnimation sets the Transform
 * flag. Activator_Object calls NoStream, then calls ChangeAnimation half a second later if nothing
 * is hitting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class represents the animation of cages when being 
/// activated / deactivated
/// </summary>
public class Cage_Animation : MonoBehaviour
{
    private Animator CageAnim;
    private AudioSource source;

    private void Start()
    {
        // Both components come from this object in Start, so the public methods only work after
        // Start has run.
        CageAnim = GetComponent<Animator>();
        source = GetComponent<AudioSource>();
    }

    public void ChangeAnimation()
    {
        CageAnim.SetBool("Transform", true);
    }

    public void NoStream()
    {
        StartCoroutine(NoStreamBlend());
    }

    private IEnumerator NoStreamBlend()
    {
        source.Play();
        CageAnim.SetLayerWeight(CageAnim.GetLayerIndex("NoStream"), 1f);
        CageAnim.SetLayerWeight(CageAnim.GetLayerIndex("Cage"), 0f);
        CageAnim.SetBool("NoStream", true);
        yield return new WaitForSeconds(0.5f);
        CageAnim.SetLayerWeight(CageAnim.GetLayerIndex("NoStream"), 0f);
        CageAnim.SetLayerWeight(CageAnim.GetLayerIndex("Cage"), 1f);
        CageAnim.SetBool("NoStream", false);
    }
}
