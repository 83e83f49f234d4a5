/*
 * Each frame sets the first child's x and y scale to ChildScale with z kept at 1; while there is
 * no child, keeps looking for one.
 */
using UnityEngine;

public class ScaleNPCChild : MonoBehaviour {

    public Transform Child;
    public float ChildScale;

    void Start()
    {
        if (transform.childCount > 0)
        {
            Child = transform.GetChild(0);
        }
    }

	// Update is called once per frame
	void Update () 
    {
        if (Child != null)
        {
            Child.localScale = new Vector3(ChildScale, ChildScale, 1);
        }
        else if (transform.childCount > 0)
        {
            Child = transform.GetChild(0);
        }
	}
}
