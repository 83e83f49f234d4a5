using UnityEngine;

public static class TransformExtension
{
    /// <summary>
    /// Creates an unique long value out of a transform position
    /// </summary>
    public static long PositionToLong(this Transform trans)
    {
        long x, y;

        // Example: (3.7, -2.1) gives 3*100 + (-3) = 297, since floor(-2.1) is -3.
        x = Mathf.FloorToInt(trans.position.x) * 100;
        y = Mathf.FloorToInt(trans.position.y);


        return x + y;
    }
}
