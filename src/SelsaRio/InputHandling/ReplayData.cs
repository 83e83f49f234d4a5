/*
 * Serializable record of one replay: which adaptor, mapping and modes were used, where it was
 * recorded, and the inputs in playback order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.InputHandling
{
    [Serializable]
    public class ReplayData
    {
        public string InputAdaptorType;
        public string DeviceMappingMethod;

        public bool KeyBoardControls;

        public string PlayerMode;
        public string GameMode;

        public string ReplayName;

        public byte World;

        public byte Level;

        public List<GameActionValues> Actions = new List<GameActionValues>();

        public long ReplayStart;
    }

    [Serializable]
    public class GameActionValues
    {
        /// <summary>
        /// Frame number counted from the start of playback; ReplayAdaptor fires actions in list
        /// order when this equals its frame counter.
        /// </summary>
        public UInt32 FrameCount;
        public byte PlayerNr;

        public GameActions GameAction;
        public Vector2 StickValue;
        public float ButtionValue;
    }
}
