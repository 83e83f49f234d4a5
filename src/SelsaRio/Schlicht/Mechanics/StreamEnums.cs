/*
 * Stream presets stored as enums whose integer values carry meaning, together with a particle
 * callback and a colour enum.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SelsaRio.Schlicht.Mechanics
{
    /// <summary>
    /// The particle is passed by ref, so a handler changes the caller's struct in place.
    /// </summary>
    public delegate void OnParticleInRange(ref ParticleSystem.Particle particle);

    public enum StreamWidthPreset
    {
        VERY_THIN = 1,
        THIN = 3,
        THICK = 13,
        VERY_THICK = 27
    }

    /// <summary>
    /// Casting a member to int gives its number, for example Insane gives 15.
    /// </summary>
    public enum StreamSpeedPreset
    {
        Slow = 4,
        Normal = 6,
        Fast = 8,
        Challenge = 10,
        VeryFast = 12,
        Insane = 15
    }

    public enum StreamAnglePreset
    {
        /// <summary>
        /// Each value equals the degrees in its name; Angle_0 is the default.
        /// </summary>
        Angle_90 = 90,
        Angle_85 = 85,
        Angle_60 = 60,
        Angle_45 = 45,
        Angle_29 = 29,
        Angle_5 = 5,
        Angle_0 = 0
    }

    public enum StreamLifeTime
    {
        ScreenHigh = 5,
        ScreenWidth = 8,
        /// <summary>
        /// ScreenWidth is 8 and Diagonal_Half is 7, so the order of the names is not the order of
        /// the values.
        /// </summary>
        Diagonal_Half = 7,
        Diagoanl_Full = 9
    }

    public enum SchlichtColor
    {
        BLACK = 0,
        WHITE = 1,
        /// <summary>
        /// OTHER is -1, so it lies outside the 0 and 1 player colours.
        /// </summary>
        OTHER = -1
    }

    public enum StreamDirectionPreset
    {
        /// <summary>
        /// These values are indexes from 0 to 3 and not degrees: START_ANGLE_270 casts to 3.
        /// </summary>
        START_ANGLE_0 = 0,
        START_ANGLE_90 = 1,
        START_ANGLE_180 = 2,
        START_ANGLE_270 = 3
    }
}
