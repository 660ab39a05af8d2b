/// <summary>
/// The game's version, written into saved files (BackwardsCompatibility compares against it), and
/// the notes the home panel shows for it.
/// </summary>
public static class ChangeNotes
{
	/// <summary>
	/// At or above every version that BackwardsCompatibility upgrades from (the newest is 0.15).
	/// </summary>
	public const float GameVersionFloat = 0.15f;

	public static string VersionString
	{
		get { return GameVersionFloat.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture); }
	}

	public static string VersionNotes()
	{
		return TextDisplay.FormattedKeyValue("CurrentVersion", VersionString);
	}
}
