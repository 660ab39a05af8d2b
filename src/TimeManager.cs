using UnityEngine;

/// <summary>
/// Game time stops while the game is paused, by the player or by a modal menu; menu time always
/// runs. Also counts game time toward the next autosave.
/// </summary>
public class TimeManager : MonoBehaviour
{
	/// <summary>
	/// Seconds between autosaves; 0 turns autosave off. Preferences set it from the autosave option.
	/// </summary>
	public static float autosaveIntervalSeconds = 600f;

	public static float timeSinceAutosave;

	/// <summary>
	/// Paused by the player's pause key; saved with the game.
	/// </summary>
	public static bool isManuallyPaused;

	/// <summary>
	/// Paused while an in-game menu that stops time is open (Menu.AssessMenuPauseState).
	/// </summary>
	public static bool isMenuPaused;

	public static bool isPaused => isManuallyPaused || isMenuPaused;

	/// <summary>
	/// The frame's time for the simulation: zero while paused.
	/// </summary>
	public static float deltaGameTime => isPaused ? 0f : Time.deltaTime;

	/// <summary>
	/// The frame's real time, for menus and animations that run while paused.
	/// </summary>
	public static float deltaMenuTime => Time.unscaledDeltaTime;

	private void Update()
	{
		if (GameManager.Instance == null || GameManager.Instance.gameState != GameState.InGame)
			return;
		timeSinceAutosave += deltaGameTime;
		if (autosaveIntervalSeconds > 0f && timeSinceAutosave >= autosaveIntervalSeconds && !FileManager.isSaving)
		{
			// A successful save resets the timer; a failed one waits for the next interval.
			timeSinceAutosave = 0f;
			FileManager.AutoSave();
		}
	}

	/// <summary>
	/// Moves value by rate per second of real time, kept within 0 and 1.
	/// </summary>
	public static void UpdateWithRealTimeRateClamp01(float rate, ref float value)
	{
		value = Mathf.Clamp01(value + rate * deltaMenuTime);
	}

	public static void TogglePause()
	{
		isManuallyPaused = !isManuallyPaused;
		Menu.DisplayPause(isPaused);
	}

	/// <summary>
	/// Lifts the menu pause once the menu that held it has closed.
	/// </summary>
	public static void ResumeFromMenu()
	{
		isMenuPaused = false;
		Menu.DisplayPause(isPaused);
	}
}
