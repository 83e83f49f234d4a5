/*
 * A survey button. On submit it sends the text of its first child to
 * FeedbackCanvas.instance.SendAnswer, then blocks further submits for 0.75 seconds through a
 * coroutine. A rating button, when selected, sets the sprites of all its siblings, lighting the
 * ones up to its own index and darkening the rest, using sprites copied in Start from the
 * FeedbackCanvas on the root object. Both actions only happen while the survey is visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace SelsaRio.Schlicht.Testing
{
    /// <summary>
    /// Tracks the position of a survey button and controls the survey UI
    /// </summary>
    public class FeedbackButton : MonoBehaviour, ISelectHandler, ISubmitHandler, IPointerClickHandler
    {
        /// <summary>
        /// Cleared on each accepted submit and set again by SubmitCooldown after _SubmitCooldown
        /// seconds.
        /// </summary>
        private bool _SubmitActive = true;
        private float _SubmitCooldown = 0.75f;

        /// <summary>
        /// Used as a sibling index: with IndexPos 2 among five ratings, children 0 to 2 get
        /// SelectedRating and children 3 and 4 get UnselectedRating.
        /// </summary>
        public int IndexPos;
        public bool IsRating = false;
        private Transform parentTransform;
        [HideInInspector]
        public Sprite UnselectedRating;
        [HideInInspector]
        public Sprite SelectedRating;

        private void Start()
        {
            parentTransform = gameObject.transform.parent;
            if (IsRating)
            {
                UnselectedRating = transform.root.gameObject.GetComponent<FeedbackCanvas>().UnselectedRating;
                SelectedRating = transform.root.gameObject.GetComponent<FeedbackCanvas>().SelectedRating;
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            //cooldown for submiting
            if (_SubmitActive && FeedbackCanvas.instance.SurveyVisible)
            {
                // The first child must carry a Text component; its displayed text is the answer
                // that is sent.
                FeedbackCanvas.instance.SendAnswer(gameObject.transform.GetChild(0).GetComponent<Text>().text);
                _SubmitActive = false;
                StartCoroutine(SubmitCooldown());
            }            
        }

        /// <summary>
        /// on select of the button
        /// </summary>
        /// <param name="eventData"></param>
        public void OnSelect(BaseEventData eventData)
        {
            // parentTransform is only set in Start, so a select that arrives before Start changes
            // nothing.
            if (IsRating && parentTransform && FeedbackCanvas.instance.SurveyVisible)
            {
                //lights up ratings up to the current selected
                for (int i = 0; i <= IndexPos; i++)
                {
                    parentTransform.GetChild(i).gameObject.GetComponent<Image>().sprite = SelectedRating;
                }

                //darkens ratings above selected
                for (int i = IndexPos +1; i < parentTransform.childCount; i++)
                {
                    parentTransform.GetChild(i).gameObject.GetComponent<Image>().sprite = UnselectedRating;
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }

        #region enumerators

        private IEnumerator SubmitCooldown()
        {
            _SubmitActive = false;
            // WaitForSeconds uses scaled time, so the cooldown does not elapse while
            // Time.timeScale is 0.
            yield return new WaitForSeconds(_SubmitCooldown);
            _SubmitActive = true;
        }

        #endregion
    }
}
