using System.Collections.Generic;
using SelsaRio.Schlicht.Level.Activators;
using SelsaRio.Schlicht.Mechanics;
using UnityEngine;
using UnityEngine.Serialization;

namespace SelsaRio.Schlicht.Level.Activators
{
    /// <summary>
    /// Class that represents the action of playing particles of streams
    /// that are doing a hit reaction
    /// </summary>
    public class Action_PlayParticles : Action_Base
    {
        /// <summary>
        /// All streams that are colliding with the game object
        /// </summary>
        [Header("Is set from the Reflector script")]
        public List<StreamMechanic> linkedStreams;

        /// <summary>
        /// Start turning the attached streams on
        /// </summary>
        public override void Start_Action()
        {
            // Only streams whose objects are active are started, so streams switched off in the
            // scene stay off.
            for (int i = 0; i < linkedStreams.Count; i++)
            {
                if (linkedStreams[i].gameObject.activeSelf)
                {
                    linkedStreams[i].StartStream();
                }
            }
        }

        /// <summary>
        /// Stop turning the attached streams off
        /// </summary>
        public override void Stop_Action()
        {
            for (int i = 0; i < linkedStreams.Count; i++)
            {
                if (linkedStreams[i].gameObject.activeSelf)
                {
                    // Streams are paused rather than stopped, so Start_Action can resume them.
                    linkedStreams[i].PauseStream();
                }
            }
        }
    }
}
