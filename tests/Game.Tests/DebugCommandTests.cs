/*
 * Tests send text through the menu's debug input the way a typed command arrives: Enter shows the
 * input, sets its text and calls the menu's submit handler. Held reads the player's inventory.
 * With the base selected, stone commands land in the base's inventory while gold commands change
 * the player's.
 */
using System.Linq;
using Xunit;

/// <summary>Job 27: a command typed into the menu's debug input runs through DebugCommands.ExecuteCommand.</summary>
public class DebugCommandTests
{
	static void Enter(string command)
	{
		// The input is activated first because the first test checks that submitting hides it
		// again.
		Menu.Instance.debugInput.gameObject.SetActive(true);
		Menu.Instance.debugInput.text = command;
		Menu.Instance.OnEnteredDebugCommand();
	}

	static int Held(ItemType type)
	{
		return GameManager.Instance._playerInventory.Count(type);
	}

	[Fact]
	public void DebugInputCommandAddsCurrencyAndClosesTheInput()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		int gold = Held(ItemType.Gold);

		Enter("a Gold 100");

		Assert.Equal(gold + 100, Held(ItemType.Gold));
		Assert.Equal(string.Empty, Menu.Instance.debugInput.text);
		Assert.False(Menu.Instance.debugInput.gameObject.activeSelf);
	}

	[Fact]
	public void DebugCommandsActOnTheSelectionAndIgnoreWhatTheyDoNotKnow()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Building home = BuildingManager.Instance.buildings.GetList(BuildingType.Base).First();
		CustomCursor.Instance.SetSelection(home);
		int stone = home.inventory.Count(ItemType.Stone);
		// The stone already held plus the remaining room gives the most the base can hold: with 3
		// stone and room for 97, the capacity is 100.
		int capacity = stone + home.inventory.RemainingItemCapacity(ItemType.Stone, SlotFilter.None);
		int gold = Held(ItemType.Gold);

		Enter("a Stone 5");
		Assert.Equal(stone + 5, home.inventory.Count(ItemType.Stone));
		// Adding past the capacity fills it; removing more than is held takes what is there.
		Enter("a Stone 100000");
		Assert.Equal(capacity, home.inventory.Count(ItemType.Stone));
		Enter("r Stone 2");
		Assert.Equal(capacity - 2, home.inventory.Count(ItemType.Stone));
		Enter("r Stone 100000");
		Assert.Equal(0, home.inventory.Count(ItemType.Stone));
		Enter("r Gold 10");
		Assert.Equal(gold - 10, Held(ItemType.Gold));

		Enter("admin");
		Assert.True(GameManager.Instance.creativeMode);
		Enter("admin off");
		Assert.False(GameManager.Instance.creativeMode);

		// The inputs are an empty line, a missing count, a non-numeric count, an unknown item, a
		// doubled space and an unknown word. The counts checked after them must be the ones left
		// by the last valid command.
		foreach (string unknown in new[] { "", "a Gold", "a Gold lots", "a Nothing 5", "a  Stone 2", "fly" })
		{
			Enter(unknown);
		}
		Assert.Equal(gold - 10, Held(ItemType.Gold));
		Assert.Equal(0, home.inventory.Count(ItemType.Stone));
	}
}
