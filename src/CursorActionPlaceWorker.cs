/*
 * Places a worker or conveyor of one item type from the cursor. Each highlight change rebuilds the
 * pending-attachment fields. If the item can be a child mover and a train attach point is
 * highlighted, it records the parent train, the node behind it and the travel progress. Otherwise
 * it settles on a valid rail cart facing. Perform then creates the item with PerformCreateWorker,
 * links and positions it using those fields, and charges the build cost outside creative mode.
 * UpdatePreviewDisplay reads the same fields, so both depend on OnHighlightChanged having run for
 * the current target.
 */
using UnityEngine;

public class CursorActionPlaceWorker : CursorAction {

	public ItemType itemType;

	public CursorActionPlaceWorker( ItemType w){
		// Init runs before Assign; Assign then clears state through InternalClear before storing
		// the type.
		Init();
		Assign( w );
	}

	/// <summary>
	/// These five fields describe a pending attachment to a train and are reset on every highlight
	/// change.
	/// </summary>
	float targetNodeProgress;
	NavData targetPreviousNode;
	ItemConveyor potentialParentLink;
	bool useSpecifiedPosition;
	Vector3 specifiedPreviewPosition;

	void Assign (ItemType type){
		// InternalClear sets itemType to None, so the assignment has to come after it.
		InternalClear();
		itemType = type;
	}
	public override object Value () {
		return itemType;
	}
	public override string Label () {
		return TextDisplay.Text( "Build" );
	}
	protected override void InternalClear () {
		base.InternalClear();
		itemType = ItemType.None;
	}

	protected override void PerformCalcTotalBuildCost () {
		// The cached conveyor cost for this type becomes the total that Perform subtracts from
		// shared resources.
		totalBuildCost.AddList( Crafting.GetCachedItemConveyorCost( itemType ));
	}
	
