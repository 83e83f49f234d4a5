using UnityEngine;

namespace SelsaRio.Schlicht
{
    /// <summary>
    /// The three rotation axes; X is 0.
    /// </summary>
    public enum RotationAxis
    {
        X,
        Y,
        Z
    }
}
