using System;
using UnityEngine;

namespace SelsaRio.Schlicht
{
    /// <summary>
    /// Shader property kinds; Color is 0.
    /// </summary>
    public enum ShaderPropertyType
    {
        Color,
        Vector,
        Float,
        Range,
        TexEnv
    }
}
