/*
 * At Start, shows the phase chosen in the inspector, such as BETA, on this object's Text
 * component.
 */
using UnityEngine;
using UnityEngine.UI;

public class GetVersionFromTrackingCode : MonoBehaviour
{
    private Text display;
    public ProjectPhase CurrentProjectPhase;
    public enum ProjectPhase

    {
     
        ALPHA,
        BETA,
        RELEASE
    }
    // Use this for initialization
    void Awake()
    {
        display = GetComponent<Text>();
    }
    private void Start()
    {
        display.text = CurrentProjectPhase.ToString();

    }
}
