/*
 * Asset bundling an active flag, a SimpleTransition and a ShaderTransitionList that
 * UseTransitionList switches on; it holds data only.
 */
using UnityEngine;

namespace SelsaRio.Schlicht
{
    using SelsaRio.Schlicht.Tools;
    using Mechanics;

    [CreateAssetMenu(fileName = "TransitionEvent", menuName = "FENLETIX/TransitionEvent")]
    public class TransitionEvent : ScriptableObject
    {
        public bool IsActive = true;
        public SimpleTransition Transition;
        public bool UseTransitionList;
        public ShaderTransitionList TransitionList;
    }
}
