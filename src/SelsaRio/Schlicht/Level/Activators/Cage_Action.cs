/*
 * Action whose colour-taking start method and stop override have empty bodies, doing nothing.
 */
using SelsaRio.Schlicht.Mechanics;
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Activators
{
    public class Cage_Action : Action_Base
    {
        public void Start_Action(SchlichtColor _color)
        {
        }

        public override void Stop_Action()
        {
        }
    }
}
