/// <summary>
/// How placed instances are rotated.
/// </summary>
public enum InstanceRotationMethod
{
    /// <summary>
    /// Code 0, so an unset method is None rather than Specified.
    /// </summary>
    None,
    Specified,
    SpecifiedWind,
    RandomWind
}
