/*
 * Challenge menu entry that labels itself with the challenge name and, if it has an Info child,
 * writes the best time there; choosing it loads the challenge's scene instead of recolouring.
 */
using SelsaRio.Schlicht.Mechanics.Challenges;
using UnityEngine.UI;

namespace SelsaRio.Schlicht.Menu.UI
{
    public class ChallengeUIElement : BaseUIElement
    {
        private static string BestTimeText = "Best Time: ";
        private static string NewLine = "\n";
        private static string NoBestTimeText = "No Best Time yet!";

        public Challenge Challenge;

        protected override void Awake()
        {
            // Runs first so UIText, HasInfo and InfoText are set before they are used below.
            base.Awake();
            UIText.text = Challenge.ChallengeName;
            if (HasInfo)
            {
                var rawBestTime = Challenge.BestTime;
                var bestTimeText = BestTimeText + NewLine;
                // Only a time above BestTimeDefault counts as recorded; otherwise the info reads
                // that there is no best time yet.
                if (rawBestTime > Challenge.BestTimeDefault)
                {
                    bestTimeText += SchlichtStatics.GetChallengeTime(SchlichtStatics.FORMAT_TIMER_0M_3S_3m, rawBestTime);
                }
                else
                {
                    bestTimeText += NoBestTimeText;
                }

                InfoText.GetComponent<Text>().text = bestTimeText;
            }
        }

        public override void ChooseElement()
        {
            Challenge.LoadScene();
        }
    }
}
