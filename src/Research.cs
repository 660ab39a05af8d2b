/*
 * Central rules for research progress and unlocking. Completion is tracked by knowledge items in
 * GameManager's researchCompleted list, and a research recipe maps to its item through its first
 * output, so checks by recipe and by item end in the same test. Requirement lists for structures,
 * farming actions, conveyor items, natural resources and buildings are built fresh on each call
 * from fixed switch tables. Recipe availability combines a recipe's requirements with per-building
 * checks, completion state, building overrides and upgrade limits, and creative mode or the
 * ignore-research flag make finite research count as completed wherever IsCompleted is used.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Research {
  public static bool useSimplifiedResearch = true;

	public static bool IsPurchased(Recipe researchRecipe) {
    return true;
  }

  /// <summary>
  /// Maps the recipe to its knowledge item first; a recipe that is not research, or has no outputs,
  /// maps to ItemType.None.
  /// </summary>
  public static bool IsCompleted(RecipeType researchRecipe) {
    return IsCompleted(ResearchResultFromRecipe(researchRecipe));
  }

  public static void SetCompleted(RecipeType researchRecipe) {
    SetCompleted(ResearchResultFromRecipe(researchRecipe));
  }

  /// <summary>
  /// Adds one to the completed count, which LevelOfKnowledge reads back, then clears all progress
  /// for that item held in researchInventory.
  /// </summary>
  public static void SetCompleted(ItemType knowledgeType) {
    GameManager.Instance.researchCompleted.AddItem(knowledgeType, 1);
    GameManager.Instance.researchInventory.RemoveAll(knowledgeType);
  }

  public static bool IsCompleted(ItemType type) {
    // Infinite research is tested before the creative and ignore flags, so it is never reported
    // complete, even in creative mode.
    if (Item.IsInfiniteResearch(type)) return false;

    if (GameManager.Instance.creativeMode || GameManager.Instance.ignoreResearchRequirements)
      return true;

    return GameManager.Instance.researchCompleted.Contains(type);
  }

  /// <summary>
  /// Cost of the next level of a leveled research: inputs that are Omnistone or Star take an amount
  /// scaled from the level, every other input keeps its recipe amount, and a recipe that cannot be
  /// found gives an empty list.
  /// </summary>
  public static ItemList CostForLeveledResearch(RecipeType researchRecipe, int nextLevel) {
    ItemList cost = new ItemList();
    Recipe recipe = Crafting.GetRecipe(researchRecipe);
    if (recipe != null) {
      // Levels below 3 use the level itself. Level 3 gives 4 and level 4 gives 7. Levels 5 to 9
      // add 4 per level from 10, so 6 gives 14 and 9 gives 26. From level 10 on, each level adds 5
      // from 30, so 12 gives 40.
      int multiplier = nextLevel;
      if (nextLevel == 3) {
        multiplier = 4;
      } else if (nextLevel == 4) {
        multiplier = 7;
      } else if (nextLevel > 4 && nextLevel < 10) {
        multiplier = 10 + (nextLevel-5)*4;
      } else if (nextLevel >= 10) {
        multiplier = 30 + (nextLevel-10)*5;
      }
      foreach (KeyValuePair<ItemType, int> itemAmount in recipe.inputs.items) {
        if (itemAmount.Key == ItemType.Omnistone || itemAmount.Key == ItemType.Star) {
          // The scaled amount replaces the recipe's amount for these two inputs rather than being
          // multiplied with it.
          cost.AddItem(itemAmount.Key, multiplier);
        } else {
          cost.AddItem(itemAmount.Key, itemAmount.Value);
        }
      }
    }
    return cost;
  }

  /// <summary>
  /// Linear scan over the research recipe list that returns the first recipe whose result matches.
  /// It returns RecipeType.None when no recipe yields the item.
  /// </summary>
  public static RecipeType ResearchTypeForKnowledgeItem(ItemType t) {
    foreach (RecipeType researchRecipe in Data.Instance.researchRecipes) {
      if (ResearchResultFromRecipe(researchRecipe) == t) return researchRecipe;
    }
    return RecipeType.None;
  }

  public static ItemType ResearchResultFromRecipe(RecipeType type) {
    Recipe recipe = Crafting.GetRecipe(type);
    if (recipe == null) {
      // A missing recipe is logged as an error, but the caller still gets ItemType.None, the same
      // value as for a non-research recipe.
      Debug.LogError("Couldn't get recipe for type " + type);
      return ItemType.None;
    }
    if (recipe.category != RecipeCategory.Research || recipe.uniqueOutputs.Count == 0) return ItemType.None;
    // The first entry of the recipe's cached outputs is taken as the knowledge item it yields.
    return recipe.cachedOutput[0].itemType;
  }

  /// <summary>
  /// The level is how many of this item researchCompleted holds, and each SetCompleted call adds
  /// one.
  /// </summary>
  public static int LevelOfKnowledge(ItemType type) {
    return GameManager.Instance.researchCompleted.Count(type);
  }

  /// <summary>
  /// Checks run in a fixed order and return at the first decision: global unlock, the enabled flag,
  /// each requirement against this building, completed research, the building override, then
  /// upgrade limits. Anything that passes all of them is available. The recipe is used without a
  /// null check, so the type must have a recipe.
  /// </summary>
  public static bool IsRecipeAvailableForBuilding(RecipeType type, Building testBuilding) {
    // Basics...
    if (!IsRecipeUnlocked(type))
      return false;

    Recipe recipe = Crafting.GetRecipe(type);

    if (!recipe.enabled)
      return false;

    // Requirements are all-of here, so a single one failing for this building makes the recipe
    // unavailable.
    foreach (Requirement r in recipe.requirements) {
      if (!r.IsBuildingMet(testBuilding)) return false;
    }

    // Have we completed this research topic?
    if (recipe.category == RecipeCategory.Research && IsCompleted(recipe.type))
      return false;

    // other checks either override/disable availability: purchased research, or building levels.
    bool hasOverride = false;
    // hasOverride must be assigned before it is passed by ref. When the building claims an
    // override, its value decides the result outright and skips the upgrade check below.
    if (testBuilding.ShouldOverrideRecipeAvailability(recipe.type, ref hasOverride)) {
      return hasOverride;
    }

    // Upgrades are available so long as you haven't reached the end of their levels.
    if (recipe.category == RecipeCategory.Upgrade) {
      // An upgrade with no entry in upgradeLevels is treated as having a single level.
      int maxUpgradeLevel = 1;
      List<ItemList> levels;
      if (Crafting.upgradeLevels.TryGetValue(type, out levels))
        maxUpgradeLevel = levels.Count;
      // Example: three level entries and a building at upgrade level 2 gives 2 < 3, so the upgrade
      // is available; at level 3 it is not.
      return testBuilding.LevelOfUpgrade(type) < maxUpgradeLevel;
    }

    // Default
    return true;
  }

  // Unlock state of research and orders
  public static bool IsRecipeUnlocked(RecipeType type) {
    // Every requirement's global IsMet must hold, so a recipe with no requirements is always
    // unlocked. Per-building checks are left to IsRecipeAvailableForBuilding.
    Recipe recipe = Crafting.GetRecipe(type);
    foreach (Requirement r in recipe.requirements) {
      if (!r.IsMet()) return false;
    }

    return true;
  }

  /// <summary>
  /// Returns a new list on each call; structure types with no case get an empty list.
  /// </summary>
  public static List<Requirement> RequirementsForStructure(StructureType type) {
    List<Requirement> requirements = new List<Requirement>();
    switch (type) {
    case StructureType.FootPath:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.Base));
      break;
    case StructureType.Bridge:
    case StructureType.Road:
    case StructureType.StoneWall:
    case StructureType.RoadRamp:
    case StructureType.RoadRampHalf:
    case StructureType.StoneArch:
      // With early research disabled, stone structures depend on having a stone mason building
      // instead of on the stonework knowledge.
      if (GameManager.disableEarlyResearch) {
        requirements.Add(new RequiredMinBuildingCount(BuildingType.StoneMason));
      } else {
        requirements.Add(new RequiredResearch(ItemType.KnowledgeStonework));
      }
      break;
    case StructureType.Rail:
    case StructureType.RailSwitch:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeRailway));
      break;
    // Powered rail adds two separate research entries, railway and machinery.
    case StructureType.RailPowered:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeRailway));
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMachinery));
      break;
    case StructureType.RailStop:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeRailway));
      break;
    case StructureType.TrainStop:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeSteamTrainEngine));
      break;
    case StructureType.AgentTrigger:
    case StructureType.WaterSensor:
    case StructureType.PlayerToggleSensor:
    case StructureType.LogicGate:
    case StructureType.LogicFunctionSet:
    case StructureType.LogicFunctionGate:
    case StructureType.LogicFunctionTimer:
    case StructureType.LogicFunctionDelta:
    case StructureType.LogicFunctionPusher:
    case StructureType.LogicFunctionCounter:
    case StructureType.LogicFunctionMath:
    case StructureType.InventorySensor:
    case StructureType.LogicFunctionNumber:

      requirements.Add(new RequiredResearch(ItemType.KnowledgeLogic));
      break;
    case StructureType.Grabber:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeLogicBasic));
      break;
    case StructureType.Sorter:
    case StructureType.Pusher:
    case StructureType.Splitter:
    case StructureType.Blocker:
    case StructureType.Filter:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeLogicIntermediate));
      break;
    case StructureType.Chute:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.LumberMill));
      break;
    case StructureType.ConveyorBeltCloth:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeLogicBasic));
      break;
    case StructureType.ConveyorBelt:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMachinery));
      break;
    case StructureType.ConveyorBeltMagic:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeAirPurification));
      break;
    case StructureType.Support:
    case StructureType.SupportRamp:
    case StructureType.HalfSupportRamp:
    case StructureType.SupportHalf:
    case StructureType.SupportWalkable:
    case StructureType.WoodBridge:
    case StructureType.PillarScaffold:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.LumberMill));
      break;
    case StructureType.StoneBridge:
    case StructureType.PillarScaffoldStone:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.StoneMason));
      break;
    case StructureType.Stairs:
    case StructureType.Fence:
    case StructureType.HalfStairs:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.Workshop));
      break;
    case StructureType.DecorativeLantern:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.Forge));
      break;
    case StructureType.WoodBench:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.LumberMill));
      break;
    case StructureType.StoneBench:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.StoneMason));
      break;
    case StructureType.Barrel:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.LumberMill));
      break;
    case StructureType.WaterWheel:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeWaterPower));
      break;
    case StructureType.OneWay:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeLogicBasic));
      break;
    case StructureType.FarmTile:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.Farm));
      break;
    case StructureType.PathGate:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeLogicBasic));
      break;
    case StructureType.LogicLamp:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeLogic));
      break;
    case StructureType.TreePlanter:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeForestry));
      break;
    case StructureType.OmniPlanter:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeOmniPlanters));
      break;
    case StructureType.MineShaft:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeDeepMining));
      break;
    case StructureType.Dam:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeWaterPower));
      break;
    case StructureType.DriveShaft:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeWaterPower));
      break;
    case StructureType.WaterPipe:
    case StructureType.WaterConnector:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeFluidPipes));
      break;
    case StructureType.SteamPipe:
    case StructureType.SteamConnector:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeSteamPower));
      break;
    case StructureType.RailMagic:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeFirePurification));
      break;
    case StructureType.ManaPipe:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMagicTransmission));
      break;
    case StructureType.ManaConsumer:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeManaPower));
      break;
    case StructureType.OmniPipe:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeOmniTransmission));
      break;
    case StructureType.OmniConnector:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeOmniTransmission));
      break;
    }

    return requirements;
  }

  /// <summary>
  /// Returns a new list on each call; actions without a case fall to the default branch.
  /// </summary>
  public static List<Requirement> RequirementsForItemFarming(FarmingAction type) {
    List<Requirement> requirements = new List<Requirement>();
    switch (type) {
    case FarmingAction.ApplyWater:
    case FarmingAction.ApplyFertilizer:
    case FarmingAction.PlaceGrain:
    case FarmingAction.PlaceSugar:
    case FarmingAction.PlaceBerries:
    case FarmingAction.PlaceCarrot:
    case FarmingAction.PlacePotato:
    case FarmingAction.PlaceTomato:
    case FarmingAction.PlaceCotton:
    case FarmingAction.PlaceCactusFruit:
    case FarmingAction.PlaceDragonFruit:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeFarming));
      break;
    case FarmingAction.PlaceApple:
    case FarmingAction.PlacePear:
    case FarmingAction.PlaceWood:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeForestry));
      break;
    case FarmingAction.PlaceHerb:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMedicine));
      break;
    case FarmingAction.ApplyPickaxe:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeDeepMining));
      break;
    case FarmingAction.ProspectStone:
    case FarmingAction.ProspectCoal:
    case FarmingAction.ProspectIronOre:
    case FarmingAction.ProspectGoldOre:
    case FarmingAction.ProspectMana:
    case FarmingAction.ProspectGemRed:
    case FarmingAction.ProspectGemYellow:
    case FarmingAction.ProspectGemAqua:
    case FarmingAction.ProspectGemPurple:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeOrePlacement));
      break;
    case FarmingAction.PlaceStone:
    case FarmingAction.PlaceCoal:
    case FarmingAction.PlaceIronOre:
    case FarmingAction.PlaceGoldOre:
    case FarmingAction.PlaceMana:
    case FarmingAction.PlaceGemRed:
    case FarmingAction.PlaceGemYellow:
    case FarmingAction.PlaceGemAqua:
    case FarmingAction.PlaceGemPurple:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeOmniPlanters));
      break;
    default:
      // Actions with no entry are logged and given the world-editor requirement, so their list is
      // met only in creative mode or with the world-editor flag.
      Debug.LogWarning("No requirement specified for farming action " + type);
      requirements.Add(new RequiredWorldEditorMode());
      break;
    }
    return requirements;
  }

  /// <summary>
  /// Returns a new list on each call; Worker and any item type without a case get an empty list.
  /// </summary>
  public static List<Requirement> RequirementsForItemConveyor(ItemType type) {
    List<Requirement> requirements = new List<Requirement>();
    switch (type) {
    case ItemType.Wagon:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.Workshop));
      break;
    case ItemType.RailCart:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeRailway));
      break;
    case ItemType.SteamTrainEngine:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeSteamTrainEngine));
      break;
    case ItemType.Harvester:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMachinery));
      break;
    case ItemType.FishingBoat:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeBoatbuilding));
      break;
    case ItemType.CargoBoat:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeBoatbuilding));
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMachinery));
      break;
    case ItemType.Caravan:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMachinery));
      break;
    case ItemType.Worker:
      // Always available
      break;
    }
    return requirements;
  }

  /// <summary>
  /// Every natural resource gets the same single world-editor requirement, whatever the argument.
  /// </summary>
  public static List<Requirement> RequirementsForNaturalResource(NaturalResource r) {
    List<Requirement> requirements = new List<Requirement>();
    requirements.Add(new RequiredWorldEditorMode());
    return requirements;
  }

  /// <summary>
  /// Returns a new list on each call; building types with no case get an empty list.
  /// </summary>
  public static List<Requirement> RequirementsForBuilding(BuildingType type) {
    List<Requirement> requirements = new List<Requirement>();
    switch (type) {
    case BuildingType.Base:
      // Base uses a maximum-count check on its own type with a limit of 0, while the lodge and
      // lumber mill below need at least one Base.
      requirements.Add(new RequiredMaxBuildingCount(BuildingType.Base, 0));
      break;
    case BuildingType.Lodge:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.Base, 1));
      break;
    case BuildingType.LumberMill:
      requirements.Add(new RequiredMinBuildingCount(BuildingType.Base, 1));
      break;
    case BuildingType.Market:
      // These tiers depend on a minimum base level, from 1 up to 5 for specialty goods.
      requirements.Add(new RequiredMinBaseLevel(1));
      break;
    case BuildingType.GrainMill:
      requirements.Add(new RequiredMinBaseLevel(1));
      break;
    case BuildingType.Workshop:
      requirements.Add(new RequiredMinBaseLevel(1));
      break;
    case BuildingType.GeneralGoods:
      requirements.Add(new RequiredMinBaseLevel(2));
      break;
    case BuildingType.School:
      requirements.Add(new RequiredMinBaseLevel(2));
      break;
    case BuildingType.Bakery:
      requirements.Add(new RequiredMinBaseLevel(3));
      break;
    case BuildingType.FancyFoods:
      requirements.Add(new RequiredMinBaseLevel(3));
      break;
    case BuildingType.Hospital:
      requirements.Add(new RequiredMinBaseLevel(4));
      break;
    case BuildingType.SpecialtyGoods:
      requirements.Add(new RequiredMinBaseLevel(5));
      break;
    // The remaining buildings each depend on a single knowledge item.
    case BuildingType.Farm: 
      requirements.Add(new RequiredResearch(ItemType.KnowledgeFarming));
      break;
    case BuildingType.Pasture:
      requirements.Add(new RequiredResearch(ItemType.KnowledgePasture));
      break;
    case BuildingType.Fishery:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeFishery));
      break;
    case BuildingType.Forester:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeForestry));
      break;
    case BuildingType.Forge:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMetalwork));
      break;
    case BuildingType.Silo:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMetalwork));
      break;
    case BuildingType.StoneMason:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeStonework));
      break;
    case BuildingType.Barn:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeWoodwork));
      break;
    case BuildingType.Crate:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeWoodwork));
      break;
    case BuildingType.EnchantedForge:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMana));
      break;
    case BuildingType.Enchanter:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeManaPower));
      break;
    case BuildingType.Incinerator:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMetalwork));
      break;
    case BuildingType.Packager:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMachinery));
      break;
    case BuildingType.Crusher:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeElementalism));
      break;
    case BuildingType.Mine:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMining));
      break;
    case BuildingType.SteamPowerPlant:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeSteamPower));
      break;
    case BuildingType.MachineShop:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMachinery));
      break;
    case BuildingType.RailStation:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeSteamTrainEngine));
      break;
    case BuildingType.Extractor:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMagicTransmission));
      break;
    case BuildingType.Diffuser:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMagicTransmission));
      break;
    case BuildingType.Recharger:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeManaPower));
      break;
    case BuildingType.FireTemple:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeBuildFireTemple));
      break;
    case BuildingType.WaterTemple:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeBuildWaterTemple));
      break;
    case BuildingType.AirTemple:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeBuildAirTemple));
      break;
    case BuildingType.EarthTemple:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeBuildEarthTemple));
      break;
    case BuildingType.FireShrine:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeFirePurification));
      break;
    case BuildingType.WaterShrine:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeWaterPurification));
      break;
    case BuildingType.EarthShrine:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeEarthPurification));
      break;
    case BuildingType.PowerGear:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeSteamEngine));
      break;
    case BuildingType.WaterPump:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeSteamEngine));
      break;
    case BuildingType.AirShrine:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeAirPurification));
      break;
    case BuildingType.Teleporter:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeElementalismAdvanced));
      break;
    case BuildingType.OmniTemple:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeBuildOmniTemple));
      break;
    case BuildingType.Void:
      requirements.Add(new RequiredResearch(ItemType.KnowledgeMana));
      break;
    }

    return requirements;
  }

  /// <summary>
  /// Scales the base count by Crafting.researchCostMultiplier and rounds to the nearest int. For
  /// example, stonework's 40 at a multiplier of 1.5 gives 60, and the default 100 at 0.25 gives 25.
  /// </summary>
  public static int MaxCountForResearchType(ItemType type) {
    return Mathf.RoundToInt(MaxCountForResearchTypeBase(type) * Crafting.researchCostMultiplier);
  }

  /// <summary>
  /// Unscaled target count for each knowledge item: the listed early topics are lower, and any
  /// unlisted item uses 100.
  /// </summary>
  public static int MaxCountForResearchTypeBase(ItemType type)
  {
    switch(type){
		case ItemType.KnowledgeWoodwork:
			return 20;
    case ItemType.KnowledgeStonework:
      return 40;
    case ItemType.KnowledgeFarming:
    case ItemType.KnowledgePasture:
    case ItemType.KnowledgeFluidPipes:
    case ItemType.KnowledgeLogicBasic:
    case ItemType.KnowledgeForestry:
      return 50;
    default:
      return 100;
    }

  }

  /// <summary>
  /// Shifts the research recipe's enum value by Recipe.PurchaseOffset. DefaultRecipeType subtracts
  /// the same offset, so each call undoes the other.
  /// </summary>
  public static RecipeType PurchaseRecipeType(RecipeType researchRecipeType) {
    return researchRecipeType + Recipe.PurchaseOffset;
  }

  public static RecipeType DefaultRecipeType(RecipeType researchRecipeType) {
    return researchRecipeType - Recipe.PurchaseOffset;
  }

  /// <summary>
  /// Tops up researchInventory to the scaled maximum count: a maximum of 100 with 30 already held
  /// adds 70. The "Already completed" message only logs and does not stop the top-up.
  /// </summary>
  public static void DebugSetCompleted(ItemType type) {
    if (IsCompleted(type)) Debug.Log("Already completed");
    int numNeeded = Research.MaxCountForResearchType(type) - GameManager.Instance.researchInventory.Count(type);
    Debug.Log("num needed " + numNeeded);

    GameManager.Instance.ModifyPlayerResource(0, type, numNeeded);
  }

  /// <summary>
  /// The listed utility power values stay hidden until the matching research recipe is completed,
  /// and every other progress type is always visible. Because the check goes through IsCompleted,
  /// creative mode or the ignore flag shows them all.
  /// </summary>
  public static bool IsProgressValueVisible(ProgressValue progressValue) {
    switch (progressValue.progressType) {
    case ItemType.UtilityManaPower:
      return Research.IsCompleted(RecipeType.ResearchMagicTransmission);
    case ItemType.UtilityElementalFirePower:
      return Research.IsCompleted(RecipeType.ResearchFirePurification);
    case ItemType.UtilityElementalWaterPower:
      return Research.IsCompleted(RecipeType.ResearchWaterPurification);
    case ItemType.UtilityElementalEarthPower:
      return Research.IsCompleted(RecipeType.ResearchEarthPurification);
    case ItemType.UtilityElementalAirPower:
      return Research.IsCompleted(RecipeType.ResearchAirPurification);
    default:
      return true;
    }
  }

}
