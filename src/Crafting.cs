using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The runtime cache of the game's definitions. LoadDefaults copies the defaults from Data (so the
/// rule set can change the copies, GameManager.ApplyRuleSet), and LoadDerivedData then works out
/// what follows from them: filter contents, recipe lookups, sell and satisfaction data, market
/// types. Everything is static; GameManager keeps an instance only as a handle.
/// </summary>
public class Crafting
{
	// Rule set multipliers; LoadDefaults puts them back to 1.
	public static float globalProductionMultiplier = 1f;
	public static float researchSpeedMultiplier = 1f;
	public static float researchCostMultiplier = 1f;
	public static float happinessDecayMultiplier = 1f;
	public static float consumptionSpeedMultiplier = 1f;

	// ---- Definitions: copies of Data's defaults, with the rule set's overrides ----
	public static readonly Dictionary<ItemType, ItemDef> cachedItemDefs = new Dictionary<ItemType, ItemDef>(new ItemEqualityComparer());
	public static readonly Dictionary<BuildingType, BuildingDef> buildingCache = new Dictionary<BuildingType, BuildingDef>();
	public static readonly Dictionary<StructureType, StructureDef> structureDefinitions = new Dictionary<StructureType, StructureDef>();
	public static readonly Dictionary<RecipeType, Recipe> recipeCache = new Dictionary<RecipeType, Recipe>();
	public static readonly Dictionary<CursorTool, CursorToolDef> cursorToolCache = new Dictionary<CursorTool, CursorToolDef>();
	public static readonly Dictionary<FarmingAction, FarmingActionDef> farmingActionCache = new Dictionary<FarmingAction, FarmingActionDef>();
	/// <summary>The item conveyors (workers, carts, boats...), keyed by their ItemType.</summary>
	public static readonly Dictionary<ItemType, AgentDefinition> agentDefinitionCache = new Dictionary<ItemType, AgentDefinition>(new ItemEqualityComparer());
	public static readonly Dictionary<ItemType, HouseSellData> houseSellData = new Dictionary<ItemType, HouseSellData>(new ItemEqualityComparer());
	/// <summary>Cost of each level of an upgrade recipe, level 1 first.</summary>
	public static readonly Dictionary<RecipeType, List<ItemList>> upgradeLevels = new Dictionary<RecipeType, List<ItemList>>();
	/// <summary>The entities under each build category, custom ones of the rule set included.</summary>
	public static readonly Dictionary<BuildCategoryType, List<EntityId>> displayCategories = new Dictionary<BuildCategoryType, List<EntityId>>();
	static readonly Dictionary<BuildingType, List<RecipeType>> buildingRecipes = new Dictionary<BuildingType, List<RecipeType>>();
	/// <summary>Direct members of each filter, items and sub-filters.</summary>
	static readonly Dictionary<ItemType, List<ItemType>> filterContents = new Dictionary<ItemType, List<ItemType>>(new ItemEqualityComparer());

	// ---- Item kinds, in ItemType order ----
	public static readonly List<ItemType> physicalItemTypes = new List<ItemType>();
	public static readonly List<ItemType> currencies = new List<ItemType>();
	public static readonly List<ItemType> researchItemTypes = new List<ItemType>();
	/// <summary>The item conveyors the player can place.</summary>
	public static readonly List<ItemType> workerItemTypes = new List<ItemType>();
	/// <summary>The items that natural resources yield.</summary>
	public static readonly List<ItemType> naturalResources = new List<ItemType>();

