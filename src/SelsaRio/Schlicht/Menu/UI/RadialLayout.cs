/*
 * Arranges the children of "Points" on an arc as a ring of selectable menu elements and rotates
 * the ring one element at a time. Awake collects points and backgrounds and selects the first
 * element. Start links and spreads the elements again and derives the rotation between neighbours.
 * SelectNext and SelectPrevious give the target neighbour a rotation coroutine with two callbacks:
 * RotationStarting clears the old selection, and RotationFinished makes the target current, swaps
 * the background and menu text, focuses its actions and plays sounds. LayerInFocus and
 * LayerUnFocus switch the whole layer in and out of use.
 */
namespace SelsaRio.Schlicht.Menu.UI
{
    using System;
    using System.Collections.Generic;
    using Localization;
    using TMPro;
    using Tools;
    using UnityEngine;

    public class RadialLayout : iTweenable
    {
        /// <summary>
        /// Lower bound of the angle spread; together with MaxAngle it sets the gap between
        /// neighbours in InitAngles, and it is the rotation step when only one element exists.
        /// </summary>
        [Range(0, 360)] public float MinAngle = 10.0f;

        [HideInInspector] public TextMeshPro MenuText;

        public TextMeshPro MenuDescriptionText;

        public List<RadialElement> RadialElements = new List<RadialElement>();

        public List<Transform> Backgrounds = new List<Transform>();
        public float DistanceFromCenter;

        [Range(0, 360)] public float MaxAngle;
        [Range(0, 360)] public float StartAngle;

        [Range(0, 50)] public float randomAngleSpacing;

        /// <summary>
        /// Absolute angle between the first two elements, computed in Start; for example, a spread
        /// of 80 degrees over 5 elements gives 20.
        /// </summary>
        [HideInInspector] public float RotationToNextPoint;

        /// <summary>
        /// Angle at which the selected element sits; each rotation animates the target element to
        /// this angle.
        /// </summary>
        [Range(0, 360)] public float SelectionAngle = 270;

        [Range(0.01f, 2f)] public float AnimationTime = 1.0f;

        public List<Transform> Points = new List<Transform>();

        private RadialElement _currentSelected;

        public RadialLayout PreviousLayer;

        public bool IsLevelLayer;

        public bool UpdateBackgrounds;

        public bool RandomDistance;

        public RadialElement CurrentSelected
        {
            get => _currentSelected;
            set => _currentSelected = value;
        }

        private void Awake()
        {
            LoadReferences();
        }

        /// <summary>
        /// Fills Points and Backgrounds from the children named "Points" and "Backgrounds" and
        /// selects the first active element, which UpdateMenuText and RotationFinished then read
        /// through CurrentSelected.
        /// </summary>
        protected virtual void LoadReferences()
        {
            var ptsTransform = transform.Find("Points");
            if (ptsTransform)
                for (var i = 0; i < ptsTransform.childCount; i++)
                    Points.Add(ptsTransform.GetChild(i));

            var backTransform = transform.Find("Backgrounds");
            if (backTransform)
                for (var i = 0; i < backTransform.childCount; i++)
                {
                    Backgrounds.Add(backTransform.GetChild(i));
                    // Only the first background stays visible; UpdateBackground later shows the
                    // one that matches the selection.
                    if (i > 0) Backgrounds[i].gameObject.SetActive(false);
                }

            InitPoints();

            CurrentSelected = RadialElements[0];
            CurrentSelected.Angle = SelectionAngle;
        }

        private void Start()
        {
            // Runs InitPoints again so the active set is rebuilt, then assigns every active
            // element its spread angle directly, which also replaces the SelectionAngle set in
            // LoadReferences.
            InitPoints();
            InitAngles(true);

            if (RadialElements.Count > 1)
                RotationToNextPoint = Mathf.Abs(RadialElements[0].Angle - RadialElements[1].Angle);
            else
                RotationToNextPoint = Mathf.Abs(MinAngle);

            // With RandomDistance, each element gets a gap between RotationToNextPoint - 10 and +
            // 10, truncated to int; for a step of 20 that is 10 to 30.
            foreach (var radialElement in RadialElements)
                if (RandomDistance)
                    radialElement.AngleBetweenNeighbours = (int) UnityEngine.Random.Range(RotationToNextPoint - 10,
                        RotationToNextPoint + 10);
                else
                    radialElement.AngleBetweenNeighbours = (int) RotationToNextPoint;

            MainMenu.Instance.UpdateSideTexts();
        }

