/*
 * Places a menu point on a circle at Angle degrees, DistanceFromCenter from the layout centre, and
 * animates it around the ring. RotateAnimation tweens the angle through UpdateAngle; each step
 * goes through the Angle setter, which clamps, repositions and checks the neighbour on the side
 * the point turns toward, pushing it on by one spacing when too close. A cooldown after each tween
 * blocks new rotations for CoolDownTime. SetElementStyle separately picks colour and size from the
 * element type, style and selected flag and writes them to the ring material's shader values.
 */
using UnityEngine;
using System.Collections;
using SelsaRio.Schlicht.Settings;
using SelsaRio.Schlicht.Tools;
using TMPro;
using System;
using SelsaRio.Schlicht.Localization;

namespace SelsaRio.Schlicht.Menu.UI
{
    //Implementation of the IComparable interface. This is so that List<T>.Sort() works with this interface. Requires CompareTo override below.
    public class RadialElement : iTweenable, IComparable
    {
        public bool exhibitionBuildDisable;

        /// <summary>
        /// Replaced in Awake by every MenuAction on this object and its children.
        /// </summary>
        public MenuAction[] allActions;
        [Header("If NO action is set it there has to be a NextLayer")]
        public RadialLayout NextLayer;

        public RadialLayout ParentLayer;

        [Header("If true a 'down' transition will be used")]
        public bool NextIsDown;
        [Header("If true a 'up' transition will be used")]
        public bool NextIsUp;

        public string LoadLevelName = string.Empty; 
        /// <summary>
        /// Read once in Start to build the wait every cooldown reuses, so later changes have no
        /// effect.
        /// </summary>
        [HideInInspector]
        public float CoolDownTime = 0.05f;
        /// <summary>
        /// False from the start of a rotation until its cooldown ends; RotateAnimation ignores
        /// calls while it is false.
        /// </summary>
        public bool _cooled = true;

        private RadialElement _rightNeighbour;
        private RadialElement _leftNeighbour;
        private float radians;

        public string levelID = "-0";

        /// <summary>
        /// Ring spacing in degrees: a push moves a neighbour by this much, and the push thresholds
        /// are fractions of it, e.g. 40 gives 30 on the left and 20 on the right.
        /// </summary>
        public int AngleBetweenNeighbours;
        /// <summary>
        /// Last gap measured to each neighbour, truncated to whole degrees by UpdateNeighbourhood.
        /// </summary>
        public int DiffLNeighbour;
        public int DiffRNeighbour;


        /// <summary>
        /// Circle radius in local units, used by SetPosition.
        /// </summary>
        public float DistanceFromCenter = 1;

        /// <summary>
        /// Base push duration; MoveAwayFromNeighbour scales it by a random 0.75 to 1.5, so 0.4
        /// becomes 0.3 to 0.6 seconds.
        /// </summary>
        [HideInInspector]
        public float AnimationTime;

        /// <summary>
        /// Read by the style methods to pick the enlarged look and by neighbours, which never push
        /// a selected point.
        /// </summary>
        public bool selected = false; 
        public elementTypes elementType = elementTypes.normal;
        public elementStyles elementStyle = elementStyles.unlocked;
        public LevelState elementSaveState = LevelState.unlocked;
        public bool IsChallenge = false;

        public int pointID = 0;

        public Color UnlockedColor = Color.HSVToRGB(0f, 0f, 0.5f);
        public Color LockedColor = Color.HSVToRGB(0f, 0f, 0.8f);
        public Color CompleteColor = Color.HSVToRGB(0f, 0f, 0f);
        public Color BackColor = Color.HSVToRGB(-0.05f, 1f, 0.7f);
        public Color WorldColor;
        
        /// <summary>
        /// Angle in degrees, held within one wrap of 0 to 360 except while a counter-clockwise
        /// tween starts from below zero.
        /// </summary>
        private float _angle;
        /// <summary>
        /// Direction of the latest rotation, which picks the neighbour UpdateNeighbourhood checks.
        /// </summary>
        private bool _clockwise;

