/*
 * After a 0.1-second wait, parents this object to the first VehicleControl under parent and
 * centres it there; if there is none yet, it tries again every 0.1 seconds.
 */
using UnityEngine;
using System.Collections;
using SelsaRio.Schlicht.Level;

public class SetAsPlayerChild : MonoBehaviour {

    public GameObject parent;

	
	void Start () {
        StartCoroutine(SetAsChild());
    }

    IEnumerator SetAsChild()
    {
        yield return new WaitForSeconds(0.1f);
        if (parent.GetComponentInChildren<VehicleControl>())
        {
            transform.parent = parent.GetComponentInChildren<VehicleControl>().gameObject.transform;
            transform.localPosition = new Vector3(0, 0, 0);
        }
        else
        {
            StartCoroutine(SetAsChild());
        }
    }
	
}
