/// <summary>
/// Categories of paths that utilize different combinations of gate prefabs and
/// units per level increment
/// </summary>
public enum AutoPathType
{
    /// <summary>
    /// None is code 0, the value of an unset path type.
    /// </summary>
    None,
    Straight,
    Corner,
    Ramp,
    SteepRamp
}
