using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One message of the notification panel: a header text, an optional image with its caption
/// (tutorialText), the object it is about, and an optional list of sub-notifications shown
/// instead of the image.
/// </summary>
public class Notification
{
	public string text;

	public string tutorialText;

	public Sprite sprite;

	/// <summary>
	/// The item, building, recipe or structure type the notification is about, for its tooltip.
	/// </summary>
	public object linkedObject;

	/// <summary>
	/// The tip shown, None when the notification is not a tip.
	/// </summary>
	public ProTip linkedProTip;

	public NotificationPresentationMode presentationMode;

	public List<Notification> subNotifications;

	public Notification(string text)
	{
		this.text = text;
	}

	public Notification(string text, Sprite sprite)
	{
		this.text = text;
		this.sprite = sprite;
	}

	public Notification(string text, Sprite sprite, object linkedObject)
	{
		this.text = text;
		this.sprite = sprite;
		this.linkedObject = linkedObject;
	}

	/// <summary>
	/// A tip: its header as the text and its message as the tutorial text.
	/// </summary>
	public Notification(ProTip tip)
	{
		this.linkedProTip = tip;
		this.text = TextDisplay.HeaderForProTip(tip);
		this.tutorialText = TextDisplay.TextForProTip(tip);
	}
}