	// ---- Derived data ----
	/// <summary>Utilities that some recipe takes as an input.</summary>
	public static readonly List<ItemType> utilityInputs = new List<ItemType>();
	/// <summary>Every filter, for the filter pickers.</summary>
	public static readonly List<ItemType> logicSelectableFilters = new List<ItemType>();
	/// <summary>The market groups that sellable items are sold under (the happiness tabs).</summary>
	public static readonly List<ItemType> sellCategories = new List<ItemType>();
	/// <summary>The requested goods categories that houses consume from.</summary>
	public static readonly List<ItemType> satisfactionCategories = new List<ItemType>();
	/// <summary>Keyed by requested goods category.</summary>
	public static readonly Dictionary<ItemType, SatisfactionCategory> satisfactionData = new Dictionary<ItemType, SatisfactionCategory>(new ItemEqualityComparer());
	/// <summary>Natural resource items, and the filters that hold nothing else.</summary>
	public static readonly HashSet<ItemType> naturalResourceFilters = new HashSet<ItemType>(new ItemEqualityComparer());
	public static readonly List<BuildingType> marketTypes = new List<BuildingType>();
	/// <summary>
	/// Per building type, the natural resources (and nearby utilities) that its potential recipes
	/// need around it; only building types with at least one are listed.
	/// </summary>
	public static readonly Dictionary<BuildingType, HashSet<ItemType>> buildingPotentialResourceLinks = new Dictionary<BuildingType, HashSet<ItemType>>();
	/// <summary>Per building type, the structures its linked resources grow on.</summary>
	public static readonly Dictionary<BuildingType, HashSet<StructureType>> buildingPotentialStructureLinks = new Dictionary<BuildingType, HashSet<StructureType>>();
	static readonly Dictionary<ItemType, HashSet<ItemType>> recursiveFilterContents = new Dictionary<ItemType, HashSet<ItemType>>(new ItemEqualityComparer());
	static readonly Dictionary<ItemType, HashSet<ItemType>> recursivePhysicalFilterContents = new Dictionary<ItemType, HashSet<ItemType>>(new ItemEqualityComparer());
	static readonly Dictionary<ItemType, float> removeItemMultipliers = new Dictionary<ItemType, float>(new ItemEqualityComparer())
	{
		{ ItemType.Wood, 0.3f }
	};
	static readonly Dictionary<ItemType, List<BuildingType>> buildingsProviding = new Dictionary<ItemType, List<BuildingType>>(new ItemEqualityComparer());

	/// <summary>
	/// Once at startup, after Data exists: fills every cache from the defaults.
	/// </summary>
	public static void Init()
	{
		LoadDefaults();
		LoadDerivedData();
	}

	#region Defaults

