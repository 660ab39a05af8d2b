using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The line of text that tells the player what is going on. A message stays until it is replaced
/// (null clears it); a timed message covers it for a few seconds and then gives it back.
/// </summary>
public class PlayerMessagePanel : MonoBehaviour
{
	public Text messageLabel;
	public float timedMessageDuration = 4f;

	string standingMessage;
	float timedMessageRemaining;

	public void ShowMessage(string message)
	{
		standingMessage = message;
		if (timedMessageRemaining <= 0f)
		{
			Display(message);
		}
	}

	public void ShowTimedMessage(string message)
	{
		timedMessageRemaining = timedMessageDuration;
		Display(message);
	}

	/// <summary>
	/// Replaces any message and draws it at once, before a long operation that holds up the
	/// frame.
	/// </summary>
	public void ShowImmediateMessage(string message)
	{
		standingMessage = message;
		timedMessageRemaining = 0f;
		Display(message);
		Canvas.ForceUpdateCanvases();
	}

	void Update()
	{
		if (timedMessageRemaining > 0f)
		{
			timedMessageRemaining -= TimeManager.deltaMenuTime;
			if (timedMessageRemaining <= 0f)
			{
				Display(standingMessage);
			}
		}
	}

	void Display(string message)
	{
		messageLabel.text = message ?? string.Empty;
	}
}
