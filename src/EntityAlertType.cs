/// <summary>
/// Types of AlertIcons for EntityAlertManager
/// </summary>
public enum EntityAlertType
{
    /// <summary>
    /// None is 0, the default value of any unset field of this type.
    /// </summary>
    None,
    UpgradeReady,
    AgentIsIdle,
    AgentHasNoCommand,
    NoTargetFound,
    InvalidBuildingOutputChute,
    NoRecipeAssigned,
    NoNearbyCrops,
    NoNearbyTrees,
    NoNearbyMinerals,
    NoResearchAssigned,
    ConstructionComplete,
    StarsReady,
    NoNearbyWater,
    NoNearbyFish,
    NoBuilding,
    NoPipe,
    NoPath,
    NoWorkers,
    /// <summary>
    /// NoRail is the last member, code 19. Appending after it keeps earlier codes.
    /// </summary>
    NoRail
}