	/// <summary>
	/// Puts every definition back to Data's default, dropping what a previous rule set changed or
	/// added. Definition objects that already exist are reset in place, so references held
	/// elsewhere stay valid.
	/// </summary>
	public static void LoadDefaults()
	{
		Data data = Data.Instance;

		globalProductionMultiplier = 1f;
		researchSpeedMultiplier = 1f;
		researchCostMultiplier = 1f;
		happinessDecayMultiplier = 1f;
		consumptionSpeedMultiplier = 1f;

		cachedItemDefs.Clear();
		foreach (KeyValuePair<ItemType, ItemDef> kvp in data.defaultItemDefs)
		{
			cachedItemDefs[kvp.Key] = kvp.Value.DeepCopy();
		}

		foreach (BuildingType type in data.defaultBuildingDefs.Keys)
		{
			if (!buildingCache.ContainsKey(type))
			{
				buildingCache[type] = new BuildingDef(type);
			}
		}
		foreach (BuildingDef def in buildingCache.Values)
		{
			def.LoadDefault();
		}

		foreach (List<RecipeType> recipes in buildingRecipes.Values)
		{
			recipes.Clear();
		}
		foreach (KeyValuePair<BuildingType, List<RecipeType>> kvp in data.defaultBuildingRecipes)
		{
			PotentialRecipeTypesForBuilding(kvp.Key).AddRange(kvp.Value);
		}

		recipeCache.Clear();
		foreach (KeyValuePair<RecipeType, Recipe> kvp in data.defaultRecipeDefs)
		{
			recipeCache[kvp.Key] = kvp.Value.DeepCopy();
		}

		foreach (KeyValuePair<StructureType, ScriptableStructureDef> kvp in data.defaultStructureDefs)
		{
			if (!structureDefinitions.ContainsKey(kvp.Key))
			{
				structureDefinitions[kvp.Key] = new StructureDef(kvp.Key, kvp.Value);
			}
		}
		foreach (KeyValuePair<StructureType, StructureDef> kvp in structureDefinitions)
		{
			kvp.Value.ResetToDefault();
			ItemList cost;
			if (data.defaultStructureCosts.TryGetValue(kvp.Key, out cost))
			{
				kvp.Value.cost.AddList(cost);
			}
		}

		cursorToolCache.Clear();
		foreach (KeyValuePair<CursorTool, CursorToolDef> kvp in data.defaultCursorToolDefs)
		{
			CursorToolDef def = new CursorToolDef(kvp.Key);
			def.enabled = kvp.Value.enabled;
			def.cost.AddList(kvp.Value.cost);
			cursorToolCache[kvp.Key] = def;
		}

		farmingActionCache.Clear();
		foreach (KeyValuePair<FarmingAction, FarmingActionDef> kvp in data.defaultFarmingActionDefs)
		{
			FarmingActionDef def = new FarmingActionDef(kvp.Key);
			def.enabled = kvp.Value.enabled;
			def.cost.AddList(kvp.Value.cost);
			farmingActionCache[kvp.Key] = def;
		}

		agentDefinitionCache.Clear();
		foreach (KeyValuePair<ItemType, AgentDefinition> kvp in data.defaultAgentDefinitions)
		{
			AgentDefinition def = new AgentDefinition(kvp.Key);
			def.enabled = kvp.Value.enabled;
			def.canPlant = kvp.Value.canPlant;
			def.defaultSpeed = kvp.Value.defaultSpeed;
			def.harvestableFilter = kvp.Value.harvestableFilter;
			def.cost.AddList(kvp.Value.cost);
			agentDefinitionCache[kvp.Key] = def;
		}

		houseSellData.Clear();
		foreach (KeyValuePair<ItemType, HouseSellData> kvp in data.houseSellData)
		{
			houseSellData[kvp.Key] = kvp.Value.DeepCopy();
		}

		upgradeLevels.Clear();
		foreach (KeyValuePair<RecipeType, List<ItemList>> kvp in data.defaultUpgradeLevels)
		{
			List<ItemList> levels = new List<ItemList>();
			foreach (ItemList level in kvp.Value)
			{
				ItemList copy = new ItemList();
				copy.AddList(level);
				levels.Add(copy);
			}
			upgradeLevels[kvp.Key] = levels;
		}

		displayCategories.Clear();
		foreach (KeyValuePair<BuildCategoryType, List<EntityId>> kvp in data.defaultDisplayCategories)
		{
			displayCategories[kvp.Key] = new List<EntityId>(kvp.Value);
		}

		filterContents.Clear();
		foreach (KeyValuePair<ItemType, List<ItemType>> kvp in data.defaultFilterContents)
		{
			filterContents[kvp.Key] = new List<ItemType>(kvp.Value);
		}

		LoadItemKinds();
	}

	/// <summary>
	/// The lists of item kinds. physicalItemTypes gets the custom items of a rule set added later
	/// (GameManager.ApplyRuleSet), so it starts from the default ones here.
	/// </summary>
	static void LoadItemKinds()
	{
		physicalItemTypes.Clear();
		currencies.Clear();
		researchItemTypes.Clear();
		workerItemTypes.Clear();
		foreach (ItemType t in Enum.GetValues(typeof(ItemType)))
		{
			if (Item.IsDefaultPhysicalItem(t))
			{
				if (cachedItemDefs.ContainsKey(t))
				{
					physicalItemTypes.Add(t);
				}
			}
			else if (Item.IsCurrency(t))
			{
				currencies.Add(t);
			}
			else if (Item.IsResearch(t))
			{
				researchItemTypes.Add(t);
			}
			else if (Item.IsWorkerUnit(t) && agentDefinitionCache.ContainsKey(t))
			{
				workerItemTypes.Add(t);
			}
		}

		naturalResources.Clear();
		foreach (NaturalResource r in Enum.GetValues(typeof(NaturalResource)))
		{
			ItemType t = Item.ItemFromNaturalResource(r);
			if (t != ItemType.None && !naturalResources.Contains(t))
			{
				naturalResources.Add(t);
			}
		}
	}

