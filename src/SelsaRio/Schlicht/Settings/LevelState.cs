using System; 
namespace SelsaRio.Schlicht.Settings
{
    /// <summary>
    /// Serializable level states with explicit values; locked (0) is the default.
    /// </summary>
    [Serializable]
    public enum LevelState
    {
        locked = 0,
        unlocked = 1,
        complete = 2
    }
}
