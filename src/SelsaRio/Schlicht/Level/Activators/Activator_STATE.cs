namespace SelsaRio.Schlicht.Level.Activators
{
    /// <summary>
    /// Income states with explicit values 0 to 3; white_Income is the default.
    /// </summary>
    public enum Activator_STATE
    {
        white_Income = 0,
        black_Income = 1,
        no_Income = 2,
        both_Income = 3
    }
}
