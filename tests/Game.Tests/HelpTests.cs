/*
 * Drives a new default game through its help features: the tutorial panel moving from step to
 * step, the guide menu's tabs, entries and tip browser, and the preference that hides tutorial
 * messages. Each test creates the game with NewGame.Create, then closes the launch notices with
 * CloseLaunchTips before checking anything. Tutorial steps are triggered by calling
 * TutorialManager directly, and menu rows are clicked through EventSystem.Click, found by the
 * object each row holds rather than by its text.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Job 11: the help guide and the tutorial.</summary>
public class HelpTests
{
	/// <summary>
	/// Accepts the visible notice at most ten times, so a panel that keeps showing cannot hold the
	/// loop forever.
	/// </summary>
	static void CloseLaunchTips()
	{
		NotificationPanel tips = Menu.Instance.notificationPanel;
		for (int i = 0; i < 10 && tips.IsVisible(); i++)
		{
			tips.OnAcceptPressed();
		}
	}

	[Fact]
	public void TheTutorialOffersTheNextStepOnceTheCurrentOneIsDoneAndConfirmed()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		CloseLaunchTips();
		// The checks below expect the tutorial panel to be up and on its first step once these 200
		// frames have run.
		EngineLoop.Run(200);
		TutorialManager tutorial = TutorialManager.Instance;
		TutorialPanel panel = Menu.Instance.tutorialPanel;
		Assert.Equal(TutorialState.BuildHouse, tutorial.currentState);
		Assert.True(panel.IsVisible());
		Assert.Equal(TextDisplay.GetLabel(TutorialState.BuildHouse), panel.headerText.text);
		// Neither the header nor the instruction may contain the word "Tutorial".
		Assert.DoesNotContain("Tutorial", panel.headerText.text + panel.instructionText.text);
		// The confirm button stays disabled until the current step has been done.
		Assert.True(panel.confirmButton.isDisabled);

		// A lodge is built: the game reports each new building to the tutorial.
		tutorial.OnCreatedBuilding(BuildingType.Lodge);
		// A few frames let the panel take in the reported lodge before the test checks that it can
		// advance.
		EngineLoop.Run(5);
		Assert.True(panel.isReadyToAdvance);
		Assert.False(panel.confirmButton.isDisabled);
		EventSystem.Click(panel.confirmButton.gameObject);
		// After the confirm click, 120 frames pass before the next step's state and header are
		// checked.
		EngineLoop.Run(120);

		Assert.Equal(TutorialState.CreateWorker, tutorial.currentState);
		Assert.Equal(TextDisplay.GetLabel(TutorialState.CreateWorker), panel.headerText.text);

		// The step "Open the build menu" leads to entries named after natural resources.
		BuildMenu build = Menu.Instance.buildMenu;
		build.Show();
		EventSystem.Click(build.GetComponentsInChildren<ListButton>().First(c => BuildCategoryType.Farming.Equals(c.loadedObject)).gameObject);
		// Once the Farming category is open, no entry's text may contain "ResourceLabel".
		Assert.DoesNotContain(build.GetComponentsInChildren<ListButton>(), b => b.buttonText.text.Contains("ResourceLabel"));

		// The lumber mill step asks for the stone in the mill's cost.
		tutorial.AdvanceToState(TutorialState.BuildLumberMill);
		EngineLoop.Run(120);
		Assert.Contains("- Gather 5 Stone", panel.instructionText.text);
	}

	[Fact]
	public void TheGuideListsATabsEntriesAndOpensOnTheSelectedBuilding()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		CloseLaunchTips();
		Menu.Instance.ShowGameMenu();
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Help);
		// The guide is checked only after a frame has run following the Help function.
		EngineLoop.RunFrame();
		GuideMenu guide = Menu.Instance.guideMenu;
		Assert.True(guide.IsVisible());
		ListButton buildings = guide.categoryItemGrid.GetComponentsInChildren<ListButton>().First(c => GuideCategory.Buildings.Equals(c.loadedObject));
		EventSystem.Click(buildings.gameObject);
		EngineLoop.RunFrame();
		ListButton barn = guide.listItemGrid.GetComponentsInChildren<ListButton>().First(b => BuildingType.Barn.Equals(b.loadedObject));
		EventSystem.Click(barn.gameObject);
		Assert.Equal(TextDisplay.GetLabel(BuildingType.Barn), guide.entryHeader.text);

		// Help with the base selected opens the guide on the base.
		Building home = BuildingManager.Instance.buildings.GetList(BuildingType.Base).First();
		// ShowTarget is called directly with the base, the way Help does when a building is
		// selected.
		guide.ShowTarget(home);
		EngineLoop.RunFrame();
		Assert.Equal(TextDisplay.GetLabel(BuildingType.Base), guide.entryHeader.text);
		Assert.True(guide.listItemGrid.GetComponentsInChildren<ListButton>().First(b => BuildingType.Base.Equals(b.loadedObject)).isSelected);

		EventSystem.Click(guide.categoryItemGrid.GetComponentsInChildren<ListButton>().First(c => GuideCategory.ProTips.Equals(c.loadedObject)).gameObject);
		EngineLoop.RunFrame();
		// On the Pro Tips tab, no row's text may start with "ProTip".
		Assert.DoesNotContain(guide.listItemGrid.GetComponentsInChildren<ListButton>(), b => b.buttonText.text.StartsWith("ProTip"));

		// A picked tip opens in the tip browser; Back to guide returns to the Pro Tips tab.
		NotificationPanel tips = Menu.Instance.notificationPanel;
		EventSystem.Click(guide.listItemGrid.GetComponentsInChildren<ListButton>().First(b => ProTip.Belts.Equals(b.loadedObject)).gameObject);
		EngineLoop.RunFrame();
		// Picking a tip hides the guide and shows it in the notification panel instead.
		Assert.True(tips.IsVisible() && !guide.IsVisible());
		Assert.Equal("Belts", tips.headerLabel.text);
		Assert.Equal(TextDisplay.TextForProTip(ProTip.Belts), tips.basicText.text);
		Assert.True(tips.backToGuideButton.gameObject.activeSelf && tips.nextButton.gameObject.activeSelf);
		tips.OnNextPressed();
		// The next tip is the one after Belts in proTipsList, and its header is what the panel
		// must show after Next.
		int next = TutorialManager.Instance.proTipsList.IndexOf(ProTip.Belts) + 1;
		Assert.Equal(TextDisplay.HeaderForProTip(TutorialManager.Instance.proTipsList[next]), tips.headerLabel.text);
		tips.OnBackToGuidePressed();
		EngineLoop.RunFrame();
		Assert.False(tips.IsVisible());
		Assert.True(guide.IsVisible());
		// The guide returns with the Pro Tips category still selected.
		Assert.True(guide.categoryItemGrid.GetComponentsInChildren<ListButton>().First(c => GuideCategory.ProTips.Equals(c.loadedObject)).isSelected);
	}

	[Fact]
	public void TurningTutorialMessagesOffHidesTheTutorial()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		CloseLaunchTips();
		EngineLoop.Run(200);
		TutorialPanel panel = Menu.Instance.tutorialPanel;
		Assert.True(panel.IsVisible());
		try
		{
			Preferences.SetValueForKey(Preferences.PrefInterfaceKeyTutorialMessages, Preferences.PrefGenericOptionOff);
			EngineLoop.Run(60);
			Assert.False(panel.IsVisible());
			Assert.False(TutorialManager.ShouldDisplay());
		}
		finally
		{
			// The preference is turned back on even if an assertion fails, so later tests in the
			// same data folder still see the tutorial.
			Preferences.SetValueForKey(Preferences.PrefInterfaceKeyTutorialMessages, Preferences.PrefGenericOptionOn);
		}
	}
}
