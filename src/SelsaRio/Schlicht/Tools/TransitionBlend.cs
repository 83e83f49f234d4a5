using TMPro;
using UnityEngine;

namespace SelsaRio.Schlicht.Tools
{
    /// <summary>
    /// Blend direction for a transition; Addition is 0.
    /// </summary>
    public enum TransitionBlend
    {
        Addition,
        Subtract
    }
}
