/*
 * Serializable coroutine lifecycle states; Ready is 0, so a default value reads as Ready.
 */
using System;
using UnityEngine;

[Serializable]
public enum CoroutineState
{
    Ready,
    Running,
    Paused,
    Finished
}
