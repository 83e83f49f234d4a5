namespace SelsaRio.Schlicht.Tools
{
    /// <summary>
    /// What drives a shader transition: the vehicle's own health ratio, its velocity, or the
    /// health ratio of both players.
    /// </summary>
    public enum TransitionType
    {
        HealthRatio,
        Velocity,
        BothHealthRatio
    }

    /// <summary>
    /// Which vehicles a shader transition applies to.
    /// </summary>
    public enum TransitionTarget
    {
        BOTH,
        BlackVehicle,
        WhiteVehicle
    }
}
