/// <summary>
/// Workshop visibility options; Public is the zero default, then Private and FriendsOnly.
/// </summary>
public enum WorkshopVisibility
{
	Public,
	Private,
	FriendsOnly
}