	#endregion

	#region Derived data

	/// <summary>
	/// Works out everything that follows from the current definitions; run after the rule set's
	/// overrides are in (GameManager.ApplyAllRuleSets).
	/// </summary>
	public static void LoadDerivedData()
	{
		LoadSellData();
		LoadFilterCaches();
		LoadRecipeLookups();

		marketTypes.Clear();
		foreach (BuildingType type in Enum.GetValues(typeof(BuildingType)))
		{
			BuildingDef def;
			if (buildingCache.TryGetValue(type, out def) && def.isMarket)
			{
				marketTypes.Add(type);
			}
		}

		foreach (BuildingDef def in buildingCache.Values)
		{
			def.CalcDefaultProgressItems();
		}

		LoadCustomDisplayEntries();
	}

	/// <summary>
	/// The satisfaction and sell categories, and the items in each as the (possibly overridden)
	/// sell data says: a sold item sits in the filter of its satisfaction category, and directly
	/// in its sell category's filter only when that does not already hold the satisfaction
	/// category. An overridden item first leaves the category filters of its default sell data.
	/// </summary>
	static void LoadSellData()
	{
		satisfactionData.Clear();
		foreach (SatisfactionCategory category in Data.Instance.defaultSatisfactionCategories)
		{
			satisfactionData[category.requestedGoodsCategory] = category;
		}

		HashSet<ItemType> sellSet = new HashSet<ItemType>(new ItemEqualityComparer());
		foreach (HouseSellData sellData in houseSellData.Values)
		{
			HouseSellData defaultData;
			if (Data.Instance.houseSellData.TryGetValue(sellData.itemType, out defaultData))
			{
				RemoveFromFilter(defaultData.satisfactionCategory, sellData.itemType);
				RemoveFromFilter(defaultData.sellCategory, sellData.itemType);
			}
			if (!sellData.isSellable)
			{
				continue;
			}
			sellSet.Add(sellData.sellCategory);

			ItemType satisfaction = sellData.satisfactionCategory;
			if (satisfaction != ItemType.None)
			{
				AddToFilter(satisfaction, sellData.itemType);
				// A category that houses did not ask for so far becomes a new need, shown under the
				// item's sell category.
				if (!satisfactionData.ContainsKey(satisfaction))
				{
					satisfactionData[satisfaction] = new SatisfactionCategory(satisfaction, sellData.sellCategory, Mathf.Max(1, sellData.minHouseLevel));
				}
			}
			if (satisfaction == ItemType.None || !ItemsAndFiltersInFilter(sellData.sellCategory).Contains(satisfaction))
			{
				AddToFilter(sellData.sellCategory, sellData.itemType);
			}
		}

		sellCategories.Clear();
		sellCategories.AddRange(sellSet);
		sellCategories.Sort();

		satisfactionCategories.Clear();
		satisfactionCategories.AddRange(satisfactionData.Keys);
	}

	static void AddToFilter(ItemType filter, ItemType item)
	{
		List<ItemType> members;
		if (!filterContents.TryGetValue(filter, out members))
		{
			members = new List<ItemType>();
			filterContents[filter] = members;
		}
		if (!members.Contains(item))
		{
			members.Add(item);
		}
	}

	static void RemoveFromFilter(ItemType filter, ItemType item)
	{
		List<ItemType> members;
		if (filterContents.TryGetValue(filter, out members))
		{
			members.Remove(item);
		}
	}