        YieldInstruction cooldownYield;
        TextLocalizer textLoc;

        /// <summary>
        /// Setting clamps the value, moves the object to it and may push a neighbour, so every
        /// tween step has these effects; InitAngle sets the field alone.
        /// </summary>
        public float Angle
        {
            get { return _angle; }
            set
            {
                _angle = ClampAngle(value);
                SetPosition();
                UpdateNeighbourhood();
            }
        }

        /// <summary>
        /// Linking a right neighbour also makes this its left neighbour, so one assignment links
        /// both ways; setting LeftNeighbour alone does not link back.
        /// </summary>
        public RadialElement RightNeighbour
        {
            get { return _rightNeighbour; }
            set { _rightNeighbour = value; value.LeftNeighbour = this; }
        }

        public RadialElement LeftNeighbour
        {
            get { return _leftNeighbour; }
            set { _leftNeighbour = value; }
        }

        /// <summary>
        /// Awake, used for first init
        /// </summary>
        void Awake()
        {
            // Without an inspector value the layout is taken from the object two levels up.
            if (!ParentLayer && transform.parent.parent != null)
            {
                ParentLayer = transform.parent.parent.GetComponent<RadialLayout>();
                
            }
            allActions = GetComponentsInChildren<MenuAction>();
            
            // elementSaveState is overwritten here either way: locked when the point is marked for
            // exhibition builds and this is one, unlocked otherwise.
            if (exhibitionBuildDisable && Bootstraper.Instance.ExhibitionBuild)
            {
                elementSaveState = LevelState.locked;
            }
            else
            {
                elementSaveState = LevelState.unlocked;
            }
            
            // The localizer may be absent; UpdateMenuText checks for it.
            textLoc = GetComponent<TextLocalizer>();
            Localization.Localization.Instance.RegisterRadialElement(this);
        }

        /// <summary>
        /// Start this instance, used for second init
        /// </summary>
        void Start()
        {
            cooldownYield = new WaitForSeconds(CoolDownTime);
            // Type before style, because SetElementStyle picks its colours from elementType.
            SetElementType(elementType);
            SetElementStyle(elementStyle);
        }

        /// <summary>
        /// Only the neighbour on the side the point is turning toward is checked, and only if it is
        /// active and enabled; a pushed neighbour turns the same way and may push the next one in
        /// turn, rippling round the ring.
        /// </summary>
        private void UpdateNeighbourhood()
        {
            if (LeftNeighbour && LeftNeighbour.isActiveAndEnabled && !_clockwise)
            {
                if (_angle > LeftNeighbour.Angle)
                {
                    // The ring wraps between the two, so this angle counts below zero; e.g. angle
                    // 350 and neighbour 10 give -20.
                    DiffLNeighbour = (int)(_angle - 360 - LeftNeighbour.Angle);
                }
                else {
                    DiffLNeighbour = (int)(_angle - LeftNeighbour.Angle);
                }

                // The left neighbour moves when closer than three quarters of the spacing, the
                // right one at half; a point pushes only on the side it last turned to, so one
                // that was pushed never pushes back, and a selected neighbour is never pushed.
                if (Mathf.Abs(DiffLNeighbour) < AngleBetweenNeighbours * 0.75f && !LeftNeighbour.selected)
                {
                    LeftNeighbour.MoveAwayFromNeighbour(_angle, false);
                }
            }

            if (RightNeighbour && RightNeighbour.isActiveAndEnabled && _clockwise)
            {
                // Gap is this angle minus the neighbour's, wrapped into 0 to 360: angle 10 and
                // neighbour 350 give -340, then 20.
                DiffRNeighbour = (int)(_angle - RightNeighbour.Angle);
                DiffRNeighbour = (int)ClampAngle(DiffRNeighbour);
                if (DiffRNeighbour < 0)
                {
                    DiffRNeighbour = 360 + DiffRNeighbour;
                }

                if (Mathf.Abs(DiffRNeighbour) < AngleBetweenNeighbours * 0.5f && !RightNeighbour.selected)
                {
                    RightNeighbour.MoveAwayFromNeighbour(_angle, true);
                }
            }
        }

