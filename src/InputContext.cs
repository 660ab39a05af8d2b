/// <summary>
/// Two input contexts; Default is 0, the value of an unset field.
/// </summary>
public enum InputContext
{
	Default,
	PlacingObject
}
