/// <summary>
/// Music player states; None is zero, the default of any unset field.
/// </summary>
public enum MusicPlayerState
{
	None,
	Initialized,
	Playing,
	CountingDown,
	Paused,
	FadingOut
}
