using System.Collections.Generic;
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
		if (!isPaused && !GameManager.isLoading && !GameManager.isClearing)
		{
			StepSimulation();
		}
		timeSinceAutosave += deltaGameTime;
		if (autosaveIntervalSeconds > 0f && timeSinceAutosave >= autosaveIntervalSeconds && !FileManager.isSaving)
		{
			// A successful save resets the timer; a failed one waits for the next interval.
			timeSinceAutosave = 0f;
			FileManager.AutoSave();
		}
	}

	static readonly List<LogicStructure> logicStep = new List<LogicStructure>();
	static readonly List<AutoMover> movers = new List<AutoMover>();

	/// <summary>
	/// One step of game time for the parts that have no Update of their own: the logic network
	/// relays its values, and the movers (rail carts, items on belts and chutes, mana in pipes) move.
	/// Buildings and workers step in their own Update.
	/// </summary>
	static void StepSimulation()
	{
		// Copies, as a step may add or remove logic blocks and movers; kept to spare a list a frame.
		logicStep.Clear();
		logicStep.AddRange(BuildingManager.Instance.logicStructures);
		foreach (LogicStructure logic in logicStep)
		{
			logic.UpdateLogicSimulation();
		}
		AgentManager agents = AgentManager.Instance;
		movers.Clear();
		movers.AddRange(agents.railCarts);
		if (agents.physicalMoverPool != null)
			movers.AddRange(agents.physicalMoverPool);
		if (agents.manaPipeItemPool != null)
			movers.AddRange(agents.manaPipeItemPool);
		foreach (AutoMover mover in movers)
		{
			if (mover != null && mover.gameObject.activeInHierarchy)
				mover.UpdateAutoMoverSimulation();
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
