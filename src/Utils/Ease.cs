using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Easing through an AnimationCurve: the curve's value at t blends from the start to the end value.
    /// </summary>
    public static class Ease
    {
        public static float GetEase(AnimationCurve curve, float t, float from, float to)
        {
            return Mathf.LerpUnclamped(from, to, curve.Evaluate(t));
        }
    }
}