	public override void OnHighlightChanged () {
		// if highlightedTarget has been set, check for latches
		
		// reset locals
		targetNodeProgress = 0;
		// Resetting first means a non-train highlight leaves no stale parent link for Perform to
		// use.
		targetPreviousNode = null;
		potentialParentLink = null;
		useSpecifiedPosition = false;

		if ( ItemConveyor.CanBeAttachedAsChildMover( itemType ) ){


			ItemConveyor p;

			// check if we're targeting a train
			if ( CustomCursor.Instance.TryGetHighlightedTrainAttachPoint( out p )){

				NavData potentialLinkToMe = null;

				// if the item isn't carrying items, we want one of its open hitches, if any
				if ( p.lastPathNode == null
				     || (p.lastPathNode == p.occupiedNode) ) {
					// item not carrying
					potentialLinkToMe = p.occupiedNode.ReverseNode( p.moveDir, itemType );
					// A null node leaves potentialParentLink unset, so Perform places a standalone
					// item.
					if ( null != potentialLinkToMe ){
						potentialParentLink = p;
						actionPos = potentialLinkToMe.position;
						CustomCursor.Instance.FlagPreviewStale();
					}

				} else {
					// item is carrying one
					potentialLinkToMe = p.lastPathNode;
					if (potentialLinkToMe != null
					    && potentialLinkToMe.isOccupied == false
					    && potentialLinkToMe.IsPotentiallyWalkable( itemType ))
					{
						// One step back from the carried node, against the train's move direction,
						// becomes the new item's previous node so it trails the train.
						NavData carriedNodeToMe = potentialLinkToMe.GetNeighbor( GridData.InverseMove( p.moveDir ) );
						if ( carriedNodeToMe != null && carriedNodeToMe.IsPotentiallyWalkable( itemType )){
							// set the action as usual as a target
							actionPos = potentialLinkToMe.position;
							// but dupe the targetprogress etc
							targetPreviousNode = carriedNodeToMe;
							// Copying the train's progress lets the new item sit at the same
							// fraction of its segment as the train.
							targetNodeProgress = p.progressToNextNodePosition;
							
							potentialParentLink = p;
							CustomCursor.Instance.FlagPreviewStale();
							
							useSpecifiedPosition = true;
							// Interpolates between the previous and link nodes; with progress 0.25
							// and x values 0 and 4, wx is 1.
							float wx = Mathf.Lerp( targetPreviousNode.worldVector.x, potentialLinkToMe.worldVector.x, targetNodeProgress );
							float wz = Mathf.Lerp( targetPreviousNode.worldVector.z, potentialLinkToMe.worldVector.z, targetNodeProgress );
							float h = NavManager.NavHeightForProgress( targetPreviousNode, potentialLinkToMe, targetNodeProgress, p.moveDir );
							specifiedPreviewPosition = new Vector3( wx, h, wz );
						}
					}
				}
				
				if ( potentialLinkToMe != null ){
					// compare the resulting ReverseNode's position to the train's occupiedNode
					int shouldBePlacementDir = potentialLinkToMe.DirTo( p.occupiedNode );
					if ( shouldBePlacementDir != (int)MoveDir.None ){
						CustomCursor.Instance.derivedPlacementDir = shouldBePlacementDir;
						CustomCursor.Instance.FlagPreviewStale();
					}
				}

			} else {
				// if nothing we're highlighting wants an agent of this type, set the derived placement dir reasonably
				int currDir = CustomCursor.Instance.derivedPlacementDir;
				// Replaces an unset direction with N as the starting point for the rotation
				// search.
				if ( currDir == (int)MoveDir.None ){
					currDir = (int)MoveDir.N;
				}
				MoveDir currMoveDir = (MoveDir)currDir;
				
				NavData highlightedNode = CustomCursor.Instance.highlightedTarget.TargetNode();
				if ( highlightedNode != null ){
					// we should see if the currently set cursor direction is valid, from four possible rotations of the default
					for (int i = 0; i < 4; i++) {
						MoveDir testDir = GridData.RotateMoveDir( currMoveDir, i);
						if ( highlightedNode.IsValidRailCartDirection( testDir )){
							CustomCursor.Instance.derivedPlacementDir = (int)testDir;
							CustomCursor.Instance.FlagPreviewStale();
							return;
						}
					}
				}
			}
		}
	}

	public override void RotateCursor (bool reverse) {
		// Only rail carts and steam engines get rotation limited to valid rail directions.
		if ( itemType == ItemType.RailCart || itemType == ItemType.SteamTrainEngine ){
			int modifier = reverse ? -1 : 1;
			MoveDir next = GridData.RotateMoveDir( (MoveDir)CustomCursor.Instance.derivedPlacementDir, modifier );
			NavData highlightedNode = CustomCursor.Instance.highlightedTarget.TargetNode();
			if ( highlightedNode != null ){
				// try all the possible rotates for the target, start going the same direction as the trigger
				for ( int i = 0; i < 4; i++ ){
					// With reverse the steps are negative, so the search walks the same way as the
					// key press; if no rotation is valid, nothing changes and no sound plays.
					MoveDir rotateTry = GridData.RotateMoveDir( next, (i * modifier) );
					if ( highlightedNode.IsValidRailCartDirection( rotateTry )){
						CustomCursor.Instance.derivedPlacementDir = (int)rotateTry;
						SoundManager.PlayInterfaceSoundEffect( SoundEffectType.RotateCursor );
						CustomCursor.Instance.TriggerPreviewRefresh();
						return;
					}
				}
			}
		} else {
			// default to the usual behaviour
			base.RotateCursor( reverse );
		}
	}
	
	
	public override void OnActionHold () {
		// no repeat for workers
	}
	
