using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A natural resource in the world (tree, crop, rock, ore, fish...): a behaviour target whose one
/// resource slot holds its item. A source grows from growProgress 0 to 1 and is then filled to
/// capacity; only a grown source (or one harvestable when empty) is a harvest target. When it is
/// harvested empty it grows again where it can (on the structure its item is planted on, in the
/// mining layer, or as an ore deposit kept by an earth shrine) and is removed otherwise. Fish
/// refill one at a time instead and stay harvestable when empty.
/// </summary>
public class ItemSource : BehaviorTarget
{
	public delegate void OnGrowthChanged();

	/// <summary>Growth per game second of crops, trees, and mining progress of ores.</summary>
	const float FarmGrowSpeed = 1f / 60f;
	const float ForestGrowSpeed = 1f / 180f;
	const float MineGrowSpeed = 1f / 240f;
	const float OtherGrowSpeed = 1f / 120f;
	/// <summary>Game seconds for a fish source to refill one fish.</summary>
	const float FishRegenerationSeconds = 10f;
	/// <summary>Game seconds of the spawn animation.</summary>
	const float SpawnAnimationTime = 0.5f;

	[System.NonSerialized] public Block block;
	[System.NonSerialized] public ItemType item;
	[System.NonSerialized] public SingleItemInventory singleItemInventory;
	[System.NonSerialized] public float growProgress;
	[System.NonSerialized] public bool isHarvestableWhenEmpty;
	[System.NonSerialized] public bool isAnimationComplete = true;
	/// <summary>
	/// Pickaxe charge of an ore in the mining layer; null for other sources.
	/// </summary>
	[System.NonSerialized] public ProgressValue localPickaxeAmount;
	/// <summary>
	/// Earth mana charge from an earth shrine's regeneration, for the ores it can recharge; null
	/// for other sources.
	/// </summary>
	[System.NonSerialized] public ProgressValue localEarthManaAmount;
	public OnGrowthChanged onGrowthChangedDelegate;

	float animationProgress;
	bool isCompletingGrowth;

	#region Definition

	public void LoadDef(ItemType resourceItem) {
		item = resourceItem;
		singleItemInventory = new SingleItemInventory();
		inventory = singleItemInventory;
		localEarthManaAmount = Item.MatchesFilterCache(item, ItemType.FilterEarthShrineRechargeable) ? new ProgressValue(ItemType.UtilityRegenerateResources) : null;
	}

	/// <summary>
	/// Runs once the source has its block: sources in the mining layer are listed as underground
	/// and take a pickaxe charge, and fish refill over time.
	/// </summary>
	public void ConfigureForPosition() {
		if (block.isOverlay) {
			BuildingManager.Instance.undergroundItemSources.Add(this);
			if (Item.MatchesFilterCache(item, ItemType.FilterMineOutput)) {
				localPickaxeAmount = new ProgressValue(ItemType.UtilityApplyPickaxe);
			}
		}
		isHarvestableWhenEmpty = item == ItemType.Fish;
		if (item == ItemType.Fish) {
			ResourceRegeneration regeneration = GetComponent<ResourceRegeneration>();
			if (null == regeneration) {
				regeneration = gameObject.AddComponent<ResourceRegeneration>();
			}
			regeneration.LinkSource(this, FishRegenerationSeconds);
		}
	}

	/// <summary>
	/// Gives the source one resource slot of the given capacity (at least one).
	/// </summary>
	public void InitializeInventory(ItemType resourceItem, int capacity) {
		singleItemInventory.AddSlot(new ItemSlot(SlotType.Resource, resourceItem, Mathf.Max(1, capacity)));
	}

	/// <summary>
	/// A source the player planted: it pops in and the save is marked stale.
	/// </summary>
	public void OnCreatedFromCursor() {
		GameManager.Instance.isSaveFileStale = true;
		StartSpawnAnimation();
	}

	public override string Title() {
		return TextDisplay.LabelForNaturalResource(item);
	}

	public override NavData TargetNavNode() {
		return NavManager.Instance.GetData(block.Position);
	}

	#endregion

	#region Save data

