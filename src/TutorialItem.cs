/// <summary>
/// Holds one tutorial step's state, its title and its instruction text.
/// </summary>
public class TutorialItem
{
	public TutorialState state;

	public string title;

	public string instructions;
}
