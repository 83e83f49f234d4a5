/*
 * The 24 achievements, numbered from 0.
 */
using SelsaRio.Platform;
using UnityEngine;

namespace SelsaRio.Schlicht.Settings
{
    public enum Achievement
    {
        /// <summary>
        /// Numbering starts at 0, so A_01_Full_Moon is 0 and A_24_Dreamteam is 23; each member's
        /// value is one less than the number in its name.
        /// </summary>
        A_01_Full_Moon,
        A_02_Good_Friend,
        A_03_Runner,
        A_04_Lovers,
        A_05_Millstone,
        A_06_Air_Snapper,
        A_07_Starbuck,
        A_08_Musician,
        A_09_Berserker,
        A_10_World1,
        A_11_World2,
        A_12_World3,
        A_13_World4,
        A_14_Boss,
        A_15_Proud_Sensei,
        A_16_Kingdomes,
        A_17_So_Easy,
        A_18_Not_Easier,
        A_19_Kindergarten,
        A_20_Bored_Sensei,
        A_21_Apology,
        A_22_Lemons,
        A_23_Memory,
        A_24_Dreamteam
    }
}