	/// <summary>
	/// Progress is saved only while growing, so a source without it loads fully grown.
	/// </summary>
	public ItemSourceData GetData() {
		ItemSourceData d = new ItemSourceData();
		d.targetID = targetID;
		d.item = item;
		d.inventory = new List<ItemSlot> { singleItemInventory.singleItemSlot.GetCopy() };
		if (!IsGrown()) {
			d.AddFloat("growProgress", growProgress);
		}
		if (null != localPickaxeAmount && localPickaxeAmount.currentValue > 0f) {
			d.AddFloat("pickaxe", localPickaxeAmount.currentValue);
		}
		if (null != localEarthManaAmount && localEarthManaAmount.currentValue > 0f) {
			d.AddFloat("earthMana", localEarthManaAmount.currentValue);
		}
		return d;
	}

	/// <summary>
	/// The progress itself is passed to BlockManager.CreateItemSource; this restores the charges
	/// and resumes growing.
	/// </summary>
	public void PerformLoadFromData(ItemSourceData data) {
		if (null != localPickaxeAmount) {
			localPickaxeAmount.InitializeValue(data.FloatProperty("pickaxe"));
		}
		if (null != localEarthManaAmount) {
			localEarthManaAmount.InitializeValue(data.FloatProperty("earthMana"));
		}
		CalcGrowthState();
	}

	#endregion

	#region Growth

	public bool IsGrown() {
		return growProgress >= 1f;
	}

	/// <summary>
	/// Growth per game second now. A source grows on the structure its item is planted on, in the
	/// mining layer only through a mine shaft, and elsewhere only while it holds earth mana. Each
	/// charge it can use (farm water and fertilizer, pickaxe, earth mana) adds its bonus rate.
	/// </summary>
	public float growSpeed {
		get {
			if (null == block) {
				return 0f;
			}
			bool canGrow;
			if (block.isOverlay) {
				canGrow = block.pathStructure is MineShaft;
			} else if (null != block.structure && block.structure.type == Item.RequiredPlantStructure(item)) {
				canGrow = true;
			} else {
				canGrow = IsCharged(localEarthManaAmount);
			}
			if (!canGrow) {
				return 0f;
			}
			float bonus = 0f;
			if (block.structure is FarmTile farmTile) {
				if (IsCharged(farmTile.waterAmount)) {
					bonus += Data.FarmWaterBonusRate;
				}
				if (IsCharged(farmTile.fertilizerAmount)) {
					bonus += Data.FarmFertilizerBonusRate;
				}
			}
			if (IsCharged(localPickaxeAmount)) {
				bonus += Data.MineShaftPickaxeBonusRate;
			}
			if (IsCharged(localEarthManaAmount)) {
				bonus += Data.ElementalBoosterBonusRate;
			}
			return BaseGrowSpeed(item) * (1f + bonus);
		}
	}

	static bool IsCharged(ProgressValue charge) {
		return null != charge && charge.currentValue > 0f;
	}

	static float BaseGrowSpeed(ItemType resourceItem) {
		if (Item.MatchesFilterCache(resourceItem, ItemType.FilterFarmOutput)) {
			return FarmGrowSpeed;
		}
		if (Item.MatchesFilterCache(resourceItem, ItemType.FilterForesterOutput)) {
			return ForestGrowSpeed;
		}
		if (Item.MatchesFilterCache(resourceItem, ItemType.FilterMineOutput)) {
			return MineGrowSpeed;
		}
		return OtherGrowSpeed;
	}

	/// <summary>
	/// A source is in BuildingManager's growing list for as long as it is not grown.
	/// </summary>
	public void CalcGrowthState() {
		BuildingManager.Instance.SetGrowing(this, !IsGrown());
	}

	/// <summary>
	/// Advances growth. The charges used are drained by the growth made, so a full charge lasts
	/// one whole growth. Reaching 1 completes the growth.
	/// </summary>
	public void UpdateGrowth(float deltaTime, float speed) {
		if (IsGrown()) {
			return;
		}
		float progress = Mathf.Min(deltaTime * speed, 1f - growProgress);
		if (progress <= 0f) {
			return;
		}
		growProgress += progress;
		if (block.structure is FarmTile farmTile) {
			DrainCharge(farmTile.waterAmount, progress);
			DrainCharge(farmTile.fertilizerAmount, progress);
		}
		DrainCharge(localPickaxeAmount, progress);
		DrainCharge(localEarthManaAmount, progress);
		if (growProgress >= 1f) {
			CompleteGrowth();
		} else {
			onGrowthChangedDelegate?.Invoke();
		}
	}

	static void DrainCharge(ProgressValue charge, float amount) {
		if (IsCharged(charge)) {
			charge.ModifyValue(-amount);
		}
	}