        public void InitPoints()
        {
            // Walks Points in order, skips inactive ones, and points each element's RightNeighbour
            // at the one added before it; after the loop the first element points at the last,
            // which closes the ring. Easing, distance and animation time are copied from the
            // layout onto each active element.
            RadialElement radialElement = null, previousElement = null;
            RadialElements.Clear();
            for (var p = 0; p < Points.Count; p++)
            {
                if (!Points[p].gameObject.activeSelf)
                    continue;
                radialElement = Points[p].GetComponent<RadialElement>();

                radialElement.StandardEasing = StandardEasing;
                radialElement.DistanceFromCenter = DistanceFromCenter;
                radialElement.AnimationTime = AnimationTime;

                if (previousElement != null) radialElement.RightNeighbour = previousElement;

                RadialElements.Add(radialElement);
                previousElement = radialElement;
            }

            RadialElements[0].RightNeighbour = radialElement;
        }

        public void InitAngles(bool forceRepositioning)
        {
            if (RadialElements.Count <= 0)
                return;

            // Spreads active elements from StartAngle in steps of (MaxAngle - MinAngle) / (count -
            // 1); with MinAngle 10, MaxAngle 90, StartAngle 0 and 5 elements, the angles are 0,
            // 20, 40, 60 and 80.
            var step = MaxAngle - MinAngle;

            if (RadialElements.Count > 0)
                step /= RadialElements.Count - 1;

            var currentAngle = StartAngle;
            for (var i = 0; i < RadialElements.Count; i++)
            {
                var element = RadialElements[i];
                if (element != null && element.gameObject.activeSelf)
                {
                    // With forceRepositioning the angle is assigned at once; otherwise it goes
                    // through the element's InitAngle.
                    if (forceRepositioning)
                        element.Angle = currentAngle;
                    else
                        element.InitAngle(currentAngle);
                    // The angle only advances for non-null active elements, so skipped ones leave
                    // no gap in the spread.
                    currentAngle += step;
                }
            }
        }

        public void SelectNext()
        {
            // -1 picks the left neighbour and inverts the rotation; SelectPrevious passes +1 for
            // the right neighbour.
            ChangeSelection(-1);
        }

        public void SelectPrevious()
        {
            ChangeSelection(1);
        }

        private void ChangeSelection(int incrementor)
        {
            var next = GetNextElement(CurrentSelected, incrementor);
            var invert = incrementor > 0 ? false : true;

            // While the current element's _cooled flag is off, the request is dropped, not queued.
            if (CurrentSelected._cooled)
                StartCoroutine(next.RotateAnimation(SelectionAngle, AnimationTime, invert, CurrentSelected, next,
                    RotationStarting,
                    RotationFinished));
        }

        private RadialElement GetNextElement(RadialElement current, int incrementor)
        {
            // Recurses past inactive neighbours in the chosen direction until it reaches an active
            // one.
            if (incrementor > 0)
            {
                if (!current.RightNeighbour.gameObject.activeSelf) return GetNextElement(current.RightNeighbour, incrementor);

                return current.RightNeighbour;
            }

            if (!current.LeftNeighbour.gameObject.activeSelf) return GetNextElement(current.LeftNeighbour, incrementor);

            return current.LeftNeighbour;
        }

        private void RotationStarting(RadialElement current)
        {
            // Called as the rotation begins: clears the title text, deselects and restyles the
            // element being left, and unfocuses its actions.
            if (MenuText) MenuText.SetText(string.Empty);

            current.selected = false;
            CurrentSelected.SetElementStyle(CurrentSelected.elementStyle);

            for (var i = 0; i < current.allActions.Length; ++i) current.allActions[i].UnFocus();
        }

