using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rules over ItemType. Kinds are read off the numeric bands of ItemType (filters, upgrades,
/// utilities, knowledge, currencies, agents); which items a filter holds comes from Crafting's
/// filter caches.
/// </summary>
public static class Item
{
	/// <summary>
	/// Items that one package holds.
	/// </summary>
	public const int packageCapacity = 4;

	const int filterBand = 10000;
	const int upgradeBand = 20000;
	const int utilityBand = 30000;
	const int researchBand = 40000;
	const int infiniteResearchBand = 45000;
	const int currencyBand = 50000;
	const int agentBand = 60000;
	const int agentBandEnd = 70000;
	/// <summary>
	/// Items added by a rule set get ids from here up (RuleSet.GetNextId); they are physical items.
	/// </summary>
	const int firstCustomItem = 1000000;
	/// <summary>
	/// A package has no ItemType member of its own: it is its item's value with this bit set.
	/// </summary>
	const int packageFlag = 1 << 30;

	#region Kinds

	public static bool IsFilter(ItemType t)
	{
		return InBand(t, filterBand, upgradeBand);
	}

	public static bool IsUpgrade(ItemType t)
	{
		return InBand(t, upgradeBand, utilityBand);
	}

	public static bool IsUtility(ItemType t)
	{
		return InBand(t, utilityBand, researchBand);
	}

	/// <summary>
	/// Both knowledge bands, the plain one and the incremental one.
	/// </summary>
	public static bool IsResearch(ItemType t)
	{
		return InBand(t, researchBand, currencyBand);
	}

	/// <summary>
	/// The incremental knowledge entries (speeds and limits), which can be researched again and
	/// again up to their maximum.
	/// </summary>
	public static bool IsInfiniteResearch(ItemType t)
	{
		return InBand(t, infiniteResearchBand, currencyBand);
	}

	public static bool IsCurrency(ItemType t)
	{
		return InBand(t, currencyBand, agentBand);
	}

	/// <summary>
	/// Anything in the agent band: the rule set knows these as item conveyors.
	/// </summary>
	public static bool IsWorkerUnit(ItemType t)
	{
		return InBand(t, agentBand, agentBandEnd);
	}

	/// <summary>
	/// Agents that walk or sail by their own behaviours (ItemAgent).
	/// </summary>
	public static bool IsItemAgent(ItemType t)
	{
		switch (t)
		{
		case ItemType.Worker:
		case ItemType.Wagon:
		case ItemType.Harvester:
		case ItemType.FishingBoat:
		case ItemType.Caravan:
		case ItemType.CargoBoat:
			return true;
		}
		return false;
	}

	/// <summary>
	/// Agents carried along rails, pipes and paths (the conveyors AgentManager.CreateConveyor
	/// makes).
	/// </summary>
	public static bool IsConveyor(ItemType t)
	{
		switch (t)
		{
		case ItemType.RailCart:
		case ItemType.SteamTrainEngine:
		case ItemType.ManaPipeItem:
		case ItemType.PhysicalItemMover:
			return true;
		}
		return false;
	}

	public static bool IsBoat(ItemType t)
	{
		return t == ItemType.FishingBoat || t == ItemType.CargoBoat;
	}

	/// <summary>
	/// A plain item that can lie in a slot: the first band (after None) or a custom item. Packages
	/// are physical too, but not by default.
	/// </summary>
	public static bool IsDefaultPhysicalItem(ItemType t)
	{
		int value = (int)t;
		if (t == ItemType.Invalid || IsPackage(t))
		{
			return false;
		}
		return (value > 0 && value < filterBand) || value >= firstCustomItem;
	}

	/// <summary>
	/// The power utility that travels as items through pipes and so fills slots; the other power
	/// types are charge values without a slot.
	/// </summary>
	public static bool IsPhysicalUtility(ItemType t)
	{
		return t == ItemType.UtilitySteamPower;
	}

	/// <summary>
	/// Filters whose slots count units rather than items: an item put in adds its converted value
	/// and the slot is filled with the filter itself.
	/// </summary>
	public static bool IsConversionFilter(ItemType t)
	{
		return t == ItemType.FilterFuel || t == ItemType.FilterSchoolKnowledge;
	}

	/// <summary>
	/// The satisfaction categories that houses consume from.
	/// </summary>
	public static bool IsDynamicConsumptionFilter(ItemType t)
	{
		return Crafting.satisfactionCategories.Contains(t);
	}

	public static bool IsEnabled(ItemType t)
	{
		ItemDef def = Crafting.GetCachedItemDef(t);
		return def != null && def.enabled;
	}

	static bool InBand(ItemType t, int start, int end)
	{
		int value = (int)t;
		return value >= start && value < end;
	}

	#endregion

	#region Packages

	public static bool IsPackage(ItemType t)
	{
		return t != ItemType.Invalid && ((int)t & packageFlag) != 0;
	}

	public static bool IsPackable(ItemType t)
	{
		return IsDefaultPhysicalItem(t);
	}

	public static ItemType PackedItem(ItemType t)
	{
		return (ItemType)((int)t | packageFlag);
	}

	public static ItemType UnpackedItem(ItemType t)
	{
		return (ItemType)((int)t & ~packageFlag);
	}

	#endregion

	#region Filters

	/// <summary>
	/// True when item is the filter itself or lies in it, directly or through a sub-filter
	/// (Crafting's cache). FilterAnything, FilterPackable and FilterPackage list no members: they
	/// hold every item, every packable item and every package.
	/// </summary>
	public static bool MatchesFilterCache(ItemType item, ItemType filter)
	{
		if (item == filter)
		{
			return true;
		}
		if (!IsFilter(filter))
		{
			return false;
		}
		switch (filter)
		{
		case ItemType.FilterAnything:
			return item != ItemType.None;
		case ItemType.FilterPackable:
			return IsPackable(item);
		case ItemType.FilterPackage:
			return IsPackage(item);
		}
		HashSet<ItemType> members = Crafting.ItemsAndFiltersInRecursiveFilter(filter);
		return members != null && members.Contains(item);
	}

	/// <summary>
	/// True when item matches any entry of the set; a null set matches nothing.
	/// </summary>
	public static bool MatchesFilterSet(ItemType item, HashSet<ItemType> filters)
	{
		if (filters == null)
		{
			return false;
		}
		if (filters.Contains(item))
		{
			return true;
		}
		foreach (ItemType filter in filters)
		{
			if (MatchesFilterCache(item, filter))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// As MatchesFilterCache, but a package also matches what its item matches, and None stands for
	/// no filter (everything passes).
	/// </summary>
	public static bool MatchesPackageFilter(ItemType item, ItemType filter)
	{
		if (filter == ItemType.None || MatchesFilterCache(item, filter))
		{
			return true;
		}
		return IsPackage(item) && MatchesFilterCache(UnpackedItem(item), filter);
	}

	/// <summary>
	/// How many units of the filter one item gives: 0 when it does not match, else 1.
	/// </summary>
	public static int ConvertedFilterValue(ItemType item, ItemType filter)
	{
		return MatchesFilterCache(item, filter) ? 1 : 0;
	}

	/// <summary>
	/// Clears result, then adds each item that matches none of the filters.
	/// </summary>
	public static void ItemsNotInFilterList(IEnumerable<ItemType> items, HashSet<ItemType> filters, HashSet<ItemType> result)
	{
		result.Clear();
		foreach (ItemType item in items)
		{
			if (!MatchesFilterSet(item, filters))
			{
				result.Add(item);
			}
		}
	}

	/// <summary>
	/// Adds to result the items wanted both by the list and by the accepting side. Entries on
	/// either side may be filters; the narrower of a matching pair is added. An empty list wants
	/// whatever is accepted; a null accepted set accepts nothing.
	/// </summary>
	public static void LoadMergedIntoList(List<ItemType> wanted, HashSet<ItemType> accepted, HashSet<ItemType> result)
	{
		if (accepted == null)
		{
			return;
		}
		if (wanted == null || wanted.Count == 0)
		{
			result.UnionWith(accepted);
			return;
		}
		foreach (ItemType wantedItem in wanted)
		{
			foreach (ItemType acceptedItem in accepted)
			{
				if (MatchesFilterCache(acceptedItem, wantedItem))
				{
					result.Add(acceptedItem);
				}
				else if (MatchesFilterCache(wantedItem, acceptedItem))
				{
					result.Add(wantedItem);
				}
			}
		}
	}

	/// <summary>
	/// Adds count different physical items of the filter, picked at random (all of them when the
	/// filter holds fewer).
	/// </summary>
	public static void LoadRandomItemsFromFilter(ItemType filter, int count, List<ItemType> result)
	{
		HashSet<ItemType> members = Crafting.PhysicalItemsInRecursiveFilter(filter);
		if (members == null)
		{
			return;
		}
		List<ItemType> candidates = new List<ItemType>(members);
		for (int i = 0; i < count && candidates.Count > 0; i++)
		{
			int index = UnityEngine.Random.Range(0, candidates.Count);
			result.Add(candidates[index]);
			candidates.RemoveAt(index);
		}
	}

	#endregion

	#region Transfers

	/// <summary>
	/// Moves up to maxCount items of type from one inventory into the other (never into output
	/// slots), or nothing when fewer than minCount can move.
	/// </summary>
	public static Inventory.TransferResultData TryTransfer(ItemType type, int minCount, int maxCount, Inventory from, Inventory to)
	{
		if (type == ItemType.None)
		{
			return new Inventory.TransferResultData(0, 0, ItemTransferResult.NoItemSpecified);
		}
		int available = Mathf.Min(maxCount, from.Count(type));
		if (available <= 0 || available < minCount)
		{
			return new Inventory.TransferResultData(0, 0, ItemTransferResult.InsufficientSourceItem);
		}
		if (to.isOutputOnly || !to.IsCompatibleType(type))
		{
			return new Inventory.TransferResultData(0, 0, ItemTransferResult.IncompatibleType);
		}
		int amount = Mathf.Min(available, to.RemainingItemCapacity(type, SlotFilter.ExcludeOutput));
		if (amount <= 0 || amount < minCount)
		{
			return new Inventory.TransferResultData(0, 0, ItemTransferResult.NotEnoughSpace);
		}
		int moved = to.TryDepositIntoPreferredSlot(type, amount);
		from.RemoveItem(type, moved);
		to.CalcItemListMetadata();
		ItemTransferResult resultCode = moved >= available ? ItemTransferResult.Success : ItemTransferResult.Partial;
		return new Inventory.TransferResultData(moved > 0 ? 1 : 0, moved, resultCode);
	}

	#endregion

	#region Conversions between items and other entities

	public static ItemType ItemFromNaturalResource(NaturalResource r)
	{
		switch (r)
		{
		case NaturalResource.Tree: return ItemType.Wood;
		case NaturalResource.AppleTree: return ItemType.Apple;
		case NaturalResource.PearTree: return ItemType.Pear;
		case NaturalResource.Wheat: return ItemType.Grain;
		case NaturalResource.FishSource: return ItemType.Fish;
		case NaturalResource.HerbBush: return ItemType.Herb;
		case NaturalResource.BerryBush: return ItemType.Berries;
		case NaturalResource.CarrotPlant: return ItemType.Carrot;
		case NaturalResource.PotatoPlant: return ItemType.Potato;
		case NaturalResource.TomatoPlant: return ItemType.Tomato;
		case NaturalResource.CottonPlant: return ItemType.Cotton;
		case NaturalResource.SugarCane: return ItemType.Sugar;
		case NaturalResource.DragonFruitTree: return ItemType.DragonFruit;
		case NaturalResource.CactusFruitTree: return ItemType.CactusFruit;
		case NaturalResource.Rock: return ItemType.Stone;
		case NaturalResource.IronOre: return ItemType.IronOre;
		case NaturalResource.CoalOre: return ItemType.Coal;
		case NaturalResource.GoldOre: return ItemType.GoldOre;
		case NaturalResource.WaterSource: return ItemType.Water;
		case NaturalResource.ManaCrystal: return ItemType.Mana;
		case NaturalResource.RedStone: return ItemType.GemRed;
		case NaturalResource.YellowStone: return ItemType.GemYellow;
		case NaturalResource.AquaStone: return ItemType.GemAqua;
		case NaturalResource.PurpleStone: return ItemType.GemPurple;
		}
		// CopperOre has no item.
		return ItemType.None;
	}

	public static NaturalResource NaturalResourceFromItem(ItemType t)
	{
		foreach (NaturalResource r in Enum.GetValues(typeof(NaturalResource)))
		{
			if (r != NaturalResource.None && ItemFromNaturalResource(r) == t)
			{
				return r;
			}
		}
		return NaturalResource.None;
	}

	/// <summary>
	/// The item a crop, tree or ore action places; None for the maintenance actions.
	/// </summary>
	public static ItemType PlantedItemFromFarmingAction(FarmingAction action)
	{
		switch (action)
		{
		case FarmingAction.PlaceGrain: return ItemType.Grain;
		case FarmingAction.PlaceHerb: return ItemType.Herb;
		case FarmingAction.PlaceSugar: return ItemType.Sugar;
		case FarmingAction.PlaceApple: return ItemType.Apple;
		case FarmingAction.PlaceBerries: return ItemType.Berries;
		case FarmingAction.PlaceCarrot: return ItemType.Carrot;
		case FarmingAction.PlacePotato: return ItemType.Potato;
		case FarmingAction.PlacePear: return ItemType.Pear;
		case FarmingAction.PlaceTomato: return ItemType.Tomato;
		case FarmingAction.PlaceCotton: return ItemType.Cotton;
		case FarmingAction.PlaceCactusFruit: return ItemType.CactusFruit;
		case FarmingAction.PlaceDragonFruit: return ItemType.DragonFruit;
		case FarmingAction.PlaceWood: return ItemType.Wood;
		case FarmingAction.ProspectStone:
		case FarmingAction.PlaceStone: return ItemType.Stone;
		case FarmingAction.ProspectCoal:
		case FarmingAction.PlaceCoal: return ItemType.Coal;
		case FarmingAction.ProspectIronOre:
		case FarmingAction.PlaceIronOre: return ItemType.IronOre;
		case FarmingAction.ProspectGoldOre:
		case FarmingAction.PlaceGoldOre: return ItemType.GoldOre;
		case FarmingAction.ProspectMana:
		case FarmingAction.PlaceMana: return ItemType.Mana;
		case FarmingAction.ProspectGemRed:
		case FarmingAction.PlaceGemRed: return ItemType.GemRed;
		case FarmingAction.ProspectGemYellow:
		case FarmingAction.PlaceGemYellow: return ItemType.GemYellow;
		case FarmingAction.ProspectGemAqua:
		case FarmingAction.PlaceGemAqua: return ItemType.GemAqua;
		case FarmingAction.ProspectGemPurple:
		case FarmingAction.PlaceGemPurple: return ItemType.GemPurple;
		}
		return ItemType.None;
	}

	/// <summary>
	/// The structure a planted item grows on: crops on farm tiles, trees in tree planters, ores in
	/// omni planters; None for anything else.
	/// </summary>
	public static StructureType RequiredPlantStructure(ItemType t)
	{
		switch (t)
		{
		case ItemType.Grain:
		case ItemType.Herb:
		case ItemType.Sugar:
		case ItemType.Berries:
		case ItemType.Carrot:
		case ItemType.Potato:
		case ItemType.Tomato:
		case ItemType.Cotton:
		case ItemType.CactusFruit:
		case ItemType.DragonFruit:
			return StructureType.FarmTile;
		case ItemType.Apple:
		case ItemType.Pear:
		case ItemType.Wood:
			return StructureType.TreePlanter;
		case ItemType.Stone:
		case ItemType.Coal:
		case ItemType.IronOre:
		case ItemType.GoldOre:
		case ItemType.Mana:
		case ItemType.GemRed:
		case ItemType.GemYellow:
		case ItemType.GemAqua:
		case ItemType.GemPurple:
			return StructureType.OmniPlanter;
		}
		return StructureType.None;
	}

	/// <summary>
	/// Prospecting finds ore in open ground, so it needs no structure; the placing actions need
	/// the structure their item grows on.
	/// </summary>
	public static StructureType RequiredPlantStructure(FarmingAction action)
	{
		if (FarmingActionTool.GetFarmingCategory(action) == FarmingCategory.Prospecting)
		{
			return StructureType.None;
		}
		return RequiredPlantStructure(PlantedItemFromFarmingAction(action));
	}

	public static ItemType ItemHarvestedFromSeed(ItemType seed)
	{
		switch (seed)
		{
		case ItemType.GrainSeeds: return ItemType.Grain;
		case ItemType.TreeSeeds: return ItemType.Wood;
		case ItemType.ManaSeeds: return ItemType.Mana;
		}
		return ItemType.None;
	}

	/// <summary>
	/// The charged crystal that a depleted one becomes when recharged; None for other items.
	/// </summary>
	public static ItemType RechargedVersion(ItemType depleted)
	{
		switch (depleted)
		{
		case ItemType.DepletedMana: return ItemType.PurifiedMana;
		case ItemType.DepletedFire: return ItemType.PurifiedFire;
		case ItemType.DepletedWater: return ItemType.PurifiedWater;
		case ItemType.DepletedEarth: return ItemType.PurifiedEarth;
		case ItemType.DepletedAir: return ItemType.PurifiedAir;
		}
		return ItemType.None;
	}

	#endregion

	/// <summary>
	/// How far agents look for a source of the item: natural resources within a bounded range,
	/// anything kept in buildings anywhere.
	/// </summary>
	public static int MaxResourceSearchDistance(ItemType t)
	{
		if (Crafting.naturalResourceFilters.Contains(t))
		{
			return Data.MaxSuggestionDistance;
		}
		return int.MaxValue;
	}

	/// <summary>
	/// After a custom icon is set on the def: the physical item is drawn with the icon's texture.
	/// The def is (re)registered in defs.
	/// </summary>
	public static void LoadItemDefImageData(ItemDef def, Dictionary<ItemType, ItemDef> defs)
	{
		if (def.sprite != null)
		{
			def.physicalItemTexture = def.sprite.texture;
		}
		defs[def.type] = def;
	}

	#region Text

	/// <summary>
	/// The name of the member (the number for a package or custom item), as saves store it.
	/// </summary>
	public static string Serialized(ItemType t)
	{
		return t.ToString();
	}

	/// <summary>
	/// Reads what Serialized wrote; null, empty or unreadable text gives None.
	/// </summary>
	public static ItemType Deserialized(string s)
	{
		ItemType result;
		if (string.IsNullOrEmpty(s) || !Enum.TryParse(s, out result))
		{
			return ItemType.None;
		}
		return result;
	}

	/// <summary>
	/// For log and debug lines, as Data.PrintedList writes lists.
	/// </summary>
	public static string PrintedItemList(IEnumerable<ItemType> items)
	{
		return Data.PrintedList(items);
	}

	#endregion
}
