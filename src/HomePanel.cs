/*
 * Home menu panel that shows the current version and its change notes, marks a build newer than
 * the last one launched, and slides the notes area in or out. Awake fills the texts once. Show
 * compares the current version with the one stored in PlayerPrefs and then records the current
 * one. Update tweens the notes anchor toward targetVersionNotesState. The button handlers open
 * external pages, toggle the misc options region or switch to the credits panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomePanel : MenuPanel
{
	public RectTransform versionNotesAnchor;
	public Text versionNotesLabel, versionNewLabel, versionNotesContent;
	public Text welcomeText;

	public bool targetVersionNotesState = false;  // false = hidden, true = showing
	public float versionNotesAnimationProgress = 0f;  // from 0 (hidden) to 1 (shown)
	public GameObject miscOptionRegion, offlineModeRegion;

	public void Awake ()
		{
		versionNotesLabel.text = string.Format ("{0} {1}", TextDisplay.Text ("CurrentVersion"), ChangeNotes.VersionString);
		versionNewLabel.text = TextDisplay.Text ("MessageNew");
		versionNewLabel.enabled = false;
		versionNotesContent.text = ChangeNotes.VersionNotes ();
		// When an earlier launch was recorded, its version is put above the notes, separated by a
		// blank line.
		if (PlayerPrefs.HasKey ("LastLaunchedVersion"))
			versionNotesContent.text = TextDisplay.FormattedKeyValue ("LastVersionLaunched", PlayerPrefs.GetFloat ("LastLaunchedVersion").ToString ()) + "\n\n" + versionNotesContent.text;
		welcomeText.text = string.Empty;
		}

	public override void Hide ()
		{
		base.Hide ();
		}

	public override void Show ()
		{
		base.Show ();
		
		// The comparison must run before SetFloat below overwrites the stored value. On the very
		// first launch there is no key, so nothing is marked as new.
		if (PlayerPrefs.HasKey ("LastLaunchedVersion"))
			if (ChangeNotes.GameVersionFloat > PlayerPrefs.GetFloat ("LastLaunchedVersion"))
				versionNewLabel.enabled = true;
		PlayerPrefs.SetFloat ("LastLaunchedVersion", ChangeNotes.GameVersionFloat);

		offlineModeRegion.SetActive (Platform.isOfflineMode);
		}

	/// <summary>
	/// At rate 4 a full open or close takes a quarter unit of real time. SmoothStep eases the
	/// progress, so a progress of 0.5 puts the anchor at 125 of its 250 offset.
	/// </summary>
	public void Update ()
		{
		// tween the version info text open and shut
		if (targetVersionNotesState && versionNotesAnimationProgress < 1)
			TimeManager.UpdateWithRealTimeRateClamp01 (4f, ref versionNotesAnimationProgress); // tween in
		else if (!targetVersionNotesState && versionNotesAnimationProgress > 0)
			TimeManager.UpdateWithRealTimeRateClamp01 (- 4f, ref versionNotesAnimationProgress); // tween out

		// Move towards target display
		versionNotesAnchor.anchoredPosition = new Vector2 (0, Mathf.SmoothStep (0, 1, versionNotesAnimationProgress) * 250f);
		}

	public void OnSteamButtonPressed ()
		{
		Application.OpenURL ("https://store.steampowered.com/app/860890");
		}

	public void OnDiscordButtonPressed ()
		{
		Application.OpenURL ("https://discord.gg/Gyv3NKJ");
		}

	public void OnVersionNotesPressed ()
		{
		versionNewLabel.enabled = false;
		Application.OpenURL ("https://store.steampowered.com/news/?appids=860890");
		}

	public void OnMiscButtonPressed ()
		{
		miscOptionRegion.SetActive (!miscOptionRegion.activeInHierarchy);
		}

	public void OnCreditsButtonPressed ()
		{
		Hide ();
		miscOptionRegion.SetActive (false);
		Menu.Instance.basicMenu.Hide ();
		Menu.Instance.creditsPanel.Show ();
		}
	}
