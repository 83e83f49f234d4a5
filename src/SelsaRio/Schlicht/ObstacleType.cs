namespace SelsaRio.Schlicht
{
    /// <summary>
    /// Obstacle motion kinds; MOVE is 0.
    /// </summary>
    public enum ObstacleType
    {
        MOVE,
        ROTATE
    }
}
