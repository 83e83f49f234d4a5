/*
 * Every frame, gives this object's material two distances, one to White and one to Black, each
 * shortened by this object's X scale plus 1.5.
 */
using UnityEngine;

public class DistanceVal : MonoBehaviour
{
    public Transform Black;
    public Transform White;

    private float distB;
    private float distW;

    private Renderer rend;

    void Start()
    {
        rend = GetComponent<Renderer>();
    }

    private void Update()
    {
        if (Black != null)
        {
            distB = Vector3.Distance(Black.position, transform.position);
            // Black Threshold
            distB -= (transform.localScale.x + 1.5f);
        }

        if (White != null)
        {
            distW = Vector3.Distance(White.position, transform.position);
            // White Threshold
            distW -= (transform.localScale.x + 1.5f);
        }

        // If a target is null its distance is not recomputed, so the material gets the last value,
        // or 0 before any.
        rend.material.SetFloat("_Scale1", distW);
        rend.material.SetFloat("_Scale2", distB);
    }
}
