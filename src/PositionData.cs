using System.Globalization;
using UnityEngine;

/// <summary>
/// Positions in save data, written as "x,y,z" (grid positions as whole numbers, vectors with
/// invariant-culture decimals). The text holds no '/' or ';', which the callers use to join
/// positions with other values.
/// </summary>
public static class PositionData
{
    public static string Write(GridPos p)
    {
        return p.x.ToString(CultureInfo.InvariantCulture) + "," +
               p.y.ToString(CultureInfo.InvariantCulture) + "," +
               p.z.ToString(CultureInfo.InvariantCulture);
    }

    public static string Write(Vector3 v)
    {
        return v.x.ToString("R", CultureInfo.InvariantCulture) + "," +
               v.y.ToString("R", CultureInfo.InvariantCulture) + "," +
               v.z.ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// False, with pos left at zero, for null text or text that is not three whole numbers.
    /// </summary>
    public static bool ReadPosition(string s, out GridPos pos)
    {
        pos = GridPos.Zero;
        if (s == null)
        {
            return false;
        }
        string[] parts = s.Split(',');
        if (parts.Length != 3)
        {
            return false;
        }
        int x, y, z;
        if (!int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out x) ||
            !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out y) ||
            !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out z))
        {
            return false;
        }
        pos = new GridPos(x, y, z);
        return true;
    }

    /// <summary>
    /// Reads a vector written by Write; missing or unreadable text gives Vector3.zero.
    /// </summary>
    public static Vector3 ReadVector(string s)
    {
        if (s == null)
        {
            return Vector3.zero;
        }
        string[] parts = s.Split(',');
        if (parts.Length != 3)
        {
            return Vector3.zero;
        }
        float x, y, z;
        if (!float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
            !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y) ||
            !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
        {
            return Vector3.zero;
        }
        return new Vector3(x, y, z);
    }
}
