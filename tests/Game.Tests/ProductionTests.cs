/*
 * NewGameWith starts a default game, accepts its opening notices and places one building at the
 * base origin through BuildingSteps. The tests then pick recipes, deliver items and run game
 * seconds through the same helpers, and read the production state: InputStarved, OutputFull or
 * Producing. The filter tests click the selection, filter and slot panels through the event
 * system. Some panels need a confirm and a frame before a choice applies, while others apply a
 * click at once.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Job 17: a building crafts the recipe picked in its recipe list from its inputs over game time;
/// slot and item filters are picked in the filter panels.
/// </summary>
public class ProductionTests
{
	static Building NewGameWith(BuildingType type)
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		return BuildingSteps.Place(type, BlockManager.Instance.baseOrigin);
	}

	[Fact]
	public void LumberMillCraftsThePickedRecipeFromItsPlanksOverGameTime()
	{
		Building mill = NewGameWith(BuildingType.LumberMill);

		BuildingSteps.PickRecipe(mill, RecipeType.MakeWoodWheel);
		BuildingSteps.Deliver(mill, ItemType.Plank, 2);
		BuildingSteps.RunGameSeconds(10f);

		// Timing works out as follows: the two planks are used up within 10 game seconds, yet no
		// wheel exists then. One wheel exists by 17 seconds, so one wheel takes more than 10 and
		// at most 17 seconds after its inputs are taken.
		Assert.Equal(new[] { RecipeType.MakeWoodWheel }, mill.currentlyAssignedRecipes.Select(r => r.type));
		Assert.Equal(0, mill.inventory.Count(ItemType.Plank));
		Assert.Equal(0, mill.inventory.Count(ItemType.WoodWheel));
		BuildingSteps.RunGameSeconds(7f);
		Assert.Equal(1, mill.inventory.Count(ItemType.WoodWheel));
	}

	[Fact]
	public void ProductionWaitsForItsInputsAndForRoomForItsOutput()
	{
		Building mill = NewGameWith(BuildingType.LumberMill);
		// Single expects a new lumber mill to have exactly one assigned recipe, its default
		// SawPlank.
		RecipeInstance sawPlank = mill.currentlyAssignedRecipes.Single();
		Assert.Equal(RecipeType.SawPlank, sawPlank.type);

		BuildingSteps.Deliver(mill, ItemType.Wood, 1);
		BuildingSteps.RunGameSeconds(2f);
		// One wood is not enough to start: the mill waits as InputStarved and keeps the wood.
		Assert.Equal(ProductionState.InputStarved, sawPlank.productionState);
		Assert.Equal(1, mill.inventory.Count(ItemType.Wood));

		// Its plank slot full, as the debug command "fill output" leaves it.
		mill.slotInventory.FillDesignatedSlotsToCapacity(SlotType.Output);
		BuildingSteps.Deliver(mill, ItemType.Wood, 1);
		BuildingSteps.RunGameSeconds(2f);
		Assert.Equal(ProductionState.OutputFull, sawPlank.productionState);
		Assert.Equal(2, mill.inventory.Count(ItemType.Wood));

		// A worker takes the planks away.
		Assert.Equal(20, mill.inventory.RemoveItem(ItemType.Plank, 20));
		// OnInventoryChanged is called by hand because the items were removed directly. The state
		// is expected to turn to Producing during this call, before any time runs.
		mill.OnInventoryChanged(InventoryChangeMode.Remove);
		Assert.Equal(ProductionState.Producing, sawPlank.productionState);
		BuildingSteps.RunGameSeconds(11f);
		// Eleven seconds later the two waiting wood have become one plank, so a plank takes two
		// wood.
		Assert.Equal(1, mill.inventory.Count(ItemType.Plank));
		Assert.Equal(0, mill.inventory.Count(ItemType.Wood));
	}

	[Fact]
	public void AutoManageOnInTheRecipeListBringsBackTheDefaultRecipe()
	{
		Building mill = NewGameWith(BuildingType.LumberMill);
		Assert.True(mill.isAutoManagingRecipes);

		BuildingSteps.PickRecipe(mill, RecipeType.MakeReinforcedPlank);
		// Picking a recipe by hand turns auto-manage off.
		Assert.False(mill.isAutoManagingRecipes);
		Assert.Equal(RecipeType.MakeReinforcedPlank, mill.currentlyAssignedRecipes.Single().type);

		// Single expects the recipe panel to hold exactly one checkbox, the auto-manage one.
		CheckboxListItem autoManage = Menu.Instance.recipeSelectPanel.GetComponentsInChildren<CheckboxListItem>().Single();
		Assert.False(autoManage.toggle.toggle.isOn);
		// Ticking it is expected to turn auto-manage back on, reassign SawPlank and mark
		// SawPlank's row as selected.
		autoManage.toggle.TriggerToggle();
		Assert.True(mill.isAutoManagingRecipes);
		Assert.Equal(RecipeType.SawPlank, mill.currentlyAssignedRecipes.Single().type);
		Assert.True(Menu.Instance.recipeSelectPanel.GetComponentsInChildren<RecipeSelectItem>().Single(i => i.recipe.type == RecipeType.SawPlank).isSelected);
	}

	[Fact]
	public void FiltersPickedForAStorageAndForOneOfItsSlotsDecideWhatGoesIn()
	{
		Building stockpile = NewGameWith(BuildingType.Stockpile);
		CustomCursor.Instance.SetSelection(stockpile);
		SelectionPanel selection = Menu.Instance.selectionPanel;
		ItemFilterPanel filterPanel = Menu.Instance.itemFilterPanel;

		// The storage-wide filter button is the one whose configurable property is a
		// ConfigurableItem.
		TriggerTypeGridItem storageFilter = selection.GetComponentsInChildren<TriggerTypeGridItem>().Single(t => t.configurableProperty is ConfigurableItem);
		EventSystem.Click(storageFilter.gameObject);
		EventSystem.Click(filterPanel.GetComponentsInChildren<ListItem>().First(i => i.loadedItem == ItemType.Wood).gameObject);
		// The storage filter only applies after confirming and running a frame.
		filterPanel.OnConfirmPressed();
		EngineLoop.RunFrame();
		Assert.Equal(ItemType.Wood, stockpile.itemFilter.value);
		Assert.Equal(new[] { ItemType.Wood }, stockpile.ItemsAccepted());
		Assert.Equal(TextDisplay.LabelForItem(ItemType.Wood), storageFilter.buttonText.text);

		// Clicking the first inventory row opens the slot detail panel. Single expects one slot
		// row there.
		EventSystem.Click(selection.GetComponentsInChildren<PlayerInventoryItem>().First().gameObject);
		ItemSlotDetailItem slotRow = Menu.Instance.itemSlotDetailPanel.GetComponentsInChildren<ItemSlotDetailItem>().Single();
		EventSystem.Click(slotRow.filterButton.gameObject);
		// Unlike the storage filter, the slot filter applies on the click itself, with no confirm.
		EventSystem.Click(filterPanel.GetComponentsInChildren<ListItem>().First(i => i.loadedItem == ItemType.Stone).gameObject);
		ItemSlot slot = slotRow.displayedSlot;
		Assert.Same(stockpile.slotInventory.itemSlotList.itemSlots[0], slot);
		Assert.Equal(ItemType.Stone, slot.designatedItemType);
		Assert.Equal(TextDisplay.GetLabel(ItemType.Stone), slotRow.itemLabel.text);

		BuildingSteps.Deliver(stockpile, ItemType.Wood, 10);
		BuildingSteps.Deliver(stockpile, ItemType.Stone, 10);
		// The stone slot takes the 10 stone, and the 10 wood are still counted in the stockpile's
		// inventory.
		Assert.Equal(10, slot.itemCount);
		Assert.Equal(ItemType.Stone, slot.filledItemType);
		Assert.Equal(10, stockpile.inventory.Count(ItemType.Wood));
	}

	[Fact]
	public void AnOptionPickedInTheFilterConfigPanelIsAssigned()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		GridPos near = BlockManager.Instance.baseOrigin;
		// Range(3, 8) tries offsets 3 to 10 east of the base origin at its height. First throws if
		// none of those cells is valid for a rail stop.
		GridPos pos = Enumerable.Range(3, 8).Select(dx => new GridPos(near.x + dx, near.y, near.z))
			.First(p => BlockValidator.CalcValidityStructure(p, StructureType.RailStop, 0, 0, true) == InvalidReason.None);
		RailStop stop = (RailStop)BlockManager.Instance.CreateStructureFromCursor(StructureType.RailStop, pos, 0, 0, out _);
		CustomCursor.Instance.SetSelection(stop);
		FilterConfigPanel panel = Menu.Instance.filterConfigPanel;

		TriggerTypeGridItem access = Menu.Instance.selectionPanel.GetComponentsInChildren<TriggerTypeGridItem>().Single(t => t.configurableProperty is ConfigurableAccess);
		EventSystem.Click(access.gameObject);
		Assert.True(panel.IsVisible());
		FilterItem[] options = panel.GetComponentsInChildren<FilterItem>();
		// The access panel is expected to list In and then Out, with In selected.
		Assert.Equal(new object[] { AccessType.In, AccessType.Out }, options.Select(o => o.loadedObject));
		Assert.True(options[0].isSelected);

		// Clicking Out assigns it at once, moves the selection mark and updates the button label.
		EventSystem.Click(options[1].gameObject);
		Assert.Equal(AccessType.Out, stop.accessType.value);
		Assert.Equal(new[] { false, true }, options.Select(o => o.isSelected));
		Assert.Equal(TextDisplay.LabelForLoadAccessType(AccessType.Out), access.buttonText.text);
	}
}
