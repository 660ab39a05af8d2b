using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A placed building: a square footprint around its block, access points that agents reach it
/// through, a slot inventory, the recipes it runs (RecipeInstance jobs), its upgrades and the links
/// to the natural resources, structures and connectors around it. BuildingDef.ConfigureBuilding
/// sets the per-type values; the subclasses change single steps of the production.
/// </summary>
[SelectionBase]
public class Building : BehaviorTarget
{
	/// <summary>Footprint side, in blocks, of a building whose definition gives none.</summary>
	public const int DefaultFootprintDiameter = 3;
	/// <summary>Capacity of a slot made for a recipe, a market category or a storage building without a level table.</summary>
	const int DefaultSlotCapacity = 20;
	/// <summary>A recipe slot holds at least this many crafts' worth of its item.</summary>
	const int CraftsPerRecipeSlot = 4;
	/// <summary>Capacity of the school knowledge slot (BackwardsCompatibility resets old saves to it).</summary>
	const int SchoolKnowledgeCapacity = 200;
	/// <summary>Seconds of game time between two re-checks of the jobs that are waiting.</summary>
	const float RecheckInterval = 1f;
	/// <summary>Water a building that absorbs water takes in, per linked water tile and second.</summary>
	const float AbsorbWaterPerTilePerSecond = 0.05f;

	// Identity and placement
	[System.NonSerialized] public BuildingType type;
	[System.NonSerialized] public Block block;
	[System.NonSerialized] public int facingDir;
	[System.NonSerialized] public List<AccessPoint> accessPoints;

	// Definition values (BuildingDef.ConfigureBuilding)
	[System.NonSerialized] public bool isMarket;
	[System.NonSerialized] public bool allowMultipleRecipes;
	[System.NonSerialized] public bool allowAutoManageRecipes;
	[System.NonSerialized] public bool canLinkToWater;
	[System.NonSerialized] public bool canPotentiallyAbsorbWater;
	[System.NonSerialized] public float happinessBonusMultiplier = 1f;
	[System.NonSerialized] public List<ItemType> distributedGoodsCategories;
	[System.NonSerialized] public List<ItemType> fixedInputItems;
	[System.NonSerialized] public PropertyItem<ItemType> itemFilter;
	[System.NonSerialized] public ItemConsumer itemConsumer;

	// Inventory
	[System.NonSerialized] public SlotInventory slotInventory;
	[System.NonSerialized] public HashSet<ItemType> uniqueOwnedItems;
	[System.NonSerialized] public ItemList combinedRecipeInputs;
	[System.NonSerialized] public HashSet<ItemType> combinedRecipeOutputs;

	// Recipes
	[System.NonSerialized] public List<RecipeInstance> currentlyAssignedRecipes;
	[System.NonSerialized] public bool isAutoManagingRecipes;
	/// <summary>Every job is retried at the end of the next load (FinalizeLoadFromData).</summary>
	[System.NonSerialized] public bool flagReassessAllRecipes;
	/// <summary>The default recipes replace the loaded ones at the end of the load.</summary>
	[System.NonSerialized] public bool selectDefaultRecipeDuringFinalize;

	// Upgrades and workers
	[System.NonSerialized] public Dictionary<RecipeType, int> upgradeList;
	[System.NonSerialized] public int workersAssigned;

	// Production speed: productionMultiplier = 1 + productionModifierBaseline + the dynamic parts.
	[System.NonSerialized] public float productionMultiplier = 1f;
	/// <summary>Sum of the static modifiers; below zero the building counts as slowed.</summary>
	[System.NonSerialized] public float productionModifierBaseline;
	[System.NonSerialized] public float productionModifierWorkers;
	[System.NonSerialized] public float productionModifierUpgrades;
	[System.NonSerialized] public float productionModifierOmnistones;
	[System.NonSerialized] public float productionModifierResearchGlobalSpeed;
	[System.NonSerialized] public float productionModifierBuildingType;
	[System.NonSerialized] public float productionModifierHappiness;
	[System.NonSerialized] public float productionModifierSteam;
	/// <summary>Elemental boosters and tending charges (water, fertilizer, pickaxes) that hold a charge.</summary>
	[System.NonSerialized] public float productionModifierDynamic;
	[System.NonSerialized] public int speedUpgradeCount;
	/// <summary>
	/// A building that needs workers and has none does not produce (only when buildings may not run
	/// without population).
	/// </summary>
	[System.NonSerialized] public bool isInactive;

	// Power and booster charges, 0 to 1 (null when the building has none)
	[System.NonSerialized] public ProgressValue progressValueManaPower;
	[System.NonSerialized] public ProgressValue progressValueFireManaPower;
	[System.NonSerialized] public ProgressValue progressValueWaterManaPower;
	[System.NonSerialized] public ProgressValue progressValueEarthManaPower;
	[System.NonSerialized] public ProgressValue progressValueAirManaPower;
	[System.NonSerialized] public ProgressValue progressValueFireBooster;
	[System.NonSerialized] public ProgressValue progressValueWaterBooster;
	[System.NonSerialized] public ProgressValue progressValueEarthBooster;
	[System.NonSerialized] public ProgressValue progressValueAirBooster;
	[System.NonSerialized] public ProgressValue progressValueSteamBooster;
	/// <summary>Charges without a named field (rotational power, tending).</summary>
	Dictionary<ItemType, ProgressValue> otherProgressValues;

	// Links
	[System.NonSerialized] public EntityLinkSet<Building, Structure> linkedStructures;
	[System.NonSerialized] public EntityLinkSet<Building, ItemSource> linkedItemSources;
	[System.NonSerialized] public EntityLinkSet<Building, ManaConnector> linkedManaConnectors;
	[System.NonSerialized] public EntityLinkSet<Building, PipeItemTransmitter> steamPowerLinks;
	[System.NonSerialized] public EntityLinkSet<Building, RailStop> trainStopLinks;
	[System.NonSerialized] public EntityLinkSet<Building, RailStop> minecartLoaderLinks;
	/// <summary>Natural resources (one per linked source) and nearby utilities (water, fishing tiles) in reach.</summary>
	[System.NonSerialized] public ItemList linkedResources;
	[System.NonSerialized] public HashSet<GridPos> linkedWaterPositions;
	/// <summary>Nav positions just around the building (access nodes and the ring outside the footprint).</summary>
	[System.NonSerialized] public HashSet<GridPos> cachedNavFootprint;
	[System.NonSerialized] public bool isCachedNavFootprintStale = true;
	HashSet<PipeItemTransmitter> linkedConnectors;
	/// <summary>Buildings a power gear feeds with rotational power.</summary>
	List<Building> linkedPowerBuildings;
	HashSet<GridPos> scratchPositions;

	// Houses
	[System.NonSerialized] public int currentHappinessProvided;
	[System.NonSerialized] public float absorbWaterRate;
	/// <summary>Shows the environmental effect (revealed temples) until the building is rebuilt.</summary>
	[System.NonSerialized] public bool flagForEnvironmenalEffect;

	EnvironmentalHighlight environmentalHighlight;
	float recheckCountdown;
	float absorbedWater;
	bool didProductionStateChange;

	/// <summary>
	/// Sets up the empty collections; LoadDef fills in the type's values once the block manager
	/// knows the type.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		slotInventory = new SlotInventory();
		inventory = slotInventory;
		uniqueOwnedItems = new HashSet<ItemType>(new ItemEqualityComparer());
		combinedRecipeInputs = new ItemList();
		combinedRecipeOutputs = new HashSet<ItemType>(new ItemEqualityComparer());
		currentlyAssignedRecipes = new List<RecipeInstance>();
		upgradeList = new Dictionary<RecipeType, int>();
		accessPoints = new List<AccessPoint>();
		distributedGoodsCategories = new List<ItemType>();
		fixedInputItems = new List<ItemType>();
		otherProgressValues = new Dictionary<ItemType, ProgressValue>(new ItemEqualityComparer());
		linkedResources = new ItemList();
		linkedWaterPositions = new HashSet<GridPos>(new GridPosEqualityComparer());
		cachedNavFootprint = new HashSet<GridPos>(new GridPosEqualityComparer());
		linkedConnectors = new HashSet<PipeItemTransmitter>();
		linkedPowerBuildings = new List<Building>();
		scratchPositions = new HashSet<GridPos>(new GridPosEqualityComparer());

