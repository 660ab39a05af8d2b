/// <summary>
/// Which parts of a saved game a load applies. A full load takes everything; the create-game
/// menu loads a starting map for its terrain only, and a scenario with its rules and start
/// conditions, each as the base of a new game.
/// </summary>
public class LoadFlags
{
	public static readonly LoadFlags Full = new LoadFlags(LoadMethod.Full);

	public static readonly LoadFlags StartingMapInitial = new LoadFlags(LoadMethod.StartingMapInitial);

	/// <summary>
	/// The shared (workshop) files the game is linked to.
	/// </summary>
	public bool associatedFiles;

	public bool ruleSet;

	/// <summary>
	/// Start conditions, completed research and the purchased terrain.
	/// </summary>
	public bool startingConditions;

	/// <summary>
	/// The file name the game is saved under again.
	/// </summary>
	public bool fileName;

	public bool hotbar;

	public LoadFlags(LoadMethod method)
	{
		bool isFull = method == LoadMethod.Full;
		associatedFiles = isFull;
		fileName = isFull;
		hotbar = isFull;
		ruleSet = isFull || method == LoadMethod.ScenarioInitial;
		startingConditions = isFull || method == LoadMethod.ScenarioInitial;
	}
}
