/*
 * Builds the game's default content in one pass and publishes it through the static Instance. The
 * constructor runs a fixed chain of loaders: filters, then item, agent, tool and farming-action
 * definitions, structures with their costs, recipes (with the research and upgrade recipes),
 * buildings with their costs and recipe lists, upgrade levels, house sale data, satisfaction
 * categories, the build menu, and last the new-game presets and tuning tables. Several loaders
 * read tables that earlier ones filled, so the call order is a dependency chain. Small private
 * helpers each register one entry in the shared dictionaries and return it so the caller can
 * adjust it further. The static lookups answer from these defaults through Instance, and a few
 * answer from the current game's caches in Crafting instead.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's default content and tuning. GameManager creates one in Awake and the constructor
/// makes it the shared Instance. The default collections are what Crafting copies into its caches
/// (with the rule set's overrides) and what RuleSet falls back to when an entity has no override;
/// the constants are the game's fixed tuning values.
/// </summary>
public class Data
{
	/// <summary>
	/// Assigned as the constructor's first step, before any loader runs, so code reached during
	/// loading that reads Data.Instance already sees this object, even half built. Each new Data
	/// replaces it. Every static lookup below dereferences it, so calling one before any Data
	/// exists throws a NullReferenceException.
	/// </summary>
	public static Data Instance { get; private set; }

	#region Constants

	/// <summary>A level requirement set to this is never met.</summary>
	public const int Disabled = -1;
	public const string AutosaveName = "Autosave";
	/// <summary>Side of a terrain chunk in blocks, for maps saved without one.</summary>
	public const int DefaultChunkSize = 32;
	public const int NumHotbarRows = 2;

	// Houses and population
	/// <summary>How many of one item a house keeps.</summary>
	public const int HouseCapacityPerItem = 5;
	/// <summary>Workers the base supports before lodges add their own.</summary>
	public const int BaselineWorkerCapacity = 10;
	/// <summary>More lodges allowed per level of KnowledgeHouseMax.</summary>
	public const int HouseMaxResearchBonus = 2;

	// Markets: houses within the radius are served, along paths up to the length and height step.
	public const int MarketMaxBlockRadius = 12;
	/// <summary>
	/// Derived from the radius: 12 × 12 = 144. A caller can compare a squared distance against it
	/// without taking a square root, and as a const expression it follows MarketMaxBlockRadius
	/// automatically.
	/// </summary>
	public const int MarketMaxBlockRadiusSqr = MarketMaxBlockRadius * MarketMaxBlockRadius;
	/// <summary>Houses this close are served whatever the path.</summary>
	public const int MarketIncludeRadius = 3;
	public const int MarketMaxPathLength = 24;
	public const int MarketMaxHeightDiff = 4;

	// Ranges in blocks at which buildings link to natural resources.
	/// <summary>A fishery range of 5 allows a flood-fill path cost of 10 (NavManager).</summary>
	public const int LinkResourceRangeFishery = 5;
	/// <summary>
	/// LoadBuildings gives this value to the WaterPump as its naturalResourceRadius; the mine and
	/// earth shrine ranges feed their buildings the same way, while the farm and forester use a
	/// literal 3 instead.
	/// </summary>
	public const int LinkResourceRangeWaterPump = 3;
	public const int LinkResourceRangeMine = 4;
	public const int LinkResourceRangeEarthShrine = 3;
	/// <summary>The largest of the link ranges above.</summary>
	public const int LinkResourceMaxRadius = LinkResourceRangeFishery;
	/// <summary>How far agents look for a natural resource or suggested drop-off.</summary>
	public const int MaxSuggestionDistance = 40;
	/// <summary>Ungrown sources hold this fraction (1/n) of a grown source's capacity.</summary>
	public const int FarmedResourceFactor = 2;
	/// <summary>Fishery speed bonus per linked water tile, capped at 100%.</summary>
	public const float FisheryBonusPerWaterTile = 0.05f;

	// Mana: a pipe item carries a charge of 1 that it hands over at ManaTransferRate per second;
	// each unit of charge fills ManaProgressProvidedByPipeItem of the meter, and a building uses
	// ChargeUnitsConsumedPerUnit of the meter for each unit of mana power its recipe takes.
	public const float ManaTransferRate = 1f;
	/// <summary>
	/// Worked through: a Diffuser turns one PurifiedMana into 4 pipe items. Four charges × 0.25
	/// fill exactly one whole meter, and at ChargeUnitsConsumedPerUnit 0.25 that meter pays for 4
	/// units of mana power. At ManaTransferRate 1 per second, each pipe item hands over its charge
	/// of 1 in one second.
	/// </summary>
	public const float ManaProgressProvidedByPipeItem = 0.25f;
	public const float ChargeUnitsConsumedPerUnit = 0.25f;

	// Movement speeds (blocks per second) and the research bonus per level.
	public const float ConveyorBeltClothSpeed = 0.75f;
	/// <summary>
	/// The three belt tiers run at 0.75, 1.05 and 1.5 blocks per second before research; at 1.05 an
	/// item crosses one 32-block chunk (DefaultChunkSize) in about 30.5 seconds.
	/// </summary>
	public const float ConveyorBeltMetalSpeed = 1.05f;
	public const float ConveyorBeltMagicSpeed = 1.5f;
	public const float ManaMoveSpeed = 2f;
	public const float OmniPipeMoveSpeed = 2f;
	public const float WaterPipeSpeed = 2f;
	public const float SteamPipeSpeed = 2f;
	public const float ManaMoveSpeedBonus = 0.1f;
	public const float OmniPipeMoveSpeedBonus = 0.1f;
	public const float BeltMoveSpeedBonus = 0.1f;

	// Production bonuses, as fractions of the base rate.
	public const float ElementalBoosterBonusRate = 0.5f;
	public const float SteamBoosterBonusRate = 0.5f;
	public const float PastureUpgradeBonus = 0.25f;
	public const float HouseUpgradeBonus = 0.25f;
	public const float OmnistoneUpgradeBonus = 0.1f;
	public const float GlobalProductionBonus = 0.05f;
	public const float ResearchBonusTemple = 0.1f;
	public const float ResearchBonusShrine = 0.05f;
	public const float ResearchBonusRecharger = 0.1f;
	public const float FarmWaterBonusRate = 0.5f;
	public const float FarmFertilizerBonusRate = 0.5f;
	public const float MineShaftPickaxeBonusRate = 0.5f;

	#endregion

	#region Default definitions

	public Dictionary<ItemType, ItemDef> defaultItemDefs;
	/// <summary>
	/// One BuildingDef per type that NewBuilding registers in LoadBuildings. The matching default
	/// costs are kept apart, in the private buildingCosts dictionary, not on the def.
	/// </summary>
	public Dictionary<BuildingType, BuildingDef> defaultBuildingDefs;
	/// <summary>Recipes each building can run by default (RuleSet.DerivedRecipesForBuilding).</summary>
	public Dictionary<BuildingType, List<RecipeType>> defaultBuildingRecipes;
	/// <summary>
	/// Built through Add, so FinalizeMetadata has run on every recipe here after its lists were
	/// set. A second Add for the same type replaces the recipe already stored.
	/// </summary>
	public Dictionary<RecipeType, Recipe> defaultRecipeDefs;
	/// <summary>
	/// NewStructure registers a def here and an empty cost list in defaultStructureCosts in the
	/// same step. So every key here also has a cost entry, which stays empty for structures never
	/// passed to Cost, such as FarmTile or ManaProducer.
	/// </summary>
	public Dictionary<StructureType, ScriptableStructureDef> defaultStructureDefs;
	public Dictionary<StructureType, ItemList> defaultStructureCosts;
	/// <summary>
	/// Every CursorTool except None; only BlockUp, BlockDown and FlattenUp are given a cost.
	/// </summary>
	public Dictionary<CursorTool, CursorToolDef> defaultCursorToolDefs;
	/// <summary>
	/// Every FarmingAction except None. LoadFarmingActions sets each one's cost to a single item:
	/// gold for prospecting, otherwise the item applied or planted.
	/// </summary>
	public Dictionary<FarmingAction, FarmingActionDef> defaultFarmingActionDefs;
	/// <summary>Definitions of the item conveyors (workers, carts, boats...), keyed by their ItemType.</summary>
	public Dictionary<ItemType, AgentDefinition> defaultAgentDefinitions;
	/// <summary>What houses pay and how long an item keeps them happy, per sellable item.</summary>
	public Dictionary<ItemType, HouseSellData> houseSellData;
	/// <summary>Every research recipe, in RecipeType order.</summary>
	public List<RecipeType> researchRecipes;
	/// <summary>
	/// Direct members of each filter, items and sub-filters (FilterMarketCategories lists the sell
	/// categories, FilterHouseCategories the satisfaction categories). FilterAnything,
	/// FilterPackable and FilterPackage list none: Item matches them by rule.
	/// </summary>
	public Dictionary<ItemType, List<ItemType>> defaultFilterContents;
	/// <summary>What houses ask for, one per requested goods category.</summary>
	public List<SatisfactionCategory> defaultSatisfactionCategories;
	/// <summary>Cost of each level of an upgrade recipe, level 1 first.</summary>
	public Dictionary<RecipeType, List<ItemList>> defaultUpgradeLevels;
	/// <summary>The build menu's entities under each category.</summary>
	public Dictionary<BuildCategoryType, List<EntityId>> defaultDisplayCategories;

	#endregion

	#region Presets for a new game

	/// <summary>Keyed by (int)RuleSetPreset.</summary>
	public Dictionary<int, RuleSet> ruleSets;
	/// <summary>Keyed by (int)StartState.</summary>
	public Dictionary<int, StartConditions> startConditions;
	/// <summary>
	/// Holds the one default scenario from LoadScenarios, which points into ruleSets,
	/// resourceConfigurations and biomeTemplateCache.
	/// </summary>
	public List<Scenario> scenarios;
	/// <summary>Default, sparse, plentiful, concentrated and minerals, in that order.</summary>
	public List<ResourceConfig> resourceConfigurations;
	/// <summary>The biomes shipped under Resources/Biomes.</summary>
	public List<Biome> biomeTemplateCache;

	#endregion

	#region Tuning tables

	/// <summary>Happiness thresholds (ascending) and the production bonus reached at each.</summary>
	public List<KeyValuePair<int, float>> happinessRewards;
	public List<OverlayLayerConfig> visibleOverlayLayers;
	/// <summary>Slots of the base inventory at each base level (level 0 first).</summary>
	public int[] numSlotsPerBaseLevel;
	/// <summary>Capacity of each base slot at each base level.</summary>
	public int[] slotCapacityPerBaseLevel;
	/// <summary>What the omni temple asks for before it completes.</summary>
	public List<ItemCount> defaultOmniTempleRequests;

	#endregion

	/// <summary>
	/// The call order is a dependency chain. LoadBuildings spreads researchRecipes, which
	/// LoadRecipes fills. LoadUpgradeLevels indexes defaultRecipeDefs for the upgrade recipes.
	/// LoadHouseSellData, LoadSatisfactionCategories and LoadResourceConfigurations read
	/// defaultFilterContents. LoadDisplayCategories walks the structure, building, tool, agent,
	/// farming-action, recipe and item tables. LoadScenarios needs the biomes, rule sets and
	/// resource configurations. Moving a call ahead of a table it reads makes the constructor throw
	/// KeyNotFoundException or NullReferenceException.
	/// </summary>
	public Data()
	{
		Instance = this;
		LoadFilters();
		LoadItems();
		LoadAgents();
		LoadCursorTools();
		LoadFarmingActions();
		LoadStructures();
		LoadRecipes();
		LoadBuildings();
		LoadUpgradeLevels();
		LoadHouseSellData();
		LoadSatisfactionCategories();
		LoadDisplayCategories();
		LoadResourceConfigurations();
		LoadBiomes();
		LoadStartConditions();
		LoadRuleSets();
		LoadScenarios();
		LoadTuningTables();
	}

	#region Lookups

	/// <summary>
	/// Indexes the default table directly, so a type with no def throws KeyNotFoundException
	/// instead of returning null. The Is…EnabledDefault checks below use TryGetValue and answer
	/// false instead.
	/// </summary>
	public static ScriptableStructureDef GetStructureDefDefault(StructureType t)
	{
		return Instance.defaultStructureDefs[t];
	}

	/// <summary>
	/// Like the other Is…EnabledDefault checks, it answers from the defaults alone and ignores the
	/// current rule set; a type with no default definition counts as disabled.
	/// </summary>
	public static bool IsBuildingEnabledDefault(BuildingType t)
	{
		BuildingDef def;
		return Instance.defaultBuildingDefs.TryGetValue(t, out def) && def.enabled;
	}

	public static bool IsStructureEnabledDefault(StructureType t)
	{
		ScriptableStructureDef def;
		return Instance.defaultStructureDefs.TryGetValue(t, out def) && def.enabled;
	}

	/// <summary>
	/// LoadItems skips ItemType.None and ItemType.Invalid, so both answer false here.
	/// </summary>
	public static bool IsItemEnabledDefault(ItemType t)
	{
		ItemDef def;
		return Instance.defaultItemDefs.TryGetValue(t, out def) && def.enabled;
	}

	/// <summary>
	/// Reads defaultRecipeDefs only; IsResearchEnabled below asks the current game's recipe
	/// instead.
	/// </summary>
	public static bool IsRecipeEnabledDefault(RecipeType t)
	{
		Recipe def;
		return Instance.defaultRecipeDefs.TryGetValue(t, out def) && def.enabled;
	}

	/// <summary>
	/// Only the ten ItemTypes registered by LoadAgents have a def: the eight movers with costs plus
	/// PhysicalItemMover and ManaPipeItem. Any other item answers false.
	/// </summary>
	public static bool IsItemConveyorEnabledDefault(ItemType t)
	{
		AgentDefinition def;
		return Instance.defaultAgentDefinitions.TryGetValue(t, out def) && def.enabled;
	}

	/// <summary>
	/// CursorTool.None has no def and answers false.
	/// </summary>
	public static bool IsCursorToolEnabledDefault(CursorTool t)
	{
		CursorToolDef def;
		return Instance.defaultCursorToolDefs.TryGetValue(t, out def) && def.enabled;
	}

	/// <summary>
	/// FarmingAction.None has no def and answers false.
	/// </summary>
	public static bool IsFarmingActionEnabledDefault(FarmingAction t)
	{
		FarmingActionDef def;
		return Instance.defaultFarmingActionDefs.TryGetValue(t, out def) && def.enabled;
	}

	/// <summary>
	/// Whether the research is offered in the current game: its recipe (after the rule set) is
	/// enabled.
	/// </summary>
	public static bool IsResearchEnabled(RecipeType researchRecipe)
	{
		// Goes through Crafting's recipe for the running game, not defaultRecipeDefs. A rule set
		// that disables a research therefore hides it even when its default is enabled, and no
		// recipe at all counts as disabled.
		Recipe recipe = Crafting.GetRecipe(researchRecipe);
		return recipe != null && recipe.enabled;
	}

	/// <summary>
	/// A fresh list with the building type's default cost; empty for a type without one.
	/// </summary>
	public static ItemList DefaultCostForBuilding(BuildingType t)
	{
		// The result is filled from the stored cost rather than returned directly, so a caller may
		// add to or clear it without touching buildingCosts.
		ItemList result = new ItemList();
		ItemList cost;
		// Reads the private instance dictionary through Instance; BuildingType.None and any type
		// LoadBuildings never registered fall through to the empty list.
		if (Instance.buildingCosts.TryGetValue(t, out cost))
		{
			result.AddList(cost);
		}
		return result;
	}

	/// <summary>
	/// Gold for the next terrain chunk: 100 for the first, 100 more for each one bought before.
	/// </summary>
	public static ItemList CostForTerrainPurchase(int chunksPurchased)
	{
		ItemList result = new ItemList();
		// Negative counts are clamped to 0 first. With 0 chunks bought the price is 100 × 1 = 100
		// gold, with 3 bought it is 100 × 4 = 400; the price grows linearly with no cap.
		result.AddItem(ItemType.Gold, 100 * (Mathf.Max(0, chunksPurchased) + 1));
		return result;
	}

	/// <summary>
	/// Whether a market of this type sells the category: it is the market's distributed goods
	/// filter or lies inside it (as the current game defines the market).
	/// </summary>
	public static bool IsCategorySuppliedByMarketType(ItemType category, BuildingType marketType)
	{
		// Uses Crafting's cached def, so a rule set's change to a market's filter is honoured here
		// rather than defaultBuildingDefs.
		BuildingDef def = Crafting.GetCachedBuildingDef(marketType);
		// Non-markets, markets with no distributed filter and ItemType.None as the category all
		// answer false before any filter matching is tried.
		if (def == null || !def.isMarket || def.distributedGoodsFilter == ItemType.None || category == ItemType.None)
		{
			return false;
		}
		// For the food Market, whose filter is FilterMarketFood, a category such as
		// FilterCategoryFoodGrain is a listed member of that filter in the defaults;
		// Item.MatchesFilterCache makes the final call.
		return Item.MatchesFilterCache(category, def.distributedGoodsFilter);
	}

	/// <summary>
	/// Happiness a house gains while the category is satisfied: 10 per house level the category
	/// needs, so later needs count for more; 0 for anything houses do not ask for.
	/// </summary>
	public static int ValueForSatisfyingCategory(ItemType category)
	{
		// Linear scan of defaultSatisfactionCategories, 18 entries in the defaults; the first
		// entry whose requestedGoodsCategory equals the argument wins. It reads the defaults, not
		// a rule set's version of the categories.
		foreach (SatisfactionCategory c in Instance.defaultSatisfactionCategories)
		{
			if (c.requestedGoodsCategory == category)
			{
				// Adding 1 keeps the lowest value above zero: minHouseUpgrades 0 gives 10, and 2
				// gives 30.
				return 10 * (c.minHouseUpgrades + 1);
			}
		}
		return 0;
	}

	/// <summary>
	/// Local directions (GridData: 0-3 front, right, back, left; 8 up; 9 down, the base) of an
	/// anchor pattern.
	/// </summary>
	public static List<int> AnchorsForPattern(AnchorPattern pattern)
	{
		// Each call returns a new list, so callers may change it. AnchorPattern.None and any
		// pattern not listed give an empty list, meaning no anchors.
		switch (pattern)
		{
		case AnchorPattern.All:
			return new List<int> { GridData.dirN, GridData.dirE, GridData.dirS, GridData.dirW, GridData.dirUp, GridData.dirDown };
		case AnchorPattern.BaseOnly:
		// A ramp anchors only on its base, so it gets the same single direction as BaseOnly.
		case AnchorPattern.Ramp:
			return new List<int> { GridData.dirDown };
		case AnchorPattern.BaseAndTop:
			return new List<int> { GridData.dirDown, GridData.dirUp };
		case AnchorPattern.BaseAndFront:
			return new List<int> { GridData.dirDown, GridData.dirN };
		case AnchorPattern.BaseAndBack:
			return new List<int> { GridData.dirDown, GridData.dirS };
		case AnchorPattern.FrontAndBack:
			return new List<int> { GridData.dirN, GridData.dirS };
		case AnchorPattern.LeftAndRight:
			return new List<int> { GridData.dirE, GridData.dirW };
		case AnchorPattern.Lateral:
			return new List<int> { GridData.dirN, GridData.dirE, GridData.dirS, GridData.dirW };
		default:
			return new List<int>();
		}
	}

	/// <summary>
	/// What a pipe or its connector carries: fluids for water pipes, steam for steam pipes; None
	/// (no restriction) for everything else.
	/// </summary>
	public static ItemType PathFilterForStructure(StructureType t)
	{
		// Connectors get the same value as their pipe. OmniPipe, ManaPipe and every structure that
		// is not a pipe fall through to None.
		switch (t)
		{
		case StructureType.WaterPipe:
		case StructureType.WaterConnector:
			return ItemType.FilterFluid;
		case StructureType.SteamPipe:
		case StructureType.SteamConnector:
			return ItemType.UtilitySteamPower;
		default:
			return ItemType.None;
		}
	}

	/// <summary>
	/// The default capacity of a natural resource's sources: the default configuration's, else 100.
	/// </summary>
	public int DefaultResourceCapacity(ItemType t)
	{
		// Index 0 is the default configuration, which LoadResourceConfigurations builds from the
		// unchanged table. The variants alter only thresholds and scale, never capacity, so every
		// index gives the same number. Wood gives 30, Grain 20 and Stone 100; an item not in the
		// table, such as Water, gets 100 when DefForItem returns null.
		ResourceGenDef def = resourceConfigurations[0].DefForItem(t);
		return def != null ? def.capacity : 100;
	}

	/// <summary>
	/// Parses an enum member by name (or number); false for null or an unknown name.
	/// </summary>
	public static bool TryParse<T>(string value, out T result) where T : struct
	{
		// Null is turned down here, with default(T) in result. The Enum.TryParse overload used is
		// case-sensitive and also accepts a numeric string, which succeeds even when the number
		// names no member; KnowledgeForResearch passes names.
		if (value == null)
		{
			result = default(T);
			return false;
		}
		return Enum.TryParse(value, out result);
	}

	/// <summary>The game's text for a key.</summary>
	public static string GetString(string key)
	{
		return TextDisplay.Text(key);
	}

	/// <summary>"[a, b, c]" for log lines; "null" for no list.</summary>
	public static string PrintedList<T>(IEnumerable<T> list)
	{
		if (list == null)
		{
			return "null";
		}
		// Each entry goes through StringBuilder.Append(object), that is its ToString(), and a null
		// entry adds nothing between the separators. The values 1, 2, 3 print as [1, 2, 3]; an
		// empty sequence prints as [].
		StringBuilder sb = new StringBuilder("[");
		bool first = true;
		foreach (T entry in list)
		{
			if (!first)
			{
				sb.Append(", ");
			}
			sb.Append(entry);
			first = false;
		}
		sb.Append("]");
		return sb.ToString();
	}

	#endregion

	#region Items, filters, agents, tools

	/// <summary>
	/// Puts a new list built from the arguments in place of the filter's member list, so a later
	/// call for the same filter wins and the params array is not kept. Members may themselves be
	/// filters; nothing here flattens them.
	/// </summary>
	void Filter(ItemType filter, params ItemType[] members)
	{
		defaultFilterContents[filter] = new List<ItemType>(members);
	}

	/// <summary>
	/// Runs first in the constructor because LoadHouseSellData, LoadSatisfactionCategories and the
	/// mineral-focus variant of LoadResourceConfigurations all index defaultFilterContents.
	/// </summary>
	void LoadFilters()
	{
		defaultFilterContents = new Dictionary<ItemType, List<ItemType>>(new ItemEqualityComparer());
		// Seeds an empty list for every ItemType that Item.IsFilter accepts, so a filter that gets
		// no members below still has an entry and indexing it does not throw.
		foreach (ItemType t in Enum.GetValues(typeof(ItemType)))
		{
			if (Item.IsFilter(t))
			{
				defaultFilterContents[t] = new List<ItemType>();
			}
		}

		Filter(ItemType.FilterWorkerFood, ItemType.Bread, ItemType.Apple, ItemType.Berries, ItemType.Carrot, ItemType.Pear);
		// The members are the three seed filters, not seed items; the seeds themselves sit one
		// level down, in FilterFarmSeeds, FilterTreeSeeds and FilterManaSeeds.
		Filter(ItemType.FilterPlantable, ItemType.FilterFarmSeeds, ItemType.FilterTreeSeeds, ItemType.FilterManaSeeds);
		Filter(ItemType.FilterFarmSeeds, ItemType.GrainSeeds);
		Filter(ItemType.FilterTreeSeeds, ItemType.TreeSeeds);
		Filter(ItemType.FilterManaSeeds, ItemType.ManaSeeds);
		Filter(ItemType.FilterRollable, ItemType.Wood, ItemType.Stone, ItemType.Coal, ItemType.IronOre, ItemType.GoldOre,
			ItemType.Apple, ItemType.Pear, ItemType.Potato, ItemType.Tomato, ItemType.Carrot, ItemType.WoodWheel, ItemType.IronWheel);
		// Built from the four market-group filters, which get their own members further down.
		// Members are stored as plain ItemType values, so for nested filters the order of these
		// calls does not matter, except for the copying loop after the category filters.
		Filter(ItemType.FilterSellable, ItemType.FilterMarketFood, ItemType.FilterMarketGeneralGoods, ItemType.FilterMarketHospital,
			ItemType.FilterMarketSpecialtyGoods);
		// LoadRecipes names FilterFuel as an input of the three cooking recipes and of
		// GenerateSteamPower.
		Filter(ItemType.FilterFuel, ItemType.Wood, ItemType.Plank, ItemType.Coal);
		Filter(ItemType.FilterCrushable, ItemType.GemRed, ItemType.GemYellow, ItemType.GemAqua, ItemType.GemPurple);
		Filter(ItemType.FilterCrushResult, ItemType.FireShard, ItemType.AirShard, ItemType.WaterShard, ItemType.EarthShard);
		Filter(ItemType.FilterPurifiedElement, ItemType.PurifiedMana, ItemType.PurifiedFire, ItemType.PurifiedWater,
			ItemType.PurifiedEarth, ItemType.PurifiedAir);
		Filter(ItemType.FilterDepletedElement, ItemType.DepletedMana, ItemType.DepletedFire, ItemType.DepletedWater,
			ItemType.DepletedEarth, ItemType.DepletedAir);
		// Lists the same five purified items as FilterPurifiedElement; RechargeElement takes a
		// FilterDepletedElement input and yields this filter as output.
		Filter(ItemType.FilterChargedElement, ItemType.PurifiedMana, ItemType.PurifiedFire, ItemType.PurifiedWater,
			ItemType.PurifiedEarth, ItemType.PurifiedAir);
		Filter(ItemType.FilterLinkableManaPower, ItemType.UtilityManaPower, ItemType.UtilityElementalFirePower,
			ItemType.UtilityElementalWaterPower, ItemType.UtilityElementalEarthPower, ItemType.UtilityElementalAirPower);
		Filter(ItemType.FilterLinkableManaBoosts, ItemType.UtilityElementalFireBoost, ItemType.UtilityElementalWaterBoost,
			ItemType.UtilityElementalEarthBoost, ItemType.UtilityElementalAirBoost);

		// What houses ask for, grouped by need; the categories are the satisfaction categories.
		Filter(ItemType.FilterHouseFood, ItemType.FilterCategoryFoodGrain, ItemType.FilterCategoryFoodFruit,
			ItemType.FilterCategoryFoodVeggies, ItemType.FilterCategoryFoodMeat, ItemType.FilterCategoryFoodDairy);
		Filter(ItemType.FilterHouseShelter, ItemType.FilterCategoryGeneralHardware, ItemType.FilterCategoryGeneralTools);
		Filter(ItemType.FilterHouseClothing, ItemType.FilterCategoryGeneralClothing);
		Filter(ItemType.FilterHouseMedicine, ItemType.FilterCategoryMedicineWearable, ItemType.FilterCategoryMedicineConsumable,
			ItemType.FilterCategoryMedicineSalve, ItemType.FilterCategoryMedicineMagic, ItemType.FilterCategoryMedicineEthers);
		Filter(ItemType.FilterHouseLuxury, ItemType.FilterCategoryGeneralGadgets, ItemType.FilterCategorySpecialtyGadgets,
			ItemType.FilterCategorySpecialtyMagic, ItemType.FilterCategorySpecialtyJewelry, ItemType.FilterCategorySpecialtyGourmet);

		// Also drives the mineral-focus resource variant, which lowers the threshold of every
		// defaultResourceGen entry that is a member here.
		Filter(ItemType.FilterMineOutput, ItemType.Stone, ItemType.Coal, ItemType.IronOre, ItemType.GoldOre, ItemType.Mana,
			ItemType.GemRed, ItemType.GemYellow, ItemType.GemAqua, ItemType.GemPurple);
		Filter(ItemType.FilterFarmOutput, ItemType.Grain, ItemType.Herb, ItemType.Sugar, ItemType.Berries, ItemType.Carrot,
			ItemType.Potato, ItemType.Tomato, ItemType.Cotton, ItemType.CactusFruit, ItemType.DragonFruit);
		Filter(ItemType.FilterForesterOutput, ItemType.Wood, ItemType.Apple, ItemType.Pear);
		// These two filters are the harvestableFilter values LoadAgents gives out: workers take
		// farm and forester output plus Stone, while the Harvester takes the whole mine output.
		Filter(ItemType.FilterHarvestableWorker, ItemType.FilterFarmOutput, ItemType.FilterForesterOutput, ItemType.Stone);
		Filter(ItemType.FilterHarvestableDrill, ItemType.FilterMineOutput);
		Filter(ItemType.FilterNaturalResource, ItemType.FilterFarmOutput, ItemType.FilterForesterOutput, ItemType.FilterMineOutput,
			ItemType.Fish, ItemType.Water);
		Filter(ItemType.FilterSchoolKnowledge, ItemType.Paper, ItemType.Book);
		Filter(ItemType.FilterCurrency, ItemType.Gold, ItemType.RedCoin, ItemType.BlueCoin, ItemType.PurpleCoin, ItemType.Star);
		Filter(ItemType.FilterFruit, ItemType.Apple, ItemType.Berries, ItemType.Pear, ItemType.CactusFruit, ItemType.DragonFruit);
		Filter(ItemType.FilterEarthShrineRechargeable, ItemType.Stone, ItemType.Coal, ItemType.IronOre, ItemType.GoldOre);

		// Markets: each sells one group of categories.
		Filter(ItemType.FilterMarketFood, ItemType.FilterCategoryFoodGrain, ItemType.FilterCategoryFoodFruit,
			ItemType.FilterCategoryFoodVeggies, ItemType.FilterCategoryFoodMeat, ItemType.FilterCategoryFoodDairy);
		Filter(ItemType.FilterMarketGeneralGoods, ItemType.FilterCategoryGeneralHardware, ItemType.FilterCategoryGeneralClothing,
			ItemType.FilterCategoryGeneralTools, ItemType.FilterCategoryGeneralGadgets);
		Filter(ItemType.FilterMarketHospital, ItemType.FilterCategoryMedicineWearable, ItemType.FilterCategoryMedicineConsumable,
			ItemType.FilterCategoryMedicineSalve, ItemType.FilterCategoryMedicineMagic, ItemType.FilterCategoryMedicineEthers);
		Filter(ItemType.FilterMarketSpecialtyGoods, ItemType.FilterCategorySpecialtyGadgets, ItemType.FilterCategorySpecialtyMagic,
			ItemType.FilterCategorySpecialtyJewelry, ItemType.FilterCategorySpecialtyGourmet);
		// The order here (food, general goods, hospital, specialty) is the order in which the
		// sub-category loop below, LoadHouseSellData and LoadSatisfactionCategories walk the
		// groups, and so the order of defaultSatisfactionCategories.
		Filter(ItemType.FilterMarketCategories, ItemType.FilterMarketFood, ItemType.FilterMarketGeneralGoods,
			ItemType.FilterMarketHospital, ItemType.FilterMarketSpecialtyGoods);

		// The category filters name the concrete items. HouseLevelForCategory gives each category
		// its house level, and LoadHouseSellData writes one HouseSellData for each item listed
		// here.
		Filter(ItemType.FilterCategoryFoodGrain, ItemType.Bread, ItemType.Flour);
		Filter(ItemType.FilterCategoryFoodFruit, ItemType.Apple, ItemType.Berries, ItemType.Pear, ItemType.Jam, ItemType.FruitJuice);
		Filter(ItemType.FilterCategoryFoodVeggies, ItemType.Carrot, ItemType.Potato, ItemType.Tomato, ItemType.VeggieStew);
		Filter(ItemType.FilterCategoryFoodMeat, ItemType.CookedBeef, ItemType.CookedChicken, ItemType.FishCooked,
			ItemType.MeatStew, ItemType.FishStew);
		Filter(ItemType.FilterCategoryFoodDairy, ItemType.Milk, ItemType.Butter, ItemType.Cheese, ItemType.Egg);
		Filter(ItemType.FilterCategoryGeneralHardware, ItemType.Nails, ItemType.Gear, ItemType.WoodWheel);
		Filter(ItemType.FilterCategoryGeneralClothing, ItemType.Cloth, ItemType.Outfit, ItemType.Shoe, ItemType.WarmCoat, ItemType.Cloak);
		Filter(ItemType.FilterCategoryGeneralTools, ItemType.WoodAxe, ItemType.Pickaxe);
		Filter(ItemType.FilterCategoryGeneralGadgets, ItemType.IronWheel, ItemType.Paper, ItemType.Book);
		Filter(ItemType.FilterCategoryMedicineWearable, ItemType.Bandage, ItemType.MedicalWrap);
		Filter(ItemType.FilterCategoryMedicineConsumable, ItemType.Remedy, ItemType.ProteinShake);
		Filter(ItemType.FilterCategoryMedicineSalve, ItemType.Poultice, ItemType.Ointment, ItemType.FishOil);
		Filter(ItemType.FilterCategoryMedicineMagic, ItemType.HealthPotion, ItemType.Antidote);
		Filter(ItemType.FilterCategoryMedicineEthers, ItemType.Elixer);
		Filter(ItemType.FilterCategorySpecialtyGadgets, ItemType.EnchantedBook, ItemType.Ward);
		Filter(ItemType.FilterCategorySpecialtyMagic, ItemType.MagicCloak, ItemType.MagicRobe, ItemType.EnchantedBookRed,
			ItemType.EnchantedBookYellow, ItemType.EnchantedBookBlue, ItemType.EnchantedBookPurple);
		Filter(ItemType.FilterCategorySpecialtyJewelry, ItemType.PolishedStone, ItemType.FireRing, ItemType.WaterRing,
			ItemType.Necklace, ItemType.Crown);
		Filter(ItemType.FilterCategorySpecialtyGourmet, ItemType.Cake, ItemType.BerryCake, ItemType.ApplePie, ItemType.Sandwich);

		// Has to follow the four market-group filters because it copies their lists as they stand
		// now, not by reference. Five food, four general, five hospital and four specialty
		// categories give 18 entries.
		List<ItemType> subCategories = new List<ItemType>();
		foreach (ItemType market in defaultFilterContents[ItemType.FilterMarketCategories])
		{
			subCategories.AddRange(defaultFilterContents[market]);
		}
		Filter(ItemType.FilterMarketSubCategories, subCategories.ToArray());
		// Both filters get their own list of the same 18 categories, since ToArray and Filter each
		// build a new collection; changing one later leaves the other as it is.
		Filter(ItemType.FilterHouseCategories, subCategories.ToArray());

		// Finer groups of like items.
		Filter(ItemType.FilterCategoryChicken, ItemType.RawChicken, ItemType.CookedChicken, ItemType.Egg);
		Filter(ItemType.FilterCategoryBeef, ItemType.RawBeef, ItemType.CookedBeef);
		Filter(ItemType.FilterCategoryFish, ItemType.Fish, ItemType.FishCooked);
		Filter(ItemType.FilterCategoryFabric, ItemType.Wool, ItemType.Cotton, ItemType.Cloth);
		Filter(ItemType.FilterCategoryCake, ItemType.Cake, ItemType.BerryCake);
		Filter(ItemType.FilterCategoryBook, ItemType.Book, ItemType.EnchantedBook);
		Filter(ItemType.FilterCategoryBandages, ItemType.Bandage, ItemType.MedicalWrap);
		Filter(ItemType.FilterCategoryRestorative, ItemType.Remedy, ItemType.HealthPotion, ItemType.Elixer);
		Filter(ItemType.FilterCategoryTopical, ItemType.Poultice, ItemType.Ointment);
		Filter(ItemType.FilterCategoryConstructionWood, ItemType.Wood, ItemType.Plank, ItemType.ReinforcedPlank);
		Filter(ItemType.FilterCategoryConstructionStone, ItemType.Stone, ItemType.StoneSlab, ItemType.PolishedStone);
		Filter(ItemType.FilterCategoryConstructionMetal, ItemType.IronPlate, ItemType.GoldIngot, ItemType.EnchantedIronPlate);

		// SellOmniTempleSpareItems takes one unit of any member here, Omnistone included, and pays
		// 20 gold for it.
		Filter(ItemType.FilterTempleOfferings, ItemType.FireShard, ItemType.WaterShard, ItemType.EarthShard, ItemType.AirShard,
			ItemType.Omnistone);
		// The power that buildings take as charge; steam also travels as items through pipes.
		Filter(ItemType.FilterPowerType, ItemType.UtilitySteamPower, ItemType.UtilityManaPower, ItemType.UtilityElementalFirePower,
			ItemType.UtilityElementalWaterPower, ItemType.UtilityElementalEarthPower, ItemType.UtilityElementalAirPower,
			ItemType.UtilityRotationalPower);
		// PathFilterForStructure returns this filter for water pipes and water connectors.
		Filter(ItemType.FilterFluid, ItemType.Water, ItemType.Magma);
	}

	/// <summary>
	/// One definition for every item: the physical items, filters, upgrades, utilities,
	/// knowledge, currencies and agents.
	/// </summary>
	void LoadItems()
	{
		defaultItemDefs = new Dictionary<ItemType, ItemDef>(new ItemEqualityComparer());
		foreach (ItemType t in Enum.GetValues(typeof(ItemType)))
		{
			// None and Invalid are the only values skipped; every other member, filters, utilities
			// and knowledge included, gets a default ItemDef.
			if (t == ItemType.None || t == ItemType.Invalid)
			{
				continue;
			}
			defaultItemDefs[t] = new ItemDef(t);
		}
	}

	/// <summary>
	/// Creates, registers and returns an agent definition so the caller can add costs and
	/// abilities; registering the same ItemType twice replaces the earlier def.
	/// </summary>
	AgentDefinition Agent(ItemType t, float speed)
	{
		AgentDefinition def = new AgentDefinition(t);
		def.defaultSpeed = speed;
		defaultAgentDefinitions[t] = def;
		return def;
	}

	/// <summary>
	/// The movers of the agent band. A conveyor that takes a worker's place in the population
	/// costs one UtilityPopulationSize (GameManager counts the population from the costs).
	/// </summary>
	void LoadAgents()
	{
		defaultAgentDefinitions = new Dictionary<ItemType, AgentDefinition>(new ItemEqualityComparer());

		// The worker's only cost is one UtilityPopulationSize, so it takes population but no
		// materials; it is also the only agent with canPlant set.
		AgentDefinition worker = Agent(ItemType.Worker, 1f);
		worker.canPlant = true;
		worker.harvestableFilter = ItemType.FilterHarvestableWorker;
		worker.cost.AddItem(ItemType.UtilityPopulationSize, 1);

		AgentDefinition wagon = Agent(ItemType.Wagon, 1.5f);
		wagon.cost.AddItem(ItemType.Plank, 10);
		wagon.cost.AddItem(ItemType.WoodWheel, 4);
		wagon.cost.AddItem(ItemType.UtilityPopulationSize, 1);

		// The Harvester's material cost equals the inputs of the CreateHarvester recipe (10
		// IronPlate, 4 Gear), and the RailCart's below equals CreateRailCart's (5 IronPlate, 4
		// IronWheel). Each is written out on its own, so changing one leaves the other as it was.
		AgentDefinition harvester = Agent(ItemType.Harvester, 1f);
		harvester.harvestableFilter = ItemType.FilterHarvestableDrill;
		harvester.cost.AddItem(ItemType.IronPlate, 10);
		harvester.cost.AddItem(ItemType.Gear, 4);
		harvester.cost.AddItem(ItemType.UtilityPopulationSize, 1);

		// The rail cart and the train engine have no UtilityPopulationSize in their cost, so by
		// the rule in the summary they do not count toward the population.
		AgentDefinition railCart = Agent(ItemType.RailCart, 2f);
		railCart.cost.AddItem(ItemType.IronPlate, 5);
		railCart.cost.AddItem(ItemType.IronWheel, 4);

		AgentDefinition engine = Agent(ItemType.SteamTrainEngine, 2f);
		engine.cost.AddItem(ItemType.IronPlate, 20);
		engine.cost.AddItem(ItemType.IronWheel, 4);
		engine.cost.AddItem(ItemType.Gear, 10);

		// The fishing boat harvests FilterCategoryFish, which holds Fish and FishCooked.
		AgentDefinition fishingBoat = Agent(ItemType.FishingBoat, 1f);
		fishingBoat.harvestableFilter = ItemType.FilterCategoryFish;
		fishingBoat.cost.AddItem(ItemType.Plank, 20);
		fishingBoat.cost.AddItem(ItemType.Cloth, 5);
		fishingBoat.cost.AddItem(ItemType.UtilityPopulationSize, 1);

		AgentDefinition cargoBoat = Agent(ItemType.CargoBoat, 1.5f);
		cargoBoat.cost.AddItem(ItemType.Plank, 30);
		cargoBoat.cost.AddItem(ItemType.Cloth, 10);
		cargoBoat.cost.AddItem(ItemType.UtilityPopulationSize, 1);

		AgentDefinition caravan = Agent(ItemType.Caravan, 1.5f);
		caravan.cost.AddItem(ItemType.Plank, 20);
		caravan.cost.AddItem(ItemType.WoodWheel, 4);
		caravan.cost.AddItem(ItemType.UtilityPopulationSize, 1);

		// Items moving by themselves along belts and pipes: not placed by the player.
		Agent(ItemType.PhysicalItemMover, 1f);
		// ManaPipeItem moves at ManaMoveSpeed, 2 blocks per second. LoadDisplayCategories leaves
		// both self-moving agents out of the Worker menu category.
		Agent(ItemType.ManaPipeItem, ManaMoveSpeed);
	}

	/// <summary>
	/// Gives every CursorTool except None a def with an empty cost, then prices BlockUp, BlockDown
	/// and FlattenUp. LoadDisplayCategories lists all of them under Tools except CameraLook and
	/// PaintTerrain.
	/// </summary>
	void LoadCursorTools()
	{
		defaultCursorToolDefs = new Dictionary<CursorTool, CursorToolDef>(new CursorToolEqualityComparer());
		foreach (CursorTool t in Enum.GetValues(typeof(CursorTool)))
		{
			if (t != CursorTool.None)
			{
				defaultCursorToolDefs[t] = new CursorToolDef(t);
			}
		}
		// Terrain work costs 2 stone per block of height changed (TerrainModificationTool).
		defaultCursorToolDefs[CursorTool.BlockUp].cost.AddItem(ItemType.Stone, 2);
		defaultCursorToolDefs[CursorTool.BlockDown].cost.AddItem(ItemType.Stone, 2);
		defaultCursorToolDefs[CursorTool.FlattenUp].cost.AddItem(ItemType.Stone, 2);
	}

	/// <summary>
	/// Maintenance uses up what it applies; planting takes the seed or the produce itself;
	/// prospecting costs gold.
	/// </summary>
	void LoadFarmingActions()
	{
		defaultFarmingActionDefs = new Dictionary<FarmingAction, FarmingActionDef>(new FarmingActionEqualityComparer());
		foreach (FarmingAction a in Enum.GetValues(typeof(FarmingAction)))
		{
			if (a == FarmingAction.None)
			{
				continue;
			}
			FarmingActionDef def = new FarmingActionDef(a);
			defaultFarmingActionDefs[a] = def;
			// Explicit cases cover the three tending actions and the three seed placements; every
			// other action is priced in the default branch.
			switch (a)
			{
			case FarmingAction.ApplyWater:
				def.cost.AddItem(ItemType.Water, 1);
				break;
			case FarmingAction.ApplyFertilizer:
				def.cost.AddItem(ItemType.Fertilizer, 1);
				break;
			case FarmingAction.ApplyPickaxe:
				def.cost.AddItem(ItemType.Pickaxe, 1);
				break;
			case FarmingAction.PlaceGrain:
				def.cost.AddItem(ItemType.GrainSeeds, 1);
				break;
			case FarmingAction.PlaceWood:
				def.cost.AddItem(ItemType.TreeSeeds, 1);
				break;
			case FarmingAction.PlaceMana:
				def.cost.AddItem(ItemType.ManaSeeds, 1);
				break;
			default:
				// Prospecting actions cost 10 gold. Any other unlisted action costs one unit of
				// whatever Item.PlantedItemFromFarmingAction returns for it.
				if (FarmingActionTool.GetFarmingCategory(a) == FarmingCategory.Prospecting)
				{
					def.cost.AddItem(ItemType.Gold, 10);
				}
				else
				{
					def.cost.AddItem(Item.PlantedItemFromFarmingAction(a), 1);
				}
				break;
			}
		}
	}

	#endregion

	#region Structures

	/// <summary>
	/// The prefab of a type that shares another type's class (a powered rail is a Rail, a mana
	/// connector a ManaConnector).
	/// </summary>
	static string PrefabName(StructureType t)
	{
		// Maps several types onto one shared prefab by name, which NewStructure loads from
		// Resources/Structures. A type not listed uses its own enum name; if no asset has that
		// name, Resources.Load returns null and the def has no prefab.
		switch (t)
		{
			case StructureType.RailPowered:
			case StructureType.RailMagic:
				return "Rail";
			case StructureType.ConveyorBeltCloth:
			case StructureType.ConveyorBeltMagic:
				return "ConveyorBelt";
			case StructureType.TrainStop:
				return "RailStop";
			// Bridges are foot paths; the water pipe has the steam pipe's class and the omni pipe the mana pipe's.
			case StructureType.Bridge:
			case StructureType.WoodBridge:
			case StructureType.StoneBridge:
				return "FootPath";
			case StructureType.WaterPipe:
				return "SteamPipe";
			case StructureType.OmniPipe:
				return "ManaPipe";
			// The chute loader and the road ramps are neither chutes nor roads: their prefabs carry the plain Structure.
			case StructureType.ChuteLoader:
			case StructureType.RoadRamp:
			case StructureType.RoadRampHalf:
				return "Structure";
			case StructureType.Sorter:
			case StructureType.Pusher:
			case StructureType.Blocker:
			case StructureType.Filter:
				return "PathLogicStructure";
			// Connectors are named after what they carry; their prefabs carry the transmitter class.
			case StructureType.ManaConsumer:
				return "ManaConnector";
			case StructureType.SteamConnector:
			case StructureType.OmniConnector:
			case StructureType.WaterConnector:
				return "PipeItemTransmitter";
			// Set, delta and pusher have no class of their own: LogicBlockStructure sets them up by type.
			case StructureType.LogicFunctionSet:
			case StructureType.LogicFunctionDelta:
			case StructureType.LogicFunctionPusher:
				return "LogicBlockStructure";
			default:
				return t.ToString();
		}
	}

	/// <summary>
	/// A structure definition with the fields every kind shares: the overlay layer that Structure
	/// gives the type (None for the ground), the prefab loaded by PrefabName and the icon by the
	/// type's name (Resources/Structures, Resources/Icons/Structures).
	/// </summary>
	ScriptableStructureDef NewStructure(StructureType t, StructureCategory category)
	{
		// ScriptableObject.CreateInstance makes the def in memory only; it is not an asset saved
		// in the project.
		ScriptableStructureDef def = ScriptableObject.CreateInstance<ScriptableStructureDef>();
		def.name = t.ToString();
		def.type = t.ToString();
		def.enabled = true;
		def.category = category;
		// Neutral defaults that the shape helpers below (PathStructure, OverlayStructure,
		// BlockStructure, ObjectStructure, PlanterStructure) overwrite where needed; a type built
		// by NewStructure alone, as None is, keeps them.
		def.fillState = GroundFillState.None;
		def.anchorPattern = AnchorPattern.None;
		def.externalAnchorPattern = AnchorPattern.None;
		def.overlayLayer = Structure.OverlayLayerForStructure(t);
		def.equivalenceLayer = StructureEquivalenceLayer.None;
		def.navTypeForCenter = NavPathType.None;
		def.navTypeForTop = NavPathType.None;
		def.waterPermeability = WaterPermeability.FullyPermeable;
		def.terrainTextureOverwrite = TerrainTextureType.Default;
		// Resources.Load returns null when nothing lies at the path, so a missing prefab or icon
		// shows up as a null field, not an exception here. The icon uses the type's own name even
		// when the prefab is shared: RailPowered loads the Rail prefab but the RailPowered icon.
		def.prefab = Resources.Load<GameObject>("Structures/" + PrefabName(t));
		def.icon = Resources.Load<Sprite>("Icons/Structures/" + t);
		// Registering again overwrites an earlier def for the same type and resets its cost to a
		// new empty list, so Cost has to come after the shape helper, never before it.
		defaultStructureDefs[t] = def;
		defaultStructureCosts[t] = new ItemList();
		return def;
	}

	/// <summary>A path: agents or items travel along it; it holds no anchors.</summary>
	ScriptableStructureDef PathStructure(StructureType t, NavPathType nav, StructureEquivalenceLayer equivalence)
	{
		// Paths keep anchorPattern None; path kinds differ only in the nav type at their center
		// and their equivalence layer.
		ScriptableStructureDef def = NewStructure(t, StructureCategory.Path);
		def.navTypeForCenter = nav;
		def.equivalenceLayer = equivalence;
		return def;
	}

	/// <summary>Placed on top of a path or pipe, in the block's overlay slot.</summary>
	ScriptableStructureDef OverlayStructure(StructureType t)
	{
		// Overlays share the Overlays equivalence layer and have no nav type.
		// LoadDisplayCategories files every Overlay-category structure that the mana and power
		// checks don't claim under BlockLogistic.
		ScriptableStructureDef def = NewStructure(t, StructureCategory.Overlay);
		def.equivalenceLayer = StructureEquivalenceLayer.Overlays;
		return def;
	}

	/// <summary>
	/// A building block placed with the block cursor, resting on what is below and carrying
	/// what is built against it.
	/// </summary>
	ScriptableStructureDef BlockStructure(StructureType t, GroundFillState fill, NavPathType top)
	{
		ScriptableStructureDef def = NewStructure(t, StructureCategory.None);
		def.usesBlockCursor = true;
		// Only a Full block is direction agnostic, takes anchors on every face and is Solid to
		// water. Any other fill state can be rotated, takes anchors only on its four sides and
		// lets water through. For example Support (Full) gets All and Solid, while SupportHalf
		// (PartialUneven) gets Lateral and FullyPermeable.
		def.isDirectionAgnostic = fill == GroundFillState.Full;
		def.fillState = fill;
		def.anchorPattern = AnchorPattern.BaseOnly;
		def.externalAnchorPattern = fill == GroundFillState.Full ? AnchorPattern.All : AnchorPattern.Lateral;
		// The center is made unwalkable and the top gets the argument; the stairs and road ramps
		// set navTypeForCenter again after this call.
		def.navTypeForCenter = NavPathType.Unwalkable;
		def.navTypeForTop = top;
		def.waterPermeability = fill == GroundFillState.Full ? WaterPermeability.Solid : WaterPermeability.FullyPermeable;
		return def;
	}

	/// <summary>A single object standing on the ground or a block; nothing is built against it.</summary>
	ScriptableStructureDef ObjectStructure(StructureType t)
	{
		// Rests on its base with an unwalkable center. externalAnchorPattern stays None from
		// NewStructure; among the objects only Fence sets it, to LeftAndRight.
		ScriptableStructureDef def = NewStructure(t, StructureCategory.None);
		def.anchorPattern = AnchorPattern.BaseOnly;
		def.navTypeForCenter = NavPathType.Unwalkable;
		return def;
	}

	/// <summary>A logic or sensor block, placed with the block cursor.</summary>
	ScriptableStructureDef LogicStructureDef(StructureType t)
	{
		// Builds on ObjectStructure and keeps its base anchor and unwalkable center. With
		// usesBlockCursor set and fillState None, LoadDisplayCategories puts these under
		// BlockComputational unless an earlier test claims them, as the Power test does for
		// DriveShaft.
		ScriptableStructureDef def = ObjectStructure(t);
		def.usesBlockCursor = true;
		return def;
	}

	/// <summary>Ground structures that tend what grows in them, on level terrain.</summary>
	ScriptableStructureDef PlanterStructure(StructureType t, TerrainTextureType texture)
	{
		// requiresTerrainBase is what sends planters to Farming in LoadDisplayCategories, except
		// ManaCollector, which the earlier Mana test claims. The center is walkable grass, and the
		// ground under it is repainted with the given texture.
		ScriptableStructureDef def = NewStructure(t, StructureCategory.None);
		def.requiresTerrainBase = true;
		def.isDirectionAgnostic = true;
		def.anchorPattern = AnchorPattern.BaseOnly;
		def.navTypeForCenter = NavPathType.TerrainGrass;
		def.terrainTextureOverwrite = texture;
		return def;
	}

	/// <summary>
	/// Sets the structure's whole cost to up to three entries. b and c are added only when they are
	/// not None, so Cost(t, Plank, 1) yields a single-entry list. The structure has to be
	/// registered by NewStructure first, or the indexer throws KeyNotFoundException.
	/// </summary>
	void Cost(StructureType t, ItemType a, int na, ItemType b = ItemType.None, int nb = 0, ItemType c = ItemType.None, int nc = 0)
	{
		ItemList cost = defaultStructureCosts[t];
		cost.Clear();
		cost.AddItem(a, na);
		if (b != ItemType.None)
		{
			cost.AddItem(b, nb);
		}
		if (c != ItemType.None)
		{
			cost.AddItem(c, nc);
		}
	}

	/// <summary>
	/// One definition for every StructureType, with its cost. None, the cursor's structure type
	/// while it builds none, is compared with the structures it points at; it is never built.
	/// </summary>
	void LoadStructures()
	{
		defaultStructureDefs = new Dictionary<StructureType, ScriptableStructureDef>(new StructureEqualityComparer());
		defaultStructureCosts = new Dictionary<StructureType, ItemList>(new StructureEqualityComparer());
		// None gets a def so looking up the cursor's empty type succeeds, but it is disabled, so
		// IsStructureEnabledDefault answers false for it.
		NewStructure(StructureType.None, StructureCategory.None).enabled = false;

		// Paths for workers
		PathStructure(StructureType.FootPath, NavPathType.FootPath, StructureEquivalenceLayer.WorkerPaths).isDirectionAgnostic = true;
		PathStructure(StructureType.Road, NavPathType.Road, StructureEquivalenceLayer.WorkerPaths).isDirectionAgnostic = true;
		Cost(StructureType.Road, ItemType.StoneSlab, 1);
		// The bridges use the foot-path nav type but, unlike FootPath and Road, are not direction
		// agnostic.
		PathStructure(StructureType.Bridge, NavPathType.FootPath, StructureEquivalenceLayer.WorkerPaths);
		Cost(StructureType.Bridge, ItemType.Plank, 2);
		PathStructure(StructureType.WoodBridge, NavPathType.FootPath, StructureEquivalenceLayer.WorkerPaths);
		Cost(StructureType.WoodBridge, ItemType.Plank, 2);
		PathStructure(StructureType.StoneBridge, NavPathType.FootPath, StructureEquivalenceLayer.WorkerPaths);
		Cost(StructureType.StoneBridge, ItemType.StoneSlab, 2);

		// Rails, belts, chutes and ducts
		PathStructure(StructureType.Rail, NavPathType.Rail, StructureEquivalenceLayer.Rails);
		Cost(StructureType.Rail, ItemType.RailTile, 1);
		PathStructure(StructureType.RailPowered, NavPathType.Rail, StructureEquivalenceLayer.Rails);
		Cost(StructureType.RailPowered, ItemType.RailTilePowered, 1);
		PathStructure(StructureType.RailMagic, NavPathType.Rail, StructureEquivalenceLayer.Rails);
		Cost(StructureType.RailMagic, ItemType.RailTileMagic, 1);
		PathStructure(StructureType.ConveyorBelt, NavPathType.ConveyorBelt, StructureEquivalenceLayer.ConveyorBelts);
		Cost(StructureType.ConveyorBelt, ItemType.ConveyorBelt, 1);
		PathStructure(StructureType.ConveyorBeltCloth, NavPathType.ConveyorBelt, StructureEquivalenceLayer.ConveyorBelts);
		Cost(StructureType.ConveyorBeltCloth, ItemType.ConveyorBeltCloth, 1);
		PathStructure(StructureType.ConveyorBeltMagic, NavPathType.ConveyorBelt, StructureEquivalenceLayer.ConveyorBelts);
		Cost(StructureType.ConveyorBeltMagic, ItemType.ConveyorBeltMagic, 1);
		// Chutes share the ConveyorBelts equivalence layer with the belts but have their own nav
		// type.
		PathStructure(StructureType.Chute, NavPathType.Chute, StructureEquivalenceLayer.ConveyorBelts);
		Cost(StructureType.Chute, ItemType.Plank, 1);
		// The water duct and the mine shaft have no equivalence layer.
		PathStructure(StructureType.WaterDuct, NavPathType.WaterDuct, StructureEquivalenceLayer.None);
		Cost(StructureType.WaterDuct, ItemType.StoneSlab, 1);
		PathStructure(StructureType.MineShaft, NavPathType.MineShaft, StructureEquivalenceLayer.None);
		Cost(StructureType.MineShaft, ItemType.Plank, 2);

		// Pipes, each in its own overlay layer
		PathStructure(StructureType.ManaPipe, NavPathType.ManaPipe, StructureEquivalenceLayer.None);
		// Each pipe costs one unit of its own pipe item. OmniPipe and WaterPipe get
		// NavPathType.Custom rather than a type of their own.
		Cost(StructureType.ManaPipe, ItemType.ManaPipe, 1);
		PathStructure(StructureType.SteamPipe, NavPathType.SteamPipe, StructureEquivalenceLayer.None);
		Cost(StructureType.SteamPipe, ItemType.SteamPipe, 1);
		PathStructure(StructureType.OmniPipe, NavPathType.Custom, StructureEquivalenceLayer.None);
		Cost(StructureType.OmniPipe, ItemType.OmniPipe, 1);
		PathStructure(StructureType.WaterPipe, NavPathType.Custom, StructureEquivalenceLayer.None);
		Cost(StructureType.WaterPipe, ItemType.WaterPipe, 1);

		// Overlays on paths and pipes
		OverlayStructure(StructureType.OneWay);
		Cost(StructureType.OneWay, ItemType.Plank, 1);
		OverlayStructure(StructureType.AgentTrigger);
		Cost(StructureType.AgentTrigger, ItemType.Plank, 1, ItemType.Gear, 1);
		OverlayStructure(StructureType.PathGate);
		Cost(StructureType.PathGate, ItemType.Plank, 2, ItemType.Gear, 1);
		OverlayStructure(StructureType.RailSwitch);
		Cost(StructureType.RailSwitch, ItemType.RailTile, 1, ItemType.Gear, 1);
		OverlayStructure(StructureType.RailStop);
		Cost(StructureType.RailStop, ItemType.RailTile, 1, ItemType.Plank, 2);
		OverlayStructure(StructureType.TrainStop);
		Cost(StructureType.TrainStop, ItemType.RailTile, 1, ItemType.IronPlate, 2);
		OverlayStructure(StructureType.ChuteLoader);
		Cost(StructureType.ChuteLoader, ItemType.Plank, 2);
		OverlayStructure(StructureType.Grabber);
		Cost(StructureType.Grabber, ItemType.Plank, 1, ItemType.Gear, 1);
		OverlayStructure(StructureType.Sorter);
		Cost(StructureType.Sorter, ItemType.Plank, 1, ItemType.Gear, 1);
		OverlayStructure(StructureType.Pusher);
		Cost(StructureType.Pusher, ItemType.Plank, 1, ItemType.Gear, 1);
		OverlayStructure(StructureType.Splitter);
		Cost(StructureType.Splitter, ItemType.Plank, 1, ItemType.Gear, 1);
		OverlayStructure(StructureType.Blocker);
		Cost(StructureType.Blocker, ItemType.Plank, 1);
		OverlayStructure(StructureType.Filter);
		Cost(StructureType.Filter, ItemType.Plank, 1, ItemType.Gear, 1);
		OverlayStructure(StructureType.ManaConsumer);
		// ManaConsumer costs one ManaPipe. ManaProducer and ManaDiffuser get no Cost call and keep
		// the empty list NewStructure gave them, so they cost nothing.
		Cost(StructureType.ManaConsumer, ItemType.ManaPipe, 1);
		OverlayStructure(StructureType.ManaProducer);
		OverlayStructure(StructureType.ManaDiffuser);
		OverlayStructure(StructureType.ManaInfuser);
		// Each element consumer and element filter pairs one ManaPipe with one unit of its
		// element: a shard for fire, water, earth and air, and raw Mana for the neutral filter.
		Cost(StructureType.ManaInfuser, ItemType.ManaPipe, 1, ItemType.PurifiedMana, 1);
		OverlayStructure(StructureType.FireConsumer);
		Cost(StructureType.FireConsumer, ItemType.ManaPipe, 1, ItemType.FireShard, 1);
		OverlayStructure(StructureType.WaterConsumer);
		Cost(StructureType.WaterConsumer, ItemType.ManaPipe, 1, ItemType.WaterShard, 1);
		OverlayStructure(StructureType.EarthConsumer);
		Cost(StructureType.EarthConsumer, ItemType.ManaPipe, 1, ItemType.EarthShard, 1);
		OverlayStructure(StructureType.AirConsumer);
		Cost(StructureType.AirConsumer, ItemType.ManaPipe, 1, ItemType.AirShard, 1);
		OverlayStructure(StructureType.NeutralManaFilter);
		Cost(StructureType.NeutralManaFilter, ItemType.ManaPipe, 1, ItemType.Mana, 1);
		OverlayStructure(StructureType.FireFilter);
		Cost(StructureType.FireFilter, ItemType.ManaPipe, 1, ItemType.FireShard, 1);
		OverlayStructure(StructureType.WaterFilter);
		Cost(StructureType.WaterFilter, ItemType.ManaPipe, 1, ItemType.WaterShard, 1);
		OverlayStructure(StructureType.EarthFilter);
		Cost(StructureType.EarthFilter, ItemType.ManaPipe, 1, ItemType.EarthShard, 1);
		OverlayStructure(StructureType.AirFilter);
		Cost(StructureType.AirFilter, ItemType.ManaPipe, 1, ItemType.AirShard, 1);
		OverlayStructure(StructureType.Resistor);
		Cost(StructureType.Resistor, ItemType.ManaPipe, 1, ItemType.Stone, 1);
		OverlayStructure(StructureType.SteamConnector);
		// Each connector costs one unit of the pipe item it joins.
		Cost(StructureType.SteamConnector, ItemType.SteamPipe, 1);
		OverlayStructure(StructureType.OmniConnector);
		Cost(StructureType.OmniConnector, ItemType.OmniPipe, 1);
		OverlayStructure(StructureType.WaterConnector);
		Cost(StructureType.WaterConnector, ItemType.WaterPipe, 1);

		// Building blocks
		BlockStructure(StructureType.Support, GroundFillState.Full, NavPathType.TerrainGrass).equivalenceLayer = StructureEquivalenceLayer.Scaffolds;
		// The scaffolds share the Scaffolds equivalence layer. SupportWalkable differs from
		// Support only in its FootPath top and its double plank cost.
		Cost(StructureType.Support, ItemType.Plank, 1);
		BlockStructure(StructureType.SupportWalkable, GroundFillState.Full, NavPathType.FootPath).equivalenceLayer = StructureEquivalenceLayer.Scaffolds;
		Cost(StructureType.SupportWalkable, ItemType.Plank, 2);
		BlockStructure(StructureType.SupportHalf, GroundFillState.PartialUneven, NavPathType.TerrainGrass).equivalenceLayer = StructureEquivalenceLayer.Scaffolds;
		Cost(StructureType.SupportHalf, ItemType.Plank, 1);
		BlockStructure(StructureType.PillarScaffold, GroundFillState.Full, NavPathType.TerrainGrass).equivalenceLayer = StructureEquivalenceLayer.Scaffolds;
		Cost(StructureType.PillarScaffold, ItemType.Wood, 2);
		BlockStructure(StructureType.PillarScaffoldStone, GroundFillState.Full, NavPathType.TerrainGrass).equivalenceLayer = StructureEquivalenceLayer.Scaffolds;
		Cost(StructureType.PillarScaffoldStone, ItemType.StoneSlab, 2);
		BlockStructure(StructureType.StoneArch, GroundFillState.Full, NavPathType.FootPath);
		Cost(StructureType.StoneArch, ItemType.StoneSlab, 3);
		BlockStructure(StructureType.DirtBlock, GroundFillState.Full, NavPathType.TerrainGrass);
		Cost(StructureType.DirtBlock, ItemType.Stone, 2);
		// The walls get NavPathType.None on top, where DirtBlock and the supports get grass or a
		// foot path.
		BlockStructure(StructureType.WoodWall, GroundFillState.Full, NavPathType.None);
		Cost(StructureType.WoodWall, ItemType.Plank, 2);
		BlockStructure(StructureType.StoneWall, GroundFillState.Full, NavPathType.None);
		Cost(StructureType.StoneWall, ItemType.StoneSlab, 2);
		BlockStructure(StructureType.IronWall, GroundFillState.Full, NavPathType.None);
		Cost(StructureType.IronWall, ItemType.IronPlate, 2);
		BlockStructure(StructureType.Dam, GroundFillState.Full, NavPathType.FootPath);
		Cost(StructureType.Dam, ItemType.StoneSlab, 4, ItemType.Gear, 1);

		// Ramps and stairs carry walkers on their slope.
		BlockStructure(StructureType.SupportRamp, GroundFillState.SteepRamp, NavPathType.None).anchorPattern = AnchorPattern.Ramp;
		Cost(StructureType.SupportRamp, ItemType.Plank, 2);
		BlockStructure(StructureType.HalfSupportRamp, GroundFillState.PartialRamp, NavPathType.None).anchorPattern = AnchorPattern.Ramp;
		Cost(StructureType.HalfSupportRamp, ItemType.Plank, 1);
		// Stairs start as a steep ramp like SupportRamp and then get a FootPath center. The road
		// ramps do the same with a Road center and the WorkerPaths layer that Road also uses.
		ScriptableStructureDef stairs = BlockStructure(StructureType.Stairs, GroundFillState.SteepRamp, NavPathType.None);
		stairs.anchorPattern = AnchorPattern.Ramp;
		stairs.navTypeForCenter = NavPathType.FootPath;
		Cost(StructureType.Stairs, ItemType.Plank, 2);
		ScriptableStructureDef halfStairs = BlockStructure(StructureType.HalfStairs, GroundFillState.PartialRamp, NavPathType.None);
		halfStairs.anchorPattern = AnchorPattern.Ramp;
		halfStairs.navTypeForCenter = NavPathType.FootPath;
		Cost(StructureType.HalfStairs, ItemType.Plank, 1);
		ScriptableStructureDef roadRamp = BlockStructure(StructureType.RoadRamp, GroundFillState.SteepRamp, NavPathType.None);
		roadRamp.anchorPattern = AnchorPattern.Ramp;
		roadRamp.navTypeForCenter = NavPathType.Road;
		roadRamp.equivalenceLayer = StructureEquivalenceLayer.WorkerPaths;
		Cost(StructureType.RoadRamp, ItemType.StoneSlab, 2);
		ScriptableStructureDef roadRampHalf = BlockStructure(StructureType.RoadRampHalf, GroundFillState.PartialRamp, NavPathType.None);
		roadRampHalf.anchorPattern = AnchorPattern.Ramp;
		roadRampHalf.navTypeForCenter = NavPathType.Road;
		roadRampHalf.equivalenceLayer = StructureEquivalenceLayer.WorkerPaths;
		Cost(StructureType.RoadRampHalf, ItemType.StoneSlab, 1);

		// Planters
		PlanterStructure(StructureType.FarmTile, TerrainTextureType.Mud);
		// FarmTile has no Cost call and costs nothing; the other three planters are priced.
		PlanterStructure(StructureType.TreePlanter, TerrainTextureType.DarkGrass);
		Cost(StructureType.TreePlanter, ItemType.Wood, 1);
		PlanterStructure(StructureType.ManaCollector, TerrainTextureType.Default);
		Cost(StructureType.ManaCollector, ItemType.Stone, 2, ItemType.Mana, 1);
		PlanterStructure(StructureType.OmniPlanter, TerrainTextureType.Stone);
		Cost(StructureType.OmniPlanter, ItemType.StoneSlab, 2, ItemType.Omnistone, 1);

		// Water and power
		ObjectStructure(StructureType.WaterWheel);
		Cost(StructureType.WaterWheel, ItemType.Plank, 4, ItemType.Gear, 2);
		// The spring and drain stones each take one shard of their element, water and earth, as
		// part of their price.
		ObjectStructure(StructureType.SpringStone).isDirectionAgnostic = true;
		Cost(StructureType.SpringStone, ItemType.StoneSlab, 2, ItemType.WaterShard, 1);
		ObjectStructure(StructureType.DrainStone).isDirectionAgnostic = true;
		Cost(StructureType.DrainStone, ItemType.StoneSlab, 2, ItemType.EarthShard, 1);
		// DriveShaft is made with LogicStructureDef and so uses the block cursor, but
		// LoadDisplayCategories lists it under Power by name.
		LogicStructureDef(StructureType.DriveShaft);
		Cost(StructureType.DriveShaft, ItemType.Plank, 1, ItemType.Gear, 1);

		// Logic and sensors
		LogicStructureDef(StructureType.WaterSensor);
		Cost(StructureType.WaterSensor, ItemType.Plank, 1, ItemType.Gear, 1);
		LogicStructureDef(StructureType.PlayerToggleSensor);
		Cost(StructureType.PlayerToggleSensor, ItemType.Plank, 1, ItemType.Gear, 1);
		LogicStructureDef(StructureType.InventorySensor);
		Cost(StructureType.InventorySensor, ItemType.Plank, 1, ItemType.Gear, 1);
		LogicStructureDef(StructureType.LogicGate);
		Cost(StructureType.LogicGate, ItemType.Plank, 1, ItemType.Gear, 1);
		LogicStructureDef(StructureType.LogicLamp);
		Cost(StructureType.LogicLamp, ItemType.Plank, 1, ItemType.Coal, 1);
		// The eight function blocks get no Cost line of their own; the loop below prices each at
		// one IronPlate and one Gear.
		LogicStructureDef(StructureType.LogicFunctionSet);
		LogicStructureDef(StructureType.LogicFunctionGate);
		LogicStructureDef(StructureType.LogicFunctionTimer);
		LogicStructureDef(StructureType.LogicFunctionDelta);
		LogicStructureDef(StructureType.LogicFunctionPusher);
		LogicStructureDef(StructureType.LogicFunctionCounter);
		LogicStructureDef(StructureType.LogicFunctionMath);
		LogicStructureDef(StructureType.LogicFunctionNumber);
		// This array has to list only types registered above, because Cost indexes
		// defaultStructureCosts and throws for a type never registered.
		foreach (StructureType t in new StructureType[] { StructureType.LogicFunctionSet, StructureType.LogicFunctionGate,
			StructureType.LogicFunctionTimer, StructureType.LogicFunctionDelta, StructureType.LogicFunctionPusher,
			StructureType.LogicFunctionCounter, StructureType.LogicFunctionMath, StructureType.LogicFunctionNumber })
		{
			Cost(t, ItemType.IronPlate, 1, ItemType.Gear, 1);
		}

		// Decor
		ObjectStructure(StructureType.Fence).externalAnchorPattern = AnchorPattern.LeftAndRight;
		Cost(StructureType.Fence, ItemType.Wood, 1);
		ObjectStructure(StructureType.DecorativeLantern);
		Cost(StructureType.DecorativeLantern, ItemType.IronPlate, 1, ItemType.Coal, 1);
		ObjectStructure(StructureType.Barrel);
		Cost(StructureType.Barrel, ItemType.Plank, 2);
		ObjectStructure(StructureType.WoodBench);
		Cost(StructureType.WoodBench, ItemType.Plank, 2);
		ObjectStructure(StructureType.StoneBench);
		Cost(StructureType.StoneBench, ItemType.StoneSlab, 2);
		// The mound and the potted plants are direction agnostic; the rectangular planter, the
		// benches and the other decor are not.
		ObjectStructure(StructureType.FlowerDirtMound).isDirectionAgnostic = true;
		Cost(StructureType.FlowerDirtMound, ItemType.Stone, 1, ItemType.Herb, 1);
		ObjectStructure(StructureType.FlowerPlanterRect);
		Cost(StructureType.FlowerPlanterRect, ItemType.Plank, 1, ItemType.Herb, 1);
		ObjectStructure(StructureType.PottedPlant).isDirectionAgnostic = true;
		Cost(StructureType.PottedPlant, ItemType.Stone, 1, ItemType.Herb, 1);
		ObjectStructure(StructureType.PottedFlowers).isDirectionAgnostic = true;
		Cost(StructureType.PottedFlowers, ItemType.Stone, 1, ItemType.Herb, 1);
		ObjectStructure(StructureType.SignPost);
		Cost(StructureType.SignPost, ItemType.Wood, 1);
	}

	#endregion

	#region Recipes

	/// <summary>
	/// Builds a list of up to four entries and skips every pair whose type is None, the first pair
	/// included. So Items(ItemType.None, 1) is an empty list, which is what LoadResearchRecipes
	/// gets for a research with no knowledge item.
	/// </summary>
	static ItemList Items(ItemType a, int na, ItemType b = ItemType.None, int nb = 0, ItemType c = ItemType.None, int nc = 0,
		ItemType d = ItemType.None, int nd = 0)
	{
		ItemList list = new ItemList();
		if (a != ItemType.None)
		{
			list.AddItem(a, na);
		}
		if (b != ItemType.None)
		{
			list.AddItem(b, nb);
		}
		if (c != ItemType.None)
		{
			list.AddItem(c, nc);
		}
		if (d != ItemType.None)
		{
			list.AddItem(d, nd);
		}
		return list;
	}

	/// <summary>
	/// Shared empty list for recipes with no inputs or outputs. It is only ever passed as an
	/// argument to AddList, so clearing a recipe's inputs, as LoadUpgradeLevels does, leaves it
	/// empty. As a static field it is shared by every Data instance.
	/// </summary>
	static readonly ItemList Nothing = new ItemList();

	/// <summary>
	/// Builds a recipe in the given category, adds the inputs and outputs to the recipe's own
	/// lists, then calls FinalizeMetadata. That call has to follow any later change to the lists,
	/// which is why LoadUpgradeLevels calls it again after replacing inputs.
	/// </summary>
	Recipe Add(RecipeType t, RecipeCategory category, float time, ItemList inputs, ItemList outputs)
	{
		Recipe recipe = new Recipe(t);
		recipe.category = category;
		recipe.craftingTime = time;
		recipe.inputs.AddList(inputs);
		recipe.outputs.AddList(outputs);
		recipe.FinalizeMetadata();
		defaultRecipeDefs[t] = recipe;
		return recipe;
	}

	/// <summary>A production recipe.</summary>
	Recipe Make(RecipeType t, float time, ItemList inputs, ItemList outputs)
	{
		return Add(t, RecipeCategory.DefaultItem, time, inputs, outputs);
	}

	/// <summary>
	/// Gathering from the natural resource around the building: nothing is taken from an
	/// inventory, the resource must lie within the building's range.
	/// </summary>
	Recipe Gather(RecipeType t, float time, ItemType resource, int count)
	{
		// The input list is empty and the output count comes from the argument. The resource is
		// also recorded once in externallyRequiredResources, so for a filter such as
		// FilterMineOutput the filter itself is the requirement. Callers chain further
		// requirements onto the returned recipe, as HarvestFish and DrawWater do.
		Recipe recipe = Make(t, time, Nothing, Items(resource, count));
		recipe.externallyRequiredResources.AddItem(resource, 1);
		return recipe;
	}

	/// <summary>
	/// Same as Make but filed under RecipeCategory.Utility. Most of these recipes output a Utility…
	/// marker item, though SellOmniTempleSpareItems pays Gold.
	/// </summary>
	Recipe Utility(RecipeType t, float time, ItemList inputs, ItemList outputs)
	{
		return Add(t, RecipeCategory.Utility, time, inputs, outputs);
	}

	/// <summary>
	/// One definition for every RecipeType except None: inputs, outputs and crafting time in
	/// seconds, as the recipe's name tells.
	/// </summary>
	void LoadRecipes()
	{
		defaultRecipeDefs = new Dictionary<RecipeType, Recipe>();

		// Agents
		Add(RecipeType.CreateRailCart, RecipeCategory.Agent, 20f, Items(ItemType.IronPlate, 5, ItemType.IronWheel, 4), Items(ItemType.RailCart, 1));
		// Like CreateRailCart above, agent recipes output the agent's own ItemType, one per craft.
		// They go through Add directly because Make would file them as DefaultItem.
		Add(RecipeType.CreateHarvester, RecipeCategory.Agent, 30f, Items(ItemType.IronPlate, 10, ItemType.Gear, 4), Items(ItemType.Harvester, 1));

		// Wood and stone
		Make(RecipeType.SawPlank, 10f, Items(ItemType.Wood, 2), Items(ItemType.Plank, 1));
		// Times are seconds per craft. SawPlank above turns 2 Wood into 1 Plank in 10 seconds, so
		// a building running it without bonuses makes 6 planks a minute from 12 Wood.
		Make(RecipeType.MakeReinforcedPlank, 15f, Items(ItemType.Plank, 2, ItemType.Nails, 1), Items(ItemType.ReinforcedPlank, 1));
		Make(RecipeType.MakeWoodWheel, 15f, Items(ItemType.Plank, 2), Items(ItemType.WoodWheel, 1));
		Make(RecipeType.CutStone, 10f, Items(ItemType.Stone, 2), Items(ItemType.StoneSlab, 1));
		Make(RecipeType.MakePolishedStone, 20f, Items(ItemType.StoneSlab, 2), Items(ItemType.PolishedStone, 1));

		// Smelting and metal
		Make(RecipeType.SmeltIronPlate, 15f, Items(ItemType.IronOre, 2, ItemType.Coal, 1), Items(ItemType.IronPlate, 1));
		Make(RecipeType.SmeltGoldIngot, 20f, Items(ItemType.GoldOre, 2, ItemType.Coal, 1), Items(ItemType.GoldIngot, 1));
		Make(RecipeType.SmeltIronWheel, 15f, Items(ItemType.IronPlate, 2), Items(ItemType.IronWheel, 1));
		// SmeltGear and MakeNails multiply their input: one IronPlate gives 2 gears or 4 nails.
		Make(RecipeType.SmeltGear, 15f, Items(ItemType.IronPlate, 1), Items(ItemType.Gear, 2));
		Make(RecipeType.MakeNails, 10f, Items(ItemType.IronPlate, 1), Items(ItemType.Nails, 4));
		Make(RecipeType.MakeWoodAxe, 15f, Items(ItemType.Plank, 1, ItemType.IronPlate, 1), Items(ItemType.WoodAxe, 1));
		Make(RecipeType.MakePickaxe, 15f, Items(ItemType.Plank, 1, ItemType.IronPlate, 2), Items(ItemType.Pickaxe, 1));
		// Power items are ordinary inputs here: MakeEnchantedIron and the purified-element smelts
		// each take one unit of the matching Utility…Power item.
		Make(RecipeType.MakeEnchantedIron, 20f, Items(ItemType.IronPlate, 1, ItemType.UtilityManaPower, 1), Items(ItemType.EnchantedIronPlate, 1));
		Make(RecipeType.SmeltPurifiedMana, 20f, Items(ItemType.Mana, 2, ItemType.Coal, 1), Items(ItemType.PurifiedMana, 1));
		Make(RecipeType.SmeltPurifiedFire, 20f, Items(ItemType.FireShard, 2, ItemType.UtilityElementalFirePower, 1), Items(ItemType.PurifiedFire, 1));
		Make(RecipeType.SmeltPurifiedWater, 20f, Items(ItemType.WaterShard, 2, ItemType.UtilityElementalWaterPower, 1), Items(ItemType.PurifiedWater, 1));
		Make(RecipeType.SmeltPurifiedEarth, 20f, Items(ItemType.EarthShard, 2, ItemType.UtilityElementalEarthPower, 1), Items(ItemType.PurifiedEarth, 1));
		Make(RecipeType.SmeltPurifiedAir, 20f, Items(ItemType.AirShard, 2, ItemType.UtilityElementalAirPower, 1), Items(ItemType.PurifiedAir, 1));
		// An omnistone takes one of each of the four purified elements, and each of those took two
		// shards, so one omnistone costs 8 shards, two of each kind, plus the elemental power
		// spent on them.
		Make(RecipeType.MakeOmniStone, 30f, Items(ItemType.PurifiedFire, 1, ItemType.PurifiedWater, 1, ItemType.PurifiedEarth, 1, ItemType.PurifiedAir, 1), Items(ItemType.Omnistone, 1));

		// Transport parts
		Make(RecipeType.MakeConveyorBelt, 10f, Items(ItemType.IronPlate, 1, ItemType.Gear, 1), Items(ItemType.ConveyorBelt, 4));
		// Transport parts, MakeConveyorBelt above included, come four per craft, and every path or
		// pipe tile costs one such item, so one craft lays four tiles.
		Make(RecipeType.MakeConveyorBeltCloth, 10f, Items(ItemType.Cloth, 1, ItemType.Plank, 1), Items(ItemType.ConveyorBeltCloth, 4));
		Make(RecipeType.MakeConveyorBeltMagic, 15f, Items(ItemType.EnchantedIronPlate, 1, ItemType.Gear, 1), Items(ItemType.ConveyorBeltMagic, 4));
		Make(RecipeType.MakeRailTile, 10f, Items(ItemType.IronPlate, 1, ItemType.Plank, 1), Items(ItemType.RailTile, 4));
		Make(RecipeType.MakeRailTileMagic, 15f, Items(ItemType.EnchantedIronPlate, 1, ItemType.Plank, 1), Items(ItemType.RailTileMagic, 4));
		Make(RecipeType.MakeRailTilePowered, 15f, Items(ItemType.RailTile, 4, ItemType.Gear, 2), Items(ItemType.RailTilePowered, 4));
		Make(RecipeType.MakeSteamPipe, 10f, Items(ItemType.IronPlate, 1), Items(ItemType.SteamPipe, 4));
		Make(RecipeType.MakeWaterPipe, 10f, Items(ItemType.IronPlate, 1), Items(ItemType.WaterPipe, 4));
		Make(RecipeType.MakeManaPipe, 10f, Items(ItemType.StoneSlab, 1, ItemType.Mana, 1), Items(ItemType.ManaPipe, 4));
		Make(RecipeType.MakeOmniPipe, 15f, Items(ItemType.ManaPipe, 4, ItemType.Omnistone, 1), Items(ItemType.OmniPipe, 4));

		// Crops and animals (the farm, forester and pasture)
		Gather(RecipeType.FarmGrain, 20f, ItemType.Grain, 2);
		// Gathering recipes list no inputs: FarmGrain above, like every Gather call, records its
		// resource as an external requirement instead. Most give 2 per craft in 20 seconds; the
		// gems give 1 in 30.
		Gather(RecipeType.FarmHerbs, 20f, ItemType.Herb, 2);
		Gather(RecipeType.FarmSugar, 20f, ItemType.Sugar, 2);
		Gather(RecipeType.FarmApples, 20f, ItemType.Apple, 2);
		Gather(RecipeType.FarmBerries, 20f, ItemType.Berries, 2);
		Gather(RecipeType.FarmCarrots, 20f, ItemType.Carrot, 2);
		Gather(RecipeType.FarmPotatoes, 20f, ItemType.Potato, 2);
		Gather(RecipeType.FarmPears, 20f, ItemType.Pear, 2);
		Gather(RecipeType.FarmTomatoes, 20f, ItemType.Tomato, 2);
		Gather(RecipeType.FarmCotton, 20f, ItemType.Cotton, 2);
		Gather(RecipeType.ProduceWood, 20f, ItemType.Wood, 2);
		// Fishing also needs UtilityNearbyFishingTiles, and drawing water needs
		// UtilityNearbyWater, on top of the resource itself.
		Gather(RecipeType.HarvestFish, 20f, ItemType.Fish, 2).externallyRequiredResources.AddItem(ItemType.UtilityNearbyFishingTiles, 1);
		Gather(RecipeType.DrawWater, 10f, ItemType.Water, 1).externallyRequiredResources.AddItem(ItemType.UtilityNearbyWater, 1);
		Gather(RecipeType.MineStone, 20f, ItemType.Stone, 2);
		Gather(RecipeType.MineCoal, 20f, ItemType.Coal, 2);
		Gather(RecipeType.MineMana, 25f, ItemType.Mana, 2);
		Gather(RecipeType.MineIronOre, 20f, ItemType.IronOre, 2);
		Gather(RecipeType.MineGoldOre, 25f, ItemType.GoldOre, 2);
		Gather(RecipeType.MineGemRed, 30f, ItemType.GemRed, 1);
		Gather(RecipeType.MineGemYellow, 30f, ItemType.GemYellow, 1);
		Gather(RecipeType.MineGemAqua, 30f, ItemType.GemAqua, 1);
		Gather(RecipeType.MineGemPurple, 30f, ItemType.GemPurple, 1);
		// Whatever of the building's filter lies in range.
		Gather(RecipeType.ProduceMineOutput, 20f, ItemType.FilterMineOutput, 2);
		Gather(RecipeType.ProduceFarmOutput, 20f, ItemType.FilterFarmOutput, 2);
		Gather(RecipeType.ProduceForesterOutput, 20f, ItemType.FilterForesterOutput, 2);
		// The pasture recipes use up AnimalFeed rather than gathering; GrindAnimalFeed makes 2
		// feed from 1 Grain.
		Make(RecipeType.FarmWool, 30f, Items(ItemType.AnimalFeed, 1), Items(ItemType.Wool, 2));
		Make(RecipeType.FarmLeather, 30f, Items(ItemType.AnimalFeed, 2), Items(ItemType.Leather, 1));
		Make(RecipeType.FarmFertilizer, 30f, Items(ItemType.AnimalFeed, 1), Items(ItemType.Fertilizer, 2));
		Make(RecipeType.FarmEgg, 30f, Items(ItemType.AnimalFeed, 1), Items(ItemType.Egg, 2));
		Make(RecipeType.FarmChicken, 30f, Items(ItemType.AnimalFeed, 2), Items(ItemType.RawChicken, 1));
		Make(RecipeType.MakeRawBeef, 40f, Items(ItemType.AnimalFeed, 3), Items(ItemType.RawBeef, 1));
		Make(RecipeType.MakeMilk, 30f, Items(ItemType.AnimalFeed, 1), Items(ItemType.Milk, 2));
		// Seeds double their source: PlantGrain turns 1 Grain into 2 GrainSeeds, and GrowGrain
		// turns each seed plus one Water into 2 Grain, so one Grain becomes 4 Grain after two
		// crafts and two Water.
		Make(RecipeType.GrowTreeSeeds, 30f, Items(ItemType.Wood, 1), Items(ItemType.TreeSeeds, 2));
		Make(RecipeType.GrowManaSeeds, 30f, Items(ItemType.Mana, 1, ItemType.Water, 1), Items(ItemType.ManaSeeds, 2));
		Make(RecipeType.PlantGrain, 10f, Items(ItemType.Grain, 1), Items(ItemType.GrainSeeds, 2));
		Make(RecipeType.GrowGrain, 30f, Items(ItemType.GrainSeeds, 1, ItemType.Water, 1), Items(ItemType.Grain, 2));

		// Tending: water, fertilizer and pickaxes kept at the building speed up its work.
		Utility(RecipeType.ApplyWater, 10f, Items(ItemType.Water, 1), Items(ItemType.UtilityApplyWater, 1));
		// Each tending recipe turns one consumable into a Utility marker item in 10 seconds. The
		// Farm runs ApplyWater and ApplyFertilizer, and the Mine runs ApplyPickaxe.
		Utility(RecipeType.ApplyFertilizer, 10f, Items(ItemType.Fertilizer, 1), Items(ItemType.UtilityApplyFertilizer, 1));
		Utility(RecipeType.ApplyPickaxe, 10f, Items(ItemType.Pickaxe, 1), Items(ItemType.UtilityApplyPickaxe, 1));

		// Food
		Make(RecipeType.GrindFlour, 10f, Items(ItemType.Grain, 2), Items(ItemType.Flour, 1));
		// GrindFlour above takes 2 Grain per Flour, while this recipe gives 2 feed per Grain, so
		// the same grain goes four times as far as feed.
		Make(RecipeType.GrindAnimalFeed, 10f, Items(ItemType.Grain, 1), Items(ItemType.AnimalFeed, 2));
		Make(RecipeType.BakeBread, 15f, Items(ItemType.Flour, 1, ItemType.Water, 1), Items(ItemType.Bread, 1));
		Make(RecipeType.BakePotatoBread, 15f, Items(ItemType.Flour, 1, ItemType.Potato, 1), Items(ItemType.Bread, 2));
		Make(RecipeType.MakeJam, 15f, Items(ItemType.Berries, 2, ItemType.Sugar, 1), Items(ItemType.Jam, 1));
		Make(RecipeType.MakeFruitJuice, 15f, Items(ItemType.Apple, 1, ItemType.Pear, 1), Items(ItemType.FruitJuice, 1));
		Make(RecipeType.MakeButter, 15f, Items(ItemType.Milk, 2), Items(ItemType.Butter, 1));
		Make(RecipeType.MakeCheese, 20f, Items(ItemType.Milk, 2), Items(ItemType.Cheese, 1));
		Make(RecipeType.MakeCake, 25f, Items(ItemType.Flour, 1, ItemType.Egg, 1, ItemType.Sugar, 1, ItemType.Butter, 1), Items(ItemType.Cake, 1));
		Make(RecipeType.MakeBerryCake, 25f, Items(ItemType.Flour, 1, ItemType.Egg, 1, ItemType.Berries, 2), Items(ItemType.BerryCake, 1));
		Make(RecipeType.MakeApplePie, 25f, Items(ItemType.Flour, 1, ItemType.Apple, 2, ItemType.Sugar, 1), Items(ItemType.ApplePie, 1));
		Make(RecipeType.MakeSandwich, 20f, Items(ItemType.Bread, 1, ItemType.Cheese, 1, ItemType.Tomato, 1), Items(ItemType.Sandwich, 1));
		// Cooking takes one unit of FilterFuel, whose members in LoadFilters are Wood, Plank and
		// Coal.
		Make(RecipeType.MakeCookedBeef, 15f, Items(ItemType.RawBeef, 1, ItemType.FilterFuel, 1), Items(ItemType.CookedBeef, 1));
		Make(RecipeType.MakeCookedChicken, 15f, Items(ItemType.RawChicken, 1, ItemType.FilterFuel, 1), Items(ItemType.CookedChicken, 1));
		Make(RecipeType.MakeCookedFish, 15f, Items(ItemType.Fish, 1, ItemType.FilterFuel, 1), Items(ItemType.FishCooked, 1));
		Make(RecipeType.MakeMeatStew, 20f, Items(ItemType.CookedBeef, 1, ItemType.Potato, 1, ItemType.Water, 1), Items(ItemType.MeatStew, 1));
		Make(RecipeType.MakeFishStew, 20f, Items(ItemType.FishCooked, 1, ItemType.Carrot, 1, ItemType.Water, 1), Items(ItemType.FishStew, 1));
		Make(RecipeType.MakeVeggieStew, 20f, Items(ItemType.Carrot, 1, ItemType.Potato, 1, ItemType.Tomato, 1, ItemType.Water, 1), Items(ItemType.VeggieStew, 1));
		Make(RecipeType.MakeProteinShake, 15f, Items(ItemType.Milk, 1, ItemType.Egg, 1), Items(ItemType.ProteinShake, 1));

		// Cloth and clothes
		Make(RecipeType.MakeCloth, 15f, Items(ItemType.Wool, 2), Items(ItemType.Cloth, 1));
		// Cloth comes from either 2 Wool or 2 Cotton; the Workshop runs both recipes.
		Make(RecipeType.MakeCottonCloth, 15f, Items(ItemType.Cotton, 2), Items(ItemType.Cloth, 1));
		Make(RecipeType.MakeOutfit, 20f, Items(ItemType.Cloth, 2), Items(ItemType.Outfit, 1));
		Make(RecipeType.MakeShoe, 20f, Items(ItemType.Leather, 1), Items(ItemType.Shoe, 1));
		Make(RecipeType.MakeWarmCoat, 25f, Items(ItemType.Cloth, 2, ItemType.Leather, 1), Items(ItemType.WarmCoat, 1));
		Make(RecipeType.MakeCloak, 25f, Items(ItemType.Cloth, 3), Items(ItemType.Cloak, 1));
		Make(RecipeType.MakeMagicCloak, 30f, Items(ItemType.Cloak, 1, ItemType.PurifiedMana, 1), Items(ItemType.MagicCloak, 1));
		Make(RecipeType.MakeMagicRobe, 30f, Items(ItemType.Outfit, 1, ItemType.PurifiedMana, 1), Items(ItemType.MagicRobe, 1));

		// Paper and books
		Make(RecipeType.MakePaper, 15f, Items(ItemType.Wood, 1, ItemType.Water, 1), Items(ItemType.Paper, 2));
		Make(RecipeType.MakeBook, 20f, Items(ItemType.Paper, 2, ItemType.Leather, 1), Items(ItemType.Book, 1));
		// Each colored book adds one shard to an EnchantedBook. Yellow takes Air and purple takes
		// Earth, the same pairing that ExtractAir and ExtractEarth use for the gems.
		Make(RecipeType.MakeEnchantedBook, 25f, Items(ItemType.Book, 1, ItemType.UtilityManaPower, 1), Items(ItemType.EnchantedBook, 1));
		Make(RecipeType.MakeEnchantedBookRed, 30f, Items(ItemType.EnchantedBook, 1, ItemType.FireShard, 1), Items(ItemType.EnchantedBookRed, 1));
		Make(RecipeType.MakeEnchantedBookYellow, 30f, Items(ItemType.EnchantedBook, 1, ItemType.AirShard, 1), Items(ItemType.EnchantedBookYellow, 1));
		Make(RecipeType.MakeEnchantedBookBlue, 30f, Items(ItemType.EnchantedBook, 1, ItemType.WaterShard, 1), Items(ItemType.EnchantedBookBlue, 1));
		Make(RecipeType.MakeEnchantedBookPurple, 30f, Items(ItemType.EnchantedBook, 1, ItemType.EarthShard, 1), Items(ItemType.EnchantedBookPurple, 1));
		Make(RecipeType.MakeWard, 25f, Items(ItemType.Paper, 1, ItemType.PurifiedMana, 1), Items(ItemType.Ward, 1));

		// Medicine
		Make(RecipeType.MakeBandage, 15f, Items(ItemType.Cloth, 1), Items(ItemType.Bandage, 2));
		Make(RecipeType.MakeMedicalWrap, 20f, Items(ItemType.Bandage, 1, ItemType.Herb, 1), Items(ItemType.MedicalWrap, 1));
		Make(RecipeType.MakePoultice, 15f, Items(ItemType.Herb, 2), Items(ItemType.Poultice, 1));
		Make(RecipeType.MakeOintment, 20f, Items(ItemType.Herb, 1, ItemType.Butter, 1), Items(ItemType.Ointment, 1));
		Make(RecipeType.MakeFishOil, 15f, Items(ItemType.Fish, 2), Items(ItemType.FishOil, 1));
		Make(RecipeType.MakeRemedy, 20f, Items(ItemType.Herb, 1, ItemType.Water, 1, ItemType.Sugar, 1), Items(ItemType.Remedy, 1));
		Make(RecipeType.MakePotion, 25f, Items(ItemType.Herb, 1, ItemType.Mana, 1, ItemType.Water, 1), Items(ItemType.HealthPotion, 1));
		Make(RecipeType.MakeAntidote, 25f, Items(ItemType.Herb, 2, ItemType.PurifiedMana, 1), Items(ItemType.Antidote, 1));
		Make(RecipeType.MakeElixer, 30f, Items(ItemType.HealthPotion, 1, ItemType.PurifiedWater, 1), Items(ItemType.Elixer, 1));

		// Jewelry
		Make(RecipeType.MakeFireRing, 30f, Items(ItemType.GoldIngot, 1, ItemType.GemRed, 1), Items(ItemType.FireRing, 1));
		Make(RecipeType.MakeWaterRing, 30f, Items(ItemType.GoldIngot, 1, ItemType.GemAqua, 1), Items(ItemType.WaterRing, 1));
		Make(RecipeType.MakeNecklace, 30f, Items(ItemType.GoldIngot, 1, ItemType.GemYellow, 1), Items(ItemType.Necklace, 1));
		Make(RecipeType.MakeCrown, 40f, Items(ItemType.GoldIngot, 3, ItemType.GemPurple, 1), Items(ItemType.Crown, 1));

		// Magic: extraction, diffusion, recharge
		Make(RecipeType.ExtractMana, 20f, Items(ItemType.Mana, 1), Items(ItemType.PurifiedMana, 1));
		// ExtractGemShards turns one of each gem into one of each shard. The single-gem
		// extractions below give 2 shards from one gem, twice as many per gem. The Crusher runs
		// the first, the Extractor the others.
		Make(RecipeType.ExtractGemShards, 30f, Items(ItemType.GemRed, 1, ItemType.GemYellow, 1, ItemType.GemAqua, 1, ItemType.GemPurple, 1),
			Items(ItemType.FireShard, 1, ItemType.AirShard, 1, ItemType.WaterShard, 1, ItemType.EarthShard, 1));
		Make(RecipeType.ExtractFire, 20f, Items(ItemType.GemRed, 1), Items(ItemType.FireShard, 2));
		Make(RecipeType.ExtractWater, 20f, Items(ItemType.GemAqua, 1), Items(ItemType.WaterShard, 2));
		Make(RecipeType.ExtractEarth, 20f, Items(ItemType.GemPurple, 1), Items(ItemType.EarthShard, 2));
		Make(RecipeType.ExtractAir, 20f, Items(ItemType.GemYellow, 1), Items(ItemType.AirShard, 2));
		// One PurifiedMana gives 4 pipe items in 5 seconds; the mana constants at the top give
		// what those charges are worth.
		Utility(RecipeType.DiffuseManaPipeItem, 5f, Items(ItemType.PurifiedMana, 1), Items(ItemType.UtilityManaPipeItem, 4));
		// Input and output are filters: any depleted element plus one unit of mana power yields a
		// charged element.
		Make(RecipeType.RechargeElement, 20f, Items(ItemType.FilterDepletedElement, 1, ItemType.UtilityManaPower, 1), Items(ItemType.FilterChargedElement, 1));

		// Power and water
		Utility(RecipeType.GenerateSteamPower, 10f, Items(ItemType.FilterFuel, 1, ItemType.Water, 1), Items(ItemType.UtilitySteamPower, 4));
		// GenerateSteamPower above turns one fuel and one Water into 4 steam power. This recipe
		// converts them one for one, so one fuel can drive 4 PumpWater crafts, 8 Water in all.
		Utility(RecipeType.SteamToRotationalPower, 10f, Items(ItemType.UtilitySteamPower, 1), Items(ItemType.UtilityRotationalPower, 1));
		Make(RecipeType.PumpWater, 10f, Items(ItemType.UtilityRotationalPower, 1), Items(ItemType.Water, 2)).externallyRequiredResources.AddItem(ItemType.UtilityNearbyWater, 1);
		Make(RecipeType.PumpWaterSteam, 10f, Items(ItemType.UtilitySteamPower, 1), Items(ItemType.Water, 2)).externallyRequiredResources.AddItem(ItemType.UtilityNearbyWater, 1);
		// The shrine recipes carry no nearby-water requirement; they spend elemental power
		// instead.
		Make(RecipeType.GenerateWater, 20f, Items(ItemType.UtilityElementalWaterPower, 1), Items(ItemType.Water, 2));
		Make(RecipeType.GenerateMagma, 20f, Items(ItemType.UtilityElementalFirePower, 1), Items(ItemType.Magma, 1));
		Utility(RecipeType.RegenerateResources, 30f, Items(ItemType.UtilityElementalEarthPower, 1), Items(ItemType.UtilityRegenerateResources, 1));

		// Logistics
		Utility(RecipeType.Teleport, 5f, Items(ItemType.UtilityManaPower, 1), Items(ItemType.UtilityTeleport, 1));
		Utility(RecipeType.MoveTrainCargo, 5f, Nothing, Items(ItemType.UtilityMoveTrainCargo, 1));
		// Incinerate and VoidItem hold the same data, any single item to UtilityDisappearedItem;
		// only the building that runs each differs.
		Utility(RecipeType.Incinerate, 5f, Items(ItemType.FilterAnything, 1), Items(ItemType.UtilityDisappearedItem, 1));
		Utility(RecipeType.VoidItem, 5f, Items(ItemType.FilterAnything, 1), Items(ItemType.UtilityDisappearedItem, 1));
		// Package and Unpackage mirror each other: Item.packageCapacity units matching
		// FilterPackable for one FilterPackage, and back again.
		Make(RecipeType.Package, 5f, Items(ItemType.FilterPackable, Item.packageCapacity), Items(ItemType.FilterPackage, 1));
		Make(RecipeType.Unpackage, 5f, Items(ItemType.FilterPackage, 1), Items(ItemType.FilterPackable, Item.packageCapacity));

		// Markets sell to the houses around them for coin, and buy goods with coin.
		Utility(RecipeType.SellGoods, 10f, Items(ItemType.FilterSellable, 1), Items(ItemType.UtilitySellToHouses, 1));
		// Every sell recipe takes one item of its market's filter and yields a UtilitySellToHouses
		// marker; SellGoods above uses the wider FilterSellable.
		Utility(RecipeType.SellFoodMarketGoods, 10f, Items(ItemType.FilterMarketFood, 1), Items(ItemType.UtilitySellToHouses, 1));
		Utility(RecipeType.SellGeneralStoreGoods, 10f, Items(ItemType.FilterMarketGeneralGoods, 1), Items(ItemType.UtilitySellToHouses, 1));
		Utility(RecipeType.SellMedicinalGoods, 10f, Items(ItemType.FilterMarketHospital, 1), Items(ItemType.UtilitySellToHouses, 1));
		Utility(RecipeType.SellSpecialtyGoods, 10f, Items(ItemType.FilterMarketSpecialtyGoods, 1), Items(ItemType.UtilitySellToHouses, 1));
		Utility(RecipeType.SellOmniTempleSpareItems, 10f, Items(ItemType.FilterTempleOfferings, 1), Items(ItemType.Gold, 20));
		// Buying costs rise with the market tier: 10, 20, 30 and 40 gold per craft for food,
		// general goods, medicine and specialty goods.
		Utility(RecipeType.BuyGoods, 10f, Items(ItemType.Gold, 10), Items(ItemType.UtilityBuyHouseGoods, 1));
		Utility(RecipeType.BuyFood, 10f, Items(ItemType.Gold, 10), Items(ItemType.UtilityBuyFoodOutput, 1));
		Utility(RecipeType.BuyGeneralGoods, 10f, Items(ItemType.Gold, 20), Items(ItemType.UtilityBuyGeneralGoodsOutput, 1));
		Utility(RecipeType.BuyMedicine, 10f, Items(ItemType.Gold, 30), Items(ItemType.UtilityBuyMedicineOutput, 1));
		Utility(RecipeType.BuySpecialtyGoods, 10f, Items(ItemType.Gold, 40), Items(ItemType.UtilityBuySpecialtyGoodsOutput, 1));
		Make(RecipeType.BuyFertilizer, 10f, Items(ItemType.Gold, 5), Items(ItemType.Fertilizer, 1));
		Make(RecipeType.BuyStoneSlabs, 10f, Items(ItemType.Gold, 5), Items(ItemType.StoneSlab, 1));
		Make(RecipeType.BuyGrain, 10f, Items(ItemType.Gold, 2), Items(ItemType.Grain, 1));

		// The omni temple: building it, filling its requests (inputs chosen at run time), collecting.
		Utility(RecipeType.ProgressOmniTempleBuild, 30f, Items(ItemType.Omnistone, 1), Items(ItemType.UtilityBuildProgress, 1));
		Utility(RecipeType.OmniTempleConsumeRequestedItems, 30f, Nothing, Items(ItemType.UtilityRandomOffering, 1));
		// The two trigger recipes take no time and no inputs, and are flagged isManuallyTriggered.
		Add(RecipeType.CompleteOmniTempleConstruction, RecipeCategory.Trigger, 0f, Nothing, Items(ItemType.UtilityCompleteOmniTempleConstruction, 1)).isManuallyTriggered = true;
		Add(RecipeType.CollectOmniTempleBonus, RecipeCategory.Trigger, 0f, Nothing, Items(ItemType.Star, 1)).isManuallyTriggered = true;

		// Research and upgrade recipes are added last. LoadBuildings reads researchRecipes and
		// LoadUpgradeLevels reads the upgrade recipes from defaultRecipeDefs, so these calls have
		// to run before either loader.
		LoadResearchRecipes();
		LoadUpgradeRecipes();
	}

	/// <summary>
	/// The knowledge item a research recipe gives: Research&lt;X&gt; and ResearchInfinite&lt;X&gt;
	/// give Knowledge&lt;X&gt;, except where the names differ.
	/// </summary>
	static ItemType KnowledgeForResearch(RecipeType research)
	{
		// The switch covers the research whose knowledge item does not follow the naming rule; all
		// three convert recipes give KnowledgeCommon.
		switch (research)
		{
		case RecipeType.ResearchStone: return ItemType.KnowledgeStonework;
		case RecipeType.ResearchWoodworking: return ItemType.KnowledgeWoodwork;
		case RecipeType.ResearchMetal: return ItemType.KnowledgeMetalwork;
		case RecipeType.ResearchFluidPipe: return ItemType.KnowledgeFluidPipes;
		case RecipeType.ResearchConvertPaper:
		case RecipeType.ResearchConvertBread:
		case RecipeType.ResearchConvertBooks: return ItemType.KnowledgeCommon;
		case RecipeType.ResearchInfiniteOmnistoneBonusSpeed: return ItemType.KnowledgeOmniUpgradePower;
		}
		string name = research.ToString();
		// The longer prefix is tested first so a ResearchInfinite… name is not left with Infinite
		// in front. For example ResearchMana becomes Mana, then the name KnowledgeMana, which is
		// parsed; if ItemType has no member of that name the result is None.
		name = name.StartsWith("ResearchInfinite") ? name.Substring("ResearchInfinite".Length) : name.Substring("Research".Length);
		ItemType knowledge;
		return TryParse("Knowledge" + name, out knowledge) ? knowledge : ItemType.None;
	}

	/// <summary>
	/// Each research recipe turns a unit of school knowledge (paper or books) into one step of its
	/// topic; the convert recipes take their named item instead. Infinite research also takes an
	/// omnistone, whose count grows with the level (Research.CostForLeveledResearch).
	/// </summary>
	void LoadResearchRecipes()
	{
		researchRecipes = new List<RecipeType>();
		foreach (RecipeType t in Enum.GetValues(typeof(RecipeType)))
		{
			// Any RecipeType whose name starts with Research counts as research, so this name test
			// decides the research set. Enum.GetValues returns members in ascending value order,
			// which becomes the order of researchRecipes.
			if (!t.ToString().StartsWith("Research"))
			{
				continue;
			}
			ItemType knowledge = KnowledgeForResearch(t);
			ItemList inputs;
			switch (t)
			{
			case RecipeType.ResearchConvertPaper:
				inputs = Items(ItemType.Paper, 1);
				break;
			case RecipeType.ResearchConvertBread:
				inputs = Items(ItemType.Bread, 1);
				break;
			case RecipeType.ResearchConvertBooks:
				inputs = Items(ItemType.Book, 1);
				break;
			default:
				// Item.IsInfiniteResearch is asked about the knowledge item, not the recipe;
				// infinite topics take an Omnistone on top of the paper or book.
				inputs = Item.IsInfiniteResearch(knowledge)
					? Items(ItemType.FilterSchoolKnowledge, 1, ItemType.Omnistone, 1)
					: Items(ItemType.FilterSchoolKnowledge, 1);
				break;
			}
			// Every research takes 10 seconds. A research whose knowledge came out None gets an
			// empty output list, because Items drops None.
			Add(t, RecipeCategory.Research, 10f, inputs, Items(knowledge, 1));
			researchRecipes.Add(t);
		}
	}

	/// <summary>
	/// Upgrades give their upgrade item; their inputs are the first level's cost (the levels are
	/// in defaultUpgradeLevels).
	/// </summary>
	void LoadUpgradeRecipes()
	{
		// Upgrade recipes take no time and start with no inputs. All five market upgrades produce
		// the same MarketUpgrade item.
		Add(RecipeType.UpgradeBase, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.BaseUpgrade, 1));
		Add(RecipeType.UpgradeHouse, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.HouseUpgrade, 1));
		Add(RecipeType.UpgradePasture, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.PastureUpgrade, 1));
		Add(RecipeType.UpgradeMine, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.MineUpgrade, 1));
		Add(RecipeType.UpgradeBarn, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.BarnUpgrade, 1));
		Add(RecipeType.UpgradeFoodMarket, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.MarketUpgrade, 1));
		Add(RecipeType.UpgradeGeneralStore, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.MarketUpgrade, 1));
		Add(RecipeType.UpgradeHospital, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.MarketUpgrade, 1));
		Add(RecipeType.UpgradeSpecialtyGoods, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.MarketUpgrade, 1));
		Add(RecipeType.UpgradeFancyFoodMarket, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.MarketUpgrade, 1));
		Add(RecipeType.UpgradeAddFireBooster, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.UpgradeAddFireBooster, 1));
		Add(RecipeType.UpgradeAddWaterBooster, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.UpgradeAddWaterBooster, 1));
		Add(RecipeType.UpgradeAddEarthBooster, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.UpgradeAddEarthBooster, 1));
		Add(RecipeType.UpgradeAddAirBooster, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.UpgradeAddAirBooster, 1));
		Add(RecipeType.UpgradeAddSteamBooster, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.UpgradeAddSteamBooster, 1));
		Add(RecipeType.UpgradeOmnistoneBonus, RecipeCategory.Upgrade, 0f, Nothing, Items(ItemType.UpgradeOmnistoneBonus, 1));
	}

	#endregion

	#region Buildings

	/// <summary>Default building costs, read through DefaultCostForBuilding.</summary>
	Dictionary<BuildingType, ItemList> buildingCosts;

	/// <summary>
	/// Registers the def, its cost and its recipe list together, so every BuildingType in
	/// defaultBuildingDefs also has an entry in buildingCosts and defaultBuildingRecipes. Both are
	/// stored in new collections, so later edits to them leave the caller's arguments as they were.
	/// </summary>
	BuildingDef NewBuilding(BuildingType t, int workers, ItemList cost, params RecipeType[] recipes)
	{
		BuildingDef def = new BuildingDef(t);
		def.maxWorkerCount = workers;
		// Every building starts at 25 per worker and a happiness multiplier of 1; nothing in
		// LoadBuildings changes either.
		def.bonusPerWorker = 25;
		def.happinessBonusMultiplier = 1f;
		// Auto-management is allowed only when recipes were passed here. Recipes appended to the
		// list later, as for Base, Barn, the schools and the shrines, leave this flag as it was
		// set.
		def.allowAutoManageRecipes = recipes.Length > 0;
		// Agents reach the building through the front face of its origin block.
		def.accessPointTemplates = new AccessPointTemplate[] { new AccessPointTemplate(AccessType.InOut, GridData.dirN, 0, 0) };
		// Runs before callers set maxCount, naturalResourceRadius, isStorage and the other fields
		// on the returned def; nothing in LoadBuildings calls it again after them.
		def.CalculateMetadata();
		defaultBuildingDefs[t] = def;
		buildingCosts[t] = new ItemList();
		buildingCosts[t].AddList(cost);
		defaultBuildingRecipes[t] = new List<RecipeType>(recipes);
		return def;
	}

	/// <summary>
	/// Storage buildings have no workers and no recipes, share one inventory, take an item filter
	/// and draw their inventory as a grid; the Base turns the filter back off.
	/// </summary>
	BuildingDef NewStorage(BuildingType t, ItemList cost)
	{
		BuildingDef def = NewBuilding(t, 0, cost);
		def.isStorage = true;
		def.usesSharedInventory = true;
		def.hasItemFilter = true;
		def.drawInventoryAsGrid = true;
		return def;
	}

	/// <summary>
	/// Markets get two workers and the goods filter they hand out, which
	/// IsCategorySuppliedByMarketType reads.
	/// </summary>
	BuildingDef NewMarket(BuildingType t, ItemType goods, ItemList cost, params RecipeType[] recipes)
	{
		BuildingDef def = NewBuilding(t, 2, cost, recipes);
		def.isMarket = true;
		def.distributedGoodsFilter = goods;
		return def;
	}

	/// <summary>
	/// Returns its own params array unchanged; Levels(1) is a one-entry array holding 1.
	/// </summary>
	static int[] Levels(params int[] values)
	{
		return values;
	}

	/// <summary>
	/// One definition, cost and recipe list for every BuildingType except None.
	/// </summary>
	void LoadBuildings()
	{
		defaultBuildingDefs = new Dictionary<BuildingType, BuildingDef>(new BuildingEqualityComparer());
		defaultBuildingRecipes = new Dictionary<BuildingType, List<RecipeType>>(new BuildingEqualityComparer());
		buildingCosts = new Dictionary<BuildingType, ItemList>(new BuildingEqualityComparer());

		// Living and storage
		BuildingDef lodge = NewBuilding(BuildingType.Lodge, 0, Items(ItemType.Wood, 10, ItemType.Plank, 5), RecipeType.UpgradeHouse);
		// Ten entries rising by 2, the same step as HouseMaxResearchBonus; populationProvided has
		// five entries rising by 2 from 4.
		lodge.maxCount = Levels(2, 4, 6, 8, 10, 12, 14, 16, 18, 20);
		lodge.populationProvided = Levels(4, 6, 8, 10, 12);
		BuildingDef baseDef = NewStorage(BuildingType.Base, Nothing);
		baseDef.hasItemFilter = false;
		// The same one-entry table, Levels(1), is given to the temples, shrines and omni temple
		// below.
		baseDef.maxCount = Levels(1);
		defaultBuildingRecipes[BuildingType.Base].Add(RecipeType.UpgradeBase);
		NewStorage(BuildingType.Barn, Items(ItemType.Plank, 10));
		defaultBuildingRecipes[BuildingType.Barn].Add(RecipeType.UpgradeBarn);
		// The Crate is the only building with isAdjacentTransferAllowed set.
		NewStorage(BuildingType.Crate, Items(ItemType.Plank, 4)).isAdjacentTransferAllowed = true;
		NewStorage(BuildingType.Stockpile, Items(ItemType.Wood, 5));
		NewStorage(BuildingType.Silo, Items(ItemType.IronPlate, 10, ItemType.Plank, 10));

		// Gathering
		BuildingDef farm = NewBuilding(BuildingType.Farm, 2, Items(ItemType.Wood, 10, ItemType.Plank, 5),
			RecipeType.FarmGrain, RecipeType.FarmHerbs, RecipeType.FarmSugar, RecipeType.FarmApples, RecipeType.FarmBerries,
			RecipeType.FarmCarrots, RecipeType.FarmPotatoes, RecipeType.FarmPears, RecipeType.FarmTomatoes, RecipeType.FarmCotton,
			RecipeType.ProduceFarmOutput, RecipeType.PlantGrain, RecipeType.GrowGrain, RecipeType.ApplyWater, RecipeType.ApplyFertilizer);
		// The farm and forester use a literal radius of 3; the mine, fishery, water pump and earth
		// shrine take the LinkResourceRange constants.
		farm.naturalResourceRadius = 3;
		// The farm is the only building set to absorb water; the fishery, well and water pump are
		// set to link to water instead.
		farm.canAbsorbWater = true;
		NewBuilding(BuildingType.Forester, 2, Items(ItemType.Wood, 10), RecipeType.ProduceWood, RecipeType.ProduceForesterOutput,
			RecipeType.GrowTreeSeeds).naturalResourceRadius = 3;
		BuildingDef mine = NewBuilding(BuildingType.Mine, 2, Items(ItemType.Plank, 10, ItemType.Stone, 10),
			RecipeType.MineStone, RecipeType.MineCoal, RecipeType.MineMana, RecipeType.MineIronOre, RecipeType.MineGoldOre,
			RecipeType.MineGemRed, RecipeType.MineGemYellow, RecipeType.MineGemAqua, RecipeType.MineGemPurple,
			RecipeType.ProduceMineOutput, RecipeType.ApplyPickaxe, RecipeType.UpgradeMine);
		mine.naturalResourceRadius = LinkResourceRangeMine;
		BuildingDef fishery = NewBuilding(BuildingType.Fishery, 2, Items(ItemType.Plank, 10), RecipeType.HarvestFish);
		fishery.naturalResourceRadius = LinkResourceRangeFishery;
		fishery.canLinkToWater = true;
		NewBuilding(BuildingType.Pasture, 2, Items(ItemType.Wood, 10, ItemType.Plank, 5),
			RecipeType.FarmWool, RecipeType.FarmLeather, RecipeType.FarmFertilizer, RecipeType.FarmEgg, RecipeType.FarmChicken,
			RecipeType.MakeRawBeef, RecipeType.MakeMilk, RecipeType.UpgradePasture);
		NewBuilding(BuildingType.Well, 1, Items(ItemType.Stone, 10), RecipeType.DrawWater).canLinkToWater = true;
		BuildingDef pump = NewBuilding(BuildingType.WaterPump, 1, Items(ItemType.IronPlate, 10, ItemType.Gear, 4),
			RecipeType.PumpWater, RecipeType.PumpWaterSteam);
		pump.naturalResourceRadius = LinkResourceRangeWaterPump;
		pump.canLinkToWater = true;
		NewBuilding(BuildingType.ManaGrower, 2, Items(ItemType.StoneSlab, 10, ItemType.Mana, 5), RecipeType.GrowManaSeeds);

		// Production
		NewBuilding(BuildingType.LumberMill, 2, Items(ItemType.Wood, 10, ItemType.Stone, 5), RecipeType.SawPlank, RecipeType.MakeWoodWheel,
			RecipeType.MakeReinforcedPlank);
		NewBuilding(BuildingType.StoneMason, 2, Items(ItemType.Wood, 10, ItemType.Stone, 10), RecipeType.CutStone,
			RecipeType.MakePolishedStone);
		NewBuilding(BuildingType.GrainMill, 2, Items(ItemType.Plank, 10, ItemType.Stone, 10), RecipeType.GrindFlour,
			RecipeType.GrindAnimalFeed);
		NewBuilding(BuildingType.Bakery, 2, Items(ItemType.Plank, 10, ItemType.StoneSlab, 10),
			RecipeType.BakeBread, RecipeType.BakePotatoBread, RecipeType.MakeJam, RecipeType.MakeFruitJuice, RecipeType.MakeButter,
			RecipeType.MakeCheese, RecipeType.MakeCake, RecipeType.MakeBerryCake, RecipeType.MakeApplePie, RecipeType.MakeSandwich,
			RecipeType.MakeCookedBeef, RecipeType.MakeCookedChicken, RecipeType.MakeCookedFish, RecipeType.MakeMeatStew,
			RecipeType.MakeFishStew, RecipeType.MakeVeggieStew, RecipeType.MakeProteinShake);
		NewBuilding(BuildingType.Forge, 2, Items(ItemType.Stone, 20, ItemType.Plank, 5),
			RecipeType.SmeltIronPlate, RecipeType.SmeltGoldIngot, RecipeType.SmeltIronWheel, RecipeType.SmeltGear,
			RecipeType.MakeNails, RecipeType.MakeWoodAxe, RecipeType.MakePickaxe);
		NewBuilding(BuildingType.Workshop, 2, Items(ItemType.Plank, 10),
			RecipeType.MakeConveyorBelt, RecipeType.MakeConveyorBeltCloth, RecipeType.MakeRailTile, RecipeType.MakeSteamPipe,
			RecipeType.MakeWaterPipe, RecipeType.MakeCloth, RecipeType.MakeCottonCloth, RecipeType.MakeOutfit, RecipeType.MakeShoe,
			RecipeType.MakeWarmCoat, RecipeType.MakeCloak, RecipeType.MakePaper, RecipeType.MakeBook, RecipeType.MakeBandage,
			RecipeType.MakeMedicalWrap, RecipeType.MakePoultice, RecipeType.MakeOintment, RecipeType.MakeRemedy, RecipeType.MakeFishOil);
		NewBuilding(BuildingType.MachineShop, 2, Items(ItemType.IronPlate, 10, ItemType.Gear, 5),
			RecipeType.MakeRailTilePowered, RecipeType.MakeManaPipe, RecipeType.MakeOmniPipe);
		NewBuilding(BuildingType.Garage, 2, Items(ItemType.Plank, 10, ItemType.IronPlate, 10), RecipeType.CreateHarvester);
		NewBuilding(BuildingType.RailStation, 2, Items(ItemType.IronPlate, 10, ItemType.Plank, 10), RecipeType.CreateRailCart);
		NewBuilding(BuildingType.Construction, 0, Items(ItemType.Plank, 10));
		NewBuilding(BuildingType.Packager, 1, Items(ItemType.Plank, 10, ItemType.Gear, 4), RecipeType.Package, RecipeType.Unpackage);
		NewBuilding(BuildingType.TradingPost, 1, Items(ItemType.Plank, 10, ItemType.Gold, 50),
			RecipeType.SellGoods, RecipeType.BuyGoods, RecipeType.BuyFertilizer, RecipeType.BuyStoneSlabs, RecipeType.BuyGrain);
		BuildingDef school = NewBuilding(BuildingType.School, 2, Items(ItemType.Plank, 10, ItemType.StoneSlab, 5));
		// Both schools take FilterSchoolKnowledge as their fixed input and get their recipes only
		// from the loop below.
		school.fixedInputItems = new List<ItemType> { ItemType.FilterSchoolKnowledge };
		BuildingDef magicSchool = NewBuilding(BuildingType.MagicSchool, 2, Items(ItemType.StoneSlab, 10, ItemType.Book, 5));
		magicSchool.fixedInputItems = new List<ItemType> { ItemType.FilterSchoolKnowledge };
		// Needs researchRecipes, which LoadRecipes fills. Each research goes to exactly one of the
		// two schools, as IsMagicResearch decides.
		foreach (RecipeType research in researchRecipes)
		{
			defaultBuildingRecipes[IsMagicResearch(research) ? BuildingType.MagicSchool : BuildingType.School].Add(research);
		}

		// Power
		NewBuilding(BuildingType.SteamPowerPlant, 1, Items(ItemType.IronPlate, 10, ItemType.StoneSlab, 10), RecipeType.GenerateSteamPower);
		NewBuilding(BuildingType.PowerGear, 0, Items(ItemType.Plank, 5, ItemType.Gear, 4), RecipeType.SteamToRotationalPower);
		NewBuilding(BuildingType.Recharger, 1, Items(ItemType.StoneSlab, 10, ItemType.PurifiedMana, 2), RecipeType.RechargeElement);

		// Magic
		NewBuilding(BuildingType.Extractor, 2, Items(ItemType.StoneSlab, 10, ItemType.PurifiedMana, 2),
			RecipeType.ExtractMana, RecipeType.ExtractFire, RecipeType.ExtractWater, RecipeType.ExtractEarth, RecipeType.ExtractAir);
		NewBuilding(BuildingType.Crusher, 2, Items(ItemType.StoneSlab, 10, ItemType.IronPlate, 5), RecipeType.ExtractGemShards);
		NewBuilding(BuildingType.Infuser, 2, Items(ItemType.StoneSlab, 10, ItemType.Mana, 5),
			RecipeType.MakeEnchantedIron, RecipeType.MakeEnchantedBook, RecipeType.MakeEnchantedBookRed,
			RecipeType.MakeEnchantedBookYellow, RecipeType.MakeEnchantedBookBlue, RecipeType.MakeEnchantedBookPurple);
		NewBuilding(BuildingType.Diffuser, 1, Items(ItemType.StoneSlab, 10, ItemType.Mana, 5), RecipeType.DiffuseManaPipeItem);
		NewBuilding(BuildingType.EnchantedForge, 2, Items(ItemType.StoneSlab, 10, ItemType.IronPlate, 10, ItemType.Mana, 5),
			RecipeType.SmeltPurifiedMana, RecipeType.SmeltPurifiedFire, RecipeType.SmeltPurifiedWater, RecipeType.SmeltPurifiedEarth,
			RecipeType.SmeltPurifiedAir, RecipeType.MakeRailTileMagic, RecipeType.MakeConveyorBeltMagic, RecipeType.MakeMagicCloak,
			RecipeType.MakeMagicRobe, RecipeType.MakeFireRing, RecipeType.MakeWaterRing, RecipeType.MakeNecklace, RecipeType.MakeCrown);
		NewBuilding(BuildingType.Enchanter, 2, Items(ItemType.StoneSlab, 10, ItemType.PurifiedMana, 2),
			RecipeType.MakeWard, RecipeType.MakePotion, RecipeType.MakeAntidote, RecipeType.MakeElixer);
		NewBuilding(BuildingType.Teleporter, 0, Items(ItemType.StoneSlab, 20, ItemType.PurifiedMana, 5), RecipeType.Teleport,
			RecipeType.MakeOmniStone);
		NewBuilding(BuildingType.ZipLine, 0, Items(ItemType.Plank, 5, ItemType.Cloth, 2));
		NewBuilding(BuildingType.Incinerator, 0, Items(ItemType.Stone, 10), RecipeType.Incinerate);
		NewBuilding(BuildingType.Void, 0, Items(ItemType.StoneSlab, 10, ItemType.PurifiedMana, 5), RecipeType.VoidItem);

		// Temples and shrines: one of each.
		BuildingType[] temples = { BuildingType.FireTemple, BuildingType.WaterTemple, BuildingType.EarthTemple, BuildingType.AirTemple };
		BuildingType[] shrines = { BuildingType.FireShrine, BuildingType.WaterShrine, BuildingType.EarthShrine, BuildingType.AirShrine };
		ItemType[] elements = { ItemType.PurifiedFire, ItemType.PurifiedWater, ItemType.PurifiedEarth, ItemType.PurifiedAir };
		ItemType[] shards = { ItemType.FireShard, ItemType.WaterShard, ItemType.EarthShard, ItemType.AirShard };
		// The four arrays are indexed together, so element i of each has to name the same element,
		// in the order fire, water, earth, air.
		for (int i = 0; i < 4; i++)
		{
			NewBuilding(temples[i], 0, Items(ItemType.StoneSlab, 30, elements[i], 5)).maxCount = Levels(1);
			NewBuilding(shrines[i], 0, Items(ItemType.StoneSlab, 10, shards[i], 5)).maxCount = Levels(1);
		}
		// The fire, water and earth shrines each get one recipe here.
		defaultBuildingRecipes[BuildingType.FireShrine].Add(RecipeType.GenerateMagma);
		defaultBuildingRecipes[BuildingType.WaterShrine].Add(RecipeType.GenerateWater);
		defaultBuildingRecipes[BuildingType.EarthShrine].Add(RecipeType.RegenerateResources);
		defaultBuildingDefs[BuildingType.EarthShrine].naturalResourceRadius = LinkResourceRangeEarthShrine;
		NewBuilding(BuildingType.OmniTemple, 0, Items(ItemType.StoneSlab, 50, ItemType.Omnistone, 10),
			RecipeType.ProgressOmniTempleBuild, RecipeType.OmniTempleConsumeRequestedItems, RecipeType.CompleteOmniTempleConstruction,
			RecipeType.CollectOmniTempleBonus, RecipeType.SellOmniTempleSpareItems).maxCount = Levels(1);

		// Markets
		NewMarket(BuildingType.Market, ItemType.FilterMarketFood, Items(ItemType.Plank, 10, ItemType.Stone, 5),
			RecipeType.SellFoodMarketGoods, RecipeType.BuyFood, RecipeType.UpgradeFoodMarket);
		NewMarket(BuildingType.GeneralGoods, ItemType.FilterMarketGeneralGoods, Items(ItemType.Plank, 20, ItemType.StoneSlab, 10),
			RecipeType.SellGeneralStoreGoods, RecipeType.BuyGeneralGoods, RecipeType.UpgradeGeneralStore);
		NewMarket(BuildingType.Hospital, ItemType.FilterMarketHospital, Items(ItemType.Plank, 20, ItemType.StoneSlab, 20),
			RecipeType.SellMedicinalGoods, RecipeType.BuyMedicine, RecipeType.UpgradeHospital);
		NewMarket(BuildingType.SpecialtyGoods, ItemType.FilterMarketSpecialtyGoods, Items(ItemType.StoneSlab, 20, ItemType.GoldIngot, 5),
			RecipeType.SellSpecialtyGoods, RecipeType.BuySpecialtyGoods, RecipeType.UpgradeSpecialtyGoods);
		// FancyFoods hands out only the gourmet category and reuses SellSpecialtyGoods, and its
		// default recipes include no buy recipe.
		NewMarket(BuildingType.FancyFoods, ItemType.FilterCategorySpecialtyGourmet, Items(ItemType.Plank, 20, ItemType.StoneSlab, 20),
			RecipeType.SellSpecialtyGoods, RecipeType.UpgradeFancyFoodMarket);
	}

	/// <summary>Research of magic topics is done at the magic school, the rest at the school.</summary>
	static bool IsMagicResearch(RecipeType research)
	{
		// && binds tighter than ||, so a research is magic when its value lies between
		// ResearchMana and ResearchElementalismAdvanced inclusive, or when its name contains any
		// of the listed words. The range follows enum order: a new member placed between those two
		// counts as magic whatever its name.
		string name = research.ToString();
		return research >= RecipeType.ResearchMana && research <= RecipeType.ResearchElementalismAdvanced
			|| name.Contains("Temple") || name.Contains("Omni") || name.Contains("Mana") || name.Contains("Magic")
			|| name.Contains("Elemental") || name.Contains("Shrine") || name.Contains("Recharger");
	}

	/// <summary>
	/// The cost of every level of each upgrade; an upgrade recipe's own inputs are its first
	/// level.
	/// </summary>
	void LoadUpgradeLevels()
	{
		defaultUpgradeLevels = new Dictionary<RecipeType, List<ItemList>>();
		List<ItemList> baseLevels = new List<ItemList>();
		// Ten gold prices for base levels 1 to 10, matching the ten upgrade levels after level 0
		// in numSlotsPerBaseLevel and slotCapacityPerBaseLevel.
		foreach (int gold in new int[] { 50, 100, 200, 400, 700, 1000, 1500, 2000, 3000, 5000 })
		{
			baseLevels.Add(Items(ItemType.Gold, gold));
		}
		defaultUpgradeLevels[RecipeType.UpgradeBase] = baseLevels;
		defaultUpgradeLevels[RecipeType.UpgradeHouse] = new List<ItemList> {
			Items(ItemType.Plank, 10), Items(ItemType.StoneSlab, 10), Items(ItemType.IronPlate, 10), Items(ItemType.GoldIngot, 5) };
		defaultUpgradeLevels[RecipeType.UpgradePasture] = new List<ItemList> { Items(ItemType.Plank, 20), Items(ItemType.StoneSlab, 20) };
		defaultUpgradeLevels[RecipeType.UpgradeMine] = new List<ItemList> { Items(ItemType.Plank, 20), Items(ItemType.IronPlate, 10) };
		defaultUpgradeLevels[RecipeType.UpgradeBarn] = new List<ItemList> { Items(ItemType.Plank, 20), Items(ItemType.IronPlate, 10) };
		// All five markets share the same two levels: 200 gold, then 500.
		foreach (RecipeType market in new RecipeType[] { RecipeType.UpgradeFoodMarket, RecipeType.UpgradeGeneralStore,
			RecipeType.UpgradeHospital, RecipeType.UpgradeSpecialtyGoods, RecipeType.UpgradeFancyFoodMarket })
		{
			defaultUpgradeLevels[market] = new List<ItemList> { Items(ItemType.Gold, 200), Items(ItemType.Gold, 500) };
		}
		// Each booster has a single level.
		defaultUpgradeLevels[RecipeType.UpgradeAddFireBooster] = new List<ItemList> { Items(ItemType.FireShard, 5) };
		defaultUpgradeLevels[RecipeType.UpgradeAddWaterBooster] = new List<ItemList> { Items(ItemType.WaterShard, 5) };
		defaultUpgradeLevels[RecipeType.UpgradeAddEarthBooster] = new List<ItemList> { Items(ItemType.EarthShard, 5) };
		defaultUpgradeLevels[RecipeType.UpgradeAddAirBooster] = new List<ItemList> { Items(ItemType.AirShard, 5) };
		defaultUpgradeLevels[RecipeType.UpgradeAddSteamBooster] = new List<ItemList> { Items(ItemType.IronPlate, 10, ItemType.Gear, 5) };
		// The omnistone bonus levels cost 1 to 5 omnistones, 15 over all five levels.
		defaultUpgradeLevels[RecipeType.UpgradeOmnistoneBonus] = new List<ItemList> {
			Items(ItemType.Omnistone, 1), Items(ItemType.Omnistone, 2), Items(ItemType.Omnistone, 3), Items(ItemType.Omnistone, 4),
			Items(ItemType.Omnistone, 5) };

		// Every key has to exist in defaultRecipeDefs already, or the indexer throws. The loop
		// only changes recipe objects, not the dictionary it walks. FinalizeMetadata runs again
		// because the inputs changed. UpgradeBase, for example, ends with 50 Gold as its inputs.
		foreach (KeyValuePair<RecipeType, List<ItemList>> upgrade in defaultUpgradeLevels)
		{
			Recipe recipe = defaultRecipeDefs[upgrade.Key];
			recipe.inputs.Clear();
			recipe.inputs.AddList(upgrade.Value[0]);
			recipe.FinalizeMetadata();
		}
	}

	#endregion

	#region Houses and markets

	/// <summary>The house level each satisfaction category needs.</summary>
	static int HouseLevelForCategory(ItemType category)
	{
		// The default 5 covers every category not listed, among the defaults MedicineEthers,
		// SpecialtyMagic and SpecialtyJewelry, and any other value. Jewelry thus needs level 5 and
		// pays 25 gold per unit in LoadHouseSellData.
		switch (category)
		{
		case ItemType.FilterCategoryFoodGrain:
		case ItemType.FilterCategoryFoodFruit:
			return 1;
		case ItemType.FilterCategoryFoodVeggies:
		case ItemType.FilterCategoryGeneralHardware:
		case ItemType.FilterCategoryGeneralClothing:
			return 2;
		case ItemType.FilterCategoryFoodMeat:
		case ItemType.FilterCategoryFoodDairy:
		case ItemType.FilterCategoryGeneralTools:
		case ItemType.FilterCategoryMedicineWearable:
		case ItemType.FilterCategoryMedicineConsumable:
			return 3;
		case ItemType.FilterCategoryGeneralGadgets:
		case ItemType.FilterCategoryMedicineSalve:
		case ItemType.FilterCategoryMedicineMagic:
		case ItemType.FilterCategorySpecialtyGadgets:
		case ItemType.FilterCategorySpecialtyGourmet:
			return 4;
		default:
			return 5;
		}
	}

	/// <summary>
	/// Every item of a market category sells to houses under its market group, fills its
	/// category, and pays 5 gold per house level the category needs. A unit is used up in 20
	/// seconds and keeps the house happy for 40 more.
	/// </summary>
	void LoadHouseSellData()
	{
		houseSellData = new Dictionary<ItemType, HouseSellData>(new ItemEqualityComparer());
		// Walks market group, then category, then item; each write replaces houseSellData[item],
		// so an item listed under two categories keeps the data of the last one walked.
		foreach (ItemType market in defaultFilterContents[ItemType.FilterMarketCategories])
		{
			foreach (ItemType category in defaultFilterContents[market])
			{
				int level = HouseLevelForCategory(category);
				foreach (ItemType item in defaultFilterContents[category])
				{
					HouseSellData data = new HouseSellData(item);
					data.SetSellCategory(market);
					data.satisfactionCategory = category;
					data.coinType = ItemType.Gold;
					// A Bread (FoodGrain, level 1) pays 5 gold; a Sandwich (SpecialtyGourmet,
					// level 4) pays 20.
					data.goldValue = 5 * level;
					data.minHouseLevel = level;
					data.consumptionDuration = 20f;
					data.happinessDuration = 40f;
					houseSellData[item] = data;
				}
			}
		}
	}

	/// <summary>
	/// One SatisfactionCategory per category of each market group, in FilterMarketCategories order,
	/// 18 in the defaults. Each gets its market, its house level and a new array of the category's
	/// items.
	/// </summary>
	void LoadSatisfactionCategories()
	{
		defaultSatisfactionCategories = new List<SatisfactionCategory>();
		foreach (ItemType market in defaultFilterContents[ItemType.FilterMarketCategories])
		{
			foreach (ItemType category in defaultFilterContents[market])
			{
				defaultSatisfactionCategories.Add(new SatisfactionCategory(category, market, HouseLevelForCategory(category),
					defaultFilterContents[category].ToArray()));
			}
		}
	}

	#endregion

	#region Build menu

	/// <summary>
	/// Appends without checking for duplicates. The list has to exist already, which
	/// LoadDisplayCategories ensures by seeding every BuildCategoryType first.
	/// </summary>
	void Show(BuildCategoryType category, EntityId id)
	{
		defaultDisplayCategories[category].Add(id);
	}

	void Show(BuildCategoryType category, params BuildingType[] buildings)
	{
		foreach (BuildingType b in buildings)
		{
			Show(category, new EntityId((int)b, EntityType.Building));
		}
	}

	/// <summary>
	/// Structures by kind, buildings by what they do (those without recipes under Building), and
	/// the tools, workers, farming actions, recipes and items each under their own category.
	/// </summary>
	void LoadDisplayCategories()
	{
		defaultDisplayCategories = new Dictionary<BuildCategoryType, List<EntityId>>();
		foreach (BuildCategoryType c in Enum.GetValues(typeof(BuildCategoryType)))
		{
			defaultDisplayCategories[c] = new List<EntityId>();
		}

		// Each structure gets one category, from the first test that matches, so the order of the
		// tests matters: ManaCollector is a planter but the Mana test claims it first, and
		// DriveShaft uses the block cursor but the Power test claims it first. A block-cursor
		// structure with a fill state and none of the four named layers ends in BlockStructural;
		// one with no fill state ends in BlockComputational.
		foreach (KeyValuePair<StructureType, ScriptableStructureDef> kvp in defaultStructureDefs)
		{
			StructureType t = kvp.Key;
			ScriptableStructureDef def = kvp.Value;
			BuildCategoryType category;
			if (def.overlayLayer == StructureOverlayLayer.Mana || def.overlayLayer == StructureOverlayLayer.Omni
				|| t == StructureType.ManaCollector)
			{
				category = BuildCategoryType.Mana;
			}
			else if (def.overlayLayer == StructureOverlayLayer.Steam || def.overlayLayer == StructureOverlayLayer.Water
				|| t == StructureType.WaterWheel || t == StructureType.DriveShaft || t == StructureType.SpringStone
				|| t == StructureType.DrainStone)
			{
				category = BuildCategoryType.Power;
			}
			else if (def.requiresTerrainBase)
			{
				category = BuildCategoryType.Farming;
			}
			else if (def.category == StructureCategory.Path)
			{
				category = BuildCategoryType.Path;
			}
			else if (def.category == StructureCategory.Overlay)
			{
				category = BuildCategoryType.BlockLogistic;
			}
			else if (def.usesBlockCursor && def.fillState != GroundFillState.None)
			{
				category = BuildCategoryType.BlockStructural;
			}
			else if (def.usesBlockCursor)
			{
				category = BuildCategoryType.BlockComputational;
			}
			else
			{
				category = BuildCategoryType.Decor;
			}
			Show(category, new EntityId((int)t, EntityType.Structure));
		}

		// The buildings under Resources, Power and Mana are listed here by name. The loop below
		// sends every other registered building to Building, so a new building lands there unless
		// added to one of these lists.
		Show(BuildCategoryType.Resources, BuildingType.Farm, BuildingType.Forester, BuildingType.Mine, BuildingType.Fishery,
			BuildingType.Pasture, BuildingType.Well, BuildingType.WaterPump, BuildingType.ManaGrower);
		// The natural resources themselves, placed with the resource tool in the world editor.
		foreach (NaturalResource r in Enum.GetValues(typeof(NaturalResource)))
		{
			if (r != NaturalResource.None)
			{
				Show(BuildCategoryType.Resources, EntityId.FromNaturalResource(r));
			}
		}
		Show(BuildCategoryType.Power, BuildingType.SteamPowerPlant, BuildingType.PowerGear, BuildingType.Recharger);
		Show(BuildCategoryType.Mana, BuildingType.Extractor, BuildingType.Crusher, BuildingType.Infuser, BuildingType.Diffuser,
			BuildingType.EnchantedForge, BuildingType.Enchanter, BuildingType.Teleporter, BuildingType.Void,
			BuildingType.FireTemple, BuildingType.WaterTemple, BuildingType.EarthTemple, BuildingType.AirTemple,
			BuildingType.FireShrine, BuildingType.WaterShrine, BuildingType.EarthShrine, BuildingType.AirShrine,
			BuildingType.OmniTemple);
		// Has to run after the three explicit lists are filled, since it skips any building
		// already in one of them.
		foreach (BuildingType b in Enum.GetValues(typeof(BuildingType)))
		{
			if (b == BuildingType.None || !defaultBuildingDefs.ContainsKey(b))
			{
				continue;
			}
			EntityId id = new EntityId((int)b, EntityType.Building);
			bool shown = defaultDisplayCategories[BuildCategoryType.Resources].Contains(id)
				|| defaultDisplayCategories[BuildCategoryType.Power].Contains(id)
				|| defaultDisplayCategories[BuildCategoryType.Mana].Contains(id);
			if (!shown)
			{
				Show(BuildCategoryType.Building, b);
			}
		}

		foreach (CursorTool t in defaultCursorToolDefs.Keys)
		{
			// Nothing carries out the camera and paint tools when they are chosen from the menu.
			if (t != CursorTool.CameraLook && t != CursorTool.PaintTerrain)
			{
				Show(BuildCategoryType.Tools, new EntityId((int)t, EntityType.CursorTool));
			}
		}
		// Every agent except PhysicalItemMover and ManaPipeItem goes under Worker: the eight
		// movers that have costs.
		foreach (ItemType t in defaultAgentDefinitions.Keys)
		{
			if (t != ItemType.PhysicalItemMover && t != ItemType.ManaPipeItem)
			{
				Show(BuildCategoryType.Worker, new EntityId((int)t, EntityType.ItemConveyor));
			}
		}
		// Every farming action goes under Farming, next to the planters.
		foreach (FarmingAction a in defaultFarmingActionDefs.Keys)
		{
			Show(BuildCategoryType.Farming, new EntityId((int)a, EntityType.FarmingAction));
		}
		// Every recipe is listed under Recipe, whatever its RecipeCategory.
		foreach (RecipeType r in defaultRecipeDefs.Keys)
		{
			Show(BuildCategoryType.Recipe, EntityId.FromRecipe(r));
		}
		foreach (ItemType t in defaultItemDefs.Keys)
		{
			// Only items that Item.IsDefaultPhysicalItem accepts are shown.
			if (Item.IsDefaultPhysicalItem(t))
			{
				Show(BuildCategoryType.Item, EntityId.FromItem(t));
			}
		}
	}

	#endregion

	#region New game presets

	/// <summary>
	/// Noise threshold (the share of the map above it gets the resource) and scale of each natural
	/// resource in the default configuration.
	/// </summary>
	static readonly (ItemType item, int capacity, float threshold, float scale)[] defaultResourceGen =
	{
		(ItemType.Wood, 30, 0.55f, 20f),
		(ItemType.Apple, 30, 0.7f, 15f),
		(ItemType.Pear, 30, 0.75f, 15f),
		(ItemType.Stone, 100, 0.7f, 12f),
		(ItemType.Coal, 100, 0.75f, 10f),
		(ItemType.IronOre, 100, 0.75f, 10f),
		(ItemType.GoldOre, 100, 0.8f, 8f),
		(ItemType.Mana, 100, 0.82f, 8f),
		(ItemType.GemRed, 100, 0.85f, 8f),
		(ItemType.GemYellow, 100, 0.85f, 8f),
		(ItemType.GemAqua, 100, 0.85f, 8f),
		(ItemType.GemPurple, 100, 0.85f, 8f),
		(ItemType.Fish, 100, 0.5f, 10f),
		(ItemType.Grain, 20, 0.78f, 8f),
		(ItemType.Herb, 20, 0.8f, 6f),
		(ItemType.Sugar, 20, 0.8f, 6f),
		(ItemType.Berries, 20, 0.8f, 6f),
		(ItemType.Carrot, 20, 0.82f, 6f),
		(ItemType.Potato, 20, 0.82f, 6f),
		(ItemType.Tomato, 20, 0.82f, 6f),
		(ItemType.Cotton, 20, 0.82f, 6f),
		(ItemType.DragonFruit, 20, 0.82f, 6f),
		(ItemType.CactusFruit, 20, 0.82f, 6f),
	};

	/// <summary>
	/// The default configuration, and variants of it: sparse and plentiful move every threshold
	/// by 0.05, concentrated doubles the scale of the deposits, the mineral focus makes ores more
	/// common.
	/// </summary>
	void LoadResourceConfigurations()
	{
		// The list follows the order of keys: 0 default, 1 sparse, 2 plentiful, 3 concentrated, 4
		// mineral focus. DefaultResourceCapacity and LoadScenarios both take index 0.
		resourceConfigurations = new List<ResourceConfig>();
		string[] keys = { "ResourcesDefault", "ResourcesSparse", "ResourcesPlentiful", "ResourcesConcentrated", "ResourcesMineralFocus" };
		for (int variant = 0; variant < keys.Length; variant++)
		{
			ResourceConfig config = new ResourceConfig();
			config.localizationKey = keys[variant];
			// The localization key is also used as the config's name.
			config.name = keys[variant];
			foreach (var gen in defaultResourceGen)
			{
				float threshold = gen.threshold;
				float scale = gen.scale;
				// Variant 0 leaves the table as it is. Stone has threshold 0.7 and scale 12:
				// sparse gives 0.75, plentiful 0.65, concentrated keeps 0.7 with scale 24, and
				// mineral focus gives 0.63 because Stone is in FilterMineOutput. Wood is not in
				// it, so mineral focus keeps Wood at 0.55.
				switch (variant)
				{
				case 1:
					threshold += 0.05f;
					break;
				case 2:
					threshold -= 0.05f;
					break;
				case 3:
					scale *= 2f;
					break;
				case 4:
					if (defaultFilterContents[ItemType.FilterMineOutput].Contains(gen.item))
					{
						threshold -= 0.07f;
					}
					break;
				}
				// Capacity passes through unchanged in every variant.
				config.Add(new ResourceGenDef(gen.item, gen.capacity, threshold, scale));
			}
			resourceConfigurations.Add(config);
		}
	}

	/// <summary>
	/// Builds one Biome per BiomeSaveFile that has a root stack, skipping null entries and those
	/// without one. The list keeps the order DefaultBiomeFiles returns, and LoadScenarios makes the
	/// first entry the primary biome.
	/// </summary>
	void LoadBiomes()
	{
		biomeTemplateCache = new List<Biome>();
		foreach (BiomeSaveFile file in BiomeSaveFile.DefaultBiomeFiles())
		{
			if (file == null || file.rootStack == null)
			{
				continue;
			}
			BiomeData data = new BiomeData();
			data.genFunction = file.rootStack;
			data.primaryTexture = file.primaryTextureType;
			data.resourceAdjustments = file.resourceAdjustments;
			biomeTemplateCache.Add(data.RestoredBiome());
		}
	}

	/// <summary>
	/// The default start: a base at level 0 with some coin and building materials. The territory
	/// is left to the map's default.
	/// </summary>
	void LoadStartConditions()
	{
		startConditions = new Dictionary<int, StartConditions>();
		StartConditions start = new StartConditions((int)StartState.Default);
		// Only the Default start state is built; concatenating the enum gives the key
		// StartStateDefault.
		start.localizationKey = "StartState" + StartState.Default;
		start.baseLevel = 0;
		start.startingResources.AddItem(ItemType.Gold, 100);
		start.startingResources.AddItem(ItemType.Wood, 50);
		start.startingResources.AddItem(ItemType.Plank, 20);
		start.startingResources.AddItem(ItemType.Stone, 20);
		// Keyed by the id the StartConditions reports; LoadScenarios names the start only by
		// StartState and does not look it up here.
		startConditions[start.id] = start;
	}

	/// <summary>The default rules, and the creative rules (creative mode on).</summary>
	void LoadRuleSets()
	{
		ruleSets = new Dictionary<int, RuleSet>();
		RuleSet defaultRules = new RuleSet((int)RuleSetPreset.Default);
		defaultRules.localizationKey = "RuleSet" + RuleSetPreset.Default;
		// Keyed by the id each RuleSet reports. LoadScenarios looks the default up by
		// (int)RuleSetPreset.Default, so it relies on that id being the value passed to the
		// constructor.
		ruleSets[defaultRules.id] = defaultRules;

		RuleSet creativeRules = new RuleSet((int)RuleSetPreset.Creative);
		creativeRules.localizationKey = "RuleSet" + RuleSetPreset.Creative;
		// The creative rules differ from the default ones only in creativeMode; neither gets any
		// overrides here.
		creativeRules.creativeMode = true;
		ruleSets[creativeRules.id] = creativeRules;
	}

	/// <summary>
	/// The default scenario: every shipped biome, the first as the primary one, a medium map, the
	/// default start, rules and resources.
	/// </summary>
	void LoadScenarios()
	{
		scenarios = new List<Scenario>();
		Scenario scenario = new Scenario();
		scenario.localizationKey = "ScenarioDefault";
		scenario.availableBiomes.AddRange(biomeTemplateCache);
		// With no biomes loaded, the scenario gets an empty list and a null primary biome instead
		// of throwing.
		scenario.primaryBiome = biomeTemplateCache.Count > 0 ? biomeTemplateCache[0] : null;
		scenario.sizeLimit = MapSizeType.Medium;
		scenario.startState = StartState.Default;
		scenario.ruleSet = ruleSets[(int)RuleSetPreset.Default];
		// Index 0 is the unmodified default configuration.
		scenario.resourceConfig = resourceConfigurations[0];
		scenarios.Add(scenario);
	}

	#endregion

	/// <summary>
	/// Fills the fixed tables read during play: happiness rewards, visible overlay layers, base
	/// inventory sizes and the omni temple's requests.
	/// </summary>
	void LoadTuningTables()
	{
		// Thresholds have to stay in ascending order. A house at happiness 600 has passed 100, 250
		// and 500, so the last one reached gives 0.15.
		happinessRewards = new List<KeyValuePair<int, float>>
		{
			new KeyValuePair<int, float>(100, 0.05f),
			new KeyValuePair<int, float>(250, 0.1f),
			new KeyValuePair<int, float>(500, 0.15f),
			new KeyValuePair<int, float>(1000, 0.2f),
			new KeyValuePair<int, float>(2000, 0.3f),
			new KeyValuePair<int, float>(3500, 0.4f),
			// GameManager adds 0.2 per full thousand beyond the last threshold, 5000.
			new KeyValuePair<int, float>(5000, 0.5f),
		};

		visibleOverlayLayers = new List<OverlayLayerConfig>
		{
			new OverlayLayerConfig(StructureOverlayLayer.Mana),
			new OverlayLayerConfig(StructureOverlayLayer.Steam),
			new OverlayLayerConfig(StructureOverlayLayer.Omni),
			new OverlayLayerConfig(StructureOverlayLayer.Mining),
			new OverlayLayerConfig(StructureOverlayLayer.Water),
		};

		// Level 0 and the ten upgrade levels of the base.
		numSlotsPerBaseLevel = new int[] { 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28 };
		// Both tables have 11 entries, for base levels 0 to 10. At level 3 the base has 14 slots
		// of 125 each, 1750 items in all; at level 10 it has 28 slots of 600.
		slotCapacityPerBaseLevel = new int[] { 50, 75, 100, 125, 150, 200, 250, 300, 400, 500, 600 };

		// The omni temple's default requests add up to 85 items: 20 of each of the four shards and
		// 5 Omnistones.
		defaultOmniTempleRequests = new List<ItemCount>
		{
			new ItemCount(ItemType.FireShard, 20),
			new ItemCount(ItemType.WaterShard, 20),
			new ItemCount(ItemType.EarthShard, 20),
			new ItemCount(ItemType.AirShard, 20),
			new ItemCount(ItemType.Omnistone, 5),
		};
	}
}
