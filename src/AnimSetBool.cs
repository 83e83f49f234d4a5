/*
 * Writes the configured bool to the attached Animator once, at Start.
 */
using UnityEngine;


public class AnimSetBool : MonoBehaviour {

    public string ParameterName;
    public bool Value;

	// Use this for initialization
	void Start () {
        gameObject.GetComponent <Animator>().SetBool(ParameterName, Value);
	}

}
