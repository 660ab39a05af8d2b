/*
 * Shows tutorial and tip notifications one at a time in a single popup, with a waiting queue
 * behind it. PlayOrQueueNotification displays a notification at once when none is current and
 * otherwise appends it. OnAcceptPressed advances to the next queued one, or hides the panel and
 * asks the tutorial manager to reassess. DisplayCurrentNotification picks a button layout from the
 * notification's presentation mode and a body layout from its content: a list of
 * sub-notifications, an image with a caption, or plain text. Next and previous step through the
 * tutorial manager's tip list, and hiding clears both the current notification and the queue.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// List row for a sub-notification, adding an icon whose hover shows a tooltip for the linked
/// object.
/// </summary>
public class NotificationItem : ListButton
{
	public DynamicItemIcon dynamicIcon;
}

public class NotificationPanel : MenuListPanel
{
	public Text headerLabel;
	public GameObject basicTextArea;
	public Text basicText;

	public GameObject imageArea;
	public Image tutorialImage;
	public Text imageCaption;
	
	public RectTransform panelRectTransform;

	public Button acceptButton;
	public Button nextButton;
	public Button prevButton;
	public Button closeButton;
	public Button backToGuideButton;
	public Button showTipsButton;

	public ToggleClickDetector toggle;
	public Text toggleText;

	/// <summary>
	/// Created on the first queue request; holds the notifications waiting behind
	/// currentNotification.
	/// </summary>
	private List<Notification> notificationQueue;
	/// <summary>
	/// Non-null while a notification is on screen; when it is null, a new notification plays
	/// immediately.
	/// </summary>
	private Notification currentNotification;

	protected void Awake()
	{
		// Records the panel's starting local position in the shared localWakePosition field.
		localWakePosition = this.transform.localPosition;
		this.blocksWorldCursor = true;
	}

	public override void Show()
	{
		base.Show();
		if (currentNotification == null) {
			// Showing with nothing to display closes the panel again straight away.
			this.Hide();
			return;
		}

		DisplayCurrentNotification();

		// Connects the toggle so its changes are saved to the preference that matches the current
		// mode.
		this.toggle.toggleChangeDelegate += OnToggleChanged;
	}

	/// <summary>
	/// Default layout, used for unknown presentation modes and on hide, with only the accept button
	/// visible.
	/// </summary>
	public void ResetConfiguration()
	{
		backToGuideButton.gameObject.SetActive( false );
		acceptButton.gameObject.SetActive( true );
		closeButton.gameObject.SetActive( false );
		prevButton.gameObject.SetActive( false );
		nextButton.gameObject.SetActive( false );
		toggle.gameObject.SetActive( false );
		showTipsButton.gameObject.SetActive( false );
	}

	public void ConfigureForSinglePopup()
	{
		backToGuideButton.gameObject.SetActive( false );
		acceptButton.gameObject.SetActive( true );
		closeButton.gameObject.SetActive( false );
		prevButton.gameObject.SetActive( false );
		nextButton.gameObject.SetActive( false );
		toggle.gameObject.SetActive( true );
		showTipsButton.gameObject.SetActive( false );
		toggleText.text = TextDisplay.GetLabel("PrefInterfaceKeyInformationalPopups");

		// The toggle starts from the stored preference so the checkbox mirrors the current
		// setting.
		toggle.SetToggleState( Preferences.GetBoolValue("PrefInterfaceKeyInformationalPopups"));
	}

	public void ConfigureForFirstLaunchTip()
	{
		backToGuideButton.gameObject.SetActive( false );
		acceptButton.gameObject.SetActive( false );
		closeButton.gameObject.SetActive( true );
		prevButton.gameObject.SetActive( false );
		nextButton.gameObject.SetActive( false );
		toggle.gameObject.SetActive( true );
		showTipsButton.gameObject.SetActive( true );
		toggleText.text = TextDisplay.GetLabel("PrefInterfaceKeyLaunchTips");
		toggle.SetToggleState( Preferences.GetBoolValue("PrefInterfaceKeyLaunchTips") );
	}

	public void ConfigureForAdditionalLaunchTips()
	{
		backToGuideButton.gameObject.SetActive( false );
		acceptButton.gameObject.SetActive( false );
		closeButton.gameObject.SetActive( true );
		prevButton.gameObject.SetActive( true );
		nextButton.gameObject.SetActive( true );
		toggle.gameObject.SetActive( true );
		showTipsButton.gameObject.SetActive( false );
		toggleText.text = TextDisplay.GetLabel("PrefInterfaceKeyLaunchTips");
		toggle.SetToggleState( Preferences.GetBoolValue("PrefInterfaceKeyLaunchTips") );
	}

	/// <summary>
	/// The show-tips button is left in whatever state it already had.
	/// </summary>
	public void ConfigureForBrowsingTips()
	{
		backToGuideButton.gameObject.SetActive( true );
		acceptButton.gameObject.SetActive( false );
		closeButton.gameObject.SetActive( true );
		prevButton.gameObject.SetActive( true );
		nextButton.gameObject.SetActive( true );
		toggle.gameObject.SetActive( false );
	}

	void DisplayCurrentNotification()
	{
		this.ClearListItems();

		if (currentNotification != null) {
			headerLabel.text = currentNotification.text;
            if (currentNotification.presentationMode == NotificationPresentationMode.AdditionalLaunchPopup) {
                this.ConfigureForAdditionalLaunchTips();
                // Launch tips store the shown tip's enum value as an int under a player preference
                // key.
                PlayerPrefs.SetInt("LastProTipIndex", (int)currentNotification.linkedProTip);
            } else if (currentNotification.presentationMode == NotificationPresentationMode.SinglePopup) {
                this.ConfigureForSinglePopup();
            } else if (currentNotification.presentationMode == NotificationPresentationMode.FirstLaunchPopup) {
                this.ConfigureForFirstLaunchTip();    
                PlayerPrefs.SetInt("LastProTipIndex", (int)currentNotification.linkedProTip);
            } else if (currentNotification.presentationMode == NotificationPresentationMode.TipBrowser) {
                this.ConfigureForBrowsingTips();
            } else {
                this.ResetConfiguration();
            }


			// Sub-notifications take priority over a sprite; both tall layouts use a height of
			// 450, and text-only uses 250.
			if (currentNotification.subNotifications != null) {
				panelRectTransform.sizeDelta = new Vector2(panelRectTransform.sizeDelta.x, 450);
				imageArea.SetActive(false);
				basicTextArea.SetActive(false);
				listScrollRect.gameObject.SetActive(true);

				// Each sub-notification becomes a list row whose icon carries the linked object
				// for the hover tooltip.
				foreach (var s in currentNotification.subNotifications) {
					var li = (NotificationItem)this.GetListItem();
					li.buttonText.text = s.text;
					li.iconImage.sprite = s.sprite;
					li.dynamicIcon.loadedObject = s.linkedObject;
					li.dynamicIcon.defaultHoverText = null;
					li.dynamicIcon.onHoverDelegate += OnHoveredUnlockIcon;
					li.dynamicIcon.onHoverOutDelegate += OnHoveredOutUnlockIcon;
				}
			} else {
				if (currentNotification.sprite != null) {
					panelRectTransform.sizeDelta = new Vector2(panelRectTransform.sizeDelta.x, 450);
					basicTextArea.SetActive(false);
					imageArea.SetActive(true);
					listScrollRect.gameObject.SetActive(false);

					tutorialImage.sprite = currentNotification.sprite;
					imageCaption.text = currentNotification.tutorialText;
				} else {
					panelRectTransform.sizeDelta = new Vector2(panelRectTransform.sizeDelta.x, 250);
					basicTextArea.SetActive(true);
					imageArea.SetActive(false);
					listScrollRect.gameObject.SetActive(false);

					basicText.text = currentNotification.tutorialText;
				}
			}
		}
	}

	public void OnHoveredUnlockIcon(InteractiveMenuElement element)
	{
		var icon = (DynamicItemIcon)element;
		icon.highlightAnimator.isHighlighted = true;
		// Dispatch compares the exact runtime type, so subclasses of these types fall through to
		// ShowObject.
		if (icon.loadedObject.GetType() == typeof(ItemType)) {
			Menu.Instance.itemTooltipPanel.ShowItem(((ItemType)icon.loadedObject));
		} else if (icon.loadedObject.GetType() == typeof(BuildingType)) {
			var b = (BuildingType)icon.loadedObject;
			Menu.Instance.itemTooltipPanel.ShowBuilding(b);
		} else if (icon.loadedObject.GetType() == typeof(RecipeType)) {
			Recipe R = Crafting.GetRecipe((RecipeType)icon.loadedObject);
			// A recipe shows its first cached output item; a missing recipe or an empty output
			// shows no tooltip.
			if(R != null && R.cachedOutput.Count > 0) {
				Menu.Instance.itemTooltipPanel.ShowItem(R.cachedOutput[0].itemType);
			}
		}
        else {
            Menu.Instance.itemTooltipPanel.ShowObject(icon.loadedObject);
        }
	}

	public void OnHoveredOutUnlockIcon(InteractiveMenuElement element)
	{
		Menu.Instance.itemTooltipPanel.Hide();
	}

	public override void Hide()
	{
		this.ResetConfiguration();
		currentNotification = null;
		// Hiding discards everything still queued, not only the current notification.
		notificationQueue?.Clear();
		base.Hide();
	}

	public void OnAcceptPressed()
	{
		// Queued notifications play in arrival order, taken from the front of the list.
		if (notificationQueue.Count > 0) {
			this.currentNotification = notificationQueue[0];
			notificationQueue.RemoveAt(0);
			PlayNotification(currentNotification);
		} else {
			Hide();
			// After the last notification the tutorial manager reassesses its state.
			TutorialManager.Instance.AssessState();
		}
	}

	public void OnNextPressed()
	{
		// goes to the next tip or if the current notification is not a protip does nothing
		if(currentNotification != null && currentNotification.linkedProTip != ProTip.None) {
			int i = TutorialManager.Instance.proTipsList.IndexOf(currentNotification.linkedProTip);
			if (i < 0) { i = 0; }
			// Example with five tips: index 4 becomes 5 and wraps to 0; a tip missing from the
			// list (index -1) is treated as 0 and advances to 1.
			i++;
			if (i >= TutorialManager.Instance.proTipsList.Count) { i = 0; }
			var nextNotification = new Notification(TutorialManager.Instance.proTipsList[i]);
			// The stepped tip keeps the current presentation mode so the button layout stays the
			// same.
			nextNotification.presentationMode = currentNotification.presentationMode;
			PlayNotification(nextNotification);
		}
	}

	public void OnPrevPressed()
	{
		// goes to the previous tip or if the current notification is not a protip does nothing
		if(currentNotification != null && currentNotification.linkedProTip != ProTip.None) {
			int i = TutorialManager.Instance.proTipsList.IndexOf(currentNotification.linkedProTip);
			i--;
			// Example with five tips: index 0 becomes -1 and wraps to 4; a missing tip (-1)
			// becomes -2 and also lands on the last tip.
			if (i < 0) { i = TutorialManager.Instance.proTipsList.Count - 1; }
			var nextNotification = new Notification(TutorialManager.Instance.proTipsList[i]);
			nextNotification.presentationMode = currentNotification.presentationMode;
			PlayNotification(nextNotification);
		}
	}

	public void OnBackToGuidePressed()
	{
		this.Hide();
		Menu.Instance.guideMenu.Show();
		// Leaving returns to the guide menu, scrolled to its pro tips category.
		Menu.Instance.guideMenu.SnapToCategory(GuideCategory.ProTips);
	}

	public void CheckNotificationQueue()
	{
		if (notificationQueue.Count > 0) {
			// Plays the front notification without removing it from the queue.
			this.currentNotification = notificationQueue[0];
			PlayNotification(currentNotification);
		}
	}

	public void PlayOrQueueNotification( ProTip tip, NotificationPresentationMode presentationMode )
	{
		var N = new Notification(tip);
		N.presentationMode = presentationMode;
		// Routes through the shared panel on Menu.Instance rather than through this instance.
		Menu.Instance.notificationPanel.PlayOrQueueNotification(N);
	}

	public void PlayOrQueueNotification( Notification n )
	{
		if(notificationQueue == null) {
			notificationQueue = new List<Notification>();
		}

		if(currentNotification == null) {
			PlayNotification(n);
		} else {
			notificationQueue.Add(n);
		}
	}

	void PlayNotification( Notification n )
	{
		currentNotification = n;
		if (IsVisible()) {
			DisplayCurrentNotification();
		} else {
			// When the panel is hidden, Show performs the display itself; when it is visible, the
			// content is rebuilt in place.
			Show();
		}
	}

	public void OnShowTipsPressed()
	{
		// Starts the additional-tips sequence at the tip the tutorial manager gives after the
		// current one.
		Notification N = new Notification( TutorialManager.NextProTip(currentNotification.linkedProTip) );
		N.presentationMode = NotificationPresentationMode.AdditionalLaunchPopup;
		PlayNotification(N);
	}

	/// <summary>
	/// Launch modes write the launch-tips preference, single popups write the informational-popups
	/// preference, and other modes write nothing.
	/// </summary>
	public void OnToggleChanged(bool nextValue)
	{
		// for the auto popping toggle: toggle the value in preferences
		if (currentNotification.presentationMode == NotificationPresentationMode.FirstLaunchPopup ||
			currentNotification.presentationMode == NotificationPresentationMode.AdditionalLaunchPopup)
			Preferences.SetBoolValue("PrefInterfaceKeyLaunchTips", nextValue);
		// for the specific tip toggle: toggle the value in preferences
		if (currentNotification.presentationMode == NotificationPresentationMode.SinglePopup)
			Preferences.SetBoolValue("PrefInterfaceKeyInformationalPopups", nextValue);
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalExclusivePermanent;
	}
}
