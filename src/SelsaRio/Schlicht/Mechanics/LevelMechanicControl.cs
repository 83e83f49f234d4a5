using System;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Mechanics;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    public class LevelMechanicControl : MonoBehaviour
    {
        public string AddMechanic;

        /// <summary>
        /// AddMechanic must name a PlayerMechanic type in this namespace; surrounding whitespace is
        /// trimmed, and an unknown name leaves mechanicType null so CreateInstance throws.
        /// </summary>
        void Start()
        {
            Type mechanicType = Type.GetType("SelsaRio.Schlicht.Mechanics." + AddMechanic.Trim());

            PlayerMechanic mech = (PlayerMechanic) Activator.CreateInstance(mechanicType);

            // This only reaches players that exist when Start runs.
            var players = GameObject.FindObjectsOfType<PlayerControl>();

            foreach (PlayerControl pc in players)
            {
                pc.AddMechanic(mech.GetType());
            }
        }
    }

}
