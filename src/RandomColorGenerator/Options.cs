/*
 * Holds a ColorScheme and a Luminosity for random colour generation, set either through the
 * constructor or through the properties.
 */
using UnityEngine;

namespace RandomColorGenerator
{
    public class Options
    {
        /// <summary>
        /// The parameterless form leaves both properties at their types' default values.
        /// </summary>
        public Options()
        {
        }

        public Options(ColorScheme scheme, Luminosity luminosity)
        {
            this.ColorScheme = scheme;
            this.Luminosity = luminosity;
        }

        public ColorScheme ColorScheme { get; set; }
        public Luminosity Luminosity { get; set; }
    }
}
