/*
 * Calls Track.Session each time this component becomes enabled.
 */
using UnityEngine;
using static Tracking;

public class LogSession : MonoBehaviour {

    void OnEnable ()
    {
		Track.Session();
	}
}
