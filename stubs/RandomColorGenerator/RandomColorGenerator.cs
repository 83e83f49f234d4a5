// Stand-in for the RandomColorGenerator library's option enums, which the vendored
// src/RandomColorGenerator/Options.cs holds: the hue family to pick from and the luminosity, each
// with Random as its zero value.
namespace RandomColorGenerator
{
    public enum ColorScheme { Random, Red, Orange, Yellow, Green, Blue, Purple, Pink, Monochrome }
    public enum Luminosity { Random, Bright, Light, Dark }
}