        /// <summary>
        /// Pushes this point one spacing further in the given direction: clockwise lowers the
        /// angle, e.g. 100 with spacing 40 goes to 60, counter-clockwise raises it to 140.
        /// </summary>
        public void MoveAwayFromNeighbour(float neighbourAngle, bool clockwise)
        {
            float to = (Angle - AngleBetweenNeighbours);
            if (!clockwise)
            {
                to = (Angle + AngleBetweenNeighbours);
            }
            float time = AnimationTime * UnityEngine.Random.Range(0.75f, 1.5f);
            StartCoroutine(RotateAnimation(to, time, clockwise));
        }

        /// <summary>
        /// Tweens Angle to toAngle over time seconds, then waits out the cooldown; current is
        /// handed to OnRotationStart before the tween and next to OnRotationDone after it.
        /// </summary>
        public IEnumerator RotateAnimation(float toAngle, float time, bool clockwise, RadialElement current = null, RadialElement next = null, Action<RadialElement> OnRotationStart = null, Action<RadialElement> OnRotationDone = null)
        {
            // A call made during a tween or cooldown is dropped without any callback, so pushes
            // arriving then are ignored.
            if (!isTweening && _cooled)
            {
                _cooled = false;
                _clockwise = clockwise;

                // Clockwise lowers the angle, so a higher target is moved below zero: from 10
                // toward 350 becomes 10 toward -10, twenty degrees instead of 340.
                if (clockwise && toAngle > Angle)
                {
                    toAngle = ClockwiseAngle(toAngle);
                }

                if (!clockwise && Angle > 270 && toAngle < Angle)
                {
                    // Shifts a high angle below zero first so a counter-clockwise step does not
                    // tween the long way round; the field is set, as the setter would clamp it back.
                    _angle -= 360f;
                }

                if(OnRotationStart != null)
                {
                    OnRotationStart(current);
                }

                // The string names UpdateAngle below, which feeds each tweened value through the
                // Angle setter.
                yield return StartCoroutine(ValueTo(Angle, toAngle, time, "UpdateAngle", StandardEasing));
                if(OnRotationDone != null)
                {
                    OnRotationDone(next);
                }

                yield return StartCoroutine(CoolDown());
            }
        }

        /// <summary>
        /// Target expressed one turn lower, e.g. 350 gives -10.
        /// </summary>
        private float ClockwiseAngle(float toAngle)
        {
            return -(360 - toAngle);
        }

        private void UpdateAngle(float newValue)
        {
            Angle = newValue;
        }

        /// <summary>
        /// Sets the angle without clamping, moving the object or pushing neighbours; the position
        /// follows on the next Angle set.
        /// </summary>
        public void InitAngle(float initialAngle)
        {
            _angle = initialAngle;
        }

        /// <summary>
        /// Angle 0 is the local +x axis and angles grow counter-clockwise, e.g. 90 with radius 2
        /// gives (0, 2, 0).
        /// </summary>
        private void SetPosition()
        {
            radians = _angle * Mathf.Deg2Rad;
            var rawPosition = new Vector3(Mathf.Cos(radians), Mathf.Sin(radians), 0);
            transform.localPosition = rawPosition * DistanceFromCenter;
        }

        /// <summary>
        /// Wraps by one turn only: 370 gives 10, -10 gives 350, 0 and 360 stay, but 730 gives 370.
        /// </summary>
        private float ClampAngle(float angle)
        {
            if (angle > 360)
            {
                return angle - 360;
            }
            else if (angle < 0)
            {
                return angle + 360;
            }
            return angle;
        }

