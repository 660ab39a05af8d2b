/// <summary>
/// Logging system (outputs higher-level code, too)
/// </summary>
public enum AutoNodeResult
{
    // Success is 0.
    Ok,
    
    /// <summary>
    /// Every value after Ok is a failure reason; only Ok equals 0.
    /// </summary>
    NoSpecifiedMoveDir,
    NoAgentPathOutlet,
    NoNodeFound,
    
    // Used to calculate reason and see if it should receive floor resources to complete a blocking structure.
    NotNavigableOut,
    NotNavigableIn,
    IsBuildingInput,
    BuildingNotAvailable,
    
    GateBlocked,
    OverheadBlocked,
    Occupied,
    OccupiedByOppositeMover,
    NodeQueuedForAssess,
    NotCompatibleWithNextNode
}