		linkedStructures = new EntityLinkSet<Building, Structure>(this);
		linkedStructures.onChildModified = OnLinkedStructureModified;
		linkedItemSources = new EntityLinkSet<Building, ItemSource>(this);
		linkedManaConnectors = new EntityLinkSet<Building, ManaConnector>(this);
		steamPowerLinks = new EntityLinkSet<Building, PipeItemTransmitter>(this);
		trainStopLinks = new EntityLinkSet<Building, RailStop>(this);
		trainStopLinks.onChildModified = OnLinkedRailStopModified;
		minecartLoaderLinks = new EntityLinkSet<Building, RailStop>(this);
		minecartLoaderLinks.onChildModified = OnLinkedRailStopModified;
	}

	void OnLinkedStructureModified(Structure s, bool nextState) {
		if (nextState) {
			if (s.dynamicLinkedBuildings == null) {
				s.dynamicLinkedBuildings = new List<Building>();
			}
			if (!s.dynamicLinkedBuildings.Contains(this)) {
				s.dynamicLinkedBuildings.Add(this);
			}
		} else if (s.dynamicLinkedBuildings != null) {
			s.dynamicLinkedBuildings.Remove(this);
		}
	}

	void OnLinkedRailStopModified(RailStop stop, bool nextState) {
		if (nextState) {
			stop.AssignBuilding(this);
		} else if (stop.loadTargetBuilding == this) {
			stop.loadTargetBuilding = null;
		}
	}

	#region Definition

	/// <summary>
	/// Applies the type's definition: inventory flags, filter, consumer, fixed inputs, power meters
	/// and access points. Runs before the building has a block.
	/// </summary>
	public void LoadDef(BuildingType typeToAssign) {
		type = typeToAssign;
		BuildingDef def = Crafting.GetCachedBuildingDef(type);
		def.ConfigureBuilding(this);
		allowAutoManageRecipes = def.allowAutoManageRecipes || def.forceAutoManageRecipes;
		isAutoManagingRecipes = allowAutoManageRecipes;

		accessPoints.Clear();
		if (def.accessPointTemplates != null) {
			for (int i = 0; i < def.accessPointTemplates.Length; i++) {
				AccessPointTemplate template = def.accessPointTemplates[i];
				AccessPoint ap = new AccessPoint(template.accessType, template.localFacingDir, template.offset.x, template.offset.z);
				ap.parentBuilding = this;
				ap.index = i;
				accessPoints.Add(ap);
			}
		}
		CalcStaticProductionModifier();
	}

	public static EntityId ToId(BuildingType b) {
		return new EntityId((int)b, EntityType.Building);
	}

	public static bool IsEnabled(BuildingType t) {
		return Crafting.GetCachedBuildingDef(t).enabled;
	}

	public static bool IsHouse(BuildingType t) {
		return t == BuildingType.Lodge;
	}

	/// <summary>
	/// Buildings whose slots follow their recipes; storage, markets, houses, packagers and
	/// constructions keep a fixed slot layout.
	/// </summary>
	public static bool HasDynamicInventory(BuildingType t) {
		BuildingDef def = Crafting.GetCachedBuildingDef(t);
		if (def.isStorage || def.isMarket) {
			return false;
		}
		switch (t) {
			case BuildingType.Lodge:
			case BuildingType.Packager:
			case BuildingType.Construction:
				return false;
		}
		return true;
	}

	public bool areInventorySlotsFixed {
		get {
			return !HasDynamicInventory(type);
		}
	}

	public static int NaturalResourceRadius(BuildingType t) {
		return Crafting.GetCachedBuildingDef(t).naturalResourceRadius;
	}

	public static bool ShouldDisplayNaturalResourceAreaOfEffect(BuildingType t) {
		return NaturalResourceRadius(t) > 0;
	}

	public static bool CanConnectToWater(BuildingType t) {
		return Crafting.GetCachedBuildingDef(t).canLinkToWater;
	}

	/// <summary>Fisheries stand in the water; they may sit at sea level without support.</summary>
	public static bool CanFloatOnWater(BuildingType t) {
		return t == BuildingType.Fishery;
	}

	/// <summary>
	/// Buildings that work the ground they stand on (fields, mines, pastures) must stand on terrain.
	/// </summary>
	public static bool RequiresTerrain(BuildingType t) {
		switch (t) {
			case BuildingType.Farm:
			case BuildingType.Forester:
			case BuildingType.Pasture:
			case BuildingType.Mine:
				return true;
		}
		return false;
	}

	/// <summary>
	/// The connector that a building sending water or steam gets by default: the one matching what
	/// its recipes make. None for other buildings.
	/// </summary>
	public static StructureType AutomaticOverlay(BuildingType t) {
		if (AnyPotentialRecipeUses(t, ItemType.UtilitySteamPower, false, true)) {
			return StructureType.SteamConnector;
		}
		if (AnyPotentialRecipeUses(t, ItemType.Water, false, true)) {
			return StructureType.WaterConnector;
		}
		return StructureType.None;
	}

	static bool AnyPotentialRecipeUses(BuildingType t, ItemType item, bool testInputs, bool testOutputs) {
		foreach (RecipeType recipeType in Crafting.PotentialRecipeTypesForBuilding(t)) {
			Recipe recipe = Crafting.GetRecipe(recipeType);
			if (recipe == null) {
				continue;
			}
			if (testInputs && recipe.uniqueInputs.Contains(item)) {
				return true;
			}
			if (testOutputs && recipe.uniqueOutputs.Contains(item)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The prefab PrefabManager holds for the type; null for types without one.
	/// </summary>
	public static GameObject PrefabForBuilding(BuildingType t) {
		PrefabManager p = PrefabManager.Instance;
		if (p == null) {
			return null;
		}
		switch (t) {
			case BuildingType.Lodge: return p.housePrefab;
			case BuildingType.Farm: return p.farmPrefab;
			case BuildingType.LumberMill: return p.lumberMillPrefab;
			case BuildingType.RailStation: return p.railDepot;
			case BuildingType.Base: return p.baseBuilding;
			case BuildingType.ZipLine: return p.zipLine;
			case BuildingType.Barn: return p.barn;
			case BuildingType.Crate: return p.crate;
			case BuildingType.Well: return p.well;
			case BuildingType.GrainMill: return p.mill;
			case BuildingType.Bakery: return p.bakery;
			case BuildingType.Garage: return p.garage;
			case BuildingType.Construction: return p.construction;
			case BuildingType.Extractor: return p.extractor;
			case BuildingType.Infuser: return p.infuser;
			case BuildingType.Diffuser: return p.diffuser;
			case BuildingType.PowerGear: return p.powerGear;
			case BuildingType.Forge: return p.foundry;
			case BuildingType.Market: return p.market;
			case BuildingType.Stockpile: return p.stockpile;
			case BuildingType.TradingPost: return p.tradingPost;
			case BuildingType.Pasture: return p.sheepPasturePrefab;
			case BuildingType.Forester: return p.foresterPrefab;
			case BuildingType.School: return p.school;
			case BuildingType.StoneMason: return p.stoneMason;
			case BuildingType.MagicSchool: return p.school;
			case BuildingType.Workshop: return p.workshop;
			case BuildingType.ManaGrower: return p.farmPrefab;
			case BuildingType.MachineShop: return p.machineShop;
			case BuildingType.EnchantedForge: return p.enchantedForge;
			case BuildingType.SteamPowerPlant: return p.steamPowerPlant;
			case BuildingType.Packager: return p.packager;
			case BuildingType.Crusher: return p.crusher;
			case BuildingType.Recharger: return p.recharger;
			case BuildingType.Silo: return p.silo;
			case BuildingType.Teleporter: return p.teleporter;
			case BuildingType.Mine: return p.mine;
			case BuildingType.Enchanter: return p.enchanter;
			case BuildingType.Incinerator: return p.incinerator;
			case BuildingType.Void: return p.voidBuilding;
			case BuildingType.GeneralGoods: return p.generalGoodsStore;
			case BuildingType.Hospital: return p.hospital;
			case BuildingType.SpecialtyGoods: return p.specialtyGoodsStore;
			case BuildingType.FireTemple: return p.fireTemple;
			case BuildingType.WaterTemple: return p.waterTemple;
			case BuildingType.EarthTemple: return p.earthTemple;
			case BuildingType.AirTemple: return p.airTemple;
			case BuildingType.FireShrine: return p.fireShrine;
			case BuildingType.WaterShrine: return p.waterShrine;
			case BuildingType.EarthShrine: return p.earthShrine;
			case BuildingType.AirShrine: return p.airShrine;
			case BuildingType.OmniTemple: return p.omniTemple;
			case BuildingType.Fishery: return p.fishery;
			case BuildingType.FancyFoods: return p.fancyFoods;
			case BuildingType.WaterPump: return p.waterPump;
		}
		return null;
	}

	/// <summary>
	/// How the render is placed on its block (BlockManager.CreateVectorForPos): mines sit on the
	/// average terrain height, the rest on the block.
	/// </summary>
	public static OffsetType RenderOffset(BuildingType t) {
		if (t == BuildingType.Mine) {
			return OffsetType.TerrainAverage;
		}
		return OffsetType.None;
	}

	#endregion

	#region Footprint

	/// <summary>
	/// Side of the square footprint: the definition's override, else DefaultFootprintDiameter.
	/// </summary>
	public static int BuildingFootprintDiameter(BuildingType t) {
		int overrideValue = Crafting.GetCachedBuildingDef(t).footprintOverride;
		return overrideValue > 0 ? overrideValue : DefaultFootprintDiameter;
	}

	static int FootprintHeight(BuildingType t) {
		int overrideValue = Crafting.GetCachedBuildingDef(t).footprintHeightOverride;
		return overrideValue > 0 ? overrideValue : 1;
	}

	/// <summary>
	/// The square of ground positions the building stands on, at the centre's height. An even side
	/// is shifted towards the facing direction.
	/// </summary>
	public static List<GridPos> FoundationPositions(BuildingType t, GridPos center, int placeDir) {
		List<GridPos> result = new List<GridPos>();
		int diameter = BuildingFootprintDiameter(t);
		int min = -(diameter - 1) / 2;
		int max = min + diameter - 1;
		for (int x = min; x <= max; x++) {
			for (int z = min; z <= max; z++) {
				result.Add(center.Offset(new GridPos(x, 0, z).Rotated(placeDir)));
			}
		}
		return result;
	}

	/// <summary>
	/// The ring just outside the foundation, at the centre's height; corners only when asked for.
	/// </summary>
	public static List<GridPos> FoundationOuterPositions(BuildingType t, GridPos center, int placeDir, bool includeCorners) {
		List<GridPos> result = new List<GridPos>();
		int diameter = BuildingFootprintDiameter(t);
		int min = -(diameter - 1) / 2 - 1;
		int max = min + diameter + 1;
		for (int x = min; x <= max; x++) {
			for (int z = min; z <= max; z++) {
				bool onEdgeX = x == min || x == max;
				bool onEdgeZ = z == min || z == max;
				if (!onEdgeX && !onEdgeZ) {
					continue;
				}
				if (onEdgeX && onEdgeZ && !includeCorners) {
					continue;
				}
				result.Add(center.Offset(new GridPos(x, 0, z).Rotated(placeDir)));
			}
		}
		return result;
	}

	/// <summary>
	/// The positions below the foundation, which must be solid ground.
	/// </summary>
	public static List<GridPos> SupportPositions(BuildingType t, GridPos center, int placeDir) {
		List<GridPos> result = FoundationPositions(t, center, placeDir);
		for (int i = 0; i < result.Count; i++) {
			result[i] = result[i].Offset(new GridPos(0, -1, 0));
		}
		return result;
	}

	/// <summary>
	/// Adds every block the building fills: the foundation and the layers above it up to its
	/// height. A null set is left alone.
	/// </summary>
	public static void GetOccupyingPositions(BuildingType t, GridPos center, int placeDir, HashSet<GridPos> result) {
		if (result == null) {
			return;
		}
		int height = FootprintHeight(t);
		foreach (GridPos p in FoundationPositions(t, center, placeDir)) {
			for (int y = 0; y < height; y++) {
				result.Add(p.Offset(new GridPos(0, y, 0)));
			}
		}
	}

	/// <summary>
	/// Marks every occupied block as obstructed by this building and queues it for a metadata pass.
	/// </summary>
	public void LoadObstructingPositions() {
		scratchPositions.Clear();
		GetOccupyingPositions(type, block.Position, facingDir, scratchPositions);
		foreach (GridPos p in scratchPositions) {
			Block b = BlockManager.Instance.GetBlock(p);
			if (b == null) {
				b = BlockManager.Instance.CreateEmptyBlock(p);
			}
			if (b != null) {
				b.obstructingBuilding = this;
			}
			BlockManager.Instance.TryQueueMetadata(p);
		}
		isCachedNavFootprintStale = true;
	}

	public void ClearObstructingPositions() {
		scratchPositions.Clear();
		GetOccupyingPositions(type, block.Position, facingDir, scratchPositions);
		foreach (GridPos p in scratchPositions) {
			Block b = BlockManager.Instance.GetBlock(p);
			if (b != null && b.obstructingBuilding == this) {
				b.obstructingBuilding = null;
			}
			BlockManager.Instance.TryQueueMetadata(p);
		}
	}

	/// <summary>
	/// Places the access points for the current block and facing and registers them.
	/// </summary>
	public void CalcAccessPoints() {
		foreach (AccessPoint ap in accessPoints) {
			NavManager.Instance.RemoveAccessPoint(ap);
			ap.CalcWorldPos(block.Position, facingDir);
			ap.RecalcNavLink();
			NavManager.Instance.AddAccessPoint(ap);
		}
	}

	/// <summary>
	/// True when the node is where one of the building's outgoing access points lets items out.
	/// </summary>
	public bool IsOutputAccessNode(NavData node) {
		if (node == null) {
			return false;
		}
		foreach (AccessPoint ap in accessPoints) {
			if (ap.accessType == AccessType.Out && ap.accessNode == node) {
				return true;
			}
		}
		return false;
	}

	public override NavData TargetNavNode() {
		foreach (AccessPoint ap in accessPoints) {
			if (ap.isNavigable) {
				return ap.accessNode;
			}
		}
		return null;
	}

	/// <summary>Where agents go to reach the building: its first reachable access node, else its block.</summary>
	public GridPos TargetPos() {
		NavData node = TargetNavNode();
		if (node != null) {
			return node.position;
		}
		return block.Position;
	}

	public override Vector3 CubeHighlightSize() {
		int diameter = BuildingFootprintDiameter(type);
		return new Vector3(diameter, FootprintHeight(type), diameter);
	}

	/// <summary>
	/// The highlight panel spans the footprint (x: width, z: height to width), like a structure's.
	/// </summary>
	public override Vector3 HighlightOffset() {
		return new Vector3(BuildingFootprintDiameter(type), 0f, 1f);
	}

	#endregion

	#region Creation, saving and loading

	/// <summary>
	/// The spelling is the one BlockManager calls.
	/// </summary>
	public void PerfomCreateFromCursor(BuildingType createdType) {
		OnCreatedFromCursor(createdType);
		CalcEntityAlertState();
		UpdateDisplay();
	}

	/// <summary>
	/// A new building gets its slots, its default recipes and its links.
	/// </summary>
	protected virtual void OnCreatedFromCursor(BuildingType createdType) {
		if (slotInventory.itemSlotList.itemSlots.Count == 0) {
			LoadFixedItemSlots();
		}
		SelectDefaultRecipes();
		CalcAllLinkedPositions();
		CalcStaticProductionModifier();
		SoundManager.QueueSound(SoundEffectType.BuildBuilding);
	}

	/// <summary>
	/// Block and access points are already in place when the block manager calls this; the new
	/// position updates the terrain detail and marks the links stale.
	/// </summary>
	public void OnWorldPositionChanged() {
		isCachedNavFootprintStale = true;
		if (block != null) {
			BlockManager.Instance.TryQueueMetadata(block.Position);
		}
		if (IsHouse(type) || isMarket) {
			BlockManager.Instance.isHouseMarketRoadNetworkStale = true;
			BuildingManager.isHouseNetworkMetadataStale = true;
		}
		if (GameManager.Instance != null) {
			GameManager.Instance.isSaveFileStale = true;
		}
	}

	/// <summary>
	/// A building placed by paste: queued for the next ProcessQueue pass, with its blocks marked
	/// for a metadata pass.
	/// </summary>
	public void SetMetadataStale() {
		ProcessQueue.QueueCreatedBuilding(this);
		isCachedNavFootprintStale = true;
		if (block != null) {
			BlockManager.Instance.TryQueueMetadata(block.Position);
		}
	}

	public void PerformLoadFromData(BuildingData data) {
		LoadFromData(data);
	}

	/// <summary>
	/// Saved values of the building. Power and booster charges use the Status keys that the
	/// clipboard strips; a house saves its needs under "p_" and the category code.
	/// </summary>
	public virtual BuildingData GetData() {
		BuildingData d = new BuildingData();
		d.targetID = targetID;
		d.type = type;
		d.facingDir = facingDir;
		d.currentlyAssignedRecipes = new List<RecipeInstance>(currentlyAssignedRecipes);
		d.inventory = slotInventory.itemSlotList.GetCopy();
		d.upgradeList = new List<RecipeCount>();
		foreach (KeyValuePair<RecipeType, int> kvp in upgradeList) {
			if (kvp.Value > 0) {
				d.upgradeList.Add(new RecipeCount(kvp.Key, kvp.Value));
			}
		}
		if (flagForEnvironmenalEffect) {
			d.environmentalEffect = "1";
		}
		if (workersAssigned > 0) {
			d.AddInt("workers", workersAssigned);
		}
		if (allowAutoManageRecipes) {
			d.AddBool("autoManage", isAutoManagingRecipes);
		}
		if (itemFilter != null && !itemFilter.isFixed) {
			d.AddItem("itemFilter", itemFilter.value);
		}
		AddProgressData(d, "StatusManaPower", progressValueManaPower);
		AddProgressData(d, "StatusFirePower", progressValueFireManaPower);
		AddProgressData(d, "StatusWaterPower", progressValueWaterManaPower);
		AddProgressData(d, "StatusEarthPower", progressValueEarthManaPower);
		AddProgressData(d, "StatusAirPower", progressValueAirManaPower);
		AddProgressData(d, "StatusSteam", progressValueSteamBooster);
		AddProgressData(d, "StatusFire", progressValueFireBooster);
		AddProgressData(d, "StatusWater", progressValueWaterBooster);
		AddProgressData(d, "StatusEarth", progressValueEarthBooster);
		AddProgressData(d, "StatusAir", progressValueAirBooster);
		foreach (KeyValuePair<ItemType, ProgressValue> kvp in otherProgressValues) {
			AddProgressData(d, "Status" + kvp.Key, kvp.Value);
		}
		if (itemConsumer != null) {
			foreach (KeyValuePair<ItemType, ProgressValueHappiness> kvp in itemConsumer.resourceValues) {
				d.AddProperty("p_" + (int)kvp.Key, kvp.Value.SerializedValue());
			}
		}
		return d;
	}

	static void AddProgressData(BuildingData d, string key, ProgressValue value) {
		if (value != null && value.currentValue > 0f) {
			d.AddFloat(key, value.currentValue);
		}
	}

	/// <summary>
	/// Restores the saved state. Saved jobs are copied, so pasted buildings never share a job with
	/// the building they were copied from.
	/// </summary>
	protected virtual void LoadFromData(BuildingData data) {
		facingDir = data.facingDir;

		upgradeList.Clear();
		if (data.upgradeList != null) {
			foreach (RecipeCount rc in data.upgradeList) {
				upgradeList[rc.recipeType] = rc.count;
			}
		}
		ApplyUpgradeState();

		DestroyAllActiveRecipes();
		if (data.currentlyAssignedRecipes != null) {
			List<RecipeType> potential = Crafting.PotentialRecipeTypesForBuilding(type);
			foreach (RecipeInstance saved in data.currentlyAssignedRecipes) {
				if (saved == null || !potential.Contains(saved.type)) {
					continue;
				}
				RecipeInstance copy = CopyOfSavedRecipe(saved);
				if (copy != null && !IsRecipeTypeAssigned(copy.type)) {
					currentlyAssignedRecipes.Add(copy);
				}
			}
		} else if (BackwardsCompatibility.TryLoadLegacyRecipes(data, this)) {
			if (currentlyAssignedRecipes.Count == 1) {
				currentlyAssignedRecipes[0].progress = data.productionProgress;
			}
		}

		workersAssigned = data.IntProperty("workers");
		if (allowAutoManageRecipes && data.HasProperty("autoManage")) {
			isAutoManagingRecipes = data.BoolProperty("autoManage");
		}
		if (itemFilter != null && !itemFilter.isFixed && data.HasProperty("itemFilter")) {
			itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
		}
		flagForEnvironmenalEffect = data.environmentalEffect == "1";

		if (data.inventory != null && data.inventory.Count > 0) {
			slotInventory.InitializeFromSlots(data.inventory);
		} else {
			slotInventory.ResetToDefault();
			LoadFixedItemSlots();
		}

		LoadProgressData(data, "StatusManaPower", ItemType.UtilityManaPower);
		LoadProgressData(data, "StatusFirePower", ItemType.UtilityElementalFirePower);
		LoadProgressData(data, "StatusWaterPower", ItemType.UtilityElementalWaterPower);
		LoadProgressData(data, "StatusEarthPower", ItemType.UtilityElementalEarthPower);
		LoadProgressData(data, "StatusAirPower", ItemType.UtilityElementalAirPower);
		LoadProgressData(data, "StatusSteam", ItemType.UtilitySteamBoost);
		LoadProgressData(data, "StatusFire", ItemType.UtilityElementalFireBoost);
		LoadProgressData(data, "StatusWater", ItemType.UtilityElementalWaterBoost);
		LoadProgressData(data, "StatusEarth", ItemType.UtilityElementalEarthBoost);
		LoadProgressData(data, "StatusAir", ItemType.UtilityElementalAirBoost);
		foreach (ItemType t in new ItemType[] { ItemType.UtilityRotationalPower, ItemType.UtilityApplyWater, ItemType.UtilityApplyFertilizer, ItemType.UtilityApplyPickaxe }) {
			LoadProgressData(data, "Status" + t, t);
		}
		if (itemConsumer != null) {
			foreach (KeyValuePair<ItemType, ProgressValueHappiness> kvp in itemConsumer.resourceValues) {
				string stored;
				if (data.TryGetString("p_" + (int)kvp.Key, out stored)) {
					kvp.Value.LoadFromSerialized(stored);
				}
			}
		}

		CalcCombinedInputsAndOutputs();
		CalcInventoryMetadata();
		CalcStaticProductionModifier();
	}

	void LoadProgressData(BuildingData data, string key, ItemType progressType) {
		float value;
		if (data.TryGetFloat(key, out value)) {
			ProgressValue p = ProgressValueForElement(progressType) ?? CreateProgressValueForElement(progressType);
			p.InitializeValue(value);
		}
	}

	RecipeInstance CopyOfSavedRecipe(RecipeInstance saved) {
		Recipe template = Crafting.GetRecipe(saved.type);
		if (template == null) {
			return null;
		}
		RecipeInstance copy = NewRecipeInstance(template);
		copy.progress = saved.progress;
		copy.productionState = saved.productionState;
		copy.baselineModifier = saved.baselineModifier;
		if (saved.inputs != null && saved.inputs.Count > 0) {
			copy.inputs.Clear();
			copy.inputs.AddRange(saved.inputs);
		}
		if (saved.outputs != null && saved.outputs.Count > 0) {
			copy.outputs.Clear();
			copy.outputs.AddRange(saved.outputs);
		}
		copy.CalculateProductionSpeed();
		return copy;
	}

	/// <summary>
	/// Last step of a load, paste or move, once every building and structure exists.
	/// </summary>
	public virtual void FinalizeLoadFromData() {
		if (areInventorySlotsFixed && slotInventory.itemSlotList.itemSlots.Count == 0) {
			LoadFixedItemSlots();
		}
		if (selectDefaultRecipeDuringFinalize) {
			selectDefaultRecipeDuringFinalize = false;
			SelectDefaultRecipes();
		}
		CalcCombinedInputsAndOutputs();
		if (flagReassessAllRecipes) {
			flagReassessAllRecipes = false;
			if (HasDynamicInventory(type) && currentlyAssignedRecipes.Count > 0) {
				ReconfigureSlotsFromCurrentRecipes();
			}
			AssessAllRecipeProductionStates();
		}
		CalcInventoryMetadata();
		CalcStaticProductionModifier();
		CalcEntityAlertState();
		UpdateDisplay();
	}

	/// <summary>
	/// Drops the running state copied from another building: jobs restart from the beginning and
	/// charges and needs are emptied.
	/// </summary>
	public void ClearStateData() {
		foreach (RecipeInstance r in currentlyAssignedRecipes) {
			r.ResetToBaseState();
		}
		foreach (ProgressValue p in AllProgressValues()) {
			p.InitializeValue(0f);
		}
		if (itemConsumer != null) {
			itemConsumer.ClearStateData();
		}
		currentHappinessProvided = 0;
	}

	IEnumerable<ProgressValue> AllProgressValues() {
		ProgressValue[] named = {
			progressValueManaPower, progressValueFireManaPower, progressValueWaterManaPower, progressValueEarthManaPower,
			progressValueAirManaPower, progressValueFireBooster, progressValueWaterBooster, progressValueEarthBooster,
			progressValueAirBooster, progressValueSteamBooster
		};
		foreach (ProgressValue p in named) {
			if (p != null) {
				yield return p;
			}
		}
		foreach (ProgressValue p in otherProgressValues.Values) {
			yield return p;
		}
	}

	/// <summary>
	/// Adds the building's cost and the cost of every upgrade level it holds.
	/// </summary>
	public void AddTotalCostAndUpgradesToList(ItemList totalBuildCost) {
		totalBuildCost.AddList(Crafting.GetCachedBuildingCost(type));
		foreach (KeyValuePair<RecipeType, int> kvp in upgradeList) {
			List<ItemList> levels;
			if (Crafting.upgradeLevels.TryGetValue(kvp.Key, out levels)) {
				for (int i = 0; i < kvp.Value && i < levels.Count; i++) {
					totalBuildCost.AddList(levels[i]);
				}
			} else {
				Recipe recipe = Crafting.GetRecipe(kvp.Key);
				if (recipe != null) {
					for (int i = 0; i < kvp.Value; i++) {
						totalBuildCost.AddList(recipe.inputs);
					}
				}
			}
		}
	}

	#endregion

	#region Entity

	public override string Title() {
		return TextDisplay.GetLabel(type);
	}

	public override bool DisplaysSelectionDetails() {
		return true;
	}

	public override bool IsPrimaryHighlightObject() {
		return true;
	}

	public override bool IsDeletable() {
		return type != BuildingType.Base;
	}

	public override bool IsRotatable() {
		return true;
	}

	public override int TargetFacingDirection() {
		return facingDir;
	}

	/// <summary>Constructions stay where their materials are delivered.</summary>
	public bool IsMovable() {
		return type != BuildingType.Construction;
	}

	public override void Rotate(bool reverse) {
		int originalDir = facingDir;
		GridPos pos = block.Position;
		int nextDir = GridData.Rotate(facingDir, reverse ? -1 : 1);
		BlockManager.Instance.MoveBuildingToBlock(this, pos, nextDir);
		ReassessAllLinks(pos, originalDir, pos);
		OnRepositioned();
		BlockManager.Instance.ProcessMetadataQueue();
	}

	/// <summary>
	/// After a move: links are dropped, the old and new surroundings are queued for a metadata pass
	/// and the links are worked out again at the new place.
	/// </summary>
	public void ReassessAllLinks(GridPos originalPos, int originalDir, GridPos placementPos) {
		ClearAllEntityLinks();
		foreach (GridPos p in FoundationOuterPositions(type, originalPos, originalDir, true)) {
			BlockManager.Instance.TryQueueMetadata(p);
		}
		foreach (GridPos p in FoundationOuterPositions(type, placementPos, facingDir, true)) {
			BlockManager.Instance.TryQueueMetadata(p);
		}
		BlockManager.Instance.TryQueueMetadata(originalPos);
		BlockManager.Instance.TryQueueMetadata(placementPos);
		if (IsHouse(type) || isMarket) {
			BlockManager.Instance.isHouseMarketRoadNetworkStale = true;
			BuildingManager.isHouseNetworkMetadataStale = true;
		}
		CalcAllLinkedPositions();
	}

	/// <summary>
	/// Called once a move has put the building at its new place.
	/// </summary>
	public virtual void OnRepositioned() {
		isCachedNavFootprintStale = true;
		AssessAllRecipeProductionStates();
		CalcEntityAlertState();
		if (GameManager.Instance != null) {
			GameManager.Instance.isSaveFileStale = true;
		}
	}

	public override void DeleteFromCursor() {
		RemoveAndRefund(true);
		base.DeleteFromCursor();
	}

	/// <summary>
	/// Gives back the building cost and its upgrades (not in creative mode), then removes it.
	/// </summary>
	public void RemoveAndRefund(bool updateMetadata) {
		SoundManager.QueueSound(SoundEffectType.DestroyBuilding);
		GameManager gm = GameManager.Instance;
		gm.refundItemList.Clear();
		if (!gm.creativeMode) {
			gm.refundItemList.AddList(Crafting.GetCachedBuildingCost(type));
			gm.RefundUpgrades(this, gm.refundItemList);
			gm.AddToShared(gm.refundItemList);
			Menu.Instance.inventoryPanel.isStale = true;
		}
		RemoveFromGame(updateMetadata);
	}

	public override void RemoveFromGame(bool updateMetadata) {
		if (isBeingDestroyed) {
			return;
		}
		ClearAllEntityLinks();
		foreach (AccessPoint ap in accessPoints) {
			NavManager.Instance.RemoveAccessPoint(ap);
			ap.RemoveNodeDestroyResponder();
		}
		if (block != null) {
			ClearObstructingPositions();
			if (block.building == this) {
				block.building = null;
			}
		}
		DestroyAllActiveRecipes();
		if (!GameManager.isClearing) {
			BuildingManager.Instance.RemoveBuilding(this);
			BuildingManager.Instance.RemoveBehaviorTarget(this);
			TargetManager.Remove(targetID);
		}
		if (environmentalHighlight != null) {
			Destroy(environmentalHighlight.gameObject);
			environmentalHighlight = null;
		}
		base.RemoveFromGame(updateMetadata);
		if (updateMetadata) {
			if (IsHouse(type) || isMarket) {
				BlockManager.Instance.isHouseMarketRoadNetworkStale = true;
				BuildingManager.isHouseNetworkMetadataStale = true;
			}
			if (inventory.usesSharedInventory) {
				GameManager.Instance.isSharedInventoryStale = true;
			}
			GameManager.Instance.OnPlayerRemovedBuilding(this);
			GameManager.Instance.isSaveFileStale = true;
			BlockManager.Instance.ProcessMetadataQueue();
		}
		Destroy(gameObject);
	}

	/// <summary>
	/// A short rising label over the building with the coin (or star) gained.
	/// </summary>
	public void ShowCurrencyGainAlert(ItemType coinType, int amount) {
		if (Menu.Instance == null || Menu.Instance.temporaryAlertPool == null || amount == 0) {
			return;
		}
		TemporaryAlert alert = Menu.Instance.temporaryAlertPool.PooledObject();
		alert.Revert();
		alert.followTransform = transform;
		alert.text.text = TextDisplay.SignedInt(amount);
		alert.iconImage.sprite = IconManager.SpriteForItem(coinType);
		alert.UpdateDisplay();
	}

	/// <summary>
	/// Shows the environmental effect of a revealed temple.
	/// </summary>
	public override void UpdateDisplay() {
		base.UpdateDisplay();
		if (flagForEnvironmenalEffect && environmentalHighlight == null && PrefabManager.Instance != null
			&& PrefabManager.Instance.environmentalHighlight != null) {
			GameObject effect = Instantiate(PrefabManager.Instance.environmentalHighlight, transform);
			effect.transform.localPosition = Vector3.zero;
			environmentalHighlight = effect.GetComponent<EnvironmentalHighlight>();
			if (environmentalHighlight != null) {
				environmentalHighlight.Play();
			}
		}
	}

	public override void CalcOverlayState() {
		base.CalcOverlayState();
		if (Menu.Instance.isAltMenuVisible) {
			Menu.Instance.entityHighlightPanelPool.PooledObject().ShowObject(this);
		}
	}

	public override void HighlightAllEntityLinks() {
		base.HighlightAllEntityLinks();
		foreach (Structure s in linkedStructures.childEntities) {
			TileHighlightManager.HighlightExistingLink(s);
		}
		foreach (ItemSource s in linkedItemSources.childEntities) {
			TileHighlightManager.HighlightExistingLink(s);
		}
		foreach (PipeItemTransmitter t in linkedConnectors) {
			TileHighlightManager.HighlightExistingLink(t);
		}
		foreach (RailStop s in trainStopLinks.childEntities) {
			TileHighlightManager.HighlightExistingLink(s);
		}
		foreach (RailStop s in minecartLoaderLinks.childEntities) {
			TileHighlightManager.HighlightExistingLink(s);
		}
		foreach (Building b in linkedPowerBuildings) {
			TileHighlightManager.HighlightExistingLink(b);
		}
	}

	/// <summary>
	/// Drops the links this building keeps; the structures and rail stops are told.
	/// </summary>
	public override void ClearAllEntityLinks() {
		base.ClearAllEntityLinks();
		linkedStructures.Clear(true);
		linkedItemSources.Clear(true);
		trainStopLinks.Clear(true);
		minecartLoaderLinks.Clear(true);
		linkedPowerBuildings.Clear();
	}

	/// <summary>
	/// Alerts in order of importance: missing workers, no recipe, no way in, then what a waiting
	/// job lacks.
	/// </summary>
	protected override EntityAlertType GetCurrentEntityAlertState() {
		if (isInactive) {
			return EntityAlertType.NoWorkers;
		}
		if (currentlyAssignedRecipes.Count == 0 && ShouldShowRecipeSelect()) {
			foreach (RecipeType t in Crafting.PotentialRecipeTypesForBuilding(type)) {
				Recipe recipe = Crafting.GetRecipe(t);
				if (recipe != null && recipe.category == RecipeCategory.Research) {
					return EntityAlertType.NoResearchAssigned;
				}
			}
			return EntityAlertType.NoRecipeAssigned;
		}
		if (accessPoints.Count > 0) {
			bool anyNavigable = false;
			foreach (AccessPoint ap in accessPoints) {
				anyNavigable |= ap.isNavigable;
			}
			if (!anyNavigable) {
				return EntityAlertType.NoPath;
			}
		}
		foreach (RecipeInstance r in currentlyAssignedRecipes) {
			if (r.productionState != ProductionState.ExternalInputStarved) {
				continue;
			}
			if (r.missingPowerElement != ItemType.None && linkedManaConnectors.childEntities.Count == 0) {
				return EntityAlertType.NoPipe;
			}
			foreach (ItemType resource in r.recipeTemplate.externallyRequiredResources.items.Keys) {
				if (HasExternalResource(resource)) {
					continue;
				}
				if (resource == ItemType.UtilityNearbyWater || resource == ItemType.Water) {
					return EntityAlertType.NoNearbyWater;
				}
				if (resource == ItemType.UtilityNearbyFishingTiles || resource == ItemType.Fish) {
					return EntityAlertType.NoNearbyFish;
				}
				if (Item.MatchesFilterCache(resource, ItemType.FilterMineOutput)) {
					return EntityAlertType.NoNearbyMinerals;
				}
				if (Item.MatchesFilterCache(resource, ItemType.FilterForesterOutput)) {
					return EntityAlertType.NoNearbyTrees;
				}
				if (Item.MatchesFilterCache(resource, ItemType.FilterFarmOutput)) {
					return EntityAlertType.NoNearbyCrops;
				}
			}
		}
		return base.GetCurrentEntityAlertState();
	}

	#endregion

	#region Simulation

	void Update() {
		if (TimeManager.isPaused || isBeingDestroyed || block == null || GameManager.isLoading || GameManager.isClearing) {
			return;
		}
		UpdateBuildingSimulation();
	}

	/// <summary>
	/// One tick of production: running jobs get the tick's work, finished jobs hand out their
	/// outputs and start again, new jobs try to start, and waiting jobs are re-checked every
	/// RecheckInterval.
	/// </summary>
	public virtual void UpdateBuildingSimulation() {
		float delta = TimeManager.deltaGameTime;
		didProductionStateChange = false;

		TryAbsorbWater(delta);

		recheckCountdown -= delta;
		bool recheckWaiting = recheckCountdown <= 0f;
		if (recheckWaiting) {
			recheckCountdown = RecheckInterval;
		}

		float workUnits = isInactive ? 0f : delta * productionMultiplier;
		RecipeInstance[] recipes = currentlyAssignedRecipes.ToArray();
		foreach (RecipeInstance r in recipes) {
			if (!currentlyAssignedRecipes.Contains(r)) {
				continue;
			}
			if (r.productionState == ProductionState.Producing) {
				if (workUnits > 0f && ApplyWorkUnitsToRecipe(r, workUnits)) {
					CompleteRecipe(r);
				}
			} else if (r.productionState == ProductionState.None || r.productionState == ProductionState.Complete || recheckWaiting) {
				TryStartRecipe(r);
			}
		}
		if (recheckWaiting && isAutoManagingRecipes) {
			TryAutoManageRecipes();
		}
		PostProcessRecipeProduction();
	}

	/// <summary>
	/// Returns true when the job has reached its end.
	/// </summary>
	protected virtual bool ApplyWorkUnitsToRecipe(RecipeInstance r, float amount) {
		r.ApplyWorkUnits(amount);
		return r.productionState == ProductionState.Complete;
	}

	/// <summary>
	/// Runs after every production tick; refreshes the alert when a job changed state.
	/// </summary>
	protected virtual void PostProcessRecipeProduction() {
		if (didProductionStateChange) {
			didProductionStateChange = false;
			CalcEntityAlertState();
		}
	}

	void TryStartRecipe(RecipeInstance r) {
		ProductionState previous = r.productionState;
		if (isInactive) {
			return;
		}
		if (r.productionState == ProductionState.Complete) {
			ResetRecipe(r);
		}
		TryBeginProduction(r);
		if (previous != r.productionState) {
			didProductionStateChange = true;
		}
	}

	void CompleteRecipe(RecipeInstance r) {
		OnCrafted(r);
		didProductionStateChange = true;
		if (r.cancelRestart) {
			RemoveRecipe(r);
			return;
		}
		if (!currentlyAssignedRecipes.Contains(r)) {
			return;
		}
		ResetRecipe(r);
		TryBeginProduction(r);
	}

	void ResetRecipe(RecipeInstance r) {
		r.ResetToBaseState();
		r.missingPowerElement = ItemType.None;
		r.baselineModifier = BaselineModifierForRecipe(r.recipeTemplate);
		r.CalculateProductionSpeed();
		if (r.preserveIngredients) {
			LoadDynamicInputs(r);
			CalcCombinedInputsAndOutputs();
			if (HasDynamicInventory(type)) {
				ReconfigureSlotsFromCurrentRecipes();
			}
		}
	}

	/// <summary>
	/// Jobs whose inputs are chosen per run: the omni temple's offerings, and infinite research at
	/// the cost of its next level.
	/// </summary>
	void LoadDynamicInputs(RecipeInstance r) {
		if (r.type == RecipeType.OmniTempleConsumeRequestedItems && this is OmniTemple temple) {
			temple.LoadOfferings(r);
		} else if (r.recipeTemplate.isInfiniteResearch && r.recipeTemplate.cachedOutput.Count > 0) {
			int nextLevel = Research.LevelOfKnowledge(r.recipeTemplate.cachedOutput[0].itemType) + 1;
			r.LoadDynamicInput(Research.CostForLeveledResearch(r.type, nextLevel));
		}
		r.OnItemsChanged();
	}

	/// <summary>
	/// Retries every job that is not running.
	/// </summary>
	public void AssessAllRecipeProductionStates() {
		foreach (RecipeInstance r in currentlyAssignedRecipes.ToArray()) {
			if (r.productionState != ProductionState.Producing) {
				TryStartRecipe(r);
			}
		}
		CalcEntityAlertState();
	}

	/// <summary>
	/// Retries the jobs waiting in the given state, after whatever they waited for changed.
	/// </summary>
	public void ScanForRecipeState(ProductionState testState) {
		foreach (RecipeInstance r in currentlyAssignedRecipes.ToArray()) {
			if (r.productionState == testState) {
				TryStartRecipe(r);
			}
		}
		PostProcessRecipeProduction();
	}

	/// <summary>
	/// Starts the job when everything it needs is at hand, else records what it waits for. Inputs
	/// named by a filter, gathered resources and sold goods are replaced by the actual items.
	/// </summary>
	public virtual void TryBeginProduction(RecipeInstance r) {
		ProductionState state = EvaluateRecipe(r, true);
		if (state != ProductionState.Producing) {
			r.productionState = state;
			return;
		}
		ConsumeAndBeginProduction(r);
	}

	/// <summary>
	/// What keeps the job from starting now, or Producing when nothing does. With resolveItems the
	/// job's filter inputs and outputs are replaced by the items that will be used.
	/// </summary>
	ProductionState EvaluateRecipe(RecipeInstance r, bool resolveItems) {
		GameManager gm = GameManager.Instance;
		r.missingPowerElement = ItemType.None;
		if (gm.IsObsoleteResearch(r)) {
			return ProductionState.InputStarved;
		}
		if (gm.HasPausedResourcesForRecipe(r)) {
			return ProductionState.SharedInputPaused;
		}
		if (!gm.HasSharedResourcesForRecipe(r)) {
			return ProductionState.SharedInputStarved;
		}

		// Power meters and nearby resources
		foreach (ItemCount ic in r.inputs) {
			if (IsChargeInput(ic.itemType)) {
				ProgressValue p = ProgressValueForElement(ic.itemType);
				if (p == null || p.currentValue + 0.0001f < ChargeForCount(ic.count)) {
					r.missingPowerElement = ic.itemType;
					return ProductionState.ExternalInputStarved;
				}
			}
		}
		foreach (KeyValuePair<ItemType, int> kvp in r.recipeTemplate.externallyRequiredResources.items) {
			if (!HasExternalResource(kvp.Key)) {
				return ProductionState.ExternalInputStarved;
			}
		}

		// Inventory inputs
		ItemType soldItem = ItemType.None;
		bool sellsToHouses = r.outputs.Exists(o => o.itemType == ItemType.UtilitySellToHouses);
		foreach (ItemCount ic in r.inputs) {
			if (Item.IsCurrency(ic.itemType) || IsChargeInput(ic.itemType) || !IsSlotItem(ic.itemType)) {
				continue;
			}
			if (sellsToHouses && Item.IsFilter(ic.itemType) && this is Market) {
				soldItem = ItemForLinkedHouse(ic.itemType, ic.count);
				if (soldItem == ItemType.None) {
					return inventory.CountFilter(ic.itemType) > 0 ? ProductionState.SatisfactionFull : ProductionState.InputStarved;
				}
				continue;
			}
			if (CountInputAvailable(ic.itemType) < ic.count) {
				return ProductionState.InputStarved;
			}
		}

		// Room for what comes out
		ProductionState outputState = EvaluateOutputs(r);
		if (outputState != ProductionState.Producing) {
			return outputState;
		}

		if (resolveItems) {
			ResolveInstanceItems(r, soldItem);
		}
		return ProductionState.Producing;
	}

	ProductionState EvaluateOutputs(RecipeInstance r) {
		foreach (ItemCount oc in r.outputs) {
			ItemType t = oc.itemType;
			if (r.recipeTemplate.externallyRequiredResources.Contains(t) || IsGatheredFilterOutput(r, t)) {
				// Gathered items land in the inventory.
				ItemType landing = Item.IsFilter(t) ? GatherableItem(t) : t;
				if (landing != ItemType.None && !inventory.HasSpaceForSingleItem(landing, SlotFilter.ExcludeInput)) {
					return ProductionState.OutputFull;
				}
				continue;
			}
			if (r.category == RecipeCategory.Agent) {
				if (AvailableSpawnPos(t) == null) {
					return ProductionState.OuputTempBlocked;
				}
				continue;
			}
			if (t == ItemType.UtilityManaPipeItem) {
				if (FreeProductionConnector() == null) {
					return ProductionState.OutputFull;
				}
				continue;
			}
			if (t == ItemType.UtilityRotationalPower) {
				if (!AnyRotationalPowerTargetNeedsCharge()) {
					return ProductionState.LinkableOutputFull;
				}
				continue;
			}
			if (IsChargeOutput(t)) {
				ProgressValue p = ProgressValueForElement(t);
				if (p != null && p.IsFull()) {
					return ProductionState.OutputFull;
				}
				continue;
			}
			if (IsBuyOutput(t)) {
				if (!inventory.HasAnyRemainingCapacity()) {
					return ProductionState.OutputFull;
				}
				continue;
			}
			if (IsSlotItem(t) && !Item.IsFilter(t) && !inventory.HasSpaceForItem(t, oc.count, SlotFilter.ExcludeInput)) {
				return ProductionState.OutputFull;
			}
		}
		return ProductionState.Producing;
	}

	/// <summary>
	/// Replaces filter inputs with the held items that will be consumed and gathered filter outputs
	/// with the item in reach; a market's sold item replaces its goods filter.
	/// </summary>
	void ResolveInstanceItems(RecipeInstance r, ItemType soldItem) {
		List<ItemCount> resolvedInputs = new List<ItemCount>();
		foreach (ItemCount ic in r.inputs) {
			if (soldItem != ItemType.None && Item.IsFilter(ic.itemType) && Item.MatchesFilterCache(soldItem, ic.itemType)) {
				resolvedInputs.Add(new ItemCount(soldItem, ic.count));
				continue;
			}
			if (Item.IsFilter(ic.itemType) && !Item.IsConversionFilter(ic.itemType) && !Item.IsCurrency(ic.itemType)) {
				int remaining = ic.count;
				foreach (KeyValuePair<ItemType, int> held in slotInventory.itemList.items) {
					if (remaining <= 0) {
						break;
					}
					if (held.Value > 0 && Item.MatchesFilterCache(held.Key, ic.itemType)) {
						int take = Mathf.Min(remaining, held.Value);
						resolvedInputs.Add(new ItemCount(held.Key, take));
						remaining -= take;
					}
				}
				continue;
			}
			resolvedInputs.Add(ic);
		}
		r.inputs.Clear();
		r.inputs.AddRange(resolvedInputs);

		for (int i = 0; i < r.outputs.Count; i++) {
			ItemCount oc = r.outputs[i];
			if (Item.IsFilter(oc.itemType) && IsGatheredFilterOutput(r, oc.itemType)) {
				ItemType gathered = GatherableItem(oc.itemType);
				if (gathered != ItemType.None) {
					r.outputs[i] = new ItemCount(gathered, oc.count);
				}
			}
		}
		r.OnItemsChanged();
	}

	/// <summary>
	/// Takes the job's inputs (player coin, charges and held items) and starts it.
	/// </summary>
	protected void ConsumeAndBeginProduction(RecipeInstance r) {
		GameManager gm = GameManager.Instance;
		bool keepGoods = isMarket && gm.infiniteMarkets;
		if (!gm.creativeMode) {
			gm.SpendCurrencyFromList(targetID, r.inputs);
		}
		bool removedItems = false;
		foreach (ItemCount ic in r.inputs) {
			if (Item.IsCurrency(ic.itemType) || ic.count <= 0) {
				continue;
			}
			if (IsChargeInput(ic.itemType)) {
				ProgressValue p = ProgressValueForElement(ic.itemType);
				if (p != null) {
					p.ModifyValue(-ChargeForCount(ic.count));
				}
				continue;
			}
			if (!IsSlotItem(ic.itemType) || keepGoods) {
				continue;
			}
			removedItems |= RemoveInputItems(ic.itemType, ic.count) > 0;
		}
		r.productionState = ProductionState.Producing;
		r.progress = 0f;
		r.CalculateProductionSpeed();
		didProductionStateChange = true;
		if (removedItems) {
			OnOwnInventoryChanged();
		}
	}

	int RemoveInputItems(ItemType t, int count) {
		if (!Item.IsFilter(t) || Item.IsConversionFilter(t)) {
			return inventory.RemoveItem(t, count);
		}
		int removed = 0;
		List<ItemType> held = new List<ItemType>(slotInventory.itemList.items.Keys);
		foreach (ItemType h in held) {
			if (removed >= count) {
				break;
			}
			if (Item.MatchesFilterCache(h, t)) {
				removed += inventory.RemoveItem(h, count - removed);
			}
		}
		return removed;
	}

	/// <summary>
	/// Lighter than OnInventoryChanged: the inventory's readers are told without re-running the
	/// production scan that is already under way.
	/// </summary>
	void OnOwnInventoryChanged() {
		CalcInventoryMetadata();
		if (inventory.usesSharedInventory && GameManager.Instance != null) {
			GameManager.Instance.isSharedInventoryStale = true;
		}
		AgentManager.TestAgentsWaitingFor(this);
	}

	/// <summary>
	/// Applies a finished or manually run job: upgrades raise their level, triggers run, anything
	/// else hands out its outputs.
	/// </summary>
	public virtual void OnCrafted(RecipeInstance craftedRecipe) {
		switch (craftedRecipe.category) {
			case RecipeCategory.Upgrade:
				SetUpgrade(craftedRecipe.type, LevelOfUpgrade(craftedRecipe.type) + 1);
				OnUpgraded();
				GameManager.Instance.OnPlayerUpgradedBuilding(this);
				return;
			case RecipeCategory.Trigger:
				ApplyTrigger(craftedRecipe.type);
				CalcEntityAlertState();
				return;
		}
		ProduceOutputs(craftedRecipe);
		if (!IsTendingRecipe(craftedRecipe)) {
			DrainChargesAfterCraft();
		}
		if (!GameManager.isLoading && TutorialManager.Instance != null) {
			TutorialManager.Instance.OnBuildingCrafted(craftedRecipe.type);
		}
		GameManager.Instance.isSaveFileStale = true;
	}

	void ProduceOutputs(RecipeInstance r) {
		GameManager gm = GameManager.Instance;
		bool addedItems = false;
		foreach (ItemCount oc in r.outputs) {
			ItemType t = oc.itemType;
			int count = oc.count;
			if (count <= 0) {
				continue;
			}
			if (r.category == RecipeCategory.Agent && Item.IsWorkerUnit(t)) {
				for (int i = 0; i < count; i++) {
					SpawnAgent(t);
				}
				continue;
			}
			if (Item.IsCurrency(t) || Item.IsResearch(t)) {
				gm.ModifyPlayerResource(targetID, t, count);
				continue;
			}
			if (r.recipeTemplate.externallyRequiredResources.Contains(t) || IsGatheredOutput(r, t)) {
				int room = inventory.RemainingItemCapacity(t, SlotFilter.ExcludeInput);
				addedItems |= inventory.AddItem(t, TakeGatheredItems(t, Mathf.Min(count, room)), SlotFilter.ExcludeInput) > 0;
				continue;
			}
			if (t == ItemType.UtilitySellToHouses) {
				addedItems |= SellInputsToHouses(r);
				continue;
			}
			if (IsBuyOutput(t)) {
				addedItems |= BuyGoods(t, count);
				continue;
			}
			if (t == ItemType.UtilityManaPipeItem) {
				ProducePipeItems(r, count);
				continue;
			}
			if (t == ItemType.UtilityRotationalPower) {
				DistributeRotationalPower(count);
				continue;
			}
			if (t == ItemType.UtilityRegenerateResources) {
				for (int i = 0; i < count; i++) {
					BlockManager.Instance.RegenerateRandomResources(linkedItemSources.childEntities);
				}
				continue;
			}
			if (IsChargeOutput(t)) {
				ProgressValue p = ProgressValueForElement(t) ?? CreateProgressValueForElement(t);
				p.ModifyValue(ChargeForCount(count));
				CalcDynamicProductionModifier();
				continue;
			}
			if (IsSlotItem(t) && !Item.IsFilter(t)) {
				addedItems |= inventory.AddItem(t, count, SlotFilter.ExcludeInput) > 0;
			}
			// Other utilities (teleport, vanished items, offerings, build progress) are the job's
			// effect itself and leave nothing behind.
		}
		if (addedItems) {
			OnInventoryChanged(InventoryChangeMode.Add);
		}
	}

	/// <summary>
	/// Takes up to count of the item from the linked natural resources; water from nearby water
	/// tiles never runs out. Returns how many were taken.
	/// </summary>
	int TakeGatheredItems(ItemType t, int count) {
		if (t == ItemType.Water && linkedWaterPositions.Count > 0) {
			return count;
		}
		int taken = 0;
		foreach (ItemSource source in linkedItemSources.childEntities) {
			if (taken >= count) {
				break;
			}
			if (source == null || source.item != t || source.inventory == null) {
				continue;
			}
			int removed = source.inventory.RemoveItem(t, count - taken);
			if (removed > 0) {
				taken += removed;
				source.OnInventoryChanged(InventoryChangeMode.Remove);
			}
		}
		return taken;
	}

	bool IsGatheredOutput(RecipeInstance r, ItemType t) {
		foreach (ItemType resource in r.recipeTemplate.externallyRequiredResources.items.Keys) {
			if (Item.IsFilter(resource) && Item.MatchesFilterCache(t, resource)) {
				return true;
			}
		}
		return false;
	}

	bool IsGatheredFilterOutput(RecipeInstance r, ItemType filter) {
		return Item.IsFilter(filter) && r.recipeTemplate.externallyRequiredResources.Contains(filter);
	}

	/// <summary>
	/// A linked natural resource matching the filter that still holds items, preferring one that
	/// fits in the inventory; None when none does.
	/// </summary>
	ItemType GatherableItem(ItemType filter) {
		ItemType fallback = ItemType.None;
		foreach (ItemSource source in linkedItemSources.childEntities) {
			if (source == null || source.inventory == null || source.inventory.totalItemCount <= 0) {
				continue;
			}
			if (!Item.MatchesFilterCache(source.item, filter)) {
				continue;
			}
			if (inventory.HasSpaceForSingleItem(source.item, SlotFilter.ExcludeInput)) {
				return source.item;
			}
			if (fallback == ItemType.None) {
				fallback = source.item;
			}
		}
		return fallback;
	}

	/// <summary>
	/// A recipe's external resource is at hand: a nearby utility counted in linkedResources, water
	/// tiles for water, or a linked natural resource that still holds items.
	/// </summary>
	bool HasExternalResource(ItemType resource) {
		if (Item.IsUtility(resource)) {
			return linkedResources.Count(resource) > 0;
		}
		if (resource == ItemType.Water && linkedWaterPositions.Count > 0) {
			return true;
		}
		foreach (ItemSource source in linkedItemSources.childEntities) {
			if (source != null && source.inventory != null && source.inventory.totalItemCount > 0
				&& Item.MatchesFilterCache(source.item, resource)) {
				return true;
			}
		}
		return false;
	}

	public override bool CanAffordNaturalResource(ItemType itemType, int count) {
		int total = 0;
		foreach (ItemSource source in linkedItemSources.childEntities) {
			if (source != null && source.inventory != null && Item.MatchesFilterCache(source.item, itemType)) {
				total += source.inventory.totalItemCount;
			}
		}
		return total >= count;
	}

	/// <summary>
	/// Charges count against the power meters, held items against the inventory.
	/// </summary>
	public override bool CanAfford(ItemType itemType, int count) {
		if (IsChargeInput(itemType)) {
			ProgressValue p = ProgressValueForElement(itemType);
			return p != null && p.currentValue + 0.0001f >= ChargeForCount(count);
		}
		if (Item.IsUtility(itemType) && !Item.IsPhysicalUtility(itemType)) {
			return linkedResources.Count(itemType) >= count;
		}
		return CountInputAvailable(itemType) >= count;
	}

	int CountInputAvailable(ItemType t) {
		if (Item.IsFilter(t) && !Item.IsConversionFilter(t)) {
			return inventory.CountFilter(t);
		}
		return inventory.Count(t);
	}

	/// <summary>
	/// Nearby water or fishing tiles against what a recipe asks for: partial when some are in
	/// reach but fewer than asked.
	/// </summary>
	public AffordabilityState ExternalResourceAffordability(ItemType itemType, int count) {
		int available = linkedResources.Count(itemType);
		if (available >= count) {
			return AffordabilityState.Affordable;
		}
		if (available > 0) {
			return AffordabilityState.Partial;
		}
		return AffordabilityState.NotAffordable;
	}

	/// <summary>
	/// Trigger recipes spend from the building: coin from the player, items from the inventory.
	/// </summary>
	public override void SpendTriggerItems(ItemList inputs) {
		bool removed = false;
		foreach (KeyValuePair<ItemType, int> kvp in inputs.items) {
			if (Item.IsCurrency(kvp.Key)) {
				GameManager.Instance.ModifyPlayerResource(targetID, kvp.Key, -kvp.Value);
			} else if (IsSlotItem(kvp.Key)) {
				removed |= RemoveInputItems(kvp.Key, kvp.Value) > 0;
			}
		}
		if (removed) {
			OnInventoryChanged(InventoryChangeMode.Remove);
		}
	}

	/// <summary>
	/// The effect of a trigger recipe; buildings without triggers have none.
	/// </summary>
	public virtual void ApplyTrigger(RecipeType triggeredRecipe) {
	}

	static bool IsSlotItem(ItemType t) {
		return Item.IsDefaultPhysicalItem(t) || Item.IsFilter(t) || Item.IsPackage(t) || Item.IsPhysicalUtility(t);
	}

	static bool IsChargeInput(ItemType t) {
		return Item.IsUtility(t) && !Item.IsPhysicalUtility(t) && Item.MatchesFilterCache(t, ItemType.FilterPowerType);
	}

	static bool IsChargeOutput(ItemType t) {
		switch (t) {
			case ItemType.UtilityApplyWater:
			case ItemType.UtilityApplyFertilizer:
			case ItemType.UtilityApplyPickaxe:
				return true;
		}
		return false;
	}

	static bool IsTendingRecipe(RecipeInstance r) {
		foreach (ItemCount oc in r.outputs) {
			if (IsChargeOutput(oc.itemType)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A charge meter fills ChargeUnitsConsumedPerUnit for each unit of power or tending.
	/// </summary>
	static float ChargeForCount(int count) {
		return count * Data.ChargeUnitsConsumedPerUnit;
	}

	/// <summary>
	/// What an output puts in a slot: bought goods are items of their market group.
	/// </summary>
	static ItemType SlotItemForOutput(ItemType t) {
		ItemType buyFilter = BuyFilterForOutput(t);
		return buyFilter != ItemType.None ? buyFilter : t;
	}

	static bool IsBuyOutput(ItemType t) {
		return BuyFilterForOutput(t) != ItemType.None;
	}

	static ItemType BuyFilterForOutput(ItemType t) {
		switch (t) {
			case ItemType.UtilityBuyHouseGoods: return ItemType.FilterSellable;
			case ItemType.UtilityBuyFoodOutput: return ItemType.FilterMarketFood;
			case ItemType.UtilityBuyGeneralGoodsOutput: return ItemType.FilterMarketGeneralGoods;
			case ItemType.UtilityBuyMedicineOutput: return ItemType.FilterMarketHospital;
			case ItemType.UtilityBuySpecialtyGoodsOutput: return ItemType.FilterMarketSpecialtyGoods;
		}
		return ItemType.None;
	}

	/// <summary>
	/// Bought goods: random items of the output's market group, put wherever they fit (a market
	/// stocks them in its goods slots).
	/// </summary>
	bool BuyGoods(ItemType output, int count) {
		ItemType filter = BuyFilterForOutput(output);
		List<ItemType> picks = new List<ItemType>();
		bool added = false;
		for (int i = 0; i < count; i++) {
			picks.Clear();
			Item.LoadRandomItemsFromFilter(filter, 1, picks);
			foreach (ItemType pick in picks) {
				added |= inventory.AddItem(pick, 1, SlotFilter.None) > 0;
			}
		}
		return added;
	}

	/// <summary>
	/// A good held at least count times (matching the filter) that a linked house takes; None when
	/// no linked house takes any.
	/// </summary>
	ItemType ItemForLinkedHouse(ItemType filter, int count) {
		Market market = this as Market;
		if (market == null) {
			return ItemType.None;
		}
		foreach (KeyValuePair<ItemType, int> held in slotInventory.itemList.items) {
			if (held.Value < count || !Item.MatchesFilterCache(held.Key, filter)) {
				continue;
			}
			foreach (House house in market.linkedHouses) {
				if (house != null && house.WantsItem(held.Key)) {
					return held.Key;
				}
			}
		}
		return ItemType.None;
	}

	/// <summary>
	/// Sold goods go to a linked house that takes them; a seller without houses (a trading post)
	/// sells to the world for the item's price. Goods nobody takes come back.
	/// </summary>
	bool SellInputsToHouses(RecipeInstance r) {
		bool returned = false;
		foreach (ItemCount ic in r.inputs) {
			if (!IsSlotItem(ic.itemType) || Item.IsFilter(ic.itemType)) {
				continue;
			}
			Market market = this as Market;
			if (market == null) {
				HouseSellData sellData;
				if (Crafting.houseSellData.TryGetValue(ic.itemType, out sellData) && sellData.goldValue > 0) {
					GameManager.Instance.ModifyPlayerResource(targetID, sellData.coinType, sellData.goldValue * ic.count);
					ShowCurrencyGainAlert(sellData.coinType, sellData.goldValue * ic.count);
				}
				continue;
			}
			int remaining = ic.count;
			foreach (House house in market.linkedHouses) {
				if (remaining <= 0) {
					break;
				}
				if (house == null || !house.WantsItem(ic.itemType)) {
					continue;
				}
				int added = house.inventory.AddItem(ic.itemType, remaining, SlotFilter.ExcludeOutput);
				if (added > 0) {
					remaining -= added;
					house.OnInventoryChanged(InventoryChangeMode.Add);
				}
			}
			if (remaining > 0) {
				returned |= inventory.AddItem(ic.itemType, remaining, SlotFilter.None) > 0;
			}
		}
		return returned;
	}

	PipeItemTransmitter FreeProductionConnector() {
		foreach (PipeItemTransmitter t in linkedConnectors) {
			if (t != null && t.IsActive() && t.CanTransmitFromSource(this) && t.HasUnoccupiedProductionNode()) {
				return t;
			}
		}
		return null;
	}

	/// <summary>
	/// Pipe items carry the job's consumed element out through the connectors this building feeds.
	/// </summary>
	void ProducePipeItems(RecipeInstance r, int count) {
		ItemType carried = ItemType.None;
		foreach (ItemCount ic in r.inputs) {
			if (Item.IsDefaultPhysicalItem(ic.itemType)) {
				carried = ic.itemType;
				break;
			}
		}
		if (carried == ItemType.None) {
			return;
		}
		for (int i = 0; i < count; i++) {
			PipeItemTransmitter connector = FreeProductionConnector();
			if (connector == null) {
				return;
			}
			connector.Produce(carried);
		}
	}

	bool AnyRotationalPowerTargetNeedsCharge() {
		foreach (Structure s in linkedStructures.childEntities) {
			ProgressValue p;
			if (s != null && s.progressValues != null && s.progressValues.TryGetValue(ItemType.UtilityRotationalPower, out p) && !p.IsFull()) {
				return true;
			}
		}
		foreach (Building b in linkedPowerBuildings) {
			ProgressValue p = b != null ? b.ProgressValueForElement(ItemType.UtilityRotationalPower) : null;
			if (p != null && !p.IsFull()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Hands the charge to the linked powered rails and buildings, the emptiest first.
	/// </summary>
	void DistributeRotationalPower(int count) {
		float remaining = ChargeForCount(count);
		while (remaining > 0.0001f) {
			ProgressValue target = null;
			Building targetBuilding = null;
			foreach (Structure s in linkedStructures.childEntities) {
				ProgressValue p;
				if (s != null && s.progressValues != null && s.progressValues.TryGetValue(ItemType.UtilityRotationalPower, out p)
					&& !p.IsFull() && (target == null || p.currentValue < target.currentValue)) {
					target = p;
					targetBuilding = null;
				}
			}
			foreach (Building b in linkedPowerBuildings) {
				ProgressValue p = b != null ? b.ProgressValueForElement(ItemType.UtilityRotationalPower) : null;
				if (p != null && !p.IsFull() && (target == null || p.currentValue < target.currentValue)) {
					target = p;
					targetBuilding = b;
				}
			}
			if (target == null) {
				return;
			}
			float given = Mathf.Min(remaining, target.RemainingCapacity());
			target.ModifyValue(given);
			remaining -= given;
			if (targetBuilding != null) {
				targetBuilding.ScanForRecipeState(ProductionState.ExternalInputStarved);
			}
		}
	}

	void SpawnAgent(ItemType agentType) {
		NavData node = AvailableSpawnPos(agentType);
		if (node == null) {
			return;
		}
		if (Item.IsItemAgent(agentType)) {
			AgentManager.Instance.CreateAgent(agentType, node);
		} else {
			AgentManager.Instance.CreateConveyor(agentType, node);
		}
		GameManager.Instance.OnCraftedAgent(agentType);
	}

	/// <summary>
	/// A free node an agent of the type can stand on: the access nodes first, then the ring around
	/// the building. Null when there is none.
	/// </summary>
	public virtual NavData AvailableSpawnPos(ItemType agentType) {
		foreach (AccessPoint ap in accessPoints) {
			if (IsSpawnNodeValid(ap.accessNode, agentType)) {
				return ap.accessNode;
			}
		}
		foreach (GridPos p in FoundationOuterPositions(type, block.Position, facingDir, false)) {
			NavData node = NavManager.Instance.GetData(p);
			if (IsSpawnNodeValid(node, agentType)) {
				return node;
			}
		}
		return null;
	}

	protected bool IsSpawnNodeValid(NavData node, ItemType agentType) {
		return node != null && !node.IsOccupiedRecursive() && node.IsPotentiallyWalkable(agentType);
	}

	/// <summary>
	/// Buildings that absorb water fill their water slots from the water tiles they are linked to.
	/// </summary>
	void TryAbsorbWater(float delta) {
		absorbWaterRate = canPotentiallyAbsorbWater ? linkedWaterPositions.Count * AbsorbWaterPerTilePerSecond : 0f;
		if (absorbWaterRate <= 0f || delta <= 0f) {
			return;
		}
		absorbedWater += absorbWaterRate * delta;
		if (absorbedWater < 1f) {
			return;
		}
		int whole = Mathf.FloorToInt(absorbedWater);
		absorbedWater -= whole;
		if (inventory.AddItem(ItemType.Water, whole, SlotFilter.None) > 0) {
			OnInventoryChanged(InventoryChangeMode.Add);
		}
	}

	/// <summary>
	/// Every craft uses one unit of each booster and tending charge that is active.
	/// </summary>
	void DrainChargesAfterCraft() {
		bool drained = false;
		foreach (ProgressValue p in new ProgressValue[] { progressValueFireBooster, progressValueWaterBooster, progressValueEarthBooster, progressValueAirBooster, progressValueSteamBooster }) {
			if (p != null && p.currentValue > 0f) {
				p.ModifyValue(-Data.ChargeUnitsConsumedPerUnit);
				drained = true;
			}
		}
		foreach (KeyValuePair<ItemType, ProgressValue> kvp in otherProgressValues) {
			if (IsChargeOutput(kvp.Key) && kvp.Value.currentValue > 0f) {
				kvp.Value.ModifyValue(-Data.ChargeUnitsConsumedPerUnit);
				drained = true;
			}
		}
		if (drained) {
			TryRefillSteamBooster();
			CalcDynamicProductionModifier();
		}
	}

	/// <summary>
	/// A steam booster that has room takes one steam item from the inventory for one unit of
	/// charge.
	/// </summary>
	bool TryRefillSteamBooster() {
		if (progressValueSteamBooster == null || progressValueSteamBooster.RemainingCapacity() < Data.ChargeUnitsConsumedPerUnit) {
			return false;
		}
		if (inventory.RemoveItem(ItemType.UtilitySteamPower, 1) > 0) {
			progressValueSteamBooster.ModifyValue(Data.ChargeUnitsConsumedPerUnit);
			CalcDynamicProductionModifier();
			return true;
		}
		return false;
	}

	#endregion

	#region Recipes

	/// <summary>
	/// The building's potential recipes that are available to it now (Research).
	/// </summary>
	public List<RecipeType> AvailableRecipeTypes() {
		List<RecipeType> result = new List<RecipeType>();
		foreach (RecipeType t in Crafting.PotentialRecipeTypesForBuilding(type)) {
			if (Crafting.GetRecipe(t) != null && Research.IsRecipeAvailableForBuilding(t, this)) {
				result.Add(t);
			}
		}
		return result;
	}

	/// <summary>
	/// Jobs the building runs by assignment; upgrades and triggers are run by hand instead.
	/// </summary>
	static bool IsAssignableRecipe(Recipe recipe) {
		if (recipe == null || recipe.isManuallyTriggered) {
			return false;
		}
		return recipe.category != RecipeCategory.Upgrade && recipe.category != RecipeCategory.Trigger;
	}

	/// <summary>
	/// Availability as the building's state decides it; returns false when the normal rules apply.
	/// </summary>
	public virtual bool ShouldOverrideRecipeAvailability(RecipeType testType, ref bool overrideValue) {
		return false;
	}

	/// <summary>
	/// The recipe list is offered when there is a choice: more than one assignable recipe.
	/// </summary>
	public bool ShouldShowRecipeSelect() {
		int count = 0;
		foreach (RecipeType t in Crafting.PotentialRecipeTypesForBuilding(type)) {
			if (IsAssignableRecipe(Crafting.GetRecipe(t))) {
				count++;
			}
		}
		return count > 1;
	}

	public bool IsRecipeTypeAssigned(RecipeType t) {
		foreach (RecipeInstance r in currentlyAssignedRecipes) {
			if (r.type == t) {
				return true;
			}
		}
		return false;
	}

	public bool IsRecipeCategoryAssigned(RecipeCategory category) {
		foreach (RecipeInstance r in currentlyAssignedRecipes) {
			if (r.category == category) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Makes the recipe the building's only job.
	/// </summary>
	public void SetActiveRecipe(RecipeType t) {
		foreach (RecipeInstance r in currentlyAssignedRecipes.ToArray()) {
			if (r.type != t) {
				currentlyAssignedRecipes.Remove(r);
				Destroy(r);
			}
		}
		if (!IsRecipeTypeAssigned(t)) {
			AddRecipe(t);
		}
		OnRecipesChanged(true);
	}

	/// <summary>
	/// Adds or removes one job, keeping the others. A building without multiple recipes keeps a
	/// single one.
	/// </summary>
	public void SetActiveRecipe(RecipeType t, bool nextState) {
		if (nextState) {
			if (!allowMultipleRecipes) {
				SetActiveRecipe(t);
				return;
			}
			if (!IsRecipeTypeAssigned(t)) {
				AddRecipe(t);
			}
		} else {
			foreach (RecipeInstance r in currentlyAssignedRecipes.ToArray()) {
				if (r.type == t) {
					RemoveRecipe(r);
				}
			}
			if (currentlyAssignedRecipes.Count == 0 && isAutoManagingRecipes) {
				SelectDefaultRecipes();
				return;
			}
		}
		OnRecipesChanged(true);
	}

	/// <summary>
	/// The default jobs: every available assignable recipe when the building runs several at once,
	/// else the first one.
	/// </summary>
	public void SelectDefaultRecipes() {
		DestroyAllActiveRecipes();
		foreach (RecipeType t in AvailableRecipeTypes()) {
			if (!IsAssignableRecipe(Crafting.GetRecipe(t))) {
				continue;
			}
			AddRecipe(t);
			if (!allowMultipleRecipes) {
				break;
			}
		}
		OnRecipesChanged(false);
	}

	/// <summary>
	/// With auto-manage on, a building whose jobs all wait for inputs switches to the first
	/// available recipe that can start now.
	/// </summary>
	void TryAutoManageRecipes() {
		foreach (RecipeInstance r in currentlyAssignedRecipes) {
			if (r.productionState != ProductionState.InputStarved && r.productionState != ProductionState.ExternalInputStarved) {
				return;
			}
		}
		foreach (RecipeType t in AvailableRecipeTypes()) {
			Recipe recipe = Crafting.GetRecipe(t);
			if (!IsAssignableRecipe(recipe) || IsRecipeTypeAssigned(t)) {
				continue;
			}
			RecipeInstance test = NewRecipeInstance(recipe);
			ProductionState state = EvaluateRecipe(test, false);
			Destroy(test);
			if (state == ProductionState.Producing) {
				SetActiveRecipe(t);
				return;
			}
		}
	}

	RecipeInstance NewRecipeInstance(Recipe template) {
		RecipeInstance r = RecipeInstance.Create(template);
		r.baselineModifier = BaselineModifierForRecipe(template);
		r.CalculateProductionSpeed();
		return r;
	}

	void AddRecipe(RecipeType t) {
		Recipe recipe = Crafting.GetRecipe(t);
		if (recipe == null) {
			return;
		}
		RecipeInstance r = NewRecipeInstance(recipe);
		currentlyAssignedRecipes.Add(r);
		if (r.preserveIngredients) {
			LoadDynamicInputs(r);
		}
	}

	void RemoveRecipe(RecipeInstance r) {
		currentlyAssignedRecipes.Remove(r);
		Destroy(r);
	}

	/// <summary>
	/// Drops every job without giving anything back.
	/// </summary>
	public void DestroyAllActiveRecipes() {
		foreach (RecipeInstance r in currentlyAssignedRecipes) {
			if (r != null) {
				Destroy(r);
			}
		}
		currentlyAssignedRecipes.Clear();
	}

	void OnRecipesChanged(bool isPlayerChoice) {
		CalcCombinedInputsAndOutputs();
		if (HasDynamicInventory(type) || type == BuildingType.Packager) {
			ReconfigureSlotsFromCurrentRecipes();
		}
		if (isPlayerChoice && !GameManager.isLoading && TutorialManager.Instance != null) {
			TutorialManager.Instance.OnRecipeChanged(this);
		}
		didProductionStateChange = true;
		CalcEntityAlertState();
		if (GameManager.Instance != null) {
			GameManager.Instance.isSaveFileStale = true;
		}
	}

	/// <summary>
	/// Recipes needing fishing tiles run at FisheryBonusPerWaterTile of their rate per linked tile,
	/// capped at the full rate (RecipeInstance.CalculateProductionSpeed applies it).
	/// </summary>
	float BaselineModifierForRecipe(Recipe recipe) {
		if (recipe != null && recipe.externallyRequiredResources.Contains(ItemType.UtilityNearbyFishingTiles)) {
			return Mathf.Clamp01(linkedResources.Count(ItemType.UtilityNearbyFishingTiles) * Data.FisheryBonusPerWaterTile);
		}
		return 1f;
	}

	/// <summary>
	/// The items the assigned jobs take from and put into slots (coin and charges are left out).
	/// </summary>
	public virtual void CalcCombinedInputsAndOutputs() {
		combinedRecipeInputs.Clear();
		combinedRecipeOutputs.Clear();
		foreach (RecipeInstance r in currentlyAssignedRecipes) {
			// Jobs with inputs chosen per run use the job's own inputs.
			List<ItemCount> inputs = r.preserveIngredients ? r.inputs : r.recipeTemplate.cachedInput;
			foreach (ItemCount ic in inputs) {
				if (IsSlotItem(ic.itemType) && !Item.IsCurrency(ic.itemType)) {
					combinedRecipeInputs.AddItemCount(ic);
				}
			}
			foreach (ItemCount ic in r.recipeTemplate.cachedOutput) {
				ItemType slotItem = SlotItemForOutput(ic.itemType);
				if (IsSlotItem(slotItem)) {
					combinedRecipeOutputs.Add(slotItem);
				}
			}
		}
	}

	public bool IsPowerConsumingRecipeAssigned(ItemType powerType) {
		foreach (RecipeInstance r in currentlyAssignedRecipes) {
			if (r.recipeTemplate.uniqueInputs.Contains(powerType)) {
				return true;
			}
		}
		return false;
	}

	#endregion

	#region Slots

	/// <summary>
	/// The slot layout of the recipes: the fixed inputs, an input slot per input and an output slot
	/// per output. Held items are put back; what no longer fits keeps a storage slot of its own,
	/// from which it can be picked up.
	/// </summary>
	public virtual void ReconfigureSlotsFromCurrentRecipes() {
		ItemList held = inventory.ToItemList();
		slotInventory.ResetToDefault();
		LoadFixedInputSlots();
		foreach (KeyValuePair<ItemType, int> kvp in combinedRecipeInputs.items) {
			if (slotInventory.itemSlotList.HasDesignatedSlot(kvp.Key)) {
				continue;
			}
			slotInventory.AddSlot(new ItemSlot(SlotType.Input, kvp.Key, RecipeSlotCapacity(kvp.Value)));
		}
		foreach (RecipeInstance r in currentlyAssignedRecipes) {
			foreach (ItemCount oc in r.recipeTemplate.cachedOutput) {
				ItemType slotItem = SlotItemForOutput(oc.itemType);
				if (!IsSlotItem(slotItem) || HasSlotOfType(slotItem, SlotType.Output)) {
					continue;
				}
				slotInventory.AddSlot(new ItemSlot(SlotType.Output, slotItem, RecipeSlotCapacity(oc.count)));
			}
		}
		foreach (KeyValuePair<ItemType, int> kvp in held.items) {
			int remaining = kvp.Value - inventory.AddItem(kvp.Key, kvp.Value, SlotFilter.None);
			if (remaining > 0) {
				slotInventory.AddSlot(new ItemSlot(SlotType.Storage, kvp.Key, remaining));
				inventory.AddItem(kvp.Key, remaining, SlotFilter.None);
			}
		}
		CalcInventoryMetadata();
	}

	bool HasSlotOfType(ItemType designated, SlotType slotType) {
		foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots) {
			if (slot.designatedItemType == designated && slot.baseSlotType == slotType) {
				return true;
			}
		}
		return false;
	}

	static int RecipeSlotCapacity(int count) {
		return Mathf.Max(DefaultSlotCapacity, count * CraftsPerRecipeSlot);
	}

	void LoadFixedInputSlots() {
		foreach (ItemType t in fixedInputItems) {
			if (slotInventory.itemSlotList.HasDesignatedSlot(t)) {
				continue;
			}
			int capacity = t == ItemType.FilterSchoolKnowledge ? SchoolKnowledgeCapacity : DefaultSlotCapacity;
			slotInventory.AddSlot(new ItemSlot(SlotType.Input, t, capacity));
		}
	}

	/// <summary>
	/// The fixed layout of the type: storage slots by level, a market's category slots, a house's
	/// need slots, a packager's package slots; other buildings get their fixed inputs.
	/// </summary>
	public virtual void LoadFixedItemSlots() {
		if (isMarket) {
			AddReservedSlots();
		} else if (IsHouse(type)) {
			foreach (ItemType category in Crafting.satisfactionCategories) {
				slotInventory.AddSlot(new ItemSlot(SlotType.Input, category, Data.HouseCapacityPerItem));
			}
		} else if (inventory.isStorage) {
			int level = 0;
			if (type == BuildingType.Base) {
				level = LevelOfUpgrade(RecipeType.UpgradeBase);
			} else if (type == BuildingType.Barn) {
				level = LevelOfUpgrade(RecipeType.UpgradeBarn);
			}
			int numSlots = Base.NumSlotsForLevel(level);
			int capacity = Base.SlotCapacityForLevel(level);
			for (int i = 0; i < numSlots; i++) {
				slotInventory.AddSlot(new ItemSlot(SlotType.Storage, ItemType.None, capacity));
			}
		} else if (type == BuildingType.Packager) {
			slotInventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.FilterPackable, Item.packageCapacity * 2));
			slotInventory.AddSlot(new ItemSlot(SlotType.Output, ItemType.FilterPackage, DefaultSlotCapacity));
		} else {
			LoadFixedInputSlots();
		}
		CalcInventoryMetadata();
	}

	/// <summary>
	/// Rebuilds the fixed layout (after a level change), keeping the held items that still fit.
	/// </summary>
	public void ReconfigureFixedItemSlots() {
		ItemList held = inventory.ToItemList();
		slotInventory.ResetToDefault();
		LoadFixedItemSlots();
		inventory.TryAddList(held);
		CalcInventoryMetadata();
	}

	/// <summary>
	/// One slot for each goods category the building hands out (a market's groups).
	/// </summary>
	public void AddReservedSlots() {
		foreach (ItemType category in distributedGoodsCategories) {
			if (!slotInventory.itemSlotList.HasDesignatedSlot(category)) {
				slotInventory.AddSlot(new ItemSlot(SlotType.Input, category, DefaultSlotCapacity));
			}
		}
		CalcInventoryMetadata();
	}

	#endregion

	#region Inventory

	/// <summary>
	/// Inventory changes retry the jobs waiting for inputs or for room, wake the agents waiting on
	/// this building and update the shared stock and the tutorial.
	/// </summary>
	public override void ProcessInventoryChange(InventoryChangeMode pendingInventoryChange) {
		base.ProcessInventoryChange(pendingInventoryChange);
		if (TryRefillSteamBooster()) {
			ScanForRecipeState(ProductionState.InputStarved);
		}
		if (pendingInventoryChange == InventoryChangeMode.Add || pendingInventoryChange == InventoryChangeMode.AddAndRemove) {
			ScanForRecipeState(ProductionState.InputStarved);
			ScanForRecipeState(ProductionState.SatisfactionFull);
		}
		if (pendingInventoryChange == InventoryChangeMode.Remove || pendingInventoryChange == InventoryChangeMode.AddAndRemove) {
			ScanForRecipeState(ProductionState.OutputFull);
		}
		if (inventory.usesSharedInventory && GameManager.Instance != null) {
			GameManager.Instance.isSharedInventoryStale = true;
		}
		AgentManager.TestAgentsWaitingFor(this);
		if (!GameManager.isLoading && TutorialManager.Instance != null) {
			TutorialManager.Instance.OnInventoryChanged(this);
		}
	}

	public override void CalcInventoryMetadata() {
		base.CalcInventoryMetadata();
		inventory.CalcUniqueOwnedItems(uniqueOwnedItems);
	}

	/// <summary>
	/// What agents may bring: a storage building's filter (nothing set takes anything), a market's
	/// goods groups, or the jobs' inputs and fixed inputs.
	/// </summary>
	public override HashSet<ItemType> ItemsAccepted() {
		HashSet<ItemType> result = new HashSet<ItemType>(new ItemEqualityComparer());
		if (inventory.isStorage) {
			if (itemFilter != null && itemFilter.value != ItemType.None) {
				result.Add(itemFilter.value);
			}
			return result;
		}
		if (isMarket) {
			result.UnionWith(distributedGoodsCategories);
			return result;
		}
		foreach (ItemType t in fixedInputItems) {
			result.Add(t);
		}
		foreach (KeyValuePair<ItemType, int> kvp in combinedRecipeInputs.items) {
			result.Add(kvp.Key);
		}
		if (progressValueSteamBooster != null) {
			result.Add(ItemType.UtilitySteamPower);
		}
		return result;
	}

	/// <summary>
	/// The items the building holds outside its input slots.
	/// </summary>
	public HashSet<ItemType> ItemsInStorage() {
		HashSet<ItemType> result = new HashSet<ItemType>(new ItemEqualityComparer());
		foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots) {
			if (slot.itemCount > 0 && slot.filledItemType != ItemType.None && (slot.baseSlotType != SlotType.Input || isMarket)) {
				result.Add(slot.filledItemType);
			}
		}
		return result;
	}

	/// <summary>
	/// What agents may come to take: the jobs' outputs and the items held in slots that give out.
	/// </summary>
	public HashSet<ItemType> ItemsPotentiallyAvailableForPickup() {
		HashSet<ItemType> result = new HashSet<ItemType>(new ItemEqualityComparer());
		result.UnionWith(combinedRecipeOutputs);
		foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots) {
			if (slot.itemCount > 0 && slot.CanCurrentlyTransferOut()) {
				result.Add(slot.filledItemType);
			}
		}
		return result;
	}

	/// <summary>
	/// The building makes or gives out the item (or an item of the filter).
	/// </summary>
	public bool ProvidesItem(ItemType itemType) {
		foreach (ItemType output in combinedRecipeOutputs) {
			if (Item.MatchesFilterCache(output, itemType)) {
				return true;
			}
		}
		return slotInventory.itemSlotList.CanSupplyItem(itemType);
	}

	bool AcceptsItem(ItemType itemType) {
		HashSet<ItemType> accepted = ItemsAccepted();
		return accepted.Count == 0 || Item.MatchesFilterSet(itemType, accepted);
	}

	/// <summary>
	/// Offered as a drop-off for the item: the building takes it and has room for it.
	/// </summary>
	public bool ShouldSuggestAsDropoff(ItemType itemType) {
		return AcceptsItem(itemType) && inventory.HasSpaceForSingleItem(itemType, SlotFilter.ExcludeOutput);
	}

	/// <summary>
	/// Whether any item the given inventory holds could ever go into this building.
	/// </summary>
	public bool PotentiallyAcceptsAnyItemFromInventory(Inventory source) {
		HashSet<ItemType> held = new HashSet<ItemType>(new ItemEqualityComparer());
		source.CalcUniqueOwnedItems(held);
		foreach (ItemType t in held) {
			if (AcceptsItem(t) && inventory.IsCompatibleType(t)) {
				return true;
			}
		}
		return false;
	}

	#endregion

	#region Upgrades and workers

	public int LevelOfUpgrade(RecipeType upgradeType) {
		int level;
		if (upgradeList != null && upgradeList.TryGetValue(upgradeType, out level)) {
			return level;
		}
		return 0;
	}

	/// <summary>
	/// Sets the level and applies what it gives: boosters, storage room, speed.
	/// </summary>
	public void SetUpgrade(RecipeType upgradeType, int level) {
		upgradeList[upgradeType] = level;
		ApplyUpgradeState();
		if (inventory.isStorage && (upgradeType == RecipeType.UpgradeBase || upgradeType == RecipeType.UpgradeBarn)) {
			ReconfigureFixedItemSlots();
		}
	}

	void ApplyUpgradeState() {
		if (LevelOfUpgrade(RecipeType.UpgradeAddFireBooster) > 0 && progressValueFireBooster == null) {
			CreateProgressValueForElement(ItemType.UtilityElementalFireBoost);
		}
		if (LevelOfUpgrade(RecipeType.UpgradeAddWaterBooster) > 0 && progressValueWaterBooster == null) {
			CreateProgressValueForElement(ItemType.UtilityElementalWaterBoost);
		}
		if (LevelOfUpgrade(RecipeType.UpgradeAddEarthBooster) > 0 && progressValueEarthBooster == null) {
			CreateProgressValueForElement(ItemType.UtilityElementalEarthBoost);
		}
		if (LevelOfUpgrade(RecipeType.UpgradeAddAirBooster) > 0 && progressValueAirBooster == null) {
			CreateProgressValueForElement(ItemType.UtilityElementalAirBoost);
		}
		if (LevelOfUpgrade(RecipeType.UpgradeAddSteamBooster) > 0 && progressValueSteamBooster == null) {
			CreateProgressValueForElement(ItemType.UtilitySteamBoost);
		}
		CalcStaticProductionModifier();
	}

	/// <summary>
	/// Called after the player raised an upgrade level.
	/// </summary>
	public virtual void OnUpgraded() {
		SoundManager.QueueSound(SoundEffectType.UpgradeBuilding);
		AssessAllRecipeProductionStates();
		UpdateDisplay();
	}

	/// <summary>
	/// Adds or removes workers, within zero and the definition's maximum and, when adding, within
	/// the free population.
	/// </summary>
	public void ModifyAssignedWorkers(int delta) {
		int max = Crafting.GetCachedBuildingDef(type).maxWorkerCount;
		int next = Mathf.Clamp(workersAssigned + delta, 0, max);
		if (next > workersAssigned && !GameManager.CanPlayerAfford(ItemType.UtilityPopulationSize, next - workersAssigned)) {
			return;
		}
		if (next == workersAssigned) {
			return;
		}
		workersAssigned = next;
		CalcStaticProductionModifier();
		GameManager.Instance.CalcPopulationMetadata();
		if (TutorialManager.Instance != null) {
			TutorialManager.Instance.OnNumBuildingWorkersChanged();
		}
		if (!isInactive) {
			AssessAllRecipeProductionStates();
		}
		CalcEntityAlertState();
		GameManager.Instance.isSaveFileStale = true;
	}

	/// <summary>
	/// Recomputes the modifiers that change only with workers, upgrades, research and happiness.
	/// </summary>
	public virtual void CalcStaticProductionModifier() {
		BuildingDef def = Crafting.GetCachedBuildingDef(type);
		if (GameManager.allowBuildingWithoutPopulation) {
			// Every worker is extra: the building runs without any.
			isInactive = false;
			productionModifierWorkers = workersAssigned * def.bonusPerWorker / 100f;
		} else {
			// The first worker runs the building; the others are extra.
			isInactive = def.canSupportWorkers && workersAssigned == 0;
			productionModifierWorkers = workersAssigned > 1 ? (workersAssigned - 1) * def.bonusPerWorker / 100f : 0f;
		}

		speedUpgradeCount = LevelOfUpgrade(RecipeType.UpgradePasture) + LevelOfUpgrade(RecipeType.UpgradeMine)
			+ LevelOfUpgrade(RecipeType.UpgradeFoodMarket) + LevelOfUpgrade(RecipeType.UpgradeGeneralStore)
			+ LevelOfUpgrade(RecipeType.UpgradeHospital) + LevelOfUpgrade(RecipeType.UpgradeSpecialtyGoods)
			+ LevelOfUpgrade(RecipeType.UpgradeFancyFoodMarket);
		productionModifierUpgrades = speedUpgradeCount * Data.PastureUpgradeBonus;

		int omniLevel = LevelOfUpgrade(RecipeType.UpgradeOmnistoneBonus);
		productionModifierOmnistones = (omniLevel > 0 && GameManager.Instance != null) ? omniLevel * GameManager.Instance.BonusPerOmnistoneLevel() : 0f;

		productionModifierResearchGlobalSpeed = Research.LevelOfKnowledge(ItemType.KnowledgeGlobalSpeed) * Data.GlobalProductionBonus;
		productionModifierBuildingType = BuildingTypeSpeedBonus(type);

		float happiness = GameManager.Instance != null ? GameManager.Instance.happinessProductionModifier : 0f;
		productionModifierHappiness = happiness * happinessBonusMultiplier;

		productionModifierBaseline = productionModifierWorkers + productionModifierUpgrades + productionModifierOmnistones
			+ productionModifierResearchGlobalSpeed + productionModifierBuildingType + productionModifierHappiness;
		CalcDynamicProductionModifier();
	}

	/// <summary>
	/// Research that speeds up one kind of building (temples, shrines, rechargers).
	/// </summary>
	static float BuildingTypeSpeedBonus(BuildingType t) {
		switch (t) {
			case BuildingType.OmniTemple: return Research.LevelOfKnowledge(ItemType.KnowledgeOmniTempleSpeed) * Data.ResearchBonusTemple;
			case BuildingType.FireTemple: return Research.LevelOfKnowledge(ItemType.KnowledgeFireTempleSpeed) * Data.ResearchBonusTemple;
			case BuildingType.WaterTemple: return Research.LevelOfKnowledge(ItemType.KnowledgeWaterTempleSpeed) * Data.ResearchBonusTemple;
			case BuildingType.EarthTemple: return Research.LevelOfKnowledge(ItemType.KnowledgeEarthTempleSpeed) * Data.ResearchBonusTemple;
			case BuildingType.AirTemple: return Research.LevelOfKnowledge(ItemType.KnowledgeAirTempleSpeed) * Data.ResearchBonusTemple;
			case BuildingType.FireShrine: return Research.LevelOfKnowledge(ItemType.KnowledgeFireShrineSpeed) * Data.ResearchBonusShrine;
			case BuildingType.WaterShrine: return Research.LevelOfKnowledge(ItemType.KnowledgeWaterShrineSpeed) * Data.ResearchBonusShrine;
			case BuildingType.EarthShrine: return Research.LevelOfKnowledge(ItemType.KnowledgeEarthShrineSpeed) * Data.ResearchBonusShrine;
			case BuildingType.AirShrine: return Research.LevelOfKnowledge(ItemType.KnowledgeAirShrineSpeed) * Data.ResearchBonusShrine;
			case BuildingType.Recharger: return Research.LevelOfKnowledge(ItemType.KnowledgeRechargerSpeed) * Data.ResearchBonusRecharger;
		}
		return 0f;
	}

	/// <summary>
	/// Boosters and tending charges add their rate while they hold a charge.
	/// </summary>
	protected void CalcDynamicProductionModifier() {
		productionModifierSteam = (progressValueSteamBooster != null && progressValueSteamBooster.currentValue > 0f) ? Data.SteamBoosterBonusRate : 0f;
		float dynamic = 0f;
		foreach (ProgressValue p in new ProgressValue[] { progressValueFireBooster, progressValueWaterBooster, progressValueEarthBooster, progressValueAirBooster }) {
			if (p != null && p.currentValue > 0f) {
				dynamic += Data.ElementalBoosterBonusRate;
			}
		}
		dynamic += TendingBonus(ItemType.UtilityApplyWater, Data.FarmWaterBonusRate);
		dynamic += TendingBonus(ItemType.UtilityApplyFertilizer, Data.FarmFertilizerBonusRate);
		dynamic += TendingBonus(ItemType.UtilityApplyPickaxe, Data.MineShaftPickaxeBonusRate);
		productionModifierDynamic = dynamic;
		productionMultiplier = Mathf.Max(0f, 1f + productionModifierBaseline + productionModifierSteam + productionModifierDynamic);
	}

	float TendingBonus(ItemType tending, float rate) {
		ProgressValue p;
		if (otherProgressValues.TryGetValue(tending, out p) && p.currentValue > 0f) {
			return rate;
		}
		return 0f;
	}

	#endregion

	#region Charges

	/// <summary>
	/// The meter for a power type or booster; null when the building has none.
	/// </summary>
	public ProgressValue ProgressValueForElement(ItemType t) {
		switch (t) {
			case ItemType.UtilityManaPower: return progressValueManaPower;
			case ItemType.UtilityElementalFirePower: return progressValueFireManaPower;
			case ItemType.UtilityElementalWaterPower: return progressValueWaterManaPower;
			case ItemType.UtilityElementalEarthPower: return progressValueEarthManaPower;
			case ItemType.UtilityElementalAirPower: return progressValueAirManaPower;
			case ItemType.UtilityElementalFireBoost: return progressValueFireBooster;
			case ItemType.UtilityElementalWaterBoost: return progressValueWaterBooster;
			case ItemType.UtilityElementalEarthBoost: return progressValueEarthBooster;
			case ItemType.UtilityElementalAirBoost: return progressValueAirBooster;
			case ItemType.UtilitySteamBoost: return progressValueSteamBooster;
		}
		ProgressValue p;
		otherProgressValues.TryGetValue(t, out p);
		return p;
	}

	/// <summary>
	/// Makes the meter if there is none yet; a meter that comes alive wakes the jobs waiting for
	/// power.
	/// </summary>
	public ProgressValue CreateProgressValueForElement(ItemType t) {
		ProgressValue existing = ProgressValueForElement(t);
		if (existing != null) {
			return existing;
		}
		ProgressValue p = new ProgressValue(t);
		p.onValueFlippedDelegate += OnChargeFlipped;
		switch (t) {
			case ItemType.UtilityManaPower: progressValueManaPower = p; break;
			case ItemType.UtilityElementalFirePower: progressValueFireManaPower = p; break;
			case ItemType.UtilityElementalWaterPower: progressValueWaterManaPower = p; break;
			case ItemType.UtilityElementalEarthPower: progressValueEarthManaPower = p; break;
			case ItemType.UtilityElementalAirPower: progressValueAirManaPower = p; break;
			case ItemType.UtilityElementalFireBoost: progressValueFireBooster = p; break;
			case ItemType.UtilityElementalWaterBoost: progressValueWaterBooster = p; break;
			case ItemType.UtilityElementalEarthBoost: progressValueEarthBooster = p; break;
			case ItemType.UtilityElementalAirBoost: progressValueAirBooster = p; break;
			case ItemType.UtilitySteamBoost: progressValueSteamBooster = p; break;
			default: otherProgressValues[t] = p; break;
		}
		return p;
	}

	void OnChargeFlipped(ProgressValue p) {
		CalcDynamicProductionModifier();
		if (p.fillState) {
			ScanForRecipeState(ProductionState.ExternalInputStarved);
		}
	}

	static ItemType PowerForPipeElement(ItemType carried) {
		switch (carried) {
			case ItemType.PurifiedMana: return ItemType.UtilityManaPower;
			case ItemType.PurifiedFire: return ItemType.UtilityElementalFirePower;
			case ItemType.PurifiedWater: return ItemType.UtilityElementalWaterPower;
			case ItemType.PurifiedEarth: return ItemType.UtilityElementalEarthPower;
			case ItemType.PurifiedAir: return ItemType.UtilityElementalAirPower;
		}
		return ItemType.None;
	}

	static ItemType BoostForPipeElement(ItemType carried) {
		switch (carried) {
			case ItemType.PurifiedFire: return ItemType.UtilityElementalFireBoost;
			case ItemType.PurifiedWater: return ItemType.UtilityElementalWaterBoost;
			case ItemType.PurifiedEarth: return ItemType.UtilityElementalEarthBoost;
			case ItemType.PurifiedAir: return ItemType.UtilityElementalAirBoost;
		}
		return ItemType.None;
	}

	/// <summary>
	/// The power meter a pipe item carrying the element charges; null when the building takes no
	/// such power.
	/// </summary>
	public ProgressValue LinkablePowerProgressForManaPipeElement(ItemType carried) {
		ItemType power = PowerForPipeElement(carried);
		return power == ItemType.None ? null : ProgressValueForElement(power);
	}

	/// <summary>
	/// The booster a pipe item carrying the element charges; null without that booster.
	/// </summary>
	public ProgressValue LinkableBoosterProgressForManaPipeElement(ItemType carried) {
		ItemType boost = BoostForPipeElement(carried);
		return boost == ItemType.None ? null : ProgressValueForElement(boost);
	}

	#endregion

	#region Links

	/// <summary>
	/// Works out every link again: what lies around the building (resources, structures, water,
	/// powered targets) and the nav positions just around it.
	/// </summary>
	public void CalcAllLinkedPositions() {
		if (block == null) {
			return;
		}
		linkedStructures.Clear(true);
		linkedItemSources.Clear(true);
		linkedPowerBuildings.Clear();
		linkedWaterPositions.Clear();
		linkedResources.Clear();

		CalcNavFootprint();
		PerformCalcLinkedPositions();

		foreach (ItemSource source in linkedItemSources.childEntities) {
			if (source != null) {
				linkedResources.AddItem(source.item, 1);
			}
		}
		if (linkedWaterPositions.Count > 0) {
			linkedResources.AddItem(ItemType.UtilityNearbyWater, linkedWaterPositions.Count);
			if (type == BuildingType.Fishery) {
				linkedResources.AddItem(ItemType.UtilityNearbyFishingTiles, linkedWaterPositions.Count);
			}
		}
		foreach (RecipeInstance r in currentlyAssignedRecipes) {
			r.baselineModifier = BaselineModifierForRecipe(r.recipeTemplate);
			r.CalculateProductionSpeed();
		}
		ScanForRecipeState(ProductionState.ExternalInputStarved);
		ScanForRecipeState(ProductionState.LinkableOutputFull);
		CalcEntityAlertState();
	}

	void CalcNavFootprint() {
		cachedNavFootprint.Clear();
		foreach (AccessPoint ap in accessPoints) {
			if (ap.accessNode != null) {
				cachedNavFootprint.Add(ap.accessNode.position);
			}
		}
		foreach (GridPos p in FoundationOuterPositions(type, block.Position, facingDir, false)) {
			if (NavManager.Instance.GetData(p) != null) {
				cachedNavFootprint.Add(p);
			}
		}
		isCachedNavFootprintStale = false;
	}

	/// <summary>
	/// Links what lies at the positions the building reaches (LoadPotentialLinkedPositions).
	/// </summary>
	protected virtual void PerformCalcLinkedPositions() {
		scratchPositions.Clear();
		LoadPotentialLinkedPositions(scratchPositions, type, block.Position, facingDir);
		HashSet<ItemType> resourceLinks;
		Crafting.buildingPotentialResourceLinks.TryGetValue(type, out resourceLinks);
		foreach (GridPos p in scratchPositions) {
			if ((canLinkToWater || canPotentiallyAbsorbWater) && BlockManager.Instance.IsWaterSupplier(p)) {
				linkedWaterPositions.Add(p);
			}
			Block b = BlockManager.Instance.GetBlock(p);
			if (b == null) {
				continue;
			}
			if (b.itemSource != null && IsLinkableResource(b.itemSource.item, resourceLinks)) {
				linkedItemSources.AddChild(b.itemSource, true);
			}
			TryLinkStructure(b.structure);
			TryLinkStructure(b.pathStructure);
			TryLinkStructure(b.overlayStructure);
			if (type == BuildingType.PowerGear && b.obstructingBuilding != null && b.obstructingBuilding != this
				&& b.obstructingBuilding.CanLinkToPowerGear() && !linkedPowerBuildings.Contains(b.obstructingBuilding)) {
				linkedPowerBuildings.Add(b.obstructingBuilding);
			}
		}
	}

	/// <summary>
	/// Resources the building's recipes gather; an earth shrine links the resources it recharges.
	/// </summary>
	bool IsLinkableResource(ItemType item, HashSet<ItemType> resourceLinks) {
		if (resourceLinks != null && resourceLinks.Contains(item)) {
			return true;
		}
		return type == BuildingType.EarthShrine && Item.MatchesFilterCache(item, ItemType.FilterEarthShrineRechargeable);
	}

	void TryLinkStructure(Structure s) {
		if (s == null) {
			return;
		}
		if (IsLinkableStructure(type, s)) {
			linkedStructures.AddChild(s, true);
		}
	}

	/// <summary>
	/// Planting structures work for the building that harvests them; powered rails take a power
	/// gear's charge.
	/// </summary>
	static bool IsLinkableStructure(BuildingType t, Structure s) {
		HashSet<StructureType> options;
		if (Crafting.buildingPotentialStructureLinks.TryGetValue(t, out options) && options.Contains(s.type)) {
			return true;
		}
		switch (s.type) {
			case StructureType.FarmTile:
				return t == BuildingType.Farm;
			case StructureType.TreePlanter:
				return t == BuildingType.Forester;
			case StructureType.OmniPlanter:
				return t == BuildingType.Mine || t == BuildingType.EarthShrine;
		}
		if (t == BuildingType.PowerGear && s.progressValues != null) {
			return s.progressValues.ContainsKey(ItemType.UtilityRotationalPower);
		}
		return false;
	}

	/// <summary>
	/// The positions a building of the type placed at origin reaches: the mine's grid and shafts,
	/// the gear network, the water a fishery reaches, the square of its resource radius, or the
	/// ring around it for buildings that draw water.
	/// </summary>
	public static void LoadPotentialLinkedPositions(HashSet<GridPos> targetList, BuildingType t, GridPos origin, int facingDir) {
		if (t == BuildingType.Mine) {
			HashSet<GridPos> shafts = new HashSet<GridPos>(new GridPosEqualityComparer());
			Mine.LoadMineShaftInfluenceGrid(shafts, origin);
			Mine.LoadMiningLinkedPositions(targetList, origin, shafts);
			return;
		}
		if (t == BuildingType.PowerGear) {
			PowerGear.LoadPotentialPowerGearLinkedPositions(targetList, origin, facingDir);
			return;
		}
		if (t == BuildingType.Fishery) {
			NavSearchConditionConnectedWater condition = NavManager.Instance.searchConditionConnectedWater;
			condition.origin = origin;
			NavManager.Instance.openQueue.Clear();
			foreach (GridPos p in FoundationOuterPositions(t, origin, facingDir, false)) {
				NavData node = NavManager.Instance.GetData(p);
				if (node != null && condition.IsValidWalkabilityResult(node)) {
					NavManager.Instance.openQueue.Enqueue(node);
				}
			}
			if (NavManager.Instance.openQueue.Count > 0) {
				NavManager.Instance.LoadNavPositionsWithCondition(condition, targetList);
			}
			foreach (GridPos p in FoundationOuterPositions(t, origin, facingDir, true)) {
				targetList.Add(p);
			}
			return;
		}
		int radius = NaturalResourceRadius(t);
		if (radius > 0) {
			for (int i = -radius; i <= radius; i++) {
				for (int j = -radius; j <= radius; j++) {
					targetList.Add(BlockManager.Instance.GetTerrainPos(origin.x + i, origin.z + j));
					if (t == BuildingType.EarthShrine) {
						targetList.Add(new GridPos(origin.x + i, GridPos.miningLayer, origin.z + j));
					}
				}
			}
			return;
		}
		if (CanConnectToWater(t)) {
			foreach (GridPos p in FoundationOuterPositions(t, origin, facingDir, false)) {
				targetList.Add(p);
			}
		}
	}

	/// <summary>
	/// Connectors facing the building register here; mana connectors charge its meters and steam
	/// connectors its steam links. Waiting jobs may now have a way out.
	/// </summary>
	public void AddConnector(PipeItemTransmitter connector) {
		linkedConnectors.Add(connector);
		if (connector is ManaConnector manaConnector) {
			linkedManaConnectors.AddChild(manaConnector, true);
		}
		if (connector.type == StructureType.SteamConnector) {
			steamPowerLinks.AddChild(connector, true);
		}
		ScanForRecipeState(ProductionState.OutputFull);
	}

	public void RemoveConnector(PipeItemTransmitter connector) {
		linkedConnectors.Remove(connector);
		if (connector is ManaConnector manaConnector) {
			linkedManaConnectors.RemoveChild(manaConnector, false);
		}
		steamPowerLinks.RemoveChild(connector, false);
	}

	/// <summary>
	/// Whether a connector of the type has anything to carry for this building: mana for power
	/// meters, boosters or pipe items, steam and water for recipes using them, any item for omni
	/// connectors.
	/// </summary>
	public bool CanLinkToConnector(StructureType connectorType) {
		switch (connectorType) {
			case StructureType.OmniConnector:
				return slotInventory.itemSlotList.itemSlots.Count > 0;
			case StructureType.WaterConnector:
				return AnyPotentialRecipeUses(type, ItemType.Water, true, true);
			case StructureType.SteamConnector:
				return progressValueSteamBooster != null || AnyPotentialRecipeUses(type, ItemType.UtilitySteamPower, true, true);
			case StructureType.ManaConsumer:
				if (AnyPotentialRecipeUses(type, ItemType.UtilityManaPipeItem, false, true)) {
					return true;
				}
				foreach (ItemType t in new ItemType[] { ItemType.UtilityManaPower, ItemType.UtilityElementalFirePower, ItemType.UtilityElementalWaterPower, ItemType.UtilityElementalEarthPower, ItemType.UtilityElementalAirPower, ItemType.UtilityElementalFireBoost, ItemType.UtilityElementalWaterBoost, ItemType.UtilityElementalEarthBoost, ItemType.UtilityElementalAirBoost }) {
					if (ProgressValueForElement(t) != null) {
						return true;
					}
				}
				return false;
		}
		return false;
	}

	/// <summary>
	/// Buildings that make or use rotational power join a power gear's network.
	/// </summary>
	public bool CanLinkToPowerGear() {
		return AnyPotentialRecipeUses(type, ItemType.UtilityRotationalPower, true, true);
	}

	#endregion
}
