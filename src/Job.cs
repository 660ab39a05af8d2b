/// <summary>
/// Worker jobs; None is set to zero, so an unset Job field reads as None.
/// </summary>
public enum Job
{
	None = 0,
	Farmer,
	Lumberjack,
	Miner
}
