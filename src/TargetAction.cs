/// <summary>
/// Actions toward a target, with None as the zero default before four named actions.
/// </summary>
public enum TargetAction
{
	None,
	Supply,
	PickUpOutputs,
	PickUpStorage,
	DropOffHeldItems
}
