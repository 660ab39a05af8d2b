/// <summary>
/// How a buildable object is offered to the player.
/// </summary>
public enum BuildObjectAvailability
{
    /// <summary>
    /// Code 0, so an unset value is None rather than Available.
    /// </summary>
    None,
    Available,
    LockedByRequirements,
    Hidden
}
