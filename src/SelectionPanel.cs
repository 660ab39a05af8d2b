/*
 * Builds the detail panel for whichever world object is selected, as a stack of status groups
 * under rootLayoutGroup. Show(CursorTarget) picks one entity from the cursor target and passes it
 * to Show(WorldEntity). That method records the target, sets the header, destroys the previous
 * rows, then adds an inventory section based on the behavior-target subtype and a configuration
 * section based on the structure subtype. Rows that can be selected go into gridItems, which is
 * rebuilt on every Show. The happiness group and its items are created once, kept across rebuilds
 * and tracked in cachedGridItems. Awake must run first because it creates both lists.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The public prefab and layout fields are set on the serialized component; every row is
/// instantiated from one of these prefabs under rootLayoutGroup.
/// </summary>
public class SelectionPanel : MenuPanel
{
	public GameObject				headerSection;
	public Text						headerText;
	public GameObject				triggerTypeGridItemPrefab;
	public GameObject				inventoryGridItemPrefab;
	public GameObject				chargeProgressItemPrefab;
	public GameObject				happinessSummaryItemPrefab;
	public GameObject               labelGridItemPrefab;
	public GameObject				powerConsumerListItemPrefab;
	/// <summary>
	/// Selectable cells created by the current Show; ResetToDefault clears this list and destroys
	/// their objects on every rebuild.
	/// </summary>
	private List<GridItem>			gridItems;
	/// <summary>
	/// Happiness summary items, added once when the happiness group is first built; they survive
	/// rebuilds because ResetToDefault spares their group.
	/// </summary>
	private List<GridItem>			cachedGridItems;

	public LayoutGroup				rootLayoutGroup;
	public GameObject				gridInventoryStatusGroup;
	public GameObject				statusGroupPrefab;
	public GameObject				statusGroupGridPrefab;

	/// <summary>
	/// Entity currently displayed; Refresh and IsShowing read it, and an unassigned cursor target
	/// sets it to null.
	/// </summary>
	public WorldEntity				target;

	/// <summary>
	/// Created lazily by ConfirmCachedHappinessGroup, hidden at the start of each Show(WorldEntity)
	/// and re-enabled only for markets and houses.
	/// </summary>
	private StatusGroup				cachedHappinessGroup;

	/// <summary>
	/// Both lists must exist before any Show or selection call, since those iterate them without
	/// creating them.
	/// </summary>
	void	Awake ()
	{
		gridItems 			= new List<GridItem> ();
		cachedGridItems 	= new List<GridItem> ();
	}
	
	/// <summary>
	/// True only when the given entity is the current target and the panel's GameObject is active
	/// in the hierarchy; a null target never matches.
	/// </summary>
	public bool		IsShowing(WorldEntity otherObject)
	{
		if (null != target && target == otherObject && gameObject.activeInHierarchy == true)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Rebuilds every row from scratch through Show, so all groups are destroyed and recreated
	/// rather than updated in place; does nothing when no target is set.
	/// </summary>
	public void		Refresh()
	{
		if (null != target)
		{
	        Show(target);
		}
	}

	/// <summary>
	/// A null or unassigned cursor target clears the target and hides the panel. Otherwise exactly
	/// one entity is shown, by priority: behavior target, then overlay structure, then path
	/// structure, then structure. For example, if both pathStructure and structure are set, only
	/// the path structure is shown. If it is assigned but all four are null, the panel keeps its
	/// previous contents.
	/// </summary>
	public void		Show(CursorTarget targetToShow)
	{
        if (null == targetToShow || false == targetToShow.isAssigned)
        {
            target = null;
            Hide();
            return;
        }

        if (null != targetToShow.behaviorTarget) Show(targetToShow.behaviorTarget);
        else if (null != targetToShow.overlayStructure) Show(targetToShow.overlayStructure);
        else if (null != targetToShow.pathStructure) Show(targetToShow.pathStructure);
        else if (null != targetToShow.structure) Show(targetToShow.structure);
    }

	/// <summary>
	/// Destroys every row under the root except the header section and the kept happiness group.
	/// Destroy in Unity takes effect at the end of the frame, so old rows linger briefly while new
	/// groups are appended after them.
	/// </summary>
	void ResetToDefault()
	{
		foreach (Transform child in rootLayoutGroup.transform)
		{
			// The implicit bool conversion of a Unity object is false when the reference is null
			// or destroyed, so with no happiness group every non-header child is destroyed.
			if (child.gameObject != headerSection && (false == cachedHappinessGroup || child.gameObject != cachedHappinessGroup.gameObject))
			{
				Destroy(child.gameObject);
			}
		}

		// Only gridItems is cleared; cachedGridItems stays valid because its objects were not
		// destroyed.
		gridItems.Clear();
	}

	/// <summary>
	/// A null entity hides the panel but, unlike the cursor overload, leaves target unchanged.
	/// </summary>
	public void		Show(WorldEntity targetToShow)
	{
        if (targetToShow == null)
        {
            Hide();
            return;
        }

        // The happiness group is hidden up front so a previous market or house does not leave its
        // rows visible; ShowConfigGrid(Building) turns it back on when needed.
        if (null != cachedHappinessGroup) cachedHappinessGroup.gameObject.SetActive(false);

		target = targetToShow;

		Show();

		headerText.text = targetToShow.Title();

		// Runs after the header text is set, because ResetToDefault keeps the header section and
		// removes only the rows.
		ResetToDefault();

		// Inventory section. Bases, markets and houses get a compact icon grid, item sources get
		// growth-aware details, and every other behavior target gets rows grouped by slot type.
		// The order matters: a target that matches an earlier pattern never reaches a later one.
		if (target is BehaviorTarget asBehavorTarget)
		{
			if (asBehavorTarget is Base asBase) DrawInventoryAsIconGrid(asBase);
			else if (asBehavorTarget is Market asMarket) DrawInventoryAsIconGrid(asMarket);
			else if (asBehavorTarget is ItemSource asItemSource) DrawItemSourceDetails(asItemSource);
			else if (asBehavorTarget is House) DrawInventoryAsIconGrid(asBehavorTarget);
			else DrawInventoryAsSlots(asBehavorTarget);
		}

		// Configuration section, independent of the inventory section, so one target can get both.
		// The first matching type wins; a MineShaft matches an empty branch and gets no
		// configuration rows even if it would also match Structure.
		if (target is Building building) ShowConfigGrid(building);
        else if (target is ItemConveyor itemConveyor) ShowConfigGrid(itemConveyor);
		else if (target is FarmTile farmTile) ShowFarmTileDetails(farmTile);
		else if (target is MineShaft) {}
        else if (target is Structure structure) ShowConfigGrid(structure);
    }


	/// <summary>
	/// Shows slots once the source is grown or can be harvested while empty. Mine output is a
	/// special case: with a growth speed of zero or less it shows slots; otherwise, like every
	/// other source, it shows a growth bar. After that at most one detail block is added (farm
	/// tile, pickaxe or mine shaft, checked in that order), then an optional earth-mana bar.
	/// </summary>
	void DrawItemSourceDetails(ItemSource itemSource)
	{
		if (itemSource.IsGrown() || itemSource.isHarvestableWhenEmpty)
		{
			DrawInventoryAsSlots(itemSource);
		}
		else if (Item.MatchesFilterCache(itemSource.item, ItemType.FilterMineOutput))
		{
			// Example: mine output with growSpeed 0 shows its slots, while growSpeed 0.5 shows a
			// bar headed MiningProgress.
			if (itemSource.growSpeed <= 0f)
				DrawInventoryAsSlots(itemSource);
			else
				DrawItemSourceGrowth(itemSource);
		}
		else
		{
            DrawItemSourceGrowth(itemSource);
        }

		if (itemSource.block.structure is FarmTile farmTile)
		{
			ShowFarmTileDetails(farmTile);
		}
		else if (itemSource.localPickaxeAmount != null)
		{
			ShowPickaxeDetails(itemSource);
		}
		else if (itemSource.block.pathStructure is MineShaft mineShaft)
		{
			ShowMineShaftDetails(mineShaft);
		}

		if (itemSource.localEarthManaAmount != null)
		{
            // With no shrine link, a current value of 0 and no OmniPlanter under it, the
            // earth-mana bar is left out even though the progress value exists.
            if (itemSource.isLinkedToEarthShrine || itemSource.localEarthManaAmount.currentValue > 0f || itemSource.block.structure is OmniPlanter)
            {
                ShowEarthManaGrowthDetails(itemSource);
            }
		}
	}

    void ShowEarthManaGrowthDetails(ItemSource itemSource)
    {
        StatusGroup group = AddStatusGroup(TextDisplay.LabelForItem(ItemType.UtilityRegenerateResources));
        AddChargeProgress(itemSource.localEarthManaAmount, group);
    }

    /// <summary>
    /// Water and fertilizer bars share one group headed by the farm tile label, water first.
    /// </summary>
    void ShowFarmTileDetails(FarmTile farmTile)
	{
		StatusGroup group = AddStatusGroup(TextDisplay.LabelForStructureType(StructureType.FarmTile));
		AddChargeProgress(farmTile.waterAmount, group);
		AddChargeProgress(farmTile.fertilizerAmount, group);
	}

	void ShowPickaxeDetails(ItemSource itemSource)
	{
		StatusGroup group = AddStatusGroup(TextDisplay.LabelForItem(ItemType.Pickaxe));
		AddChargeProgress(itemSource.localPickaxeAmount, group);
	}

	void ShowMineShaftDetails(MineShaft tile)
	{
	}

	/// <summary>
	/// Lists only filled slots with their counts, then pads with empty cells up to four. Example:
	/// one filled slot gives one item and three empty cells; six filled slots give six items and no
	/// padding; a non-slot inventory gives four empty cells.
	/// </summary>
	void	DrawMarketInventory(BehaviorTarget b)
	{
		StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("Inventory"), true);
		int			slotsDisplayed = 0;

		if (b.inventory is SlotInventory slotInventory)
		{
			foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots)
			{
				if (slot.filledItemType != ItemType.None)
				{
					PlayerInventoryItem gridItem = Menu.AddPlayerInventoryGridItem(statusGroup.layoutGroup);
					gridItem.LoadItem(slot.filledItemType, slot.itemCount);
					gridItems.Add(gridItem);
					slotsDisplayed++;
				}
			}
		}

		while (slotsDisplayed < 4)
		{
			PlayerInventoryItem gridItem = Menu.AddPlayerInventoryGridItem(statusGroup.layoutGroup);
			gridItem.LoadEmpty();
			gridItems.Add(gridItem);
			slotsDisplayed++;
		}
	}

	/// <summary>
	/// One cell per slot, empty ones included, in slot-list order; a single-item inventory gives
	/// one cell, and any other inventory type leaves the group with only its header.
	/// </summary>
	void	DrawInventoryAsIconGrid(BehaviorTarget b)
	{
		StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("Inventory"), true);

		if (b.inventory is SlotInventory slotInventory)
		{
			foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots)
			{
				PlayerInventoryItem gridItem = Menu.AddPlayerInventoryGridItem(statusGroup.layoutGroup);
				gridItems.Add(gridItem);
				gridItem.LoadSlot(slot);
			}
		}
		else if (b.inventory is SingleItemInventory singleItemInventory)
		{
			PlayerInventoryItem gridItem = Menu.AddPlayerInventoryGridItem(statusGroup.layoutGroup);
			gridItems.Add(gridItem);
			gridItem.LoadSlot(singleItemInventory.singleItemSlot);
		}
	}

	/// <summary>
	/// The header key depends on whether the item passes the mine-output filter. The cell's Refresh
	/// is added to onGrowthChangedDelegate, so it updates as the source grows without a full
	/// rebuild.
	/// </summary>
	void DrawItemSourceGrowth(ItemSource s)
	{
		string headerLabel = Item.MatchesFilterCache(s.item, ItemType.FilterMineOutput) ? "MiningProgress" : "GrowthProgress";
		StatusGroup	statusGroup = AddStatusGroup(TextDisplay.Text(headerLabel));
		GridItem gridItem = Menu.InstantiatedGridItem(inventoryGridItemPrefab, statusGroup);
		InventoryGridItem inventoryGridItem = (InventoryGridItem)gridItem;
		gridItems.Add(gridItem);
		inventoryGridItem.LoadGrowthProgress(s);
		s.onGrowthChangedDelegate += gridItem.Refresh;
	}

	/// <summary>
	/// Groups appear in this fixed order; DrawSlotGroup adds a group only when something matches,
	/// so slot types the inventory lacks produce no header.
	/// </summary>
	void	DrawInventoryAsSlots(BehaviorTarget b)
	{
		DrawSlotGroup(b, SlotType.Input);
		DrawSlotGroup(b, SlotType.Output);
		DrawSlotGroup(b, SlotType.Storage);
		DrawSlotGroup(b, SlotType.Resource);
		DrawSlotGroup(b, SlotType.Utility);
		DrawSlotGroup(b, SlotType.WorkerTransport);
		DrawSlotGroup(b, SlotType.WorkerTransportDedicated);
	}

	/// <summary>
	/// Item agents always use list rows; otherwise the inventory's drawAsGrid flag forces a grid,
	/// and failing that a grid is used only above four slots of this type. Example: five output
	/// slots become a grid, four become list rows.
	/// </summary>
	void	DrawSlotGroup(BehaviorTarget b, SlotType itemSlotType)
	{
		int slotsForType = b.inventory.SlotsOfType(itemSlotType);

		bool drawAsGrid = false;
		
		if (b is ItemAgent)
		{
			drawAsGrid = false;
		}
		else if (b.inventory.drawAsGrid)
			drawAsGrid = true;
		else if (slotsForType > 4)
			drawAsGrid = true;

		// Created on the first matching slot, so a slot type with no slots adds nothing to the
		// panel.
		StatusGroup statusGroup = null;

		if (b.inventory is SlotInventory slotInventory)
		{
			foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots)
			{
				if (slot.baseSlotType == itemSlotType)
				{
					if (null == statusGroup) statusGroup = AddStatusGroup(TextDisplay.LabelForSlotType(itemSlotType), drawAsGrid);

					if (drawAsGrid)
					{
                        PlayerInventoryItem gridItem = Menu.AddPlayerInventoryGridItem(statusGroup.layoutGroup);
						// An empty slot falls back to its designated item type, but only output
						// slots use this value; the other slot types load the whole slot.
						ItemType displayType = (slot.filledItemType != ItemType.None) ? slot.filledItemType : slot.designatedItemType;
                        gridItems.Add(gridItem);

						if (slot.baseSlotType == SlotType.Output)
                        {
                            gridItem.LoadItem(displayType, slot.itemCount);
                        }
                        else
                        {
                            gridItem.LoadSlot(slot);
                        }
                    }
					else
					{
						// List rows get their owning behavior target before loading the slot, and
						// subscribe Refresh to the slot's change delegate so counts update live.
						GridItem gridItem = Menu.InstantiatedGridItem(inventoryGridItemPrefab, statusGroup);
						InventoryGridItem inventoryGridItem = (InventoryGridItem)gridItem;
						gridItems.Add(gridItem);
						inventoryGridItem.parentBehaviorTarget = b;
						inventoryGridItem.LoadItemSlot(slot);
						slot.onChangedDelegate += inventoryGridItem.Refresh;
					}
				}
			}

			// For buildings, the Input group also lists each power-type element that is not a
			// physical utility and has a power-consuming recipe assigned. This can create the
			// Input group even when the building has no input slots. A missing progress value is
			// created before the bar is added.
			if (itemSlotType == SlotType.Input && b is Building bd)
			{
				foreach (ItemType t in Crafting.ItemsAndFiltersInFilter(ItemType.FilterPowerType))
				{
					if (Item.IsPhysicalUtility(t) == false && bd.IsPowerConsumingRecipeAssigned(t))
					{
						if (null == statusGroup) statusGroup = AddStatusGroup(TextDisplay.LabelForSlotType(itemSlotType), drawAsGrid);

						ProgressValue p = bd.ProgressValueForElement(t);
						if (p == null) p = bd.CreateProgressValueForElement(t);

						// Passes 10 as the display multiplier, the same value the steam-booster
						// row uses; other charge bars keep the default of 0.
						AddChargeProgress(bd.ProgressValueForElement(t), statusGroup, 10f);
					}
				}
			}
		}
		else if (b.inventory is SingleItemInventory singleItemInventory)
		{
			// The single slot appears only under the group for its own base slot type, and always
			// as a list row whatever drawAsGrid was decided.
			if (singleItemInventory.singleItemSlot.baseSlotType == itemSlotType)
			{
				if (null == statusGroup) statusGroup = AddStatusGroup(TextDisplay.LabelForSlotType(itemSlotType), drawAsGrid);

				GridItem gridItem = Menu.InstantiatedGridItem(inventoryGridItemPrefab, statusGroup);
				InventoryGridItem inventoryGridItem = (InventoryGridItem)gridItem;
				gridItems.Add(gridItem);
				inventoryGridItem.parentBehaviorTarget = b;
				inventoryGridItem.LoadItemSlot(singleItemInventory.singleItemSlot);
				singleItemInventory.singleItemSlot.onChangedDelegate += inventoryGridItem.Refresh;
			}
		}
	}


	/// <summary>
	/// Checks the rebuilt items first, then cached happiness items, but only those active in the
	/// hierarchy, so hidden happiness icons are never reported. Returns null when nothing is
	/// selected.
	/// </summary>
	public GridItem SelectedGridItem()
	{
		if (null == gridItems) return null;

		foreach (GridItem gridItem in gridItems)
		{
			if (gridItem.isSelected) return gridItem;
		}

		foreach (GridItem gridItem in cachedGridItems)
		{
			if (gridItem.gameObject.activeInHierarchy && gridItem.isSelected) return gridItem;
		}

		return null;
	}

	/// <summary>
	/// Selects the item equal to the argument and deselects every other one, hidden cached items
	/// included; an argument that matches no item deselects all. Happiness items call this through
	/// their selection delegate.
	/// </summary>
	public void SelectGridItem(InteractiveMenuElement g)
	{
		if (null == gridItems) return;

		foreach (GridItem gridItem in gridItems)
		{
			gridItem.SetSelectionState(gridItem == g);
		}

		foreach (GridItem gridItem in cachedGridItems)
		{
			gridItem.SetSelectionState(gridItem == g);
		}
	}

	/// <summary>
	/// Adds rows in this order: item filter (skipped for markets), the OmniTemple auto-collect
	/// toggle, mana booster bars, the steam booster bar, market link details, then house happiness.
	/// </summary>
	void	ShowConfigGrid(Building b)
	{
        if (null != b.itemFilter && false == b.isMarket)
        {
            StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
            TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
            gridItems.Add(triggerTypeGridItem);
            // The filter's isFixed flag is passed to the configurable alongside the filter.
            triggerTypeGridItem.Load(new ConfigurableItem(b.itemFilter, b.itemFilter.isFixed));
        }
		if (b is OmniTemple omniTemple)
		{
			AddActiveToggle(omniTemple.autoCollect, TextDisplay.LabelForRecipeType(RecipeType.CollectOmniTempleBonus));
		}

		StatusGroup manaStatusGroup = null;
		// The MenuManaBoosters group is created only on the first booster type with a progress
		// value, so a building with none shows no header.
		foreach (ItemType it in Crafting.ItemsAndFiltersInFilter(ItemType.FilterLinkableManaBoosts))
		{
			ProgressValue p = b.ProgressValueForElement(it);

			if (p != null)
			{
				if (null == manaStatusGroup)
					manaStatusGroup = AddStatusGroup(TextDisplay.Text("MenuManaBoosters"));
				AddChargeProgress(b.ProgressValueForElement(it), manaStatusGroup);
			}
		}

		StatusGroup	progressGroup = null;
		if (b.progressValueSteamBooster != null)
		{
			progressGroup = AddStatusGroup(TextDisplay.Text("MenuSteamPower"));
			AddChargeProgress(b.progressValueSteamBooster, progressGroup, 10f);
		}

		// Markets get a label cell with the house icon and the number of linked houses. Happiness
		// icons are shown only for categories this market type supplies; for example, a market
		// supplying two categories shows two icons and hides the rest.
		if (b is Market bm)
        {
			StatusGroup group = AddStatusGroup(TextDisplay.Text("LinkedTo"));
            GridItem gridItem = Menu.InstantiatedGridItem(labelGridItemPrefab, group);
            gridItems.Add(gridItem);
            gridItem.iconImage.sprite = IconManager.Instance.house;
            gridItem.buttonText.text = bm.linkedHouses.Count().ToString();

            ConfirmCachedHappinessGroup();
            foreach (HappinessSummaryItem child in cachedHappinessGroup.childGridItems)
            {
                if (Data.IsCategorySuppliedByMarketType(child.displayCategory, b.type))
                {
                    child.gameObject.SetActive(true);
                    child.LoadMarket(bm);
                }
                else
                {
                    child.gameObject.SetActive(false);
                }
            }
            // The kept group survived ResetToDefault at its old position, so it is moved after the
            // rows built in this pass.
            cachedHappinessGroup.transform.SetAsLastSibling();
            cachedHappinessGroup.gameObject.SetActive(true);
		}

		// A house needs a non-null item consumer to get happiness rows; unlike markets, all
		// categories are shown.
		if (null != b.itemConsumer && b is House)
		{
            ConfirmCachedHappinessGroup();
            foreach (HappinessSummaryItem child in cachedHappinessGroup.childGridItems)
            {
                child.gameObject.SetActive(true);
                child.LoadHouse((House)b);
            }
            cachedHappinessGroup.transform.SetAsLastSibling();
            cachedHappinessGroup.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Builds the happiness group once, with one item per sell category in the order of
	/// Crafting.sellCategories. Later calls reuse it, so its items are registered in
	/// cachedGridItems only once across all targets.
	/// </summary>
	void ConfirmCachedHappinessGroup()
	{
        if (null == cachedHappinessGroup)
        {
            cachedHappinessGroup = AddStatusGroup(TextDisplay.Text("Happiness"));
            foreach (ItemType c in Crafting.sellCategories)
            {
                AddHappinessForCategory(c, cachedHappinessGroup);
            }
        }
    }

    /// <summary>
    /// Selection runs SelectGridItem first and then the menu's happiness display calculation;
    /// hovering in and out also recalculates. These items go into cachedGridItems, not gridItems,
    /// because they outlive rebuilds.
    /// </summary>
    void AddHappinessForCategory(ItemType t, StatusGroup parentGroup)
    {
        HappinessSummaryItem gridItem = (HappinessSummaryItem)Menu.InstantiatedGridItem(happinessSummaryItemPrefab, parentGroup);
        gridItem.iconImage.sprite = IconManager.SpriteForSellCategory(t);

        gridItem.isClickable = true;
        gridItem.displayCategory = t;
        gridItem.onSelectedDelegate += SelectGridItem;
        gridItem.onSelectedDelegate += Menu.Instance.CalcHappinessDisplayState;
        gridItem.onHoverDelegate += Menu.Instance.CalcHappinessDisplayState;
        gridItem.onHoverOutDelegate += Menu.Instance.CalcHappinessDisplayState;
        cachedGridItems.Add(gridItem);
    }

    /// <summary>
    /// Unlike buildings, the conveyor filter is loaded without a fixed flag. Rail carts also get a
    /// signal-tag field and one fuel bar per progress value, all under one group.
    /// </summary>
    void ShowConfigGrid(ItemConveyor displayConveyor)
    {
        if (null != displayConveyor.itemFilter)
        {
            StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
            TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
            gridItems.Add(triggerTypeGridItem);
            triggerTypeGridItem.Load(new ConfigurableItem(displayConveyor.itemFilter));
        }

        if (displayConveyor is RailCart railCart)
        {
            if (railCart.signalTag != null)
            {
                StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("SignalTag"));
                TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
                gridItems.Add(triggerTypeGridItem);
                triggerTypeGridItem.Load(new ConfigurableString(railCart.signalTag, "SignalTag"));
            }

            if (null != railCart.progressValues)
            {
                StatusGroup statusGroup = AddStatusGroup(TextDisplay.LabelForItem(ItemType.FilterFuel));

                foreach (KeyValuePair<ItemType, ProgressValue> p in railCart.progressValues)
                {
                    AddChargeProgress(p.Value, statusGroup);
                }
            }
        }
    }


	/// <summary>
	/// Runs in three stages: generic logic toggles and the label field; at most one
	/// subtype-specific block chosen by the first match in the chain below, mixing structure-type
	/// checks and type patterns; then a signal tag for logic block structures and the progress
	/// bars.
	/// </summary>
	void	ShowConfigGrid(Structure s)
	{
        if (null != s.logicStructure)
        {
            if (null != s.logicStructure.activeState) AddActiveToggle(s.logicStructure.activeState, "ActiveState");
            if (null != s.logicStructure.boolValue) AddActiveToggle(s.logicStructure.boolValue, "MenuSetValue");
        }

        if (null != s.label)
        {
            StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("Label"));
            TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
            gridItems.Add(triggerTypeGridItem);
            triggerTypeGridItem.Load(new ConfigurableString(s.label, "Label"));
        }

        // A structure that would match several checks gets only the earliest block.
        if (s.type == StructureType.LogicGate)
		{
			LogicGate l = (LogicGate)s;
			StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("LogicType"));
			TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
			gridItems.Add(triggerTypeGridItem);
			triggerTypeGridItem.Load(new ConfigurableLogicType(l.booleanFunctionProcessor.logicGateType));
		}
		else if (s.type == StructureType.LogicFunctionCounter)
		{
			LogicFunctionCounter l = (LogicFunctionCounter)s;
			StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("MenuSetValue"));
			TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
			gridItems.Add(triggerTypeGridItem);
			triggerTypeGridItem.Load(new ConfigurableFloat(l.logicStructure.floatValue, "MenuSetValue"));
		}
		else if (s is LogicFunctionNumber logicFunctionNumber)
		{
			StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("MenuSetValue"));
			TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
			gridItems.Add(triggerTypeGridItem);
			triggerTypeGridItem.Load(new ConfigurableFloat(logicFunctionNumber.logicStructure.floatValue, "MenuSetValue"));
		}
		else if (s is LogicFunctionGate logicFunctionGate)
		{
			AddActiveToggle(logicFunctionGate.gateLogicProcessor.isGateOpen, "MenuSetValue");
		}
		else if (s.type == StructureType.LogicFunctionMath)
		{
			// Math functions get two groups: the operator, then the comparator value.
			LogicFunctionMath l = (LogicFunctionMath)s;
			StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("MathFunction"));
			TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
			gridItems.Add(triggerTypeGridItem);
			triggerTypeGridItem.Load(new ConfigurableMathFunction(l.mathProcessor.mathOperator));
			StatusGroup valueGroup = AddStatusGroup(TextDisplay.Text("MenuSetValue"));
			TriggerTypeGridItem valueItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, valueGroup);
			gridItems.Add(valueItem);
			valueItem.Load(new ConfigurableFloat(l.mathProcessor.comparatorValue, "MenuSetValue"));
		}
		else if (s is LogicFunctionTimer logicFunctionTimer)
		{
			StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("MenuTimerDuration"));
			TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
			gridItems.Add(triggerTypeGridItem);
			triggerTypeGridItem.Load(new ConfigurableFloat(logicFunctionTimer.timerLogicProcessor.maxTime, "MenuTimerDuration"));
		}
		else if (s is InventorySensor inventorySensor)
		{
			StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("MenuSetValue"));
			TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
			gridItems.Add(triggerTypeGridItem);
			triggerTypeGridItem.Load(new ConfigurableFloat(inventorySensor.logicStructure.floatValue, "MenuSetValue"));
			StatusGroup offsetGroup = AddStatusGroup(TextDisplay.Text("Offset"));
			TriggerTypeGridItem offsetItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, offsetGroup);
			gridItems.Add(offsetItem);
			offsetItem.Load(new ConfigurableGridPos(inventorySensor.sensorOffset));
			StatusGroup filterGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
			TriggerTypeGridItem filterItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, filterGroup);
			gridItems.Add(filterItem);
			filterItem.Load(new ConfigurableItem(inventorySensor.itemFilter));
		}
		else if (s is AgentTrigger agentTrigger)
		{
			StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("Trigger"));
			TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
			gridItems.Add(triggerTypeGridItem);
			triggerTypeGridItem.Load(new ConfigurableTriggerType(agentTrigger.agentTriggerType));
			StatusGroup offsetGroup = AddStatusGroup(TextDisplay.Text("Offset"));
			TriggerTypeGridItem offsetItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, offsetGroup);
			gridItems.Add(offsetItem);
			offsetItem.Load(new ConfigurableGridPos(agentTrigger.sensorOffset));
			StatusGroup filterGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
			TriggerTypeGridItem filterItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, filterGroup);
			gridItems.Add(filterItem);
			filterItem.Load(new ConfigurableItem(agentTrigger.itemFilter));
		}
		else if (s is PathLogicStructure pathLogicStructure)
		{
			StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
			TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
			gridItems.Add(triggerTypeGridItem);
			triggerTypeGridItem.Load(new ConfigurableItem(pathLogicStructure.itemFilter));
		}
		else if (s is Grabber grabber)
		{
			StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
			TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
			gridItems.Add(triggerTypeGridItem);
			triggerTypeGridItem.Load(new ConfigurableItem(grabber.itemFilter));
		}
		else if (s is PipeItemTransmitter pipeItemTransmitter)
		{
			if (null != pipeItemTransmitter.accessType)
			{
				// The OmniConnector flag is passed to the access configurable so that structure
				// type can be told apart.
				bool isOmniConnector = s.type == StructureType.OmniConnector;
				StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("AccessType"));
				TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
				gridItems.Add(triggerTypeGridItem);
				triggerTypeGridItem.Load(new ConfigurableAccess(pipeItemTransmitter.accessType, false, isOmniConnector));
			}

			if (null != pipeItemTransmitter.itemFilter)
			{
				StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
				TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
				gridItems.Add(triggerTypeGridItem);
				ConfigurableItem configurableItem = new ConfigurableItem(pipeItemTransmitter.itemFilter);
				triggerTypeGridItem.Load(configurableItem);
				configurableItem.overrideFilter = pipeItemTransmitter.fixedPathFilter;
				// A fixed path filter that is a concrete item rather than a filter disables the
				// cell and plays its state animation; None or a filter-type value leaves it
				// enabled.
				if (pipeItemTransmitter.fixedPathFilter != ItemType.None && Item.IsFilter(pipeItemTransmitter.fixedPathFilter) == false)
				{
					triggerTypeGridItem.SetDisabledState(true);
					triggerTypeGridItem.ApplyStateAnimation();
				}
			}
		}
		else if (s is RailStop railStop)
		{
			StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("AccessType"));
			TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
			gridItems.Add(triggerTypeGridItem);
			triggerTypeGridItem.Load(new ConfigurableAccess(railStop.accessType, true, false));
			if (null != railStop.holdUntilComplete)
			{
                // Access In uses the HoldUntilEmpty label key; any other access value uses
                // HoldUntilFull.
                string holdUntilKey = (railStop.accessType.value == AccessType.In) ? "HoldUntilEmpty" : "HoldUntilFull";
				StatusGroup holdGroup = AddStatusGroup(TextDisplay.Text(holdUntilKey));
				TriggerTypeGridItem holdItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, holdGroup);
				gridItems.Add(holdItem);
				holdItem.Load(new ConfigurableToggle(railStop.holdUntilComplete));
			}
        }

        // Checked outside the chain above, so the signal-tag field can follow any subtype block.
        if (s is LogicBlockStructure lbs)
        {
            if (null != lbs.signalTagFilter)
            {
                StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text("SignalTag"));
                TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
                gridItems.Add(triggerTypeGridItem);
                triggerTypeGridItem.Load(new ConfigurableString(lbs.signalTagFilter, "SignalTag"));
            }
        }

        if (null != s.progressValues)
        {
            // An empty header hides the group's header section, so these bars appear without a
            // title.
            StatusGroup statusGroup = AddStatusGroup("");

            foreach (KeyValuePair<ItemType, ProgressValue> p in s.progressValues)
            {
                AddChargeProgress(p.Value, statusGroup);
            }
        }
    }

	/// <summary>
	/// Each toggle gets its own group, with its header looked up from the localization key.
	/// </summary>
	void AddActiveToggle(PropertyItem<bool> propertyItem, string headerLocalizationKey)
	{
		StatusGroup statusGroup = AddStatusGroup(TextDisplay.Text(headerLocalizationKey));
		TriggerTypeGridItem triggerTypeGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, statusGroup);
		gridItems.Add(triggerTypeGridItem);
		triggerTypeGridItem.Load(new ConfigurableToggle(propertyItem));
	}

	StatusGroup	AddStatusGroup(string header)
	{
		return AddStatusGroup(header, false);
	}

	/// <summary>
	/// Picks the grid or list prefab and parents it under the root, so it is appended after
	/// existing rows. If the prefab lacks a StatusGroup it logs and returns null. An empty header
	/// hides the header section and keeps the instantiated name; otherwise the object is renamed
	/// after the header.
	/// </summary>
	StatusGroup AddStatusGroup(string header, bool isGrid)
	{
		GameObject groupGO = Instantiate(isGrid ? statusGroupGridPrefab : statusGroupPrefab, rootLayoutGroup.transform);

		StatusGroup	group = groupGO.GetComponent<StatusGroup>();

		if (null == group)
		{
			Debug.LogError("Null status group when updating building " + target);
			return null;
		}

		if (string.IsNullOrEmpty(header))
		{
			group.headerSection.SetActive(false);
		}
		else
		{
			group.gameObject.name = "Status Group " + header;
			group.headerText.text = header;
		}

		return group;
	}

	/// <summary>
	/// The multiplier is set before LoadProgress so the load sees it. Charge bars are not added to
	/// gridItems, so selection methods never reach them.
	/// </summary>
	void	AddChargeProgress(ProgressValue p, StatusGroup parentGroup, float displayMultiplier = 0f)
	{
		ChargeProgressItem	item = (ChargeProgressItem)Menu.InstantiatedGridItem(chargeProgressItemPrefab, parentGroup);
		item.chargeDisplayMultiplier = displayMultiplier;
		item.LoadProgress(p);
	}


    /// <summary>
    /// Consumer and producer overloads share the same list-item prefab and differ only in the load
    /// call.
    /// </summary>
    void     AddPowerProgress(PowerConsumer c, StatusGroup parentGroup)
    {
        PowerConsumerListItem item = (PowerConsumerListItem)Menu.InstantiatedGridItem(powerConsumerListItemPrefab, parentGroup);
        item.LoadPowerConsumer(c);
    }

    void     AddPowerProgress(PowerProducer p, StatusGroup parentGroup)
    {
        PowerConsumerListItem item = (PowerConsumerListItem)Menu.InstantiatedGridItem(powerConsumerListItemPrefab, parentGroup);
        item.LoadPowerProducer(p);
    }

    /// <summary>
    /// Reports the panel as a background overlay instead of a modal menu.
    /// </summary>
    public override MenuClassification IsModal()
    {
        return MenuClassification.BackgroundOverlay;
    }
}
