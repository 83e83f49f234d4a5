namespace SelsaRio.Schlicht.Audio
{
    /// <summary>
    /// Music layer channels; Basis is 0 and the default value.
    /// </summary>
    public enum MusicLayerChannels
    {
        Basis,
        Layer1,
        Layer2,
        Layer3,
        Story,
        MenuMusic,
        MenuAtmo
    }
}
