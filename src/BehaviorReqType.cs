/// <summary>
/// Represents common grid requirements for commands/behaviors
/// </summary>
public enum BehaviorReqType
{
    /// <summary>
    /// Code 0, so an unset requirement is None.
    /// </summary>
    None,
    PlantableTile
}
