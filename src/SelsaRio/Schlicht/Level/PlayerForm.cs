namespace SelsaRio.Schlicht.Level
{
    /// <summary>
    /// Player forms; Core is 0 and the default value.
    /// </summary>
    public enum PlayerForm
    {
        Core,
        Circle,
        Rectangle,
        Triangle,
        V1
    }
}
