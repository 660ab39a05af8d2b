using System;

/// <summary>
/// Type of ground (biome).
/// </summary>
public enum GroundType
{
    /// <summary>
    /// Code 0, so an unset ground type is None rather than Dirt.
    /// </summary>
    None,
    Dirt,
    Grass,
    Stone,
    Sand
}
