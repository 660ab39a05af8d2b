using UnityEngine;

/// <summary>
/// Gravity path for rollable items. Workers drop items into a chute that ends in a dead end (a valid
/// dropoff); the chute then sends each item it holds out in its spawn direction, and items roll on
/// by slope.
/// </summary>
public class Chute : MultiPath
{
	/// <summary>
	/// The way items have left this chute: set by the first mover to leave it, and cleared when its
	/// neighbours change.
	/// </summary>
	[System.NonSerialized] public MoveDir derivedMoveDir = MoveDir.None;

	/// <summary>
	/// Validity as last reported to the chute retargeting queues.
	/// </summary>
	private bool wasValidDropoff;

	/// <summary>
	/// A dropoff is a dead end: one matching neighbour and no building beside it.
	/// </summary>
	public bool IsValidDropoff() {
		return cachedNavNode != null && cachedNavNode.IsDefaultAutoPathDropoff();
	}

	/// <summary>
	/// The learned direction first, then downhill on a ramp, then the first open end with a
	/// matching neighbour; None when there is no way out.
	/// </summary>
	public MoveDir SpawnMoveDirection() {
		if (derivedMoveDir != MoveDir.None && HasPathFacing(derivedMoveDir)) {
			return derivedMoveDir;
		}
		if (pathDownhillSlopeDir != MoveDir.None && HasPathFacing(pathDownhillSlopeDir)) {
			return pathDownhillSlopeDir;
		}
		if (cachedNavNode == null) {
			return MoveDir.None;
		}
		foreach (MoveDir dir in GridData.cardinalMoveDirections) {
			if (HasPathFacing(dir) && cachedNavNode.matchingPathNeighbors[(int)dir] != null) {
				return dir;
			}
		}
		return MoveDir.None;
	}

	/// <summary>
	/// Agents heading for a chute that stopped being a dropoff are sent to one that became one.
	/// </summary>
	public override void CalcNeighborMetadata() {
		base.CalcNeighborMetadata();
		derivedMoveDir = MoveDir.None;
		bool isValid = IsValidDropoff();
		if (isValid != wasValidDropoff) {
			if (isValid) {
				BlockManager.Instance.newlyValidChutes.Add(block.Position);
			} else {
				BlockManager.Instance.newlyInvalidChutes.Add(block.Position);
			}
			wasValidDropoff = isValid;
		}
	}

	/// <summary>
	/// A mover holding no direction in the chute waits for the chute: it is pushed out in the spawn
	/// direction.
	/// </summary>
	protected void Update() {
		if (TimeManager.isPaused || cachedNavNode == null) {
			return;
		}
		AutoMover mover = cachedNavNode.occupyingAgent as AutoMover;
		if (mover == null || mover.moveDir != MoveDir.None) {
			return;
		}
		MoveDir spawnDir = SpawnMoveDirection();
		if (spawnDir == MoveDir.None) {
			return;
		}
		mover.moveDir = spawnDir;
		mover.isBeingSpawned = true;
		mover.RunAutomatically();
	}
}
