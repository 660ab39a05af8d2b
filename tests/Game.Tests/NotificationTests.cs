/*
 * Each test starts a default new game and then drives the notification panel, an idle worker's
 * alert bubble or a building's currency alert directly, running engine frames where the change
 * takes effect over time. The checks cover the shown text, whether game time is paused, and how
 * interface preferences show or hide each kind of alert. Preferences that a test turns off are
 * switched back on before it ends, in one case inside finally. This leaves them on for any test
 * run after it in the same process.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 25: notifications (NotificationPanel), alert bubbles (EntityAlert) and currency alerts (TemporaryAlert).</summary>
public class NotificationTests
{
	[Fact]
	public void NewGameShowsItsUnlocksThenTheNextLaunchTipAndPausesUntilClosed()
	{
		Preferences.SetBoolValue("PrefInterfaceKeyLaunchTips", true);
		// The stored tip index is seeded with Chutes, and the test then expects Belts as the next
		// launch tip. It also expects the index to be saved as Belts once that tip is shown.
		PlayerPrefs.SetInt("LastProTipIndex", (int)ProTip.Chutes);
		NewGame.Create(MenuFunction.CreateDefault);
		NotificationPanel panel = Menu.Instance.notificationPanel;

		Assert.True(panel.IsVisible());
		Assert.Equal(TextDisplay.Text("MessageNewUnlocksAvailable"), panel.headerLabel.text);
		// Equals here is object.Equals, comparing each row's loaded icon object with the Lodge
		// building type. At least one unlock row must show the Lodge.
		Assert.Contains(panel.GetComponentsInChildren<NotificationItem>(), i => Equals(i.dynamicIcon.loadedObject, BuildingType.Lodge));
		Assert.True(TimeManager.isPaused);

		// Accepting is expected to move the panel on to the next queued message, the launch tip,
		// which shows a close button.
		panel.OnAcceptPressed();
		Assert.Equal(TextDisplay.HeaderForProTip(ProTip.Belts), panel.headerLabel.text);
		Assert.Equal(TextDisplay.TextForProTip(ProTip.Belts), panel.basicText.text);
		Assert.True(panel.closeButton.gameObject.activeSelf);
		Assert.Equal((int)ProTip.Belts, PlayerPrefs.GetInt("LastProTipIndex"));

		panel.Hide();
		// Two frames are run after Hide before visibility and the pause are checked.
		EngineLoop.Run(2);
		Assert.False(panel.IsVisible());
		Assert.False(TimeManager.isPaused);
	}

	[Fact]
	public void NotificationsArrivingWhileOneIsShownWaitTheirTurn()
	{
		Preferences.SetBoolValue("PrefInterfaceKeyInformationalPopups", true);
		NewGame.Create(MenuFunction.CreateDefault);
		NotificationPanel panel = Menu.Instance.notificationPanel;
		// Closing the new game's own notice first makes the research message the panel's first
		// message.
		panel.Hide();

		// Completing farming research at level 1 is expected to queue two messages: the research
		// message and then the farming tip behind it.
		GameManager.Instance.OnCompletedResearch(ItemType.KnowledgeFarming, 1);
		Assert.Equal(TextDisplay.ResearchCompletionMessage(RecipeType.ResearchFarming), panel.headerLabel.text);

		panel.OnAcceptPressed();
		Assert.Equal(TextDisplay.HeaderForProTip(ProTip.Farming), panel.headerLabel.text);
		Assert.True(panel.toggle.gameObject.activeSelf);

		// Unticking the popup's box turns informational popups off.
		panel.toggle.TriggerToggle();
		Assert.False(Preferences.GetBoolValue("PrefInterfaceKeyInformationalPopups"));
		panel.OnAcceptPressed();
		Assert.False(panel.IsVisible());
		// Informational popups are switched back on because unticking the box above turned them
		// off.
		Preferences.SetBoolValue("PrefInterfaceKeyInformationalPopups", true);
	}

	[Fact]
	public void IdleWorkersCarryABubbleThatFollowsThePreferenceAndGoesWithACommand()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Menu.Instance.notificationPanel.Hide();
		ItemAgent worker = AgentManager.Instance.agents.First();
		// Single throws unless exactly one bubble follows this worker's transform.
		EntityAlert bubble = Menu.Instance.entityAlertRoot.GetComponentsInChildren<EntityAlert>().Single(a => a.followTransform == worker.transform);

		Assert.Equal(EntityAlertType.AgentIsIdle, bubble.state);
		bubble.OnHover();
		Assert.Equal(TextDisplay.LabelForEntityAlert(EntityAlertType.AgentIsIdle), Menu.Instance.cursorDisplay.tooltipText.text);
		bubble.OnHoverOut();

		Preferences.SetBoolValue("PrefInterfaceKeyAlertBubbles", false);
		Assert.False(bubble.gameObject.activeSelf);
		Preferences.SetBoolValue("PrefInterfaceKeyAlertBubbles", true);
		Assert.True(bubble.gameObject.activeSelf);

		worker.AssignAndRunMove(Ground.WalkableNear(worker.transform.position));
		EngineLoop.Run(1);
		// Unity's overloaded == is true for a destroyed object, so the bubble is expected to be
		// destroyed, not only hidden.
		Assert.True(bubble == null);
	}

	[Fact]
	public void CurrencyAlertRisesFadesAndReturnsToItsPool()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Building home = BuildingManager.Instance.buildings.GetList(BuildingType.Base).First();

		home.ShowCurrencyGainAlert(ItemType.Gold, 5);
		// Single expects exactly one active alert in the pool.
		TemporaryAlert alert = Menu.Instance.temporaryAlertPool.Single(a => a.gameObject.activeSelf);
		Assert.Equal("+5", alert.text.text);
		Assert.Equal(home.transform, alert.followTransform);

		// After 60 frames the alert is still fully opaque and has risen more than 2 units. By 140
		// frames it is inactive and detached from the building.
		EngineLoop.Run(60);
		Assert.Equal(1f, alert.alpha);
		Assert.True(alert.followOffset.y > 2f);
		EngineLoop.Run(80);
		Assert.False(alert.gameObject.activeSelf);
		Assert.Null(alert.followTransform);

		// With house alerts off, the next alert is drawn invisible.
		Preferences.SetBoolValue("PrefInterfaceKeyHouseAlerts", false);
		// finally switches house alerts back on even when the assertion fails.
		try
		{
			home.ShowCurrencyGainAlert(ItemType.Gold, 5);
			Assert.Equal(0f, Menu.Instance.temporaryAlertPool.Single(a => a.gameObject.activeSelf).alpha);
		}
		finally
		{
			Preferences.SetBoolValue("PrefInterfaceKeyHouseAlerts", true);
		}
	}
}
