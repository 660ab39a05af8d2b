using UnityEngine;

/// <summary>
/// Enumerated list of actions on Staff menu
/// </summary>
public enum FarmingAction
{
    /// <summary>
    /// Codes follow declaration order, so the groups are contiguous: tools 1-3, crops 4-16,
    /// prospecting 17-25, ore planting 26-34.
    /// </summary>
    None,

    // Agent Tools
    ApplyWater,
    ApplyFertilizer,
    ApplyPickaxe,

    // Crops to Position
    PlaceGrain,
    PlaceHerb,
    PlaceSugar,
    PlaceApple,
    PlaceBerries,
    PlaceCarrot,
    PlacePotato,
    PlacePear,
    PlaceTomato,
    PlaceCotton,
    PlaceCactusFruit,
    PlaceDragonFruit,
    PlaceWood,

    // Prospecting
    ProspectStone,
    ProspectCoal,
    ProspectIronOre,
    ProspectGoldOre,
    ProspectMana,
    ProspectGemRed,
    ProspectGemYellow,
    ProspectGemAqua,
    ProspectGemPurple,

    // Ore Planting
    PlaceStone,
    PlaceCoal,
    PlaceIronOre,
    PlaceGoldOre,
    PlaceMana,
    PlaceGemRed,
    PlaceGemYellow,
    PlaceGemAqua,
    PlaceGemPurple
}