	public override void Perform () {
		base.Perform();

		ItemConveyor newItem = PerformCreateWorker( itemType, actionPos );
		// Null comes back for types that are neither conveyors nor item agents; returning here
		// skips the sound and the cost.
		if (null == newItem){
			return;
		}

		GameManager.Instance.OnCraftedAgent( newItem.type );

		// apply copy properties
		if ( CustomCursor.Instance.userInput.isControlButtonDown
		     || forcePaste ){
			CustomCursor.Instance.copyPropertiesTool.PasteTo( newItem );
		}

		if (null != potentialParentLink){
			// After linking, the progress and path nodes are overwritten to match the train, then
			// the transform is refreshed. In the open-hitch case, targetPreviousNode is null and
			// the progress is zero.
			ItemConveyor.SetLinkState( potentialParentLink, newItem );
			newItem.progressToNextNodePosition = targetNodeProgress;
			newItem.lastPathNode = targetPreviousNode;
			newItem.nextPathNode = newItem.occupiedNode;
			newItem.MoveToCurrentPositionAndRotation();
		}
		
		SoundManager.PlaySoundEffect( SoundManager.EffectForSpawn(itemType) );
		
		if ( GameManager.Instance.creativeMode == false ){
			GameManager.Instance.SubtractFromShared( totalBuildCost );
		}
		
		CustomCursor.Instance.TestBuildCursorCancel();
	}

	public static ItemConveyor PerformCreateWorker ( ItemType t, GridPos p ) {
		if (Item.IsConveyor(t)) {
			ItemConveyor newWorker = AgentManager.Instance.CreateConveyor( t, p );
			// The facing comes from the cursor's derived direction, and the rotation is recomputed
			// from it at once.
			newWorker.moveDir = (MoveDir)CustomCursor.Instance.derivedPlacementDir;
			newWorker.gameObject.transform.rotation = newWorker.RotationForCurrentProgress();
			return newWorker;
		} else if (Item.IsItemAgent(t)) {
			ItemAgent newWorker = AgentManager.Instance.CreateAgent( t, p );
			newWorker.moveDir = (MoveDir)CustomCursor.Instance.derivedPlacementDir;
			newWorker.gameObject.transform.rotation = newWorker.RotationForCurrentProgress();
			// New item agents start flagged as having no command.
			newWorker.SetEntityAlertState(EntityAlertType.AgentHasNoCommand);
			return newWorker;
		} else {
			Debug.LogError("No logic for perform create worker " + t);
		}
		return null;
	}
	
	public override InvalidReason TileActionResult( GridPos testPos ) {
	return BlockValidator.CalcValidityWorker( testPos, itemType );
	}
	
	public override void LoadPreview () {
		CustomCursor.Instance.cursorPreview.LoadPrimaryWorkerPreview( itemType );
	}
	
	public override void UpdatePreviewDisplay () {
		float heightOffset = 0f;
		// Boats get negative offsets that lower the preview.
		if ( itemType == ItemType.CargoBoat ){
			heightOffset = -0.25f;
		} else if ( itemType == ItemType.FishingBoat ){
			heightOffset = -0.05f;
		}

		CustomCursor.Instance.cursorPreview.PositionWorkerPreview( actionPos, heightOffset );

		if ( useSpecifiedPosition ){
			// For a moving train, the build preview is moved to the interpolated spot instead of
			// the node centre.
			CustomCursor.Instance.cursorPreview.PositionBuildPreview( specifiedPreviewPosition );
		}
	}
	
	public override bool AllowLayerRaycasts ( int testLayer ) {
		switch ( testLayer ) {
		// These two layers are allowed in raycasts; all other layers fall back to the base rule.
		case CameraControl.Layer_PerchableOrbs:
		case CameraControl.Layer_CraftingInteractables:
			return true;
		}
		return base.AllowLayerRaycasts( testLayer );
	}

	public override void DrawActionHighlights (TileHighlightManager hm) {
		hm.DrawTerrainTiles( TileHighlightManager.MAGENTA );
	}
	
	public override void CalcPotentialLinks (){
		// nothing to do here!
	}
	
	public override void CalcStaticAreasOfEffect ( TileHighlightManager hm ){
	}
}
