/*
 * Holds a game's rule configuration: global switches, a table of global numeric rules keyed by
 * property, and per-entity overrides keyed by entity id. Each Derived method resolves a value the
 * same way: a value stored here wins, otherwise it falls back to the default tables in Data or
 * TextDisplay, and finally to a fixed value. Either dictionary can be null, so reads check for
 * that, while GetGlobalRules and GetOrCreateOverride create them on first write. LoadFromData and
 * GetData move whole rule sets in and out through the DeepCopy helpers.
 */
using System;
using System.Collections.Generic;

using Debug = UnityEngine.Debug;

public class RuleSet
{
	[NonSerialized]
	public int id;
	public bool creativeMode;
    public bool infiniteMarkets;
	public string localizationKey;

	/// <summary>
	/// Values are PropertyItem&lt;int&gt; or PropertyItem&lt;float&gt;; the typed getters log an
	/// error when an entry holds the other type.
	/// </summary>
	public Dictionary<CreateGameProperty, System.Object> globalRules;
	public Dictionary<EntityId, EntityOverride> overrides;

    /// <summary>
    /// Leaves both dictionaries null; the members below check for that before reading.
    /// </summary>
    public RuleSet()
    {
    }

	/// <summary>
	/// Creates both tables up front, using the same comparer that GetGlobalRules uses.
	/// </summary>
	public RuleSet(int id)
	{
		this.id = id;
		this.overrides = new Dictionary<EntityId, EntityOverride>();
		this.globalRules = new Dictionary<CreateGameProperty, object>(new CreateGamePropertyComparer());
	}

	/// <summary>
	/// Keeps the dictionary instances but empties them, so afterwards the id is 0 and no rule or
	/// override remains.
	/// </summary>
	public void Reset()
	{
		id = 0;
        creativeMode = false;
        infiniteMarkets = false;
		localizationKey = null;
        globalRules?.Clear();
        overrides?.Clear();
    }

    /// <summary>
    /// Drops the whole override for one entity; an id with no override is ignored.
    /// </summary>
    public void Reset(EntityId idToReset)
    {
        overrides?.Remove(idToReset);
    }

	/// <summary>
	/// Scans upward from 1000000 for the first id of this type that has no override entry. For
	/// example, with overrides for ids 1000000 and 1000001 of that type it returns 1000002, and
	/// with no overrides at all it returns 1000000 at once.
	/// </summary>
	public EntityId GetNextId(EntityType type)
	{
		int index = 1000000;
		while(true)
		{
			EntityId result = new EntityId(index, type);
			if (overrides == null || !overrides.ContainsKey(result))
			{
				return result;
			}
			++index;
		}
	}

    /// <summary>
    /// Clears the property in two places: on the entity's override, if one exists, and in the
    /// global table under the same key.
    /// </summary>
    public void Reset(EntityId idToReset, CreateGameProperty propertyToReset)
    {
        EntityOverride modificationToReset;
        if (overrides != null && overrides.TryGetValue(idToReset, out modificationToReset))
        {
            modificationToReset.ResetPropertyToDefault(propertyToReset);
        }

        if (globalRules != null)
        {
            globalRules.Remove(propertyToReset);
        }
    }

    public void Reset(CreateGameProperty propertyToReset)
    {
    }

	/// <summary>
	/// Removes the overrides of every entity that Crafting lists under this build category;
	/// overrides of other entities stay.
	/// </summary>
	public void Reset(BuildCategoryType buildCategory)
	{
		if (overrides == null)
			return;

		List<EntityId> displayResults;
		if (Crafting.displayCategories.TryGetValue(buildCategory, out displayResults))
		{
			if (displayResults != null)
			{
				foreach (EntityId result in displayResults)
				{
					overrides.Remove(result);
				}
			}
		}
    }

    /// <summary>
    /// GetGlobalRules creates an empty table when none exists, so the count check never sees null.
    /// </summary>
    public bool IsGlobalRuleModified()
    {
        return creativeMode || infiniteMarkets || GetGlobalRules().Count > 0;
    }

    /// <summary>
    /// Unlike Reset, this leaves the id, the localization key and the per-entity overrides
    /// untouched.
    /// </summary>
    public void ResetGlobalRules()
    {
        creativeMode = false;
        infiniteMarkets = false;
        globalRules?.Clear();
    }