        private IEnumerator CoolDown()
        {
            _cooled = false;
            yield return cooldownYield;
            // Clamps the field directly, bypassing the setter, so no repositioning or push happens
            // here.
            _angle = ClampAngle(_angle);
            _cooled = true;
        }

        /// <summary>
        /// Stores the type, which the next SetElementStyle call uses to choose colours and size.
        /// </summary>
        public void SetElementType(elementTypes _new)
        {
            elementType = _new;

            switch (_new)
            {
                case elementTypes.normal:
                    break;

                case elementTypes.challenge:
                    break;

                case elementTypes.back:
                    break;
            }
        }

        public void SetElementStyle(elementStyles _new)
        {
            elementStyle = _new;
            // Stops iTween animations on this object, such as a scale-up left from an earlier
            // selected style, before the new size is applied.
            iTween.Stop(gameObject);
            MeshRenderer _ringRenderer = GetComponent<MeshRenderer>();
            float _hue = 0.0f;
            float _saturation = 0.0f;
            float _value = 0.0f;
            
            // The colour comes from type and style; the size comes from type and the selected flag
            // through the three base-style methods.
            switch (elementType)
            {
                case elementTypes.normal:
                    switch (_new)
                    {
                        case elementStyles.unlocked:
                            // A normal unlocked point uses WorldColor when it loads a level or its
                            // object name starts with W; a challenge point only in the first case.
                            if (!string.IsNullOrEmpty(LoadLevelName)|| gameObject.name.StartsWith("W"))
                            {
                                Color.RGBToHSV(WorldColor, out _hue, out _saturation, out _value);
                            }
                            else
                            {
                                Color.RGBToHSV(UnlockedColor, out _hue, out _saturation, out _value);
                            }
                            NormalBaseStyle();
                            break;

                        case elementStyles.locked:
                            Color.RGBToHSV(LockedColor, out _hue, out _saturation, out _value);
                            NormalBaseStyle();
                            break;

                        case elementStyles.complete:
                            Color.RGBToHSV(CompleteColor, out _hue, out _saturation, out _value);
                            NormalBaseStyle();
                            break;
                    }
                    break;

                case elementTypes.challenge:
                    switch (_new)
                    {
                        case elementStyles.unlocked:
                            if (!string.IsNullOrEmpty(LoadLevelName))
                            {
                                Color.RGBToHSV(WorldColor, out _hue, out _saturation, out _value);
                            }
                            else
                            {
                                Color.RGBToHSV(UnlockedColor, out _hue, out _saturation, out _value);
                            }

                            ChallengeBaseStyle();
                            break;

                        case elementStyles.locked:
                            Color.RGBToHSV(LockedColor, out _hue, out _saturation, out _value);
                            ChallengeBaseStyle();
                            break;

                        case elementStyles.complete:
                            Color.RGBToHSV(CompleteColor, out _hue, out _saturation, out _value);
                            ChallengeBaseStyle();
                            break;
                    }
                    break;
                // Back points use BackColor for every style.
                case elementTypes.back:
                    switch (_new)
                    {
                        case elementStyles.unlocked:
                            Color.RGBToHSV(BackColor, out _hue, out _saturation, out _value);
                            BackBaseStyle();
                            break;

                        case elementStyles.locked:
                            Color.RGBToHSV(BackColor, out _hue, out _saturation, out _value);
                            BackBaseStyle();
                            break;

                        case elementStyles.complete:
                            Color.RGBToHSV(BackColor, out _hue, out _saturation, out _value);
                            BackBaseStyle();
                            break;
                    }
                    break;
            }

            // Colours reach the shader as hue, saturation and value; Renderer.material gives this
            // renderer its own copy, so only this point changes.
            _ringRenderer.material.SetFloat("_Hue", _hue);
            _ringRenderer.material.SetFloat("_Saturation", _saturation);
            _ringRenderer.material.SetFloat("_Value", _value);
        }

