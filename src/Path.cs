/// <summary>
/// Path error kinds and path slope kinds; None is zero in both enums.
/// </summary>
public enum PathErrorType
{
	None,
	NullStartNode,
	ZeroPathLength,
	SafetyCountExceeded
}
public enum PathSlopeType
{
	None,
	Flat,
	Ramp,
	Steep
}
