using SelsaRio.Schlicht.Mechanics;
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Activators
{
    /// <summary>
    /// A timeline element that carries scripts and animations for tutorials
    /// </summary>
    public class Timeline_Action : Action_Base
    {
        /// <summary>
        /// All actions to be done at a specific time
        /// </summary>
        public Action_Base[] actionsForTimeline;
        public int currentId;

        public void DoNext()
        {
            // currentId is not checked against the array length, so calling this past the last
            // entry throws.
            actionsForTimeline[currentId].Action();
            currentId++;
        }
    }
}
