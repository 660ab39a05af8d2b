/// <summary>
/// Keys for game-creation settings, each an implicit integer code counted from None at 0 in
/// declaration order. Plain options come first, then the RuleSet group, then the per-kind
/// Properties entries, then the ObjectProperty fields.
/// </summary>
public enum CreateGameProperty
{
    None,
    Scenario,
    Biome,
    AvailableBiomes,
    GlobalRules,
    MapSize,
    AutoBase,
    FlattenOrigin,
    CreativeMode,
    InfiniteMarkets,
    StartState,
    StartStateCustom,
    RandomSeed,
    Resources,
    OverallProductionMultiplier,
    ResearchSpeedMultiplier,
    ResearchCostMultiplier,
    HappinessDecayMultiplier,
    ConsumptionSpeedMultiplier,
    TerraformingMode,
    IncreaseResourcesNearBase,
    DecreaseDistantCrops,
    IncreaseCottonNearBase,
    StartingMap,
    StartingMapRandom,
    CompletedResearch,
    StartingResources,
    StartingTerritory,
    BaseLevel,
    /// <summary>
    /// RuleSet is code 29. The eleven members after it add a suffix that names one kind of rule
    /// set.
    /// </summary>
    RuleSet,
    RuleSetRecipes,
    RuleSetPathStructures,
    RuleSetStructureBlocks,
    RuleSetLogisticBlocks,
    RuleSetComputationalBlocks,
    RuleSetPowerPipes,
    RuleSetBuildings,
    RuleSetItems,
    RuleSetCursorTools,
    RuleSetFarmingActions,
    RuleSetItemConveyors,
    RecipeProperties,
    BuildingProperties,
    CursorToolProperties,
    FarmingActionProperties,
    ItemConveyorProperties,
    ItemProperties,
    StructureProperties,
    /// <summary>
    /// ObjectPropertyEnabled is code 48. The ObjectProperty run ends at WorkerBonus, code 66.
    /// </summary>
    ObjectPropertyEnabled,
    ObjectPropertyCost,
    ObjectPropertyInput,
    ObjectPropertyOutput,
    ObjectPropertyProductionTime,
    ObjectPropertyNaturalResourceInput,
    ObjectPropertyPotentialRecipes,
    ObjectPropertyName,
    ObjectPropertyIcon,
    ObjectPropertyMaxCount,
    ObjectPropertySellValue,
    ObjectPropertySatisfactionCategory,
    ObjectPropertySellCategory,
    ObjectPropertySellMinHouseLevel,
    ObjectPropertyConsumptionTime,
    ObjectPropertyHappinessDuration,
    ObjectPropertyPopulationProvided,
    ObjectPropertyMaxWorkers,
    ObjectPropertyWorkerBonus,
    /// <summary>
    /// MinecartsUseGravity is code 67. New members added below it leave every earlier code
    /// unchanged.
    /// </summary>
    MinecartsUseGravity
}