	/// <summary>
	/// The recursive contents of every filter, and the filter lists built on them.
	/// </summary>
	static void LoadFilterCaches()
	{
		recursiveFilterContents.Clear();
		recursivePhysicalFilterContents.Clear();
		foreach (ItemType filter in filterContents.Keys)
		{
			HashSet<ItemType> all = new HashSet<ItemType>(new ItemEqualityComparer());
			CollectFilterContents(filter, all);
			// A filter that (through a cycle) holds itself still does not list itself.
			all.Remove(filter);
			HashSet<ItemType> physical = new HashSet<ItemType>(new ItemEqualityComparer());
			foreach (ItemType t in all)
			{
				if (!Item.IsFilter(t))
				{
					physical.Add(t);
				}
			}
			recursiveFilterContents[filter] = all;
			recursivePhysicalFilterContents[filter] = physical;
		}

		logicSelectableFilters.Clear();
		foreach (ItemType t in Enum.GetValues(typeof(ItemType)))
		{
			if (Item.IsFilter(t))
			{
				logicSelectableFilters.Add(t);
			}
		}

		naturalResourceFilters.Clear();
		foreach (ItemType t in naturalResources)
		{
			naturalResourceFilters.Add(t);
		}
		foreach (KeyValuePair<ItemType, HashSet<ItemType>> kvp in recursivePhysicalFilterContents)
		{
			if (kvp.Value.Count > 0 && naturalResourceFilters.IsSupersetOf(kvp.Value))
			{
				naturalResourceFilters.Add(kvp.Key);
			}
		}
	}

	static void CollectFilterContents(ItemType filter, HashSet<ItemType> result)
	{
		List<ItemType> members;
		if (!filterContents.TryGetValue(filter, out members))
		{
			return;
		}
		foreach (ItemType t in members)
		{
			// Each filter is walked once, so cycles end.
			if (result.Add(t) && Item.IsFilter(t))
			{
				CollectFilterContents(t, result);
			}
		}
	}

	/// <summary>
	/// What the buildings' potential recipes take and make: the utilities used as inputs, the
	/// buildings that provide each item, and the resources and structures each building links to.
	/// </summary>
	static void LoadRecipeLookups()
	{
		HashSet<ItemType> utilities = new HashSet<ItemType>(new ItemEqualityComparer());
		foreach (Recipe recipe in recipeCache.Values)
		{
			foreach (ItemType t in recipe.uniqueInputs)
			{
				if (Item.IsUtility(t))
				{
					utilities.Add(t);
				}
			}
		}
		utilityInputs.Clear();
		utilityInputs.AddRange(utilities);
		utilityInputs.Sort();

		buildingsProviding.Clear();
		buildingPotentialResourceLinks.Clear();
		buildingPotentialStructureLinks.Clear();
		foreach (KeyValuePair<BuildingType, List<RecipeType>> kvp in buildingRecipes)
		{
			BuildingType building = kvp.Key;
			BuildingDef buildingDef;
			bool isBuildingEnabled = buildingCache.TryGetValue(building, out buildingDef) && buildingDef.enabled;
			foreach (RecipeType recipeType in kvp.Value)
			{
				Recipe recipe = GetRecipe(recipeType);
				if (recipe == null)
				{
					continue;
				}

				if (isBuildingEnabled && recipe.enabled)
				{
					foreach (ItemType output in recipe.uniqueOutputs)
					{
						AddProvider(output, building);
						// A filter output gives whichever of its items is at hand.
						if (Item.IsFilter(output))
						{
							foreach (ItemType physical in PhysicalItemsInRecursiveFilter(output))
							{
								AddProvider(physical, building);
							}
						}
					}
				}

				foreach (ItemType resource in recipe.externallyRequiredResources.items.Keys)
				{
					AddResourceLink(building, resource);
					if (Item.IsFilter(resource))
					{
						foreach (ItemType physical in PhysicalItemsInRecursiveFilter(resource))
						{
							AddResourceLink(building, physical);
						}
					}
				}
			}
		}
	}

	static void AddProvider(ItemType item, BuildingType building)
	{
		List<BuildingType> providers;
		if (!buildingsProviding.TryGetValue(item, out providers))
		{
			providers = new List<BuildingType>();
			buildingsProviding[item] = providers;
		}
		if (!providers.Contains(building))
		{
			providers.Add(building);
		}
	}

