using UnityEngine;

/// <summary>
/// Specification of entity type used for factory-produced objects
/// </summary>
public enum EntityType
{
    /// <summary>
    /// Code 0. Each later member names the enum that the accompanying type value belongs to.
    /// </summary>
    None,
    // Refers to BuildingType
    Building,
    // Refers to PrimaryGridType
    Structure,
    // Refers to RecipeType
    Recipe,
    // Refers to ItemConveyorType
    ItemConveyor,
    // Note special cases listed below
    Item,
    // Refers to CursorTool trio.
    CursorTool,
    // Refers to FarmingAction
    FarmingAction,
    // Refers to NaturalResourceType
    NaturalResource
}
/// <summary>
/// Used to identify target enums from drop-down menus -can be expanded.
/// </summary>
public enum EnumType
{
    /// <summary>
    /// A separate list from EntityType: Item is 1 here but 5 there, so codes cannot be cast between
    /// the two.
    /// </summary>
    None,
    Item,
    Building,
    Structure,    
    FarmingTool,
    CursorTool,
    NaturalResource
}
