using UnityEngine;

public static class Vector2Ex
{
    /// <summary>
    /// The 2D cross product of (p1 - p3) and (p2 - p3): positive when p1, p2, p3 turn
    /// counter-clockwise, negative when clockwise, 0 when they are collinear.
    /// </summary>
    public static float Cross(Vector2 p1, Vector2 p2, Vector2 p3)
    {
        return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
    }
}