	static void AddResourceLink(BuildingType building, ItemType resource)
	{
		HashSet<ItemType> resources;
		if (!buildingPotentialResourceLinks.TryGetValue(building, out resources))
		{
			resources = new HashSet<ItemType>(new ItemEqualityComparer());
			buildingPotentialResourceLinks[building] = resources;
		}
		resources.Add(resource);

		// The structure the resource is planted on (farm tiles, tree and omni planters).
		StructureType structure = Item.RequiredPlantStructure(resource);
		if (structure != StructureType.None)
		{
			HashSet<StructureType> structures;
			if (!buildingPotentialStructureLinks.TryGetValue(building, out structures))
			{
				structures = new HashSet<StructureType>();
				buildingPotentialStructureLinks[building] = structures;
			}
			structures.Add(structure);
		}
	}

	/// <summary>
	/// Custom entities of the rule set join the build category of their kind, so the rule editor
	/// lists (and resets) them with the others.
	/// </summary>
	static void LoadCustomDisplayEntries()
	{
		foreach (ItemType t in cachedItemDefs.Keys)
		{
			AddCustomDisplayEntry(BuildCategoryType.Item, new EntityId((int)t, EntityType.Item));
		}
		foreach (RecipeType t in recipeCache.Keys)
		{
			AddCustomDisplayEntry(BuildCategoryType.Recipe, new EntityId((int)t, EntityType.Recipe));
		}
		foreach (CursorTool t in cursorToolCache.Keys)
		{
			AddCustomDisplayEntry(BuildCategoryType.Tools, new EntityId((int)t, EntityType.CursorTool));
		}
		foreach (FarmingAction t in farmingActionCache.Keys)
		{
			AddCustomDisplayEntry(BuildCategoryType.Farming, new EntityId((int)t, EntityType.FarmingAction));
		}
		foreach (ItemType t in agentDefinitionCache.Keys)
		{
			AddCustomDisplayEntry(BuildCategoryType.Worker, new EntityId((int)t, EntityType.ItemConveyor));
		}
	}

	static void AddCustomDisplayEntry(BuildCategoryType category, EntityId id)
	{
		if (!id.isCustom)
		{
			return;
		}
		List<EntityId> entries;
		if (!displayCategories.TryGetValue(category, out entries))
		{
			entries = new List<EntityId>();
			displayCategories[category] = entries;
		}
		if (!entries.Contains(id))
		{
			entries.Add(id);
		}
	}

	#endregion

	#region Lookups

	/// <summary>
	/// Null when no recipe of the type is defined.
	/// </summary>
	public static Recipe GetRecipe(RecipeType type)
	{
		Recipe result;
		recipeCache.TryGetValue(type, out result);
		return result;
	}

	/// <summary>
	/// The live list of recipe types the building can run: changing it changes what the building
	/// offers. A building without recipes gets an empty list.
	/// </summary>
	public static List<RecipeType> PotentialRecipeTypesForBuilding(BuildingType type)
	{
		List<RecipeType> result;
		if (!buildingRecipes.TryGetValue(type, out result))
		{
			result = new List<RecipeType>();
			buildingRecipes[type] = result;
		}
		return result;
	}

	/// <summary>
	/// A type without a default gets a fresh definition (BuildingDef.LoadDefault).
	/// </summary>
	public static BuildingDef GetCachedBuildingDef(BuildingType type)
	{
		BuildingDef result;
		if (!buildingCache.TryGetValue(type, out result))
		{
			result = new BuildingDef(type);
			result.LoadDefault();
			buildingCache[type] = result;
		}
		return result;
	}

	public static ItemList GetCachedBuildingCost(BuildingType type)
	{
		return GetCachedBuildingDef(type).cost;
	}

	/// <summary>
	/// A type without a default gets a disabled, free definition.
	/// </summary>
	public static StructureDef GetCachedStructureDef(StructureType type)
	{
		StructureDef result;
		if (!structureDefinitions.TryGetValue(type, out result))
		{
			result = new StructureDef();
			result.type = type;
			structureDefinitions[type] = result;
		}
		return result;
	}

