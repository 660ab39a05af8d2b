/// <summary>
/// Target drag states: None at 0, then TargetingOrigin at 1 and TargetingOther at 2.
/// </summary>
public enum TargetDragDirection
{
	None,
	TargetingOrigin,
	TargetingOther
}
