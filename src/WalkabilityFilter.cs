/// <summary>
/// Walkability filters by movement kind: None at 0, then Walking, Wheels, Rails and Boat.
/// </summary>
public enum WalkabilityFilter
{
	None,
	Walking,
	Wheels,
	Rails,
	Boat
}
