namespace SelsaRio.Schlicht.Mechanics
{
    /// <summary>
    /// Three press phases: the press itself, held, and release.
    /// </summary>
    public interface IMechanic
    {
        void ExecuteOnPressed();
        void ExecuteIsPressed();
        void ExecuteOnRelease();
    }
}
