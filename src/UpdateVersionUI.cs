/*
 * On each enable, writes "Version " followed by the current bundle version into the Text on the
 * same object, with "BETA " in front when the version compares below "1.0.0".
 */
using UnityEngine;
using UnityEngine.UI;

using SelsaRio.Schlicht;

public class UpdateVersionUI : MonoBehaviour {
    public Text VersionText;

    // Start is called before the first frame update
    void Start()
    {
    }

    void OnEnable()
    {
        TrackedBundleVersionInfo bundleVersion = (new TrackedBundleVersion()).current;

        Text txt = this.gameObject.GetComponent< Text >();
        if( txt )
        {
            this.VersionText = txt;

            string info = "Version ";
            if( bundleVersion < "1.0.0" )
                info = "BETA " + info;

            info += bundleVersion.version;

            this.VersionText.text = info;
        }
    }
}
