/*
 * Starts or stops every particle system of one stream group, chosen by its index in Streams,
 * through that group's ParticleDeactivator.
 */
using UnityEngine;

public class AnimStreamManager : MonoBehaviour {

    [Header("Needs ParticleDeactivator on StreamGroup")]
    public GameObject[] Streams;

    public void DeactivateStream(int StreamGroup)
    {
        Streams[StreamGroup].GetComponent<ParticleDeactivator>().PTDeactivator();
    }
    public void ActivateStream(int StreamGroup)
    {
        Streams[StreamGroup].GetComponent<ParticleDeactivator>().PTActivator();
    }
}