	public static ItemList GetCachedStructureCost(StructureType type)
	{
		return GetCachedStructureDef(type).cost;
	}

	/// <summary>
	/// A tool without a default gets a new definition: enabled and free.
	/// </summary>
	public static CursorToolDef GetCachedCursorTool(CursorTool tool)
	{
		CursorToolDef result;
		if (!cursorToolCache.TryGetValue(tool, out result))
		{
			result = new CursorToolDef(tool);
			cursorToolCache[tool] = result;
		}
		return result;
	}

	public static ItemList GetCachedCursorToolCost(CursorTool tool)
	{
		return GetCachedCursorTool(tool).cost;
	}

	/// <summary>
	/// An action without a default gets a new definition: enabled and free.
	/// </summary>
	public static FarmingActionDef GetCachedFarmingAction(FarmingAction action)
	{
		FarmingActionDef result;
		if (!farmingActionCache.TryGetValue(action, out result))
		{
			result = new FarmingActionDef(action);
			farmingActionCache[action] = result;
		}
		return result;
	}

	public static ItemList GetCachedFarmingCost(FarmingAction action)
	{
		return GetCachedFarmingAction(action).cost;
	}

	/// <summary>
	/// A conveyor without a default gets a new definition: enabled and free.
	/// </summary>
	public static AgentDefinition GetCachedItemConveyor(ItemType type)
	{
		AgentDefinition result;
		if (!agentDefinitionCache.TryGetValue(type, out result))
		{
			result = new AgentDefinition(type);
			agentDefinitionCache[type] = result;
		}
		return result;
	}

	public static ItemList GetCachedItemConveyorCost(ItemType type)
	{
		return GetCachedItemConveyor(type).cost;
	}

	/// <summary>
	/// The share of the remove tool's cost that clearing a grown resource of the item costs
	/// (RemoveResourceTool): 5 wood times 0.3 gives 2. Items not listed pay the whole cost.
	/// </summary>
	public static float GetCachedRemoveItemMultiplier(ItemType item)
	{
		float result;
		if (removeItemMultipliers.TryGetValue(item, out result))
		{
			return result;
		}
		return 1f;
	}

	/// <summary>
	/// Null for an item without a definition.
	/// </summary>
	public static ItemDef GetCachedItemDef(ItemType type)
	{
		ItemDef result;
		cachedItemDefs.TryGetValue(type, out result);
		return result;
	}

	/// <summary>
	/// The item's sell data, made (not sellable until a sell category is set) when it has none.
	/// </summary>
	public static HouseSellData GetOrCreateSellData(ItemType type)
	{
		HouseSellData result;
		if (!houseSellData.TryGetValue(type, out result))
		{
			result = new HouseSellData(type);
			houseSellData[type] = result;
		}
		return result;
	}

	/// <summary>
	/// Whether the entity is enabled in the current rules; a natural resource follows the item it
	/// yields, and kinds without a definition count as enabled.
	/// </summary>
	public static bool IsEntityEnabled(EntityId id)
	{
		switch (id.type)
		{
		case EntityType.Building:
			return GetCachedBuildingDef(id.AsBuilding).enabled;
		case EntityType.Structure:
			return GetCachedStructureDef(id.AsStructure).enabled;
		case EntityType.Item:
			return Item.IsEnabled(id.AsItem);
		case EntityType.NaturalResource:
			return Item.IsEnabled(Item.ItemFromNaturalResource(id.AsNaturalResource));
		case EntityType.Recipe:
			Recipe recipe = GetRecipe(id.AsRecipe);
			return recipe != null && recipe.enabled;
		case EntityType.CursorTool:
			return GetCachedCursorTool(id.AsCursorTool).enabled;
		case EntityType.FarmingAction:
			return GetCachedFarmingAction(id.AsFarmingAction).enabled;
		case EntityType.ItemConveyor:
			return GetCachedItemConveyor(id.AsItemConveyor).enabled;
		}
		return true;
	}