	/// <summary>
	/// Makes the source grown and full, redraws it grown and refreshes its nav node, which makes it
	/// a harvest target. BuildingManager drops it from the growing list after its update loop.
	/// </summary>
	public void CompleteGrowth() {
		isCompletingGrowth = true;
		growProgress = 1f;
		inventory.FillDesignatedSlotsToCapacity();
		CalcInventoryMetadata();
		CreateRandomRender();
		StartSpawnAnimation();
		NavManager.Instance.UpdateLocalNavDataAtPosition(block.Position);
		onGrowthChangedDelegate?.Invoke();
		OnInventoryChanged(InventoryChangeMode.Add);
		isCompletingGrowth = false;
	}

	/// <summary>
	/// Starts growing again from nothing, keeping the slot's capacity.
	/// </summary>
	void ResetGrowth() {
		growProgress = 0f;
		CreateRandomRender();
		CalcGrowthState();
		NavManager.Instance.UpdateLocalNavDataAtPosition(block.Position);
		onGrowthChangedDelegate?.Invoke();
	}

	/// <summary>
	/// An earth shrine's regeneration: a grown ore gets one item back, a depleted one an earth
	/// mana charge that lets it regrow. False when the source cannot take it.
	/// </summary>
	public bool TryRegenerate() {
		if (null == localEarthManaAmount) {
			return false;
		}
		if (IsGrown()) {
			if (!inventory.HasSpaceForSingleItem(item, SlotFilter.ExcludeOutput)) {
				return false;
			}
			inventory.AddItem(item, 1, SlotFilter.ExcludeOutput);
			OnInventoryChanged(InventoryChangeMode.Add);
			return true;
		}
		if (localEarthManaAmount.IsFull()) {
			return false;
		}
		localEarthManaAmount.ModifyValue(1f);
		CalcGrowthState();
		onGrowthChangedDelegate?.Invoke();
		return true;
	}

