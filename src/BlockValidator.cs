/*
 * Decides whether a worker, building, structure or path-planner item may be placed at grid
 * positions, and returns an InvalidReason where None means allowed. Two static collections shape
 * every answer: entities in the ignore set, which are usually the clipboard's own originals, do
 * not count as obstacles, and pending structures in the additional-placement map act as if already
 * built when support and anchors are checked. Foundation checks build a GroundFillData from four
 * corner heights. Those heights are held in one shared buffer, which each helper fills and passes
 * to BlockManager.FillDataForCorners before the next writer runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// BlockValidator focus is to compact the placement validity checks into one object.
public static class BlockValidator
{
	/// <summary>
	/// Maps grid positions to structures that are about to be placed but do not exist yet, so they
	/// can give support and anchors to each other. A later entry for the same position replaces the
	/// earlier one.
	/// </summary>
	static Dictionary<GridPos, AdditionalStructure> additionalPlacementData = new Dictionary<GridPos, AdditionalStructure>(new GridPosEqualityComparer());

	static BlockManager bm
	{
		get
		{
			return BlockManager.Instance;
		}
	}
	
	/// <summary>
	/// Empties the pending-structure map, or recreates it if it is null, so a new placement starts
	/// without stale entries.
	/// </summary>
	public static void InitAdditional()
	{
		if (additionalPlacementData == null)
			additionalPlacementData = new Dictionary<GridPos, AdditionalStructure>(new GridPosEqualityComparer());
		else
			additionalPlacementData.Clear();
	}

	/// <summary>
	/// This set starts null. InitIgnored or SetIgnoreClipboard must run before any method that
	/// calls Contains on it, such as CalcValidityWorker or HasAnyGameEntityExceptIgnored.
	/// </summary>
	static HashSet<WorldEntity> ignoredEntities;

	public static void InitIgnored()
	{
		if (ignoredEntities == null)
			ignoredEntities = new HashSet<WorldEntity>();
		else
			ignoredEntities.Clear();
	}

	/// <summary>
	/// Resets the ignore set and then adds each copied entity in the clipboard that is not null.
	/// Those originals then do not block the paste that is replacing them.
	/// </summary>
	public static void SetIgnoreClipboard(EntityClipboard clipboard)
	{
		InitIgnored();
		foreach (EntityClipboardItem item in clipboard.groupData)
		{
			if (null != item.copiedEntity)
				ignoredEntities.Add(item.copiedEntity);
		}
	}

	/// <summary>
	/// Terrain ownership is the only test shared by every placement kind. It is checked on the x
	/// and z columns only, so height does not matter.
	/// </summary>
	public static InvalidReason CalcValidityGlobal(GridPos testPos)
	{
		if (!TerrainManager.HasPurchased(testPos.x, testPos.z))
			return InvalidReason.TerrainNotPurchasedYet;
		return InvalidReason.None;
	}

	/// <summary>
	/// Clears the map, then records only default-structure items from the clipboard, each at the
	/// position it lands on for the given anchor. Items that are not StructureData are left out.
	/// </summary>
	public static void LoadPlacementData(EntityClipboard clipboard, GridPos anchor)
	{
	    InitAdditional();
	    foreach (EntityClipboardItem item in clipboard.groupData)
	    {
		    StructureData sd = item.copiedData as StructureData;
		    if (sd != null &&Structure.IsDefaultStructure(sd.structureType)) {
			    AdditionalStructure structure = new AdditionalStructure(sd.structureType, item.ActualPositionForOrigin(anchor), sd.facingDir);
			    additionalPlacementData[item.ActualPositionForOrigin(anchor)] = structure;
		    }
	    }
	}

	/// <summary>
	/// Adds entries to the map without clearing it first. Existing entries at the same positions
	/// are overwritten, and all other entries stay.
	/// </summary>
	public static void LoadPlacementData(List<AdditionalStructure> additionalStructures)
	{
	    foreach(AdditionalStructure additional in additionalStructures)
	    {
		    additionalPlacementData[additional.position] = additional;
	    }
	}

	/// <summary>
	/// Pipes and structures that ignore their foundation always pass. Otherwise the fill state must
	/// first pass CalcFoundationStateForStructure, and after that only the slope is compared with
	/// the path direction.
	/// </summary>
	public static bool IsFoundationValid(StructureType structureType, int pathDir, GroundFillData fillData)
	{
		if (Structure.IsPipe(structureType))
			return true;
		if (Structure.IgnoreCurrentFoundation(structureType))
			return true;
		if (CalcFoundationStateForStructure(structureType, fillData.fillState) != InvalidReason.None)
			return false;

		if (structureType == StructureType.FootPath || structureType == StructureType.Road)
			return true;

		// A pathDir of -1 means no path direction was specified, so any fill state that passed the
		// earlier checks is accepted.
		if (pathDir == -1)
			return true;
		// Path directions 2 to 5 are valid only on flat, supported ground. For example, pathDir 3
		// on a ramp fails unless fillState is EmptyButSupported.
		if (pathDir == 2 || pathDir == 3 || pathDir == 4 || pathDir == 5)
			return fillData.fillState == GroundFillState.EmptyButSupported;

		// A ramp running along axis 0/2 requires pathDir 0, and a ramp running along axis 1/3
		// requires pathDir 1. For example, rampDir 2 with pathDir 1 returns false, while rampDir 3
		// with pathDir 1 continues and returns true.
		if ((fillData.rampDir == 0 || fillData.rampDir == 2) && pathDir != 0)
			return false;
		if (fillData.rampDir == 1 || fillData.rampDir == 3) {
			if(pathDir != 1)
				return false;
		}

		return true;
	}

	/// <summary>
	/// Checks run in a fixed order and the first match wins. With no fill, or with Full fill for a
	/// type that has no base anchor, it reports NeedsSupportBlock. Cliff fills need a lateral
	/// anchor. Farm tiles need EmptyButSupported ground.
	/// </summary>
	public static InvalidReason CalcFoundationStateForStructure(StructureType type, GroundFillState fill)
	{
		if(fill == GroundFillState.None)
			return InvalidReason.NeedsSupportBlock;
		if(fill == GroundFillState.CliffBase && !Structure.HasLateralAnchor(type))
			return InvalidReason.SteepTerrain;
		if(fill == GroundFillState.CliffSide && !Structure.HasLateralAnchor(type))
			return InvalidReason.SteepTerrain;
		if(!Structure.HasBaseAnchor(type) && fill == GroundFillState.Full)
			return InvalidReason.NeedsSupportBlock;
		if(type == StructureType.FarmTile && fill != GroundFillState.EmptyButSupported)
			return InvalidReason.UnevenTerrain;
		// Roads, rails, conveyor belts, chutes and path gates reject uneven fills. A road on
		// PartialUneven therefore reports UnevenTerrain before the SteepRamp check below is
		// reached.
		if (type == StructureType.Road || Structure.IsRail(type) || Structure.IsConveyorBelt(type) || type == StructureType.Chute || type == StructureType.PathGate)
			if(fill == GroundFillState.PartialUneven || fill == GroundFillState.SteepUneven)
				return InvalidReason.UnevenTerrain;
		if (type == StructureType.Road && fill == GroundFillState.SteepRamp)
			return InvalidReason.SteepTerrain;
		
		return InvalidReason.None;
	}

	/// <summary>
	/// Tests run in this order: purchase, then whether a nav node exists, then an occupying agent,
	/// then walkability for the item type, then an item source in the block. A missing nav node
	/// counts as an invalid path.
	/// </summary>
	public static InvalidReason CalcValidityWorker(GridPos testPos, ItemType testType)
	{
		InvalidReason globalTest = CalcValidityGlobal(testPos);
		if(globalTest != InvalidReason.None)
			return globalTest;
		NavData navData = NavManager.Instance.GetData(testPos);
		if (null == navData)
			return InvalidReason.InvalidPath;
		// An agent in the ignore set does not count as occupying the node.
		if (navData.isOccupied && !ignoredEntities.Contains(navData.occupyingAgent))
			return InvalidReason.Occupied;
		if (!navData.IsPotentiallyWalkable(testType))
			return InvalidReason.InvalidPath;
		Block block = BlockManager.Instance.GetBlock(testPos);
		if (block != null && null != block.itemSource)
			return InvalidReason.Occupied;
		return InvalidReason.None;
	}

	/// <summary>
	/// Stops at the first failure. First each foundation tile is checked, then the support
	/// positions, then every position the building occupies, and last the terrain column under the
	/// anchor.
	/// </summary>
	public static InvalidReason CalcValidityBuilding(BuildingType movedBuildingType, GridPos position, int placeDir)
	{
		//test the fill states
		foreach(GridPos foundationPos in Building.FoundationPositions(movedBuildingType, position, placeDir))
		{
	        InvalidReason foundationStateResult = BuildingTileValidityResult(foundationPos, movedBuildingType);
	        if(foundationStateResult != InvalidReason.None)
		        return foundationStateResult;
		}

		//check if any support pieces are missing
		InvalidReason supportState = SupportStateForBuilding(movedBuildingType, position, placeDir);
		if(supportState != InvalidReason.None)
			return supportState;
		
		//check whether any pathing is occupied.
		HashSet<GridPos> allPositions = GameUtility.GetFreshGridPosSet();
		Building.GetOccupyingPositions(movedBuildingType, position, placeDir, allPositions);

		foreach(GridPos occupyTest in allPositions)
		{
			if(!IsUnoccupied(occupyTest))
				return InvalidReason.BuildingBlocked;
		}

		TerrainColumn column = BlockManager.Instance.GetTerrain(position);
		if (column == null)
			return InvalidReason.TerrainNotPurchasedYet;
		// If the terrain's highest point in this column is above the building's base height, the
		// terrain rises into the footprint, so the position is rejected as steep.
		if(column.globalMax > position.worldY)
			return InvalidReason.SteepTerrain;
        
		return InvalidReason.None;
	}

	//Buildings can treat their positions as a check for filled state, with
	//three code branches:
	// not purchased, occupied, uneven.
	public static InvalidReason BuildingTileValidityResult(GridPos testPos, BuildingType buildingType)
	{
		if(!TerrainManager.HasPurchased(testPos.x, testPos.z))
			return InvalidReason.TerrainNotPurchasedYet;
		if(!IsUnoccupied(testPos))
			return InvalidReason.BuildingBlocked;
		InvalidReason fillTest = BlockManager.BuildResultTerrainTest(buildingType, testPos);
		if(fillTest != InvalidReason.None)
			return fillTest;
		return InvalidReason.None;
	}
	
	/// <summary>
	/// Tests run in this order: purchase, then the planner's layer result, then a minimum height,
	/// then the foundation shape against the item's path direction, and last any nav-node conflict.
	/// </summary>
	public static InvalidReason PlannerBuildResult(PathPlannerItem testItem)
	{
		InvalidReason globalTest = CalcValidityGlobal(testItem.position);
		// CalcValidityGlobal can only fail with TerrainNotPurchasedYet, so returning that value
		// directly gives the same result.
		if(globalTest != InvalidReason.None)
			return InvalidReason.TerrainNotPurchasedYet;
		if(testItem.layerResult == StructureLayerResult.Block)
			return InvalidReason.BuildingBlocked;
		int baseY = BlockManager.Instance.GetTerrainGlobalMinY(testItem.position.x, testItem.position.z);

		// An item below the lowest terrain point of its column would sit underground.
		if (testItem.position.y < baseY)
			return InvalidReason.SteepTerrain;
		
		GroundFillData proposedData = ProposedFoundationDataForPos(testItem.position);
			
		if(!IsFoundationValid(testItem.type, testItem.pathDir, proposedData))
			return InvalidReason.SteepTerrain;

		InvalidReason pathResult = BuildOnOccupiedNodeResult(testItem.type, testItem.position);
		if(pathResult != InvalidReason.None)
			return pathResult;
		
		return InvalidReason.None;
	}
	
	/// <summary>
	/// A position without a nav node places no path restriction, so it returns None.
	/// </summary>
	public static InvalidReason BuildOnOccupiedNodeResult(StructureType structureType, GridPos assessPos)
	{
		NavData node = NavManager.Instance.GetData(assessPos);
		if(node != null)
		{
			return node.BuildStructureResult(structureType);
		}
		return InvalidReason.None;
	}
	
	/// <summary>
	/// Builds a fill only from a pending structure at this position. Each corner is that
	/// structure's nav edge height in world directions 4 to 7, plus the block's base height. A
	/// position with no pending structure returns an empty fill.
	/// </summary>
	public static GroundFillData ProposedFillDataForPos(GridPos position)
	{
		if(additionalPlacementData.TryGetValue(position, out AdditionalStructure structure))
		{
			float baseY = position.worldY;
			for(int j = 0; j < 4; j++)
			{
				GroundFillState fill = Structure.FillStateForStructure(structure.structureType);
				float heightTest = Structure.LocalNavEdgeHeightForWorldDir(j + 4, structure.structureType, structure.facingDir, fill);
				reusableCorners[j] = heightTest + baseY;
			}
			return BlockManager.FillDataForCorners(reusableCorners, baseY);
		}
		return GroundFillData.Empty();
	}
	
	/// <summary>
	/// Describes what already stands at the position. Corners come from the existing structure's
	/// nav edges, unless that structure is in the ignore set; otherwise they come from the terrain.
	/// Each corner is then raised to the terrain height wherever the terrain is higher.
	/// </summary>
	public static GroundFillData PreviousFillDataForPos(GridPos pos)
	{
		float baseY = pos.y * GridPos.blockHeight;
		GroundFillData terrainFillData = BlockManager.Instance.TerrainFillStateForPos(pos);
		if (terrainFillData.fillState == GroundFillState.None)
		{
			BlockManager.Instance.TerrainFillStateForPos(pos.Down);
		}
		// corners and, further down, higherCorners refer to the same shared buffer. The first fill
		// is computed from it before the buffer is overwritten with the maxima.
		float[] corners = reusableCorners;
		
		//base structure
		Structure testStructure = null;
		Block block = bm.GetBlock(pos);
		if(block != null)
			if(null != block.structure && !ignoredEntities.Contains(block.structure))
				testStructure = block.structure;
					
		for(int j = 0; j < 4; j++)
		{
			if(null == testStructure)
			{
				corners[j] = terrainFillData.GetGlobalCornerHeight(j);
			}
			else
			{
				corners[j] = testStructure.NavEdgeHeightForWorldDir(j + 4)+baseY;
			}
		}
			
		GroundFillData oldTerrainData = BlockManager.FillDataForCorners(corners, baseY);
			
		// This takes the maximum per corner. For example, a terrain corner at 2.0 and a structure
		// corner at 2.5 gives 2.5.
		float[] higherCorners = reusableCorners;
		for(int j = 0; j < 4; j++)
			higherCorners[j] = Mathf.Max(terrainFillData.GetGlobalCornerHeight(j), oldTerrainData.GetGlobalCornerHeight(j));

		return BlockManager.FillDataForCorners(higherCorners, baseY);
	}
	
	/// <summary>
	/// Merges the existing fill with any pending structure at this position by taking the higher
	/// value at each corner. If that leaves no fill at all, it looks one block down for something
	/// that can support this block.
	/// </summary>
	public static GroundFillData ProposedFoundationDataForPos(GridPos pos)
	{
		GroundFillData oldTerrainData = PreviousFillDataForPos(pos);
		GroundFillData potentialStructureData = ProposedFillDataForPos(pos);
		float baseY = pos.worldY;
		// Both helpers above fill the shared buffer and finish with it before it is overwritten
		// here, so the order of these calls matters.
		float[] higherCorners = reusableCorners;
		for(int j = 0; j < 4; j++)
			higherCorners[j] = Mathf.Max(oldTerrainData.GetGlobalCornerHeight(j), potentialStructureData.GetGlobalCornerHeight(j));
		
		GroundFillData foundationData =  BlockManager.FillDataForCorners(higherCorners, baseY);
		//Buildings and structures which meet the ground in the same space may
		//allow access to deeper blocks Anchoring structures must be on base,
		//or on a support block. In the case of some structures, they may be
		//anchored by a non-core terrain structure, which has a side in them or
		//in the area directly.
		if(foundationData.fillState == GroundFillState.None)
		{
			// A real block below that can support blocks above turns an empty space into a full
			// support fill at this block's height.
			Block block = bm.GetBlock(pos.Down);
			if(block != null && block.data.canSupportBlocksAbove)
			{
				return GroundFillData.FullSupportFill(pos.worldY);
			}
			AdditionalStructure structure;
			if (additionalPlacementData.TryGetValue(pos.Down, out structure) && Structure.FillStateForStructure(structure.structureType) == GroundFillState.Full && Structure.PathTypeForStructureTop(structure.structureType) != NavPathType.None) {
				//the only structures which auto-generate anchors are
				//structures which create pathways, which are the types of
				//structures we use as sub-structures in buildings. The only
				//structure which does this and isn't a full structural pole is
				//a ramp block, which still has one landing point facing the
				//standard direction and thus still manages to work.
				return GroundFillData.FullSupportFill(pos.worldY);
			}

			// Full terrain directly below also counts as support. It is checked last, after real
			// blocks and pending structures.
			if(bm.TerrainFillStateForPos(pos.Down).fillState == GroundFillState.Full)
				return GroundFillData.FullSupportFill(pos.worldY);
		}

		return foundationData;
	}
	
	/// <summary>
	/// A full terrain cell is treated as occupied. After that come the terrain-only rule, support,
	/// and finally path shape for path-directed structures and conveyor belts. The last parameter
	/// does not change the result.
	/// </summary>
	public static InvalidReason CalcValidityStructure(GridPos testPos, StructureType structureType, int placeDir, int pathDir, bool isPlacingSingleSpecified)
	{
		//Check completely empty space we may be unable to support.
		if(BlockManager.Instance.TerrainFillStateForPos(testPos).fillState == GroundFillState.Full)
			return InvalidReason.Occupied;
		// When this global option is on, structures whose definition requires a terrain base may
		// only sit on a nav node that is terrain. A missing node also fails.
		if (GameManager.onlyPlantOnTerrain)
		{
			ScriptableStructureDef stData = Data.GetStructureDefDefault(structureType);
			if (stData.requiresTerrainBase)
			{
				NavData data = NavManager.Instance.GetData(testPos);
				if(data == null || !data.IsTerrain())
					return InvalidReason.RequiresTerrain;
			}
		}

		InvalidReason supportState = SupportStateForStructure(structureType, testPos, placeDir);
		if(supportState != InvalidReason.None)
			return supportState;

		GroundFillData foundationData = ProposedFoundationDataForPos(testPos);
		
		if(Structure.UsesSpecifiedPathDirCursor(structureType))
		{
			if(!MultiPath.GetPathEvaluation(structureType, testPos, pathDir, foundationData).isValid)
				return InvalidReason.SteepTerrain;
		}
		else if (Structure.IsConveyorBelt(structureType))
		{
			// Conveyors are evaluated by axis only. For example, placeDir 3 becomes 1 and placeDir
			// 2 becomes 0, so facings opposite each other get the same path evaluation.
			int placingDir = placeDir % 2;
			if(!MultiPath.GetPathEvaluation(structureType, testPos, placingDir, foundationData).isValid)
				return InvalidReason.SteepTerrain;
		}

		return InvalidReason.None;
	}
				
	/// <summary>
	/// Every support position must end up fully filled, counting pending structures. The first one
	/// that is not full reports UnevenTerrain.
	/// </summary>
	public static InvalidReason SupportStateForBuilding(BuildingType buildingType, GridPos pos, int facingDir)
	{
		// A building that can float skips the support check at or below sea level.
		if(Building.CanFloatOnWater(buildingType) && pos.y <= BlockManager.seaLevelBlockY)
			return InvalidReason.None;
			
		foreach(GridPos supportPos in Building.SupportPositions(buildingType, pos, facingDir))
		{
			GroundFillData data = ProposedFoundationDataForPos(supportPos);
			if(data.fillState != GroundFillState.Full)
			{
				return InvalidReason.UnevenTerrain;
			}
		}
		return InvalidReason.None;
	}
	/// <summary>
	/// This is a single four-corner scratch array shared by all fill calculations. The methods are
	/// not reentrant for it, and each writer must finish using it before the next one starts.
	/// </summary>
	static readonly float[] reusableCorners = new float[4];
	
	/// <summary>
	/// A foundation failure can still be overcome by an anchor toward any face direction. Only when
	/// no neighbor anchors the structure does the original foundation reason come back.
	/// </summary>
	public static InvalidReason SupportStateForStructure(StructureType structure, GridPos pos, int facingDir)
	{
		if(Structure.IgnoreCurrentFoundation(structure))
			return InvalidReason.None;

		GroundFillData data = ProposedFoundationDataForPos(pos);

		InvalidReason div = CalcFoundationStateForStructure(structure, data.fillState);
		if(div == InvalidReason.None)
			return InvalidReason.None;

		// Stops at the first direction that has a valid anchor, whether that anchor is real or
		// pending.
		foreach(int dir in GridData.faceDirections)
		{
			if(HasValidOrProposedAnchorInDirection(structure, pos, facingDir, dir))
			{
				return InvalidReason.None;
			}
		}
		return div;
	}

	/// <summary>
	/// The structure being placed must have an anchor facing offsetDir. The neighbor in that
	/// direction, either a real structure or a pending one if no real structure is there, must have
	/// a matching external anchor facing back.
	/// </summary>
	public static bool HasValidOrProposedAnchorInDirection(StructureType type, GridPos buildPos, int facingDir, int offsetDir)
	{
		if(!Structure.HasInternalAnchorInGlobalDir(type, offsetDir, facingDir))
			return false;

	    StructureType anchoringStructureType = StructureType.None;
	    int anchoringDir = -1;
	    GridPos testPos = buildPos.Offset(offsetDir);
	    // A real structure in the neighboring block takes priority over a pending entry at the
	    // same position.
	    Block block = bm.GetBlock(testPos);
	    if (null != block && null != block.structure)
	    {
		    anchoringStructureType = block.structure.type;
		    anchoringDir = block.structure.facingDir;
	    }
	    else
	    {
		    AdditionalStructure structure;
		    if (additionalPlacementData.TryGetValue(testPos, out structure))
		    {
			    anchoringStructureType = structure.structureType;
			    anchoringDir = structure.facingDir;
		    }
	    }
	    if (anchoringStructureType == StructureType.None)
		    return false;
	    // The neighbor's anchor is looked up in the reverse direction, because it faces back
	    // toward the block being placed.
	    int inverseDir = GridData.Inverse(offsetDir);
		if(!Structure.HasExternalAnchorInGlobalDir(anchoringStructureType, inverseDir, anchoringDir))
			return false;
		//attachments to top block are never valid unless anchored corners
		//up or towards the center, or
		//if the building we're trying to place is a building that doesn't
		//use a block cursor i.e. is a menu-placed structure where we can
		//ensure all block dirs are always pointed properly.
		if (offsetDir == GridData.dirDown && Structure.UsesBlockCursor(type))
			if (Structure.PathTypeForStructureTop(anchoringStructureType) == NavPathType.None)
				return false;
		return true;
	}

	//Cleared means you can put any structure there.
	public static bool IsUnoccupied(GridPos testPos)
	{
		// Out-of-bounds positions are never unoccupied. After that, an occupied nav node or any
		// non-ignored entity in the block blocks the position.
		if(!bm.InBounds(testPos))
			return false;
		
		NavData data = NavManager.Instance.GetData(testPos);
		if(data != null && data.IsOccupiedRecursive())
			return false;
		
		if(HasAnyGameEntityExceptIgnored(bm.GetBlock(testPos)))
			return false;
		return true;
	}
	
	/// <summary>
	/// A null block holds nothing and returns false. A water column always counts as an entity,
	/// because it is not checked against the ignore set.
	/// </summary>
	public static bool HasAnyGameEntityExceptIgnored(Block b)
	{
		if(b == null)
			return false;
		if(null != b.structure && !ignoredEntities.Contains(b.structure))
			return true;
		if(null != b.building && !ignoredEntities.Contains(b.building))
			return true;
		if(null != b.obstructingBuilding && !ignoredEntities.Contains(b.obstructingBuilding))
			return true;
		if(null != b.waterColumn)
			return true;
		if(null != b.itemSource && !ignoredEntities.Contains(b.itemSource))
			return true;
		//can't place things inside paths.
		if(null != b.pathStructure && !ignoredEntities.Contains(b.pathStructure))
			return true;
		//overlay path converts terrain to paths.
		if(null != b.overlayStructure && !ignoredEntities.Contains(b.overlayStructure))
			return true;
		return false;
	}
}