        private void RotationFinished(RadialElement next)
        {
            // Called when the rotation ends; the selection is handed over first because the
            // background, text and style updates below all read CurrentSelected.
            CurrentSelected.selected = false;
            CurrentSelected = next;
            CurrentSelected.selected = true;
            if (UpdateBackgrounds)
                UpdateBackground();
            UpdateMenuText();
            CurrentSelected.SetElementStyle(CurrentSelected.elementStyle);

            for (var i = 0; i < next.allActions.Length; ++i) next.allActions[i].Focus();

            MainMenu.Instance.SFX_MenuChange();

            // Elements of the back type play only the change sound; others also play a locked or
            // unlocked sound based on their saved level state.
            if (next.elementType != elementTypes.back)
            {
                if (next.elementSaveState == Settings.LevelState.locked)
                    MainMenu.Instance.SFX_MenuLevelLocked();
                else
                    MainMenu.Instance.SFX_MenuLevelUnlocked();
            }

            MainMenu.Instance.UpdateSideTexts();
        }

        public void UpdateMenuText()
        {
            // Prefers the element's TextLocalizer for title and description; without one, only the
            // title is set, to LoadLevelName, and the description keeps its previous text.
            if (MenuText != null && CurrentSelected)
            {
                var textLocalizer = CurrentSelected.GetComponent<TextLocalizer>();

                if (textLocalizer)
                {
                    MenuText.SetText(textLocalizer.currText);
                    MenuDescriptionText.SetText(textLocalizer.DescriptionText);
                }
                else
                {
                    MenuText.SetText(CurrentSelected.LoadLevelName);
                }
            }
        }

        public void LayerInFocus()
        {
            // Hides every object with a mesh renderer under "Arrows". It then resets each
            // element's type, tells its actions the layer has focus, and sets _cooled so
            // ChangeSelection accepts input. It clears each selection before reselecting
            // CurrentSelected and focusing its actions.
            var arrowTransform = transform.Find("Arrows");
            if (arrowTransform)
            {
                var arrowMeshRenderers = arrowTransform.GetComponentsInChildren<MeshRenderer>();
                if (arrowMeshRenderers != null)
                    foreach (var arrowMeshRenderer in arrowMeshRenderers)
                        arrowMeshRenderer.gameObject.SetActive(false);
            }

            foreach (var radialElement in RadialElements)
            {
                radialElement.SetElementType(radialElement.elementType);

                foreach (var action in radialElement.allActions) action.LayerFocus();

                radialElement._cooled = true;
                radialElement.selected = false;
            }

            if (CurrentSelected)
            {
                CurrentSelected.selected = true;
                foreach (var action in CurrentSelected.allActions) action.Focus();
            }
        }

        public void LayerUnFocus()
        {
            foreach (var action in CurrentSelected.allActions) action.UnFocus();
        }

        private void UpdateBackground()
        {
            var containsBackground = false;
            // Backgrounds are matched by name: an element named Level3 shows only the child named
            // level3_background, compared in lower case, and hides all others.
            var levelBackgroundName = (CurrentSelected.gameObject.name + "_background").ToLower();

            // An element whose name starts with "back" counts as the back button.
            var isBackButton = levelBackgroundName.StartsWith("back");

            foreach (var background in Backgrounds)
            {
                containsBackground = background.gameObject.name.ToLower() == levelBackgroundName;
                background.gameObject.SetActive(containsBackground);

                if (containsBackground)
                {
                    // The background's parent scales to 0.2 over 0.3 seconds for the back button
                    // or a locked level, and to full size otherwise.
                    if (isBackButton || CurrentSelected.elementSaveState == Settings.LevelState.locked)
                        iTween.ScaleTo(background.transform.parent.gameObject, Vector3.one * 0.2f, 0.3f);
                    else
                        iTween.ScaleTo(background.transform.parent.gameObject, Vector3.one, 0.3f);
                }
            }
        }
    }
}
