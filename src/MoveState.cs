/// <summary>
/// States of a mover's progress; Idle is first, so it is zero and the default.
/// </summary>
public enum MoveState
{
	Idle,
	Moving,
	ReachedTarget,
	WaitingForOccupiedNodeToClear,
	TargetBlocked,
	AvoidingObstruction,
	Invalid,
	RecalculatingBehavior,
	PendingAssess,
	PendingFinalize,
	PendingPath,
	WaitingForBuilding
}