	/// <summary>
	/// Whether an earth shrine has this source among its linked natural resources.
	/// </summary>
	public bool isLinkedToEarthShrine {
		get {
			foreach (Building b in LinkingBuildings()) {
				if (b.type == BuildingType.EarthShrine) {
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// After the metadata around the block changed (a structure or shaft came or went), the growth
	/// state is recalculated at the end of the metadata pass.
	/// </summary>
	public void AssessValidityOnMetadataChange() {
		BlockManager.Instance.itemSourceGrowthMetadataQueue.Add(this);
	}

	#endregion

	#region Inventory

	/// <summary>
	/// A grown source harvested empty grows again where it can, and is removed otherwise.
	/// </summary>
	public override void ProcessInventoryChange(InventoryChangeMode changeMode) {
		base.ProcessInventoryChange(changeMode);
		if (isBeingDestroyed || isCompletingGrowth || !IsGrown() || isHarvestableWhenEmpty || inventory.totalItemCount > 0) {
			return;
		}
		if (CanRegrowWhenEmpty()) {
			ResetGrowth();
		} else {
			RemoveFromGame(true);
		}
	}

	bool CanRegrowWhenEmpty() {
		if (block.isOverlay) {
			return true;
		}
		if (null != block.structure && block.structure.type == Item.RequiredPlantStructure(item)) {
			return true;
		}
		return null != localEarthManaAmount && isLinkedToEarthShrine;
	}

	#endregion

	#region Render

	/// <summary>
	/// Redraws the source for its item, growth and place. Mining layer sources show a sprite only
	/// while the mining overlay is shown; others are drawn through mesh instancing when an
	/// instancer fits, else by a prefab picked by position.
	/// </summary>
	public void CreateRandomRender() {
		RemoveRender();
		GridPos p = block.Position;
		if (block.isOverlay) {
			GameObject spritePrefab = PrefabManager.Instance.miningSpriteRender;
			if (null != spritePrefab) {
				attachedMeshRender = Instantiate(spritePrefab, transform);
				attachedMeshRender.transform.localPosition = Vector3.zero;
				SpriteRenderer spriteRenderer = attachedMeshRender.GetComponentInChildren<SpriteRenderer>();
				if (null != spriteRenderer) {
					spriteRenderer.sprite = IconManager.SpriteForItem(item);
				}
				attachedMeshRender.SetActive(null != Menu.Instance && Menu.Instance.OverlayState() == StructureOverlayLayer.Mining);
			}
			return;
		}
		bool isGrown = IsGrown();
		Vector3 offset = RandomLocalPosition(item, isGrown, p);
		MeshInstancer instancer = null;
		if (RenderManager.Instance.useMeshInstancing) {
			instancer = RenderManager.Instance.RandomInstancerForItemSource(item, isGrown, p);
		}
		if (null != instancer) {
			instanceHandle = new InstanceHandle();
			instanceHandle.AddData(instancer, transform.position + offset, GameUtility.WhiteNoiseFloat(p.x, p.z));
			TryAddDetailInstance(instanceHandle, item, p);
			return;
		}
		GameObject prefab = isGrown ? RandomRenderPrefab(item, p) : GrowingRenderPrefab(item, p);
		if (null == prefab) {
			return;
		}
		attachedMeshRender = Instantiate(prefab, transform);
		if (item == ItemType.Fish) {
			attachedMeshRender.transform.localPosition = Vector3.zero;
			attachedMeshRender.transform.rotation = Quaternion.identity;
		} else {
			attachedMeshRender.transform.localPosition = offset;
			attachedMeshRender.transform.rotation = GameUtility.WhiteNoiseRotation(p.x, p.z);
		}
		attachedMeshRender.transform.localScale = Vector3.one;
	}

	void RemoveRender() {
		ClearOutlines();
		if (null != instanceHandle) {
			instanceHandle.Remove();
			instanceHandle = null;
		}
		if (null != attachedMeshRender) {
			Destroy(attachedMeshRender);
			attachedMeshRender = null;
		}
	}

	/// <summary>
	/// Hiding frees the render; showing builds it again.
	/// </summary>
	public override void SetVisible(bool visibilityState) {
		base.SetVisible(visibilityState);
		if (visibilityState) {
			CreateRandomRender();
		} else {
			RemoveRender();
		}
	}

	void StartSpawnAnimation() {
		if (null == attachedMeshRender) {
			return;
		}
		animationProgress = 0f;
		isAnimationComplete = false;
		attachedMeshRender.transform.localScale = Vector3.zero;
		if (!BuildingManager.Instance.animatingItemSources.Contains(this)) {
			BuildingManager.Instance.animatingItemSources.Add(this);
		}
	}

	/// <summary>
	/// Grows the render from nothing to full size over the spawn animation.
	/// </summary>
	public void UpdateAnimation(float deltaTime) {
		if (isAnimationComplete) {
			return;
		}
		animationProgress = Mathf.Min(1f, animationProgress + deltaTime / SpawnAnimationTime);
		if (null != attachedMeshRender) {
			attachedMeshRender.transform.localScale = Vector3.one * animationProgress;
		}
		if (animationProgress >= 1f) {
			isAnimationComplete = true;
		}
	}

	/// <summary>
	/// Offset of the render within its block, repeatable for the position: up to a quarter block
	/// each way, less for grown renders, which are larger. Fish sit in the middle.
	/// </summary>
	public static Vector3 RandomLocalPosition(ItemType resourceItem, bool isMature, GridPos p) {
		if (resourceItem == ItemType.Fish) {
			return Vector3.zero;
		}
		float maxOffset = isMature ? 0.15f : 0.25f;
		int noise = GameUtility.GetWhiteNoise(p.x, p.z);
		float nx = (noise & 0xFFFF) / 65535f;
		float nz = ((noise >> 16) & 0x7FFF) / 32767f;
		return new Vector3((nx * 2f - 1f) * maxOffset, 0f, (nz * 2f - 1f) * maxOffset);
	}

	/// <summary>
	/// Adds the detail copy (fruit, blossoms...) of the item to the handle when the item has a
	/// detail instancer; false otherwise.
	/// </summary>
	public static bool TryAddDetailInstance(InstanceHandle handle, ItemType resourceItem, GridPos p) {
		MeshInstancer detailInstancer = RenderManager.Instance.RandomDetailInstancerForItemSource(resourceItem, p);
		if (null == detailInstancer) {
			return false;
		}
		handle.AddDetailData(detailInstancer);
		return true;
	}

	/// <summary>
	/// The detail prefab shown over the item's instanced render; null for items without one.
	/// </summary>
	public static GameObject ResourceDetailPrefab(ItemType resourceItem) {
		PrefabManager pm = PrefabManager.Instance;
		switch (resourceItem) {
			case ItemType.Apple: return pm.detailApples;
			case ItemType.Pear: return pm.detailPears;
			case ItemType.Berries: return pm.detailBerries;
			case ItemType.Tomato: return pm.detailTomatoes;
			case ItemType.Cotton: return pm.detailCotton;
			case ItemType.Herb: return pm.detailHerbs;
			case ItemType.GoldOre: return pm.detailGoldOre;
			default: return null;
		}
	}

	/// <summary>
	/// A grown render for the item, picked from its prefab list by position; ores on an omni
	/// planter have their own. Null when the item has none.
	/// </summary>
	public static GameObject RandomRenderPrefab(ItemType resourceItem, GridPos p) {
		PrefabManager pm = PrefabManager.Instance;
		Block b = BlockManager.Instance.GetBlock(p);
		if (null != b && b.structure is OmniPlanter) {
			switch (resourceItem) {
				case ItemType.Stone: return pm.omniPlanterStone;
				case ItemType.Coal: return pm.omniPlanterCoal;
				case ItemType.IronOre: return pm.omniPlanterIronOre;
			}
		}
		return PickByPosition(GrownRenders(resourceItem), p);
	}

	static List<GameObject> GrownRenders(ItemType resourceItem) {
		PrefabManager pm = PrefabManager.Instance;
		switch (resourceItem) {
			case ItemType.Wood: return pm.trees;
			case ItemType.Apple: return pm.appleTrees;
			case ItemType.Pear: return pm.pearTrees;
			case ItemType.Sugar: return pm.sugarcane;
			case ItemType.Fish: return pm.fishSpawners;
			case ItemType.Stone: return pm.rockRenders;
			case ItemType.Grain: return pm.grainRenders;
			case ItemType.Herb: return pm.herbRenders;
			case ItemType.Berries: return pm.berryRenders;
			case ItemType.Carrot: return pm.carrotRenders;
			case ItemType.Potato: return pm.potatoRenders;
			case ItemType.Tomato: return pm.tomatoRenders;
			case ItemType.Cotton: return pm.cottonRenders;
			case ItemType.CactusFruit: return pm.cactusFruitRenders;
			case ItemType.DragonFruit: return pm.dragonFruitRenders;
			case ItemType.IronOre: return pm.ironRenders;
			case ItemType.Coal: return pm.coalRenders;
			case ItemType.GoldOre: return pm.goldRenders;
			case ItemType.Mana: return pm.manaRenders;
			case ItemType.GemRed: return pm.gemRedRenders;
			case ItemType.GemOrange: return pm.gemOrangeRenders;
			case ItemType.GemYellow: return pm.gemYellowRenders;
			case ItemType.GemGreen: return pm.gemGreenRenders;
			case ItemType.GemAqua: return pm.gemAquaRenders;
			case ItemType.GemBlue: return pm.gemBlueRenders;
			case ItemType.GemPurple: return pm.gemPurpleRenders;
			case ItemType.GemPink: return pm.gemPinkRenders;
			default: return null;
		}
	}

	/// <summary>
	/// A render of the item while it grows; items without growing renders use their grown one.
	/// </summary>
	static GameObject GrowingRenderPrefab(ItemType resourceItem, GridPos p) {
		PrefabManager pm = PrefabManager.Instance;
		List<GameObject> renders = null;
		switch (resourceItem) {
			case ItemType.Wood:
			case ItemType.Apple:
			case ItemType.Pear:
			case ItemType.CactusFruit:
			case ItemType.DragonFruit:
				renders = pm.growingFruitTrees;
				break;
			case ItemType.Grain:
			case ItemType.Sugar:
				renders = pm.growingGrain;
				break;
			case ItemType.Herb:
			case ItemType.Cotton:
				renders = pm.growingHerbs;
				break;
			case ItemType.Berries:
				renders = pm.growingBushes;
				break;
			case ItemType.Tomato:
			case ItemType.Carrot:
			case ItemType.Potato:
				renders = pm.growingTomatoes;
				break;
		}
		GameObject prefab = PickByPosition(renders, p);
		if (null == prefab) {
			prefab = RandomRenderPrefab(resourceItem, p);
		}
		return prefab;
	}

	static GameObject PickByPosition(List<GameObject> renders, GridPos p) {
		if (null == renders || renders.Count == 0) {
			return null;
		}
		return renders[GameUtility.GetWhiteNoise(p.x, p.z) % renders.Count];
	}

	#endregion

	#region Capacity

	/// <summary>
	/// How many items a grown source of the item holds, at random from half the map's configured
	/// capacity up to all of it; without a configured one, within its kind's range: crops 3-6,
	/// trees 4-8, ores 20-40, fish 10-20, anything else 5-10.
	/// </summary>
	public static int GetRandomCapacity(ItemType resourceItem) {
		ResourceGenData genData;
		if (BlockManager.Instance.cachedResourceConfig.TryGetValue(resourceItem, out genData)) {
			return Random.Range(genData.capacity / 2, genData.capacity + 1);
		}
		if (resourceItem == ItemType.Fish) {
			return Random.Range(10, 21);
		}
		if (Item.MatchesFilterCache(resourceItem, ItemType.FilterFarmOutput)) {
			return Random.Range(3, 7);
		}
		if (Item.MatchesFilterCache(resourceItem, ItemType.FilterForesterOutput)) {
			return Random.Range(4, 9);
		}
		if (Item.MatchesFilterCache(resourceItem, ItemType.FilterMineOutput)) {
			return Random.Range(20, 41);
		}
		return Random.Range(5, 11);
	}

	#endregion

	#region Links

	/// <summary>
	/// The buildings that have this source among their linked natural resources.
	/// </summary>
	List<Building> LinkingBuildings() {
		List<Building> result = new List<Building>();
		if (null == BuildingManager.Instance) {
			return result;
		}
		foreach (KeyValuePair<BuildingType, HashSet<Building>> pair in BuildingManager.Instance.buildings.dictionary) {
			foreach (Building b in pair.Value) {
				if (null != b && null != b.linkedItemSources && b.linkedItemSources.childEntities.Contains(this)) {
					result.Add(b);
				}
			}
		}
		return result;
	}

	public override void HighlightAllEntityLinks() {
		base.HighlightAllEntityLinks();
		foreach (Building b in LinkingBuildings()) {
			TileHighlightManager.HighlightExistingLink(b);
		}
	}

	/// <summary>
	/// The linking buildings drop this source.
	/// </summary>
	public override void ClearAllEntityLinks() {
		base.ClearAllEntityLinks();
		foreach (Building b in LinkingBuildings()) {
			b.linkedItemSources.RemoveChild(this, true);
		}
	}

	#endregion

	#region Placement

	/// <summary>
	/// Moves the source to the block at a new height of its column (after terrain changed), and
	/// queues the metadata of both places.
	/// </summary>
	public void MoveToBlock(GridPos nextPos) {
		BlockManager bm = BlockManager.Instance;
		Block oldBlock = block;
		if (oldBlock.itemSource == this) {
			oldBlock.itemSource = null;
		}
		Block nextBlock = bm.GetBlock(nextPos);
		if (null == nextBlock) {
			nextBlock = bm.CreateEmptyBlock(nextPos);
		}
		block = nextBlock;
		nextBlock.allowsWaterFill = true;
		nextBlock.itemSource = this;
		transform.position = BlockManager.CreateVectorForPos(nextPos, OffsetType.TerrainAverage);
		CreateRandomRender();
		bm.TryQueueMetadata(oldBlock.Position);
		bm.TryQueueMetadata(nextPos);
	}

	/// <summary>
	/// Unregisters the source (agents drop it, its id is freed, linking buildings let go) and frees
	/// its block. With metadata, the render instance is freed, nearby buildings relink and the
	/// block's metadata is recalculated.
	/// </summary>
	public override void RemoveFromGame(bool updateMetadata) {
		if (isBeingDestroyed) {
			return;
		}
		if (!GameManager.isClearing) {
			BuildingManager.Instance.RemoveItemSource(this);
			BuildingManager.Instance.RemoveBehaviorTarget(this);
			if (TargetManager.Get(targetID) == this) {
				TargetManager.Remove(targetID);
			}
			ClearAllEntityLinks();
		}
		if (null != block && block.itemSource == this) {
			block.itemSource = null;
		}
		if (updateMetadata) {
			if (null != instanceHandle) {
				instanceHandle.Remove();
			}
			instanceHandle = null;
			if (null != block) {
				BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(item, block.Position);
				block.OnComponentRemoved();
			}
		}
		base.RemoveFromGame(updateMetadata);
		Destroy(gameObject);
	}

	#endregion
}
