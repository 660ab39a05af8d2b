/// <summary>
/// Water permeability: FullyPermeable is the zero default and Solid is 1.
/// </summary>
public enum WaterPermeability
{
	FullyPermeable,
	Solid
}
