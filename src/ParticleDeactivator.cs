/*
 * Collects every particle system on this object and its children at Start, then stops or plays all
 * of them when asked.
 */
using UnityEngine;

public class ParticleDeactivator : MonoBehaviour {

    public ParticleSystem[] PT;

    void Start()
    {
        PT = GetComponentsInChildren<ParticleSystem>();
    }

    public void PTDeactivator()
    {
        for (int i = 0; i < PT.Length; i++)
        {
            PT[i].Stop();
        }
    }

    public void PTActivator()
    {
        for (int i = 0; i < PT.Length; i++)
        {
            PT[i].Play();
        }
    }


}