        /// <summary>
        /// Selected points grow by a 0.55-second tween to 0.55 scale; unselected ones snap to 0.3
        /// at once, with shader scale and edge sharpness changing alongside.
        /// </summary>
        private void NormalBaseStyle()
        {
            MeshRenderer _ringRenderer = GetComponent<MeshRenderer>();
            if (selected)
            {
                iTween.ScaleTo(this.gameObject, Vector3.one * 0.55f, 0.55f);
                _ringRenderer.material.SetFloat("_Scale", 1.3f);
                _ringRenderer.material.SetFloat("_EdgeSharpness", 0.95f);
            }
            else
            {
                transform.localScale = Vector3.one * 0.3f;
                _ringRenderer.material.SetFloat("_Scale", 1.8f);
                _ringRenderer.material.SetFloat("_EdgeSharpness", 0.85f);
            }
        }

        /// <summary>
        /// Same pattern as the normal style but larger, 0.7 selected and 0.4 otherwise, and it also
        /// sets ring distance and thickness.
        /// </summary>
        private void ChallengeBaseStyle()
        {
            if (selected)
            {
                iTween.ScaleTo(this.gameObject, Vector3.one * 0.7f, 0.7f);
                GetComponent<MeshRenderer>().material.SetFloat("_Scale", 1.2f);
                GetComponent<MeshRenderer>().material.SetFloat("_EdgeSharpness", 0.95f);
                GetComponent<MeshRenderer>().material.SetFloat("_RingDistance", 1.5f);
                GetComponent<MeshRenderer>().material.SetFloat("_RingThickness", 0.1f);
            }
            else
            {
                transform.localScale = Vector3.one * 0.4f;
                GetComponent<MeshRenderer>().material.SetFloat("_Scale", 1.35f);
                GetComponent<MeshRenderer>().material.SetFloat("_EdgeSharpness", 0.85f);
                GetComponent<MeshRenderer>().material.SetFloat("_RingDistance", 2.2f);
                GetComponent<MeshRenderer>().material.SetFloat("_RingThickness", 0.02f);
            }
        }

        /// <summary>
        /// Uses the same sizes and shader values as the normal style.
        /// </summary>
        private void BackBaseStyle()
        {
            if (selected)
            {
                iTween.ScaleTo(this.gameObject, Vector3.one * 0.55f, 0.55f);
                GetComponent<MeshRenderer>().material.SetFloat("_Scale", 1.3f);
                GetComponent<MeshRenderer>().material.SetFloat("_EdgeSharpness", 0.95f);
            }
            else
            {
                transform.localScale = Vector3.one * 0.3f;
                GetComponent<MeshRenderer>().material.SetFloat("_Scale", 1.8f);
                GetComponent<MeshRenderer>().material.SetFloat("_EdgeSharpness", 0.85f);
            }
        }

        /* Below is the compareTo for the IComparable interface */
        public int CompareTo(object obj)
        {
            // Orders by Angle ascending, so a sorted list runs counter-clockwise from 0; null
            // counts as smaller, and any other type throws.
            if (obj == null) return 1;

            RadialElement otherRadial = obj as RadialElement;
            if (otherRadial != null)
                return this.Angle.CompareTo(otherRadial.Angle);
            else
                throw new ArgumentException("Object is not a RadialElement");
        }

        /// <summary>
        /// (For enabling rapid changing of language by player)
        /// Updates text in an element using its text localizer component + adds it to the parent layer ui.
        /// </summary>
        public void UpdateMenuText()
        {
            // Only the selected point refreshes its localizer and writes the layout's texts, and
            // the texts only while it is active in the hierarchy.
            if (selected)
            {
                if (textLoc)
                {
                    textLoc.UpdateText();
                    if (gameObject.activeInHierarchy)
                    {
                        ParentLayer.MenuText.text = textLoc.currText;
                        ParentLayer.MenuDescriptionText.text = textLoc.DescriptionText;
                    }
                }
            }
            
        }
    }
}
