/// <summary>
/// Stages of loading and clearing a map; None is zero, the default of any unset field.
/// </summary>
public enum LoadState
{
	None,
	LoadingMap,
	PostProcessingMap,
	Loaded,
	Clearing
}
