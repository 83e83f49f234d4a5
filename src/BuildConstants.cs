/*
 * Records fixed facts about this build: a version string, a build timestamp, and which release
 * type, platform, architecture and distribution it targets. The nested enums define the possible
 * values for each of these.
 */
using System;

public static class BuildConstants
{
    public const string version = "1.0.11";
    /// <summary>
    /// This field is static readonly rather than const because C# cannot declare a DateTime
    /// constant. The timestamp is built from a raw tick count.
    /// </summary>
    public static readonly DateTime buildDate = new DateTime(636798008753838702L);

    public const BuildConstants.ReleaseType releaseType = ReleaseType.Release;
    public const BuildConstants.Platform platform = Platform.PC;
    public const BuildConstants.Architecture architecture = Architecture.Windows_x86;
    public const BuildConstants.Distribution distribution = Distribution.None;

    public enum Platform
    {
        None,
        Linux,
        OSX,
        PC
    }

    public enum Architecture
    {
        None,
        Linux_Universal,
        OSX,
        Windows_x86
    }

    public enum ReleaseType
    {
        None,
        Release,
        Release___NonSteam
    }

    public enum Distribution
    {
        None
    }
}