    /// <summary>
    /// Linear scan over the override keys that returns true as soon as one key has the requested
    /// type.
    /// </summary>
    public bool IsEntityTypeModified(EntityType testType)
    {
        if (overrides == null)
            return false;
            
        foreach (var modification in overrides)
        {
            if (modification.Key.type == testType)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsEntityModified(EntityId entityId)
    {
        return overrides != null && overrides.ContainsKey(entityId);
    }

    /// <summary>
    /// True only when the entity has an override and that override reports the property as
    /// modified.
    /// </summary>
    public bool IsEntityModified(EntityId entityId, CreateGameProperty property)
    {
        if (overrides == null)
            return false;

        EntityOverride entityModification;
        return overrides.TryGetValue(entityId, out entityModification) && entityModification.IsPropertyModified(property);
    }

    /// <summary>
    /// True if any entity listed under the category has an override; false when the category is
    /// unknown or its list is null.
    /// </summary>
    public bool IsItemInDisplayCategoryModified(BuildCategoryType buildCategoryType)
    {
        List<EntityId> displayAssociations;
        if ((Crafting.displayCategories.TryGetValue(buildCategoryType, out displayAssociations)) && displayAssociations != null)
        {
            foreach (var association in displayAssociations)
            {
                if (overrides != null && overrides.ContainsKey(association))
                {
                    return true;
                }
            }
        }

        return false;
    }

    Dictionary<CreateGameProperty, System.Object> GetGlobalRules()
    {
        if (globalRules == null)
        {
            globalRules = new Dictionary<CreateGameProperty, object>(new CreateGamePropertyComparer());
        }

        return globalRules;
    }

	/// <summary>
	/// Replaces this set's contents with those of other. Global rules are copied only when they are
	/// PropertyItem&lt;int&gt; or PropertyItem&lt;float&gt;, and entries of any other type are
	/// dropped.
	/// </summary>
	public void LoadFromData(RuleSet other)
	{
		// Clearing first keeps entries that other lacks from surviving the load.
		Reset();
		id = other.id;
		creativeMode = other.creativeMode;
        infiniteMarkets = other.infiniteMarkets;
		localizationKey = other.localizationKey;

		if (other.globalRules != null)
		{
			Dictionary<CreateGameProperty, object> targetRules = GetGlobalRules();

			foreach (var rule in other.globalRules)
			{
                var intProperty = rule.Value as PropertyItem<int>;
                if (intProperty != null)
                {
				    targetRules[rule.Key] = GameUtility.DeepCopyProperty(intProperty);
                }
                else
                {
                    var floatProperty = rule.Value as PropertyItem<float>;
                    if (floatProperty != null)
                    {
                        targetRules[rule.Key] = GameUtility.DeepCopyProperty(floatProperty);
                    }
                }
			}
		}

		if (other.overrides != null)
		{
            if (overrides == null)
            {
                overrides = new Dictionary<EntityId, EntityOverride>();
            }

			foreach (var entry in other.overrides)
			{
				overrides[entry.Key] = FileManager.DeepCopy(entry.Value);
			}
		}
	}

    /// <summary>
    /// The preset's enum value is the key into Data.Instance.ruleSets; an unknown preset leaves
    /// this set unchanged.
    /// </summary>
    public void LoadPreset(RuleSetPreset preset)
    {
        RuleSet presetRules;
        if (Data.Instance.ruleSets.TryGetValue((int)preset, out presetRules))
        {
            LoadFromData(presetRules);
        }
    }

	public RuleSet GetData()
	{
		return FileManager.DeepCopy(this);
	}

	/// <summary>
	/// Changes only the id, to -1, and the localization key; all rules stay as they are.
	/// </summary>
	public void SetAsCustom()
	{
		id = -1;
		localizationKey = "Custom";
	}

	/// <summary>
	/// Creates the entity's override when needed before storing the value.
	/// </summary>
	public void SetEntityRule(EntityId id, CreateGameProperty p, System.Object nextValue)
	{
		GetOrCreateOverride(id).SetEntityRule(p, nextValue);
	}

	/// <summary>
	/// Returns null when there is no override, no rule table on it, or no entry for p; the Derived
	/// lookups then use their defaults.
	/// </summary>
	public System.Object GetEntityRule(EntityId id, CreateGameProperty p)
	{
		EntityOverride modification = GetCurrentOverride(id);
		if (modification == null)
			return null;

		if (modification.rules != null)
		{
			System.Object result;
			if (modification.rules.TryGetValue(p, out result))
				return result;
		}
		return null;
	}

	// Attempts to create a property value in the rule set for the specified global rule.
	// If the preexisting value is somehow broken, fall back to the default.
	public void SetGlobalFloat(CreateGameProperty p, float nextValue)
	{
        // A float entry is updated in place, so anything holding that PropertyItem sees the new
        // value. A missing entry, or one of the wrong type (which logs an error), is replaced with
        // a new item.
        var floatProperty = GetGlobalFloat(p);
		if (floatProperty != null)
		{
            floatProperty.InitializeValue(nextValue);
			return;
		}

		GetGlobalRules()[p] = new PropertyItem<float>(nextValue);
	}

    /// <summary>
    /// Same flow as SetGlobalFloat, for int rules.
    /// </summary>
    public void SetGlobalInt(CreateGameProperty p, int nextValue)
    {
        var intProperty = GetGlobalInt(p);
        if (intProperty != null)
        {
            intProperty.InitializeValue(nextValue);
            return;
        }

        GetGlobalRules()[p] = new PropertyItem<int>(nextValue);
    }

	/// <summary>
	/// Returns null both when the key is missing and when it holds a non-float item; only the
	/// second case logs an error.
	/// </summary>
	public PropertyItem<float> GetGlobalFloat(CreateGameProperty p)
	{
		if (globalRules == null)
			return null;

		object result;
		if (globalRules.TryGetValue(p, out result))
		{
			var propertyItem = result as PropertyItem<float>;
			if (propertyItem != null)
				return propertyItem;

			Debug.LogError("Tried to retrieve non-float multiplier " + p);
		}

		return null;
	}

    public PropertyItem<int> GetGlobalInt(CreateGameProperty p)
    {
        if (globalRules == null)
            return null;

        object result;
        if (globalRules.TryGetValue(p, out result))
        {
            var propertyItem = result as PropertyItem<int>;
            if (propertyItem != null)
                return propertyItem;

            Debug.LogError("Tried to retrieve non-int property" + p);
        }

        return null;
    }

	/// <summary>
	/// An override's enabled flag wins when it is set; otherwise each entity type asks its own
	/// default table. A natural resource uses the default of the item it produces, and any other
	/// type counts as enabled.
	/// </summary>
	public bool DerivedEnabledState(EntityId entityId)
	{
		EntityOverride modification;
		if (overrides != null && overrides.TryGetValue(entityId, out modification) && modification.enabled != null)
			return modification.enabled.value;

		switch(entityId.type)
		{
		case EntityType.Building:
			return Data.IsBuildingEnabledDefault(entityId.AsBuilding);
		case EntityType.Structure:
			return Data.IsStructureEnabledDefault(entityId.AsStructure);
		case EntityType.Item:
			return Data.IsItemEnabledDefault(entityId.AsItem);
		case EntityType.NaturalResource:
			return Data.IsItemEnabledDefault(Item.ItemFromNaturalResource(entityId.AsNaturalResource));
		case EntityType.Recipe:
			return Data.IsRecipeEnabledDefault(entityId.AsRecipe);
		case EntityType.ItemConveyor:
			return Data.IsItemConveyorEnabledDefault(entityId.AsItemConveyor);
		case EntityType.CursorTool:
			return Data.IsCursorToolEnabledDefault(entityId.AsCursorTool);
		case EntityType.FarmingAction:
			return Data.IsFarmingActionEnabledDefault(entityId.AsFarmingAction);
		}
		return true;
	}

	// Return whether global terraforming state is enabled.
	public bool DerivedTerraformingState()
	{
		object result;
		// A missing rule table counts as enabled. A missing or
		// non-int entry means enabled; only a stored value of 1 counts as on.
		if (globalRules != null && globalRules.TryGetValue(CreateGameProperty.TerraformingMode, out result))
		{
			var propertyItem = result as PropertyItem<int>;
			if (propertyItem != null)
				return propertyItem.value == 1;
		}

		return true;
	}

	/// <summary>
	/// A missing or non-float rule gives 1.0, so multiplying by the result leaves values unchanged;
	/// a stored 1.5 returns 1.5.
	/// </summary>
	public float DerivedMultiplier(CreateGameProperty p)
	{		
	    var propertyItem = GetGlobalFloat(p);
	    if (propertyItem != null)
	        return propertyItem.value;
		
		return 1.0f;
	}

	/// <summary>
	/// The override must be a boxed int; any other stored type falls through to the building
	/// default. Non-buildings, and buildings with no default, get 0.
	/// </summary>
	public int DerivedMaxWorkers(EntityId entityId)
	{
		object result;
		if ((result = GetEntityRule(entityId, CreateGameProperty.ObjectPropertyMaxWorkers)) is int)
			return (int)result;

        BuildingType buildingType;
		BuildingDef buildingDefault;
		if (entityId.TryAsBuilding(out buildingType) && Data.Instance.defaultBuildingDefs.TryGetValue(buildingType, out buildingDefault))
		{
			return buildingDefault.maxWorkerCount;
		}
		return 0;
	}

	/// <summary>
	/// Same lookup as DerivedMaxWorkers, but the last fallback is 25 instead of 0.
	/// </summary>
	public int DerivedWorkerBonus(EntityId entityId)
	{
		object result;
		if ((result = GetEntityRule(entityId, CreateGameProperty.ObjectPropertyWorkerBonus)) is int)
			return (int)result;

        BuildingType buildingType;
		BuildingDef buildingDefault;
		if (entityId.TryAsBuilding(out buildingType) && Data.Instance.defaultBuildingDefs.TryGetValue(buildingType, out buildingDefault))
		{
			return buildingDefault.bonusPerWorker;
		}
		return 25;
	}

	/// <summary>
	/// Reads the override's productionTime field directly instead of going through GetEntityRule.
	/// Without it, only recipes with a default have a time; anything else logs an error and returns
	/// 0.
	/// </summary>
	public float DerivedProductionTime(EntityId entityId)
	{
		EntityOverride modification;
		if (overrides != null && overrides.TryGetValue(entityId, out modification) && modification.productionTime != null)
			return modification.productionTime.value;

		RecipeType recipeType;
		Recipe recipeDefault;
		if (entityId.TryAsRecipe(out recipeType) && Data.Instance.defaultRecipeDefs.TryGetValue(recipeType, out recipeDefault))
		{
			return recipeDefault.craftingTime;
		}
		Debug.LogError("No default production time for " + entityId);
		return 0;
	}

    /// <summary>
    /// Uses a float override, else the item's house sell data, else 0.
    /// </summary>
    public float DerivedHappinessDuration(EntityId entityId)
    {
		object result;
		if ((result = GetEntityRule(entityId, CreateGameProperty.ObjectPropertyHappinessDuration)) is float)
			return (float)result;

        ItemType itemType;
		HouseSellData itemDefault;
        if (entityId.TryAsItem(out itemType) && Data.Instance.houseSellData.TryGetValue(itemType, out itemDefault))
		{
            return itemDefault.happinessDuration;
		}
		return 0;
    }

	public float DerivedConsumptionTime(EntityId entityId)
	{
		object result;
		if ((result = GetEntityRule(entityId, CreateGameProperty.ObjectPropertyConsumptionTime)) is float)
			return (float)result;

        ItemType itemType;
		HouseSellData itemDefault;
        if (entityId.TryAsItem(out itemType) && Data.Instance.houseSellData.TryGetValue(itemType, out itemDefault))
		{
			return itemDefault.consumptionDuration;
		}
		return 0;
	}

	/// <summary>
	/// The category is stored as an int and cast back to ItemType; an item without sell data gives
	/// ItemType.None.
	/// </summary>
	public ItemType DerivedSellCategory(EntityId entityId)
	{
		object result;
		if ((result = GetEntityRule(entityId, CreateGameProperty.ObjectPropertySellCategory)) is int)
			return (ItemType)(int)result;

        ItemType itemType;
		HouseSellData itemDefault;
        if (entityId.TryAsItem(out itemType) && Data.Instance.houseSellData.TryGetValue(itemType, out itemDefault))
		{
			return itemDefault.sellCategory;
		}
		return ItemType.None;
	}

    public ItemType DerivedSatisfactionCategory(EntityId entityId)
    {
        object result;
        if ((result = GetEntityRule(entityId, CreateGameProperty.ObjectPropertySatisfactionCategory)) is int)
            return (ItemType)(int)result;

        ItemType itemType;
        HouseSellData itemDefault;
        if (entityId.TryAsItem(out itemType) && Data.Instance.houseSellData.TryGetValue(itemType, out itemDefault))
        {
            return itemDefault.satisfactionCategory;
        }
        return ItemType.None;
    }

    /// <summary>
    /// Returns either the stored override list or the default recipe's own list, not a copy, so
    /// changing the result changes that stored data.
    /// </summary>
    public ItemList DerivedExternallyRequiredResource(EntityId entityId)
    {
        object result;
        if ((result = GetEntityRule(entityId, CreateGameProperty.ObjectPropertyNaturalResourceInput)) is ItemList)
            return (ItemList)result;

        RecipeType recipeType;
        Recipe recipeDefault;
        if (entityId.TryAsRecipe(out recipeType) && Data.Instance.defaultRecipeDefs.TryGetValue(recipeType, out recipeDefault))
        {
            return recipeDefault.externallyRequiredResources;
        }
        return null;
    }

    public int DerivedMinHouseLevel(EntityId entityId)
	{
		object result;
		if ((result = GetEntityRule(entityId, CreateGameProperty.ObjectPropertySellMinHouseLevel)) is int)
			return (int)result;

        ItemType itemType;
		HouseSellData itemDefault;
        if (entityId.TryAsItem(out itemType) && Data.Instance.houseSellData.TryGetValue(itemType, out itemDefault))
		{
			return itemDefault.minHouseLevel;
		}
		return 0;
	}

	/// <summary>
	/// The override list is returned directly. Otherwise the result is GameUtility's reusable list
	/// holding a single entry: the item's coin type and gold value.
	/// </summary>
	public ItemList DerivedSellValue(EntityId entityId)
	{
		EntityOverride modification;
		if (overrides != null && overrides.TryGetValue(entityId, out modification) && modification.sellValue != null)
			return modification.sellValue;

		ItemType itemType;
		HouseSellData itemDefault;
		if (entityId.TryAsItem(out itemType) && Data.Instance.houseSellData.TryGetValue(itemType, out itemDefault))
		{
            // Clearing first drops whatever an earlier call left in the reusable list.
            var result = GameUtility.reusableItemListObj;
            result.Clear();
            result.AddItem(itemDefault.coinType, itemDefault.goldValue);

			return result;
		}
		return null;
	}

	/// <summary>
	/// An int[] override wins. For buildings, MaxCount and PopulationProvided read the matching
	/// default arrays, and any other property returns null without logging. Non-building ids log an
	/// error and return null.
	/// </summary>
	public int[] DerivedMaxCount(CreateGameProperty property, EntityId entityId)
	{
		int[] result;
		if ((result = GetEntityRule(entityId, property) as int[]) != null)
			return result;
			
		BuildingType buildingType;
		if (entityId.TryAsBuilding(out buildingType))
		{
			if (property == CreateGameProperty.ObjectPropertyMaxCount)
			{
				BuildingDef buildingDefault;
				if (Data.Instance.defaultBuildingDefs.TryGetValue(buildingType, out buildingDefault))
				{
					return buildingDefault.maxCount;
				}
			}
			else
			{
				BuildingDef buildingDefault;
				if (property == CreateGameProperty.ObjectPropertyPopulationProvided && Data.Instance.defaultBuildingDefs.TryGetValue(buildingType, out buildingDefault))
				{
					return buildingDefault.populationProvided;
				}
			}
		}
		else
		{
			Debug.LogError("No method specified for deriving max count of type " + entityId.type);
		}

		return null;
	}

	/// <summary>
	/// An override name wins; otherwise each type has its own TextDisplay lookup, and an unknown
	/// type logs an error and falls back to the id's string form.
	/// </summary>
	public string DerivedNameForEntity(EntityId entityId)
	{
		EntityOverride modification;
		if (overrides != null && overrides.TryGetValue(entityId, out modification) && modification.name != null)
			return modification.name;

		switch(entityId.type)
		{
		case EntityType.Building:
			return TextDisplay.DefaultLabelForBuilding(entityId.AsBuilding);
		case EntityType.Recipe:
			return TextDisplay.DefaultLabelForRecipeType(entityId.AsRecipe);
		case EntityType.Structure:
			return TextDisplay.DefaultLabelForStructureType(entityId.AsStructure);
		case EntityType.Item:
			return TextDisplay.CachedLabelForItem(entityId.AsItem);
		case EntityType.CursorTool:
			return TextDisplay.LabelForCursorTool(entityId.AsCursorTool);
		case EntityType.FarmingAction:
			return TextDisplay.LabelForFarmingAction(entityId.AsFarmingAction);
		case EntityType.ItemConveyor:
			return TextDisplay.CachedLabelForItem(entityId.AsItemConveyor);
        case EntityType.NaturalResource:
            return TextDisplay.LabelForNaturalResource(entityId.AsNaturalResource);

        }

		Debug.LogError("No name lookup provided for entity " + entityId);
		return entityId.ToString();
	}

	/// <summary>
	/// Appends to targetList without clearing it. A non-null recipe list on the override replaces
	/// the defaults entirely, even when it is empty; the override stores recipes as ints, which are
	/// cast back here.
	/// </summary>
	public void DerivedRecipesForBuilding(BuildingType b, List<RecipeType> targetList)
	{
		EntityId buildingId = Building.ToId(b);
		EntityOverride modification;
		if (overrides != null && overrides.TryGetValue(buildingId, out modification) && modification.recipes != null)
		{
			foreach(int r in modification.recipes)
			{
				targetList.Add((RecipeType)r);
			}
		}
		else
		{
			List<RecipeType> result;
			if (Data.Instance.defaultBuildingRecipes.TryGetValue(b, out result))
			{
				foreach(RecipeType recipe in result)
				{
					targetList.Add(recipe);
				}
			}
		}
	}

	public EntityOverride GetCurrentOverride(EntityId entityId)
	{
		EntityOverride result;
		if (overrides != null && overrides.TryGetValue(entityId, out result))
			return result;
		return null;
	}

	/// <summary>
	/// Creates the table and the entity's entry when either is missing, so the result is never
	/// null.
	/// </summary>
	public EntityOverride GetOrCreateOverride(EntityId entityId)
	{
		EntityOverride result;
		if (overrides == null)
			overrides = new Dictionary<EntityId, EntityOverride>();
		if (overrides.TryGetValue(entityId, out result) == false)
		{
			result = overrides[entityId] = new EntityOverride(entityId);
		}
		return result;
	}

    /// <summary>
    /// When the first input is added to a recipe, the override's list is seeded with the recipe's
    /// default inputs, so the new item extends the defaults instead of replacing them. At that
    /// point r needs an entry in defaultRecipeDefs.
    /// </summary>
    public void AddRecipeInput(RecipeType r, ItemType t, int count)
    {
        EntityOverride recipeModification = GetOrCreateOverride(EntityId.FromRecipe(r));
        if (recipeModification.inputs == null)
        {
            recipeModification.inputs = new ItemList();
            recipeModification.inputs.AddList(Data.Instance.defaultRecipeDefs[r].inputs);
        }

        recipeModification.inputs.AddItem(t, count);
    }

	/// <summary>
	/// Maps a property to its string key; properties not listed here log an error and return null.
	/// </summary>
	public static string KeyForProperty(CreateGameProperty p)
	{
		switch(p)
		{
			case CreateGameProperty.TerraformingMode: return "terraformingMode";
            case CreateGameProperty.MinecartsUseGravity: return "minecartsUseGravity";
			case CreateGameProperty.OverallProductionMultiplier: return "overallProductionMultiplier";
			case CreateGameProperty.ResearchSpeedMultiplier: return "researchSpeedMultiplier";
			case CreateGameProperty.ResearchCostMultiplier: return "researchCostMultiplier";
            case CreateGameProperty.HappinessDecayMultiplier: return "happinessDecayMultiplier";
			case CreateGameProperty.ConsumptionSpeedMultiplier: return "consumptionSpeedMultiplier";

			case CreateGameProperty.ObjectPropertyHappinessDuration: return "happinessDuration";
			case CreateGameProperty.ObjectPropertyConsumptionTime: return "consumptionTime";
			case CreateGameProperty.ObjectPropertySellMinHouseLevel: return "minHouseLevel";
            case CreateGameProperty.ObjectPropertyNaturalResourceInput: return "naturalResourceInput";
            case CreateGameProperty.ObjectPropertySatisfactionCategory: return "satisfactionCategory";
			case CreateGameProperty.ObjectPropertySellCategory: return "sellCategory";
			case CreateGameProperty.ObjectPropertyMaxCount: return "maxCount";
			case CreateGameProperty.ObjectPropertyPopulationProvided: return "populationProvided";
			case CreateGameProperty.ObjectPropertyMaxWorkers: return "maxWorkers";
			case CreateGameProperty.ObjectPropertyWorkerBonus: return "bonusPerWorker";
		}
		Debug.LogError("No key specified for global property " + p);
		return null;
	}

    /// <summary>
    /// With no rule, gravity is on; a stored int counts as on only when it is 1, so 0 or 2 turns it
    /// off.
    /// </summary>
    public bool DerivedMinecartGravityState()
    {        
        var propertyItem = GetGlobalInt(CreateGameProperty.MinecartsUseGravity);
        if (propertyItem == null)
            return true;

        return propertyItem.value == 1;
    }
}
