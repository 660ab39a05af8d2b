using UnityEngine;

/// <summary>
/// One-way belt tile. It always holds the single straight piece 0; its travel direction is its
/// facing, which is its only outlet (its back is its only inlet). Items on it move at the belt's
/// own speed, whatever the slope.
/// </summary>
public class ConveyorBelt : MultiPath
{
	/// <summary>
	/// Speed of the items on this belt: the type's base speed raised by the belt speed research.
	/// </summary>
	public float moveSpeed;

	/// <summary>
	/// Set when the render points against the travel direction (a belt running up a ramp).
	/// </summary>
	private bool isRenderReversed;

	protected override void LoadDef(StructureType typeToAssign) {
		base.LoadDef(typeToAssign);
		ConfigureBeltFromType();
	}

	/// <summary>
	/// Sets the speed and the scrolling material for the current type; run again when the belt
	/// speed research changes.
	/// </summary>
	public void ConfigureBeltFromType() {
		float baseSpeed;
		switch (type) {
			case StructureType.ConveyorBeltCloth:
				baseSpeed = AutoMover.ClothBeltSpeed;
				break;
			case StructureType.ConveyorBeltMagic:
				baseSpeed = AutoMover.MagicBeltSpeed;
				break;
			default:
				baseSpeed = AutoMover.MetalBeltSpeed;
				break;
		}
		moveSpeed = baseSpeed * (1 + Research.LevelOfKnowledge(ItemType.KnowledgeBeltSpeed) * Data.BeltMoveSpeedBonus);
		foreach (GameObject pathRender in pathRenders) {
			if (null != pathRender) {
				AssignBeltMaterials(pathRender, isRenderReversed);
			}
		}
	}

	#region conveyorInformation
	public override bool HasPathFacing(MoveDir moveDir) {
		return moveDir == facingMoveDir || moveDir == GridData.InverseMove(facingMoveDir);
	}

	public override bool HasPathOutletFacing(MoveDir dir) {
		return dir == facingMoveDir;
	}

	public override bool HasPathInletFacing(MoveDir moveDir) {
		return moveDir == GridData.InverseMove(facingMoveDir);
	}

	/// <summary>
	/// Whatever the direction an item came in by, it leaves by the facing.
	/// </summary>
	public override bool IsLocalPathOutletForMoveDir(MoveDir moveDir, MoveDir outletDir) {
		return outletDir == facingMoveDir;
	}

	public override void CalcAllowedMoveDirections() {
		foreach (MoveDir testDir in GridData.cardinalMoveDirections) {
			localPathOutlets[(int)testDir] = 1 << (int)facingMoveDir;
			localPathInlets[(int)testDir] = HasPathInletFacing(testDir);
		}
	}

	public override MoveDir DefaultMoveDir(NavData originNode) {
		return facingMoveDir;
	}
	#endregion

	/// <summary>
	/// The stored piece is always 0, so the render is worked out from the facing instead: the
	/// straight piece along the facing axis, turned to the facing, or a ramp turned downhill. A
	/// render that does not point the travel way gets the inverted material, so the surface still
	/// scrolls the way items move.
	/// </summary>
	protected override GameObject AddPath(AutoPathType pathType, int pathDir, int pathFacingDir) {
		int axisPiece = (facingDir % 2 == 0) ? path0_StraightNS : path1_StraightEW;
		GroundFillData supportFillData = BlockManager.Instance.FoundationDataForPos(block.Position);
		PathEvaluation evaluation = GetPathEvaluation(type, block.Position, axisPiece, supportFillData);
		int renderDir = (evaluation.pathType == AutoPathType.Straight) ? facingDir : evaluation.placeDir;
		GameObject newPath = base.AddPath(evaluation.pathType, pathDir, renderDir);
		isRenderReversed = renderDir != facingDir;
		if (null != newPath) {
			AssignBeltMaterials(newPath, isRenderReversed);
		}
		return newPath;
	}

	private void AssignBeltMaterials(GameObject pathRender, bool inverted) {
		foreach (BeltSurface surface in pathRender.GetComponentsInChildren<BeltSurface>()) {
			MaterialManager.AssignToBelt(type, surface.r, inverted);
		}
	}

	/// <summary>
	/// A turned belt changes its neighbours' connections and its render, so the metadata around it
	/// is recalculated.
	/// </summary>
	public override void Rotate(bool reverse) {
		base.Rotate(reverse);
		BlockManager.Instance.UpdateMetadataNear(block);
	}
}
