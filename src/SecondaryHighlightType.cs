/// <summary>
/// Kinds of secondary highlight; None is zero, the default of any unset field.
/// </summary>
public enum SecondaryHighlightType
{
	None,
	LinkPreview,
	ExistingLinkIndicator,
	PotentialTargetIndicator
}
