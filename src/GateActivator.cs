/*
 * Calls ActivateGates on the LevelControl object the first time this component is enabled;
 * GateActiv blocks the call on any later enable.
 */
using UnityEngine;
using SelsaRio.Schlicht.Level;

public class GateActivator : MonoBehaviour {

    [Header("On Gate: IsStoryGate must be true and SpawnDelay -1; Activates on Enable")]
    public GameObject LevelControl;
    private bool GateActiv = false;

    private void OnEnable()
    {
        ActivateGate();
    }

    private void ActivateGate()
    {
        if (GateActiv == false)
        {
            LevelControl.GetComponent<LevelControl>().ActivateGates();
            GateActiv = true;
        }
    }

}