	#endregion

	#region Filters

	/// <summary>
	/// The filter's direct members, items and sub-filters; empty for a filter without listed
	/// members.
	/// </summary>
	public static List<ItemType> ItemsAndFiltersInFilter(ItemType filter)
	{
		List<ItemType> result;
		if (filterContents.TryGetValue(filter, out result))
		{
			return result;
		}
		return new List<ItemType>();
	}

	/// <summary>
	/// Everything the filter holds, through its sub-filters too; null for a filter without listed
	/// members (and for a plain item).
	/// </summary>
	public static HashSet<ItemType> ItemsAndFiltersInRecursiveFilter(ItemType filter)
	{
		HashSet<ItemType> result;
		recursiveFilterContents.TryGetValue(filter, out result);
		return result;
	}

	/// <summary>
	/// The plain items the filter holds, through its sub-filters too; empty for a filter without
	/// listed members.
	/// </summary>
	public static HashSet<ItemType> PhysicalItemsInRecursiveFilter(ItemType filter)
	{
		HashSet<ItemType> result;
		if (recursivePhysicalFilterContents.TryGetValue(filter, out result))
		{
			return result;
		}
		return new HashSet<ItemType>(new ItemEqualityComparer());
	}

	#endregion

	/// <summary>
	/// The enabled buildings with an enabled potential recipe that makes the item.
	/// </summary>
	public static List<BuildingType> BuildingsProviding(ItemType item)
	{
		List<BuildingType> result;
		if (buildingsProviding.TryGetValue(item, out result))
		{
			return result;
		}
		return new List<BuildingType>();
	}

	/// <summary>
	/// The enabled buildings, structures, farming actions, conveyors and recipes that need the
	/// knowledge item among their requirements.
	/// </summary>
	public static List<EntityId> UnlocksForResearch(ItemType knowledge)
	{
		List<EntityId> result = new List<EntityId>();
		foreach (KeyValuePair<BuildingType, BuildingDef> kvp in buildingCache)
		{
			if (kvp.Value.enabled && NeedsResearch(Research.RequirementsForBuilding(kvp.Key), knowledge))
			{
				result.Add(new EntityId((int)kvp.Key, EntityType.Building));
			}
		}
		foreach (KeyValuePair<StructureType, StructureDef> kvp in structureDefinitions)
		{
			if (kvp.Value.enabled && NeedsResearch(Research.RequirementsForStructure(kvp.Key), knowledge))
			{
				result.Add(new EntityId((int)kvp.Key, EntityType.Structure));
			}
		}
		foreach (KeyValuePair<FarmingAction, FarmingActionDef> kvp in farmingActionCache)
		{
			if (kvp.Value.enabled && NeedsResearch(Research.RequirementsForItemFarming(kvp.Key), knowledge))
			{
				result.Add(new EntityId((int)kvp.Key, EntityType.FarmingAction));
			}
		}
		foreach (KeyValuePair<ItemType, AgentDefinition> kvp in agentDefinitionCache)
		{
			if (kvp.Value.enabled && NeedsResearch(Research.RequirementsForItemConveyor(kvp.Key), knowledge))
			{
				result.Add(new EntityId((int)kvp.Key, EntityType.ItemConveyor));
			}
		}
		foreach (KeyValuePair<RecipeType, Recipe> kvp in recipeCache)
		{
			if (kvp.Value.enabled && NeedsResearch(kvp.Value.requirements, knowledge))
			{
				result.Add(new EntityId((int)kvp.Key, EntityType.Recipe));
			}
		}
		return result;
	}

	static bool NeedsResearch(List<Requirement> requirements, ItemType knowledge)
	{
		foreach (Requirement r in requirements)
		{
			RequiredResearch research = r as RequiredResearch;
			if (research != null && research.requiredResearch == knowledge)
			{
				return true;
			}
		}
		return false;
	}
}
