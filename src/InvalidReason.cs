/// <summary>
/// Why a placement or action is not allowed.
/// </summary>
public enum InvalidReason
{
    /// <summary>
    /// None is 0, the default of an unset field. Ignore follows at 1 as a separate value.
    /// </summary>
    None,
    Ignore,
    AgentCanNotHarvest,
    AgentCanNotPlant,
    Occupied,
    CanNotAfford,
    NotEnoughPopulation,
    NotEnoughHouseCapacity,
    NeedsSupportBlock,
    InvalidPath,
    CanNotNavigate,
    CanNotTargetResource,
    NeedsRail,
    NotRollableItem,
    AccessPointBlocked,
    UnevenTerrain,
    SteepTerrain,
    /// <summary>
    /// Codes are implicit, so inserting a member above here shifts the number of every later
    /// reason.
    /// </summary>
    RequiresTriggerTarget,
    InvalidTriggerTarget,
    InvalidBuildingAttach,
    BuildingBlocked,
    TargetBlockedByWater,
    RequiredSupportsAreOccupied,
    RequiresFarmTile,
    RequiresTreePlanter,
    RequiresOmniPlanter,
    RequiresTerrain,
    AlreadyFull,
    TargetNotCompatibleWithAction,
    IsSupportingOtherEntity,
    RequiresSeaLevel,
    TerrainNotPurchasedYet,
    NoChuteDropoff,
    RequiresShallowWater,
    RequiresMineShaft,
    /// <summary>
    /// MaxBuildingCountReached is the last of 36 members, code 35.
    /// </summary>
    MaxBuildingCountReached
}
