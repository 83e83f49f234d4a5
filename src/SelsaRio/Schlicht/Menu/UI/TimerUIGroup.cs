/*
 * Shows a time in seconds as three text children: a sign prefix, a seconds part and a fractional
 * part. It formats the time with SchlichtStatics.GetChallengeTime and cuts the result into
 * fixed-width pieces. LoadReferences must find children named Prefix, Secs and Millis before
 * UpdateTimerUI runs.
 */
namespace SelsaRio.Schlicht.Menu.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TimerUIGroup : MonoBehaviour
    {
        public bool ShowNegativePrefix = true;
        public bool ShowPositivePrefix;
        public float ScalingPerSecond = 0.25f;
        public bool ShowSecondsLeadingZero;
        private Text Secs;
        private Text Millis;
        private Text Prefix;

        private readonly string MINUS_PREFIX = "- ";
        private readonly string PLUS_PREFIX = "+ ";

        private string tempTimer = string.Empty;

        private void Awake()
        {
            LoadReferences();
        }

        private void Start()
        {
            UpdateTimerUI(0);
        }

        protected void LoadReferences()
        {
            Prefix = transform.Find("Prefix").GetComponent<Text>();
            Secs = transform.Find("Secs").GetComponent<Text>();
            Millis = transform.Find("Millis").GetComponent<Text>();
        }

        private void UpdatePrefix(float seconds)
        {
            // Negative times get "- " when ShowNegativePrefix is set, and zero or positive times
            // get "+ " when ShowPositivePrefix is set; otherwise the prefix is blank.
            if (seconds < 0.0f && ShowNegativePrefix)
                Prefix.text = MINUS_PREFIX;
            else if (seconds >= 0.0f && ShowPositivePrefix)
                Prefix.text = PLUS_PREFIX;
            else
                Prefix.text = string.Empty;
        }

        public void UpdateTimerUI(float seconds)
        {
            UpdatePrefix(seconds);

            // Once a time above 100 seconds has been shown, the three-digit seconds format stays
            // on for every later update.
            if (ShowSecondsLeadingZero == false && seconds > 100) ShowSecondsLeadingZero = true;

            if (ShowSecondsLeadingZero)
            {
                tempTimer = SchlichtStatics.GetChallengeTime(SchlichtStatics.FORMAT_TIMER_0M_3S_2m, seconds);
                // The first three characters go to Secs and the next three to Millis; the
                // two-digit format below splits after two characters instead.
                Secs.text = tempTimer.Substring(0, 3);
                Millis.text = tempTimer.Substring(3, 3);
            }
            else
            {
                tempTimer = SchlichtStatics.GetChallengeTime(SchlichtStatics.FORMAT_TIMER_0M_2S_2m, seconds);
                Secs.text = tempTimer.Substring(0, 2);
                Millis.text = tempTimer.Substring(2, 3);
            }
        }

        public void SetTextToBlanks()
        {
            Prefix.text = string.Empty;
            Secs.text = string.Empty;
            Millis.text = string.Empty;
        }
    }
}
