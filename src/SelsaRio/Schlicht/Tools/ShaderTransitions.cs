/*
 * Adds up per-vehicle float values from animation curves and writes the total into a shader
 * property on every material of the vehicle's renderer. ShaderTransitionList.Animate walks its
 * active PropertyBlendingTransition entries. Each entry asks its PropertyTransition list for curve
 * values, sampled from health ratio or velocity, and adds or subtracts each one into a running
 * total. A transition that is inactive or aimed at the other vehicle signals this by throwing
 * ArgumentException, and the entry skips it. InitializeShaderTransitions should run before Animate
 * so every blended PropertyName carries a leading underscore.
 */
using SelsaRio.Schlicht.Level;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Tools
{
    /// <summary>
    /// One shader property driven by the signed sum of its transitions; the PropertyName of each
    /// inner transition is not read here.
    /// </summary>
    [System.Serializable]
    public class PropertyBlendingTransition
    {
        [SerializeField]
        public bool IsActive = true;

        [SerializeField]
        public string PropertyName;

        [SerializeField]
        public List<PropertyTransition> Transitions;

        [NonSerialized]
        private int tempI;

        /// <summary>
        /// Set to true in a pass once any transition has added or subtracted a value.
        /// </summary>
        private bool anyValueActive;

        [NonSerialized]
        private float tempValue;

        public void Animate(VehicleControl vehicle)
        {
            // The shader is written only when at least one transition contributed, so a blend
            // whose transitions are all skipped leaves the material value as it was.
            if (CalculatePropertyValue(vehicle))
                ChangeShaders(PropertyName, vehicle.VehicleRenderer, tempValue);
        }

        private bool CalculatePropertyValue(VehicleControl vehicle)
        {
            tempValue = 0;
            anyValueActive = false;

            // Both this loop and the one in ChangeShaders use the field tempI; they run one after
            // the other, so neither loop sees the other's count partway through.
            for(tempI = 0; tempI < Transitions.Count;tempI++)
            {
                try
                {
                    // Example: an Addition transition giving 0.7 and a Subtract transition giving
                    // 0.2 produce 0.5.
                    if (Transitions[tempI].Blending == TransitionBlend.Addition)
                        tempValue += Transitions[tempI].EvaluateValue(vehicle);
                    else //Subtract
                        tempValue -= Transitions[tempI].EvaluateValue(vehicle);

                    anyValueActive = true;
                }
                catch (ArgumentException)
                {
                    //Blending has no value
                }
            }

            return anyValueActive;
        }

        /// <summary>
        /// Writes the same value to every material on the renderer under the given property name.
        /// </summary>
        private void ChangeShaders(string PropertyName, Renderer renderer, float value)
        {
            //Set atm normal Material
            for (tempI = 0; tempI < renderer.materials.Length; tempI++)
                renderer.materials[tempI].SetFloat(PropertyName, value);
        }
    }

    [System.Serializable]
    public class PropertyTransition
    {
        [SerializeField]
        public bool IsActive = true;

        [SerializeField]
        public TransitionType Type;

        [SerializeField]
        public TransitionBlend Blending;

        [SerializeField]
        public TransitionTarget Target;

        [SerializeField]
        public string PropertyName;

        [SerializeField]
        public AnimationCurve Range;

        /// <summary>
        /// True if the Input is Valid and no Exception thrown
        /// </summary>
        public bool ValidateInput(VehicleControl vehicle)
        {
            // Throws instead of returning false; CalculatePropertyValue catches ArgumentException
            // and skips this entry.
            if (IsActive == false)
                throw new ArgumentException("This ProtpertyTransition is not Active");

            if (Target == TransitionTarget.BOTH)
                return true;
            
            // BlackVehicle matches an owner whose Interactable_Color is WHITE, and WhiteVehicle
            // matches an owner whose color is BLACK.
            if (Target == TransitionTarget.BlackVehicle && vehicle.PlayerOwner.Interactable_Color == Mechanics.SchlichtColor.WHITE
                || Target == TransitionTarget.WhiteVehicle && vehicle.PlayerOwner.Interactable_Color == Mechanics.SchlichtColor.BLACK)
                return true;

            throw new ArgumentException("This ProtpertyTransition is not for this Vehicle");
        }

        public float EvaluateValue(VehicleControl vehicle)
        {
            if (ValidateInput(vehicle))
            {
                if (Type == TransitionType.HealthRatio)
                {
                    return Range.Evaluate(vehicle.HealthRatio);
                }
                else if (Type == TransitionType.Velocity)
                {
                    return Range.Evaluate(vehicle.CurrentVelocityForTransition());
                }
                else if (Type == TransitionType.BothHealthRatio)
                {
                    return Range.Evaluate(vehicle.BothPlayerHealthRatio);
                }
            }


            // ValidateInput only returns true or throws, so 0 is returned only when Type is none
            // of the three handled kinds.
            return 0;
        }
    }

    [System.Serializable]
    [CreateAssetMenu(fileName = "ShaderTransitionList", menuName = "FENLETIX/ShaderTransitionList")]
    public class ShaderTransitionList : ScriptableObject
    {
        [SerializeField]
        public bool IsActive = true;

        [SerializeField]
        public List<PropertyTransition> Transitions;

        /// <summary>
        /// Evaluation is differen in this lists,  PropertyName is a mixture of simple linear transitions
        /// </summary>
        [Header("In Bleding Transitions, the Main Property Name is used, the others are ignored")]
        [SerializeField]
        public List<PropertyBlendingTransition> BlendingTransitions;


        [NonSerialized]
        private int tempI;

        public void InitializeShaderTransitions()
        {
            // Example: "Glow" becomes "_Glow", and "_Glow" is left as it is, so repeated calls
            // never add a second underscore.
            for(tempI = 0; tempI < BlendingTransitions.Count;tempI++)
            {
                if (BlendingTransitions[tempI].PropertyName.StartsWith("_") == false)
                    BlendingTransitions[tempI].PropertyName = "_" + BlendingTransitions[tempI].PropertyName;
            }
        }

        public void Animate(VehicleControl vehicle)
        {
            if (IsActive == false)
                return;
            
            for (tempI = 0; tempI < BlendingTransitions.Count; tempI++)
            {
                if (BlendingTransitions[tempI].IsActive)
                    BlendingTransitions[tempI].Animate(vehicle);
            }
        }
    }
}
