/*
 * Tests build houses and markets with BuildingSteps, run game time and then read gold, inventories
 * and happiness. HouseWithFoodMarket gives the first three tests a lodge with a food market linked
 * to it and already selling. The remaining tests cover the other market kinds, base upgrades
 * bought through the selection's upgrade button, the victory pause, and the income and economy
 * panels. Gold is read fresh at each use, so every before and after comparison sees the current
 * player inventory.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Job 19: a market sells goods to the houses it reaches, which consume them, pay for them and get
/// happier; the base levels up for gold; victory stops the game until its button.
/// </summary>
public class EconomyTests
{
	static int Gold => GameManager.Instance._playerInventory.Count(ItemType.Gold);

	/// <summary>New game with a lodge and a food market beside it, set to sell.</summary>
	static (House, Market) HouseWithFoodMarket()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		// The market is placed relative to the house's block; the first test checks that this
		// links the market to the house.
		House house = (House)BuildingSteps.Place(BuildingType.Lodge, BlockManager.Instance.baseOrigin);
		Market market = (Market)BuildingSteps.Place(BuildingType.Market, house.block.Position, 4);
		BuildingSteps.PickRecipe(market, RecipeType.SellFoodMarketGoods);
		return (house, market);
	}

	[Fact]
	public void MarketSellsBreadToItsHouseWhichPaysAndGetsHappier()
	{
		(House house, Market market) = HouseWithFoodMarket();
		Assert.Equal(new[] { house }, market.linkedHouses);
		int gold = Gold;

		BuildingSteps.Deliver(market, ItemType.Bread, 1);
		// After 8 seconds no gold has arrived, and after 16 the bread is gone and 5 gold has been
		// paid, so the sale completes between those two points.
		BuildingSteps.RunGameSeconds(8f);
		Assert.Equal(gold, Gold);
		BuildingSteps.RunGameSeconds(8f);

		Assert.Equal(0, market.inventory.Count(ItemType.Bread));
		Assert.Equal(0, house.inventory.Count(ItemType.Bread));
		Assert.Equal(gold + 5, Gold);
		Assert.True(house.currentHappinessProvided > 0);
		Assert.Equal(house.currentHappinessProvided, GameManager.Instance.happinessProvided);
		// The economy history books the 5 gold against the house's target id.
		Assert.Equal(5, EconomyTracker.GetHistory(ItemType.Gold).targetConsumptionOverPeriod[house.targetID]);
	}

	[Fact]
	public void TheHouseStaysHappyForAMinuteAfterItsLastBread()
	{
		(House house, Market market) = HouseWithFoodMarket();
		BuildingSteps.Deliver(market, ItemType.Bread, 1);
		BuildingSteps.RunGameSeconds(12f);
		int happiness = house.currentHappinessProvided;
		Assert.True(happiness > 0);

		// 20 s of supply, then 40 s of fading happiness (Data.LoadHouseSellData).
		BuildingSteps.RunGameSeconds(55f);
		// Twelve seconds in plus 55 more is 67 seconds, and happiness is unchanged; ten more
		// seconds bring it to 77 and it is zero.
		Assert.Equal(happiness, house.currentHappinessProvided);
		BuildingSteps.RunGameSeconds(10f);
		Assert.Equal(0, house.currentHappinessProvided);
		// With only one house, the game-wide happiness total falls to zero along with it.
		Assert.Equal(0, GameManager.Instance.happinessProvided);
	}

	[Fact]
	public void TheHousePanelShowsTheNeedThatBreadMet()
	{
		(House house, Market market) = HouseWithFoodMarket();
		BuildingSteps.Deliver(market, ItemType.Bread, 1);
		BuildingSteps.RunGameSeconds(12f);

		CustomCursor.Instance.SetSelection(house);
		HappinessSummaryItem food = Menu.Instance.selectionPanel.GetComponentsInChildren<HappinessSummaryItem>()
			.Single(i => i.displayCategory == ItemType.FilterMarketFood);
		Assert.Equal("1/2", food.buttonText.text);
		EventSystem.Click(food.gameObject);

		HouseHappinessPanel panel = Menu.Instance.houseHappinessPanel;
		Assert.True(panel.IsVisible());
		// Rows without a category are left out, so both checks apply only to real consumption
		// entries.
		ConsumptionStatusItem[] shown = panel.GetComponentsInChildren<ConsumptionStatusItem>().Where(i => i.category != null).ToArray();
		Assert.Contains(shown, i => i.category.requestedGoodsCategory == ItemType.FilterCategoryFoodGrain);
		// Every shown entry must fall under the market food display category, the one whose button
		// was clicked.
		Assert.All(shown, i => Assert.Equal(ItemType.FilterMarketFood, i.category.displayCategory));
	}

	[Fact]
	public void EveryOtherKindOfMarketIsAMarketThatSellsItsGoodsToItsHouse()
	{
		NewGame.Create(MenuFunction.CreateSandbox);
		Play.AcceptNotices();
		string errors = Play.ErrorsLoggedBy(() =>
		{
			House house = (House)BuildingSteps.Place(BuildingType.Lodge, BlockManager.Instance.baseOrigin);
			// Upgraded thrice, the house takes goods of the dearer categories.
			for (int i = 0; i < 3; i++)
			{
				EventSystem.Click(UpgradeButtonOf(house).gameObject);
			}

			// Each tuple gives a market building, the recipe that makes it sell, and one good of
			// the matching kind.
			foreach ((BuildingType type, RecipeType sell, ItemType goods) in new[] {
				(BuildingType.GeneralGoods, RecipeType.SellGeneralStoreGoods, ItemType.Nails),
				(BuildingType.Hospital, RecipeType.SellMedicinalGoods, ItemType.Bandage),
				(BuildingType.SpecialtyGoods, RecipeType.SellSpecialtyGoods, ItemType.EnchantedBook),
				(BuildingType.FancyFoods, RecipeType.SellSpecialtyGoods, ItemType.Cake) })
			{
				Market market = (Market)BuildingSteps.Place(type, house.block.Position, 4);
				// The fancy food market has no other recipe: it sells from the start.
				if (type != BuildingType.FancyFoods)
				{
					BuildingSteps.PickRecipe(market, sell);
				}
				int gold = Gold;
				BuildingSteps.Deliver(market, goods, 1);
				BuildingSteps.RunGameSeconds(8f);

				Assert.Equal(new[] { house }, market.linkedHouses);
				Assert.Equal(0, market.inventory.Count(goods));
				// Prices differ by good, so the test only checks that some gold arrived.
				Assert.True(Gold > gold);
			}
			// A house on the cursor looks for the markets around it.
			InGame.Choose(BuildCategoryType.Building, BuildingType.Lodge);
			InGame.AimAt(-8, -8);
		});
		Assert.Equal("", errors);
	}

	[Fact]
	public void TheBaseLevelsUpForEachLevelsGoldUntilTheNextIsTooDear()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		Building baseBuilding = GameManager.Instance.baseToDisplay;
		int slots = baseBuilding.slotInventory.itemSlotList.itemSlots.Count;
		// A new default game holds 100 gold: the first level costs 50 and leaves 50, which is
		// short of the second level's 100.
		Assert.Equal(100, Gold);

		UpgradeButton upgrade = UpgradeButtonOf(baseBuilding);
		Assert.Equal(new[] { new ItemCount(ItemType.Gold, 50) }, upgrade.recipe.cachedInput);
		EventSystem.Click(upgrade.gameObject);
		Play.AcceptNotices();

		Assert.Equal(1, GameManager.Instance.baseLevel);
		Assert.Equal(50, Gold);
		// The upgrade must add slots to the base's slot inventory.
		Assert.True(baseBuilding.slotInventory.itemSlotList.itemSlots.Count > slots);

		// The button is fetched again because after the upgrade its recipe asks for the next
		// level's price.
		upgrade = UpgradeButtonOf(baseBuilding);
		Assert.Equal(new[] { new ItemCount(ItemType.Gold, 100) }, upgrade.recipe.cachedInput);
		EventSystem.Click(upgrade.gameObject);
		Assert.Equal(1, GameManager.Instance.baseLevel);
		Assert.Equal(50, Gold);
		// The refused upgrade changes neither the level nor the gold and shows the not-enough-gold
		// label.
		Assert.Equal(TextDisplay.GetLabel(CraftResult.NotEnoughGold), Menu.Instance.playerMessagePanel.messageLabel.text);
	}

	static UpgradeButton UpgradeButtonOf(Building b)
	{
		CustomCursor.Instance.SetSelection(b);
		// A frame runs after selecting so the action buttons are built for the new selection;
		// Single requires exactly one upgrade button.
		EngineLoop.RunFrame();
		return Menu.Instance.actionButtonPanel.GetComponentsInChildren<UpgradeButton>().Single();
	}

	[Fact]
	public void VictoryStopsGameTimeUntilItsButtonIsPressed()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();

		GameManager.Instance.DeclareVictory();
		EngineLoop.RunFrame();
		Assert.True(Menu.Instance.victoryPanel.IsVisible());
		// Game time stands still while the victory panel is up.
		Assert.Equal(0f, TimeManager.deltaGameTime);

		Menu.Instance.victoryPanel.OnButtonPressed();
		EngineLoop.RunFrame();
		Assert.False(Menu.Instance.victoryPanel.IsVisible());
		Assert.True(TimeManager.deltaGameTime > 0f);
	}

	[Fact]
	public void TheIncomePanelShowsTheGoldGainedPerMinute()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		Menu.Instance.productionChartPanel.Toggle();

		// Ten gold between snapshots, which are four seconds apart, is 150 gold a minute.
		for (int i = 0; i < 12; i++)
		{
			GameManager.Instance.ModifyPlayerResource(0, ItemType.Gold, 10);
			EconomyTracker.TakeSnapshotAndAdvance();
		}
		// The display is refreshed explicitly so it reads the twelve snapshots just taken.
		Menu.Instance.productionChartPanel.UpdateProductionDisplay();

		ItemLabelButton gold = Menu.Instance.productionChartPanel.GetComponentsInChildren<ItemLabelButton>().Single(r => r.loadedItem == ItemType.Gold);
		// The expected ending is built with the same TextDisplay helpers the panel uses, so the
		// number and unit formats match.
		Assert.EndsWith("(" + TextDisplay.SignedInt(150) + " / " + TextDisplay.Minutes(1) + ")", gold.label.text);
	}

	[Fact]
	public void TheEconomyPanelListsTheSellableGoodsWithTheirPrice()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();

		Menu.Instance.economyPanel.Toggle();

		EconomyListItem[] rows = Menu.Instance.economyPanel.GetComponentsInChildren<EconomyListItem>();
		// One row must appear for each sellable entry in the house sell data.
		Assert.Equal(Crafting.houseSellData.Values.Count(d => d.isSellable), rows.Length);
		EconomyListItem bread = rows.Single(r => r.buttonText.text == TextDisplay.GetLabel(ItemType.Bread));
		// Bread's row shows its gold value in compressed number form.
		Assert.Equal(TextDisplay.CompressedNumber(Crafting.houseSellData[ItemType.Bread].goldValue), bread.valueText.text);
	}
}
