using UnityEngine;





public class Tracking : MonoBehaviour
{
    public static Tracking Track;

    [Header("Tracking Options")]
    public bool UnityAnalytics;

    public bool DoTrack
    {
        get
        {
            return this.doTrack();
        }
    }

    public void Session()
    {
        if (!this.doTrack())
            return;

        if (Debug.isDebugBuild)
            Debug.Log("Track: New Session");
    }


    public void Screen(string ScreenName)
    {
        if (!this.doTrack())
            return;

        if (Debug.isDebugBuild)
            Debug.Log("Track: Screen -" + ScreenName + "-");
    }

    public void Event(string EventAction, string EventCategory, string EventLabel, long EventValue)
    {
        if (!this.doTrack())
            return;

        if (Debug.isDebugBuild)
            Debug.Log("Track: Event -" + EventAction + "- in -" + EventCategory + "- with Label -" + EventLabel + "- (" + EventValue + ")");
    }

    private bool doTrack()
    {
        bool track = true;

#if UNITY_EDITOR
        track = false;
#endif

if (Debug.isDebugBuild)
        {
            track = false;
            Debug.Log("Tracking disabled due to EditorMode or Debug-Build");
        }

        return track;
    }

    private void Awake()
    {
        if (Track == null)
            Track = this;

    }

    private void Start()
    {
    }
}
