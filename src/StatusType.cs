/// <summary>
/// Status kinds: None at 0, then Stamina, Hunger, Thirst and Health at 1 to 4.
/// </summary>
public enum StatusType
{
	None,
	Stamina,
	Hunger,
	Thirst,
	Health
}
