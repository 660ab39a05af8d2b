/*
 * Holds one building type's configurable definition and applies it to Building instances.
 * LoadDefault resets the definition from the shared default definition for the same type, copying
 * lists and arrays so edits do not reach those defaults, and then recomputes derived flags.
 * ConfigureBuilding pushes the settings onto a building's inventory, filters and inputs, expanding
 * filters into concrete items. CalcDefaultProgressItems fills the private progress-item list from
 * power-type items consumed by this building's potential recipes. LoadDefault clears that list
 * without refilling it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;


public class BuildingDef
{
    public readonly BuildingType type;
    public int maxWorkerCount;
    public int bonusPerWorker;
    public bool canSupportWorkers;
    public bool enabled;
    public bool isStorage;
    public bool isMarket;
    public bool usesSharedInventory;
    public bool isAdjacentTransferAllowed;
    public bool hasItemFilter;
    public int footprintOverride;
    public int footprintHeightOverride;
    public int footprintBaseOverride;
    public int naturalResourceRadius;
    public float happinessBonusMultiplier;
    public bool allowAutoManageRecipes;
    public bool forceAutoManageRecipes;
    public bool allowMultipleRecipes;
    public bool drawInventoryAsGrid;
    public bool canLinkToWater;
    public bool canAbsorbWater;
    public ItemType distributedGoodsFilter;
    public List<ItemType> fixedInputItems;
    /// <summary>
    /// This list is private. It is filled only by CalcDefaultProgressItems and emptied by
    /// LoadDefault, and ConfigureBuilding turns each entry into a progress value on the building.
    /// </summary>
    List<ItemType> fixedProgressItems;
    /// <summary>
    /// The reference is readonly, but the contents are rebuilt in place by LoadDefault.
    /// </summary>
    public readonly ItemList cost;
    public int[] maxCount;
    public int[] populationProvided;

    public AccessPointTemplate[] accessPointTemplates;
    public bool hasPhysicalOutputItem;

    /// <summary>
    /// New definitions start enabled with an empty cost. All other settings keep their type
    /// defaults until LoadDefault runs.
    /// </summary>
    public BuildingDef(BuildingType t)
    {
        type = t;
        enabled = true;
        cost = new ItemList();
    }
    //Default behaviors are applied for some buildings/structures automatically
    public void ConfigureBuilding(Building b)
    {
	    // Settings are applied in order, and later steps override earlier ones. Base also forces
	    // slot uniqueness. Lodge prevents deletion, becomes an expandable house, and gets a fixed
	    // sellable filter and an item consumer.
	    b.inventory.isStorage = isStorage;
	    // The isMarket read here is the definition's value, which is assigned to the building on
	    // the next line.
	    b.inventory.forceSlotUniqueness = b.type == BuildingType.Lodge
	                                      || isMarket
	                                      || b.type == BuildingType.OmniTemple
	                                      || b.type == BuildingType.Packager;
	    b.isMarket = isMarket;
        b.inventory.isDeletionPrevented = b.type == BuildingType.Lodge;
        // This overrides the expression above for Base, which is not listed there.
        if(b.type == BuildingType.Base)
	        b.inventory.forceSlotUniqueness = true;
        b.inventory.isExpandableHouse = b.type == BuildingType.Lodge;
        b.inventory.usesSharedInventory = usesSharedInventory;
        b.inventory.drawAsGrid = drawInventoryAsGrid;
        b.allowMultipleRecipes = allowMultipleRecipes;
	    b.isAdjacentTransferAllowed = isAdjacentTransferAllowed;
		b.canLinkToWater = canLinkToWater;
		b.canPotentiallyAbsorbWater = canAbsorbWater;
        b.happinessBonusMultiplier = happinessBonusMultiplier;
        
        if(distributedGoodsFilter != ItemType.None)
	        b.distributedGoodsCategories.AddRange(Crafting.ItemsAndFiltersInFilter(distributedGoodsFilter));
        if(b.type == BuildingType.Lodge)
        {
	        b.itemFilter = new PropertyItem<ItemType>();
	        b.itemFilter.isFixed = true;
	        b.itemFilter.InitializeValue(ItemType.FilterSellable);
	        b.itemConsumer = b.gameObject.AddComponent<ItemConsumer>();
	        b.itemConsumer.ConfigureHouse();
        }

        // This reads the flag just copied from the definition. A market type that matches none of
        // the branches gets a fixed filter with no initialized value.
        if (b.isMarket)
        {
	        b.itemFilter = new PropertyItem<ItemType>();
	        b.itemFilter.isFixed = true;
	        if (b.type == BuildingType.Market)
	        {
		        b.itemFilter.InitializeValue(ItemType.FilterMarketFood);
	        }
	        else if (b.type == BuildingType.GeneralGoods)
	        {
		        b.itemFilter.InitializeValue(ItemType.FilterMarketGeneralGoods);
	        }
	        else if (b.type == BuildingType.Hospital)
	        {
		        b.itemFilter.InitializeValue(ItemType.FilterMarketHospital);
	        }
	        else if (b.type == BuildingType.FancyFoods)
	        {
		        b.itemFilter.InitializeValue(ItemType.FilterCategorySpecialtyGourmet);
	        }
	        else if (b.type == BuildingType.SpecialtyGoods)
	        {
		        b.itemFilter.InitializeValue(ItemType.FilterMarketSpecialtyGoods);
	        }
        }
        // Filters that are not conversion filters are expanded recursively into physical item
        // types. Conversion filters and plain items are added as they are.
        if(fixedInputItems != null)
	        foreach (ItemType type in fixedInputItems)
	        {
				if(Item.IsFilter(type) && !Item.IsConversionFilter(type))
				{
					foreach (ItemType physicalType in Crafting.PhysicalItemsInRecursiveFilter(type))
					{
						b.fixedInputItems.Add(physicalType);
					}
				}
				else
					b.fixedInputItems.Add(type);
	        }

        if (fixedProgressItems != null)
	        foreach (ItemType type in fixedProgressItems)
	        {
		        b.CreateProgressValueForElement(type);
	        }

        // Because this step runs last, it replaces any Lodge or market filter set above with a
        // filter that is not fixed and that reports changes to the building.
        if (hasItemFilter)
        {
		    b.itemFilter = new PropertyItem<ItemType>(b.OnPropertyChanged);
        }
    }

    /// <summary>
    /// A definition supports workers only when maxWorkerCount is positive, so 0 gives false.
    /// </summary>
    public void CalculateMetadata()
    {
        canSupportWorkers = maxWorkerCount > 0;
    }

    /// <summary>
    /// Clears the cost and lists and nulls the count arrays before copying. If there is no default
    /// for this type, the scalar fields keep their current values and only these resets and
    /// CalculateMetadata apply.
    /// </summary>
    public void LoadDefault()
    {
	    cost.Clear();
	    fixedInputItems?.Clear();
	    fixedProgressItems?.Clear();

	    maxCount = null;
	    populationProvided = null;
	    if (Data.Instance.defaultBuildingDefs.TryGetValue(type, out BuildingDef def))
	    {
		    happinessBonusMultiplier = def.happinessBonusMultiplier;
		    allowMultipleRecipes = def.allowMultipleRecipes;
		    enabled = def.enabled;
		    maxWorkerCount = def.maxWorkerCount;
		    bonusPerWorker = def.bonusPerWorker;
		    isStorage = def.isStorage;
		    usesSharedInventory = def.usesSharedInventory;
		    isAdjacentTransferAllowed = def.isAdjacentTransferAllowed;
		    canLinkToWater = def.canLinkToWater;
		    canAbsorbWater = def.canAbsorbWater;
		    hasItemFilter = def.hasItemFilter;
		    footprintOverride = def.footprintOverride;
		    footprintHeightOverride = def.footprintHeightOverride;
		    footprintBaseOverride = def.footprintBaseOverride;
		    allowAutoManageRecipes = def.allowAutoManageRecipes;
		    forceAutoManageRecipes = def.forceAutoManageRecipes;
		    allowMultipleRecipes = def.allowMultipleRecipes;
		    drawInventoryAsGrid = def.drawInventoryAsGrid;
		    isMarket = def.isMarket;
		    naturalResourceRadius = def.naturalResourceRadius;
		    distributedGoodsFilter = def.distributedGoodsFilter;

		    // AddRange copies the elements, so later edits to this list do not touch the default
		    // definition's list.
		    if(def.fixedInputItems != null)
		    {
			    if (fixedInputItems == null)
				    fixedInputItems = new List<ItemType>();
			    fixedInputItems.AddRange(def.fixedInputItems);
		    }
		    
		    // The arrays are copied into new arrays of the same length, so changing an entry here
		    // leaves the default unchanged.
		    if (def.maxCount != null)
		    {
			    maxCount = new int[def.maxCount.Length];
			    Array.Copy(def.maxCount, maxCount, maxCount.Length);
		    }
		    

		    if (def.populationProvided != null)
		    {
			    populationProvided = new int[def.populationProvided.Length];
			    Array.Copy(def.populationProvided, populationProvided, populationProvided.Length);
		    }
		    
		    if (def.accessPointTemplates != null)
		    {
			    accessPointTemplates = new AccessPointTemplate[def.accessPointTemplates.Length];
			    Array.Copy(def.accessPointTemplates, accessPointTemplates, accessPointTemplates.Length);
		    }

		    cost.AddList(Data.DefaultCostForBuilding(type));
	    }

	    // This runs whether or not a default was found, so canSupportWorkers always matches
	    // maxWorkerCount.
	    CalculateMetadata();
    }

    /// <summary>
    /// Adds to the list without clearing it, so calling this twice adds each item again.
    /// </summary>
    public void CalcDefaultProgressItems()
    {
	    List<ItemType> itemTypes = Crafting.ItemsAndFiltersInFilter(ItemType.FilterPowerType);
	    
	    foreach (ItemType itemType in itemTypes)
	    {
			// Physical utility items are skipped, so only the remaining power-type entries are
			// considered.
			if(Item.IsPhysicalUtility(itemType))
				continue;
			//track items consumed by this building.
			bool isConsumed = false;
			// An item is consumed if any potential recipe for this building lists it as an input.
			// Recipes that are not found are skipped.
			foreach (RecipeType recipeType in Crafting.PotentialRecipeTypesForBuilding(type))
			{
			    Recipe recipe = Crafting.GetRecipe(recipeType);
			    if (recipe != null && recipe.inputs.Count(itemType) > 0)
			    {
					isConsumed = true;
			    }
			}
			if (isConsumed)
			{
				if (fixedProgressItems == null)
					fixedProgressItems = new List<ItemType>();
				fixedProgressItems.Add(itemType);
			}
	    }
    }
}
