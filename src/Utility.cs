using UnityEngine;

public static class Utility
{
    /// <summary>
    /// The remainder in 0..modulus-1 for negative values too: -1 mod 4 gives 3.
    /// </summary>
    public static int PositiveModulo(int value, int modulus)
    {
        int result = value % modulus;
        if (result < 0)
        {
            result += modulus;
        }
        return result;
    }

    /// <summary>
    /// A color from 0-255 channel values.
    /// </summary>
    public static Color Color256(int r, int g, int b, int a)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }
}
