/// <summary>
/// Walkability check outcomes: None is 0, Walkable is 1, and every later member, up to
/// ExceedsMaxRadius at 18, names a failure reason.
/// </summary>
public enum WalkabilityResultType
{
	None,
	Walkable,
	BuildingObstructed,
	UnwalkablePathType,
	OverheadBlocked,
	GateBlocked,
	NotCompatibleWithAgent,
	WaterBlocked,
	TooDifficultForAgent,
	BlockedByRail,
	BlockedByResource,
	BlockedBySteepCliff,
	ExceedsMaxBlockDistance,
	ExceedsMaxBlockRadius,
	ExceedsMaxSqrRadius,
	RequiresLand,
	RequiresOceanShoreOrSuface,
	ExceedsMaxHeightDiff,
	ExceedsMaxRadius
}
