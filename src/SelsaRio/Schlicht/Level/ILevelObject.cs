/*
 * Objects whose Reset returns an IEnumerator, so it can run over several frames.
 */
using System.Collections;
using UnityEngine;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Level.Player;

namespace SelsaRio.Schlicht.Level
{
    public interface ILevelObject
    {
        /// <summary>
        /// resetTime is passed into the enumerator that performs the reset.
        /// </summary>
        IEnumerator Reset(float resetTime);
    }
}
