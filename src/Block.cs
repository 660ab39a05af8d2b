using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One cell of the world grid and everything placed in it: at most one ground structure, one path,
/// one overlay, one building (whose origin is this cell), the building whose footprint covers the
/// cell, one natural resource and one water column. Heights from GridPos.minOverlayLayer up are
/// the overlay layers (pipes, mining).
/// </summary>
public class Block
{
	public GridData data;
	public Structure structure;
	public AgentPath pathStructure;
	public Structure overlayStructure;
	public Building building;
	public Building obstructingBuilding;
	public ItemSource itemSource;
	public WaterColumn waterColumn;
	public bool allowsWaterFill;

	public GridPos Position {
		get { return data.position; }
	}

	public bool isOverlay {
		get { return Position.y >= GridPos.minOverlayLayer; }
	}

	/// <summary>
	/// A cell of a building's footprint other than its origin; restoring the building rebuilds it,
	/// so it is not saved.
	/// </summary>
	public bool isChildBlock {
		get { return null != obstructingBuilding && obstructingBuilding.block != this; }
	}

	/// <summary>
	/// The terrain column when this cell is the column's surface cell, else null.
	/// </summary>
	public TerrainColumn ground {
		get {
			TerrainColumn column = BlockManager.Instance.GetTerrain(Position);
			if (null != column && column.globalMinBlockY == Position.y) {
				return column;
			}
			return null;
		}
	}

	#region Life cycle

	/// <summary>
	/// A new empty block; the caller registers it and sets data.position.
	/// </summary>
	public static Block Create() {
		Block b = new Block();
		b.data = new GridData();
		b.data.SetParentBlock(b);
		return b;
	}

	/// <summary>
	/// Releases a block that BlockManager has unregistered: it no longer refers to any entity, so
	/// a stale reference to it reads as empty.
	/// </summary>
	public static void DestroyBlock(Block b) {
		if (null == b) {
			return;
		}
		b.structure = null;
		b.pathStructure = null;
		b.overlayStructure = null;
		b.building = null;
		b.obstructingBuilding = null;
		b.itemSource = null;
		b.waterColumn = null;
	}

	/// <summary>
	/// Removes every entity in the block without metadata updates, for clearing the whole grid.
	/// </summary>
	public void DestroyAttachedComponents() {
		if (null != overlayStructure) {
			overlayStructure.RemoveFromGame(false);
		}
		if (null != pathStructure) {
			pathStructure.RemoveFromGame(false);
		}
		if (null != structure) {
			structure.RemoveFromGame(false);
		}
		if (null != building) {
			building.RemoveFromGame(false);
		}
		if (null != itemSource) {
			itemSource.RemoveFromGame(false);
		}
		if (null != waterColumn) {
			waterColumn.RemoveFromGame(false);
		}
	}

	/// <summary>
	/// Called after an entity left the block: the metadata around it is recalculated at once,
	/// which also destroys the block if it is now empty.
	/// </summary>
	public void OnComponentRemoved() {
		BlockManager.Instance.UpdateMetadataNear(this);
	}

	#endregion

	#region Contents

	public bool HasAnyGameEntity() {
		return null != structure || null != pathStructure || null != overlayStructure
			|| null != building || null != obstructingBuilding || null != itemSource || null != waterColumn;
	}

	/// <summary>
	/// Like HasAnyGameEntity, but a ground structure of the allowed type does not count. None
	/// allows nothing.
	/// </summary>
	public bool HasAnyGameEntityExcept(StructureType allowedStructureType) {
		if (null != structure && (allowedStructureType == StructureType.None || structure.type != allowedStructureType)) {
			return true;
		}
		return null != pathStructure || null != overlayStructure
			|| null != building || null != obstructingBuilding || null != itemSource || null != waterColumn;
	}

	/// <summary>
	/// Whether the block holds anything that BlockData saves.
	/// </summary>
	public bool HasSerializableGameEntity() {
		return null != waterColumn || null != overlayStructure || null != pathStructure
			|| null != building || null != structure || null != itemSource;
	}

	public bool IsEmpty() {
		return !HasAnyGameEntity();
	}

	/// <summary>
	/// Whether something here would fall without a block below: buildings, natural resources and
	/// every structure that cannot hang in midair.
	/// </summary>
	public bool HasEntityRequiringSupport() {
		if (null != building || null != itemSource) {
			return true;
		}
		if (null != structure && !Structure.CanBePlacedMidair(structure.type)) {
			return true;
		}
		if (null != pathStructure && !Structure.CanBePlacedMidair(pathStructure.type)) {
			return true;
		}
		return false;
	}

	public Building GetBuilding() {
		if (null != building) {
			return building;
		}
		return obstructingBuilding;
	}

	/// <summary>
	/// The structure a nav node here stands for: overlay, then path, then ground structure, the
	/// order CursorTarget picks an action structure in.
	/// </summary>
	public Structure GetNavStructure() {
		if (null != overlayStructure) {
			return overlayStructure;
		}
		if (null != pathStructure) {
			return pathStructure;
		}
		return structure;
	}

	/// <summary>
	/// The first logic found on the overlay, the path, the ground structure, then the building.
	/// </summary>
	public LogicStructure GetLogicStructure() {
		WorldEntity[] entities = { overlayStructure, pathStructure, structure, building };
		foreach (WorldEntity e in entities) {
			if (null != e) {
				LogicStructure logic = e.GetLogicStructure();
				if (null != logic) {
					return logic;
				}
			}
		}
		return null;
	}

	public StructureType AttachedPathStructureType() {
		if (null == pathStructure) {
			return StructureType.None;
		}
		return pathStructure.type;
	}

	public bool IsPipePath() {
		return null != pathStructure && Structure.IsPipe(pathStructure.type);
	}

	public Block NeighborBlock(MoveDir dir) {
		return BlockManager.Instance.GetBlock(Position.Offset(dir));
	}

	/// <summary>
	/// The overlay layer this block lies in; None for blocks of the ground.
	/// </summary>
	public StructureOverlayLayer CurrentGridLayer() {
		return GridPos.OverlayLayerForGridHeight(Position.y);
	}

	public void SetVisible(bool visibilityState) {
		if (null != building) {
			building.SetVisible(visibilityState);
		}
		if (null != structure) {
			structure.SetVisible(visibilityState);
		}
		if (null != pathStructure) {
			pathStructure.SetVisible(visibilityState);
		}
		if (null != overlayStructure) {
			overlayStructure.SetVisible(visibilityState);
		}
		if (null != itemSource) {
			itemSource.SetVisible(visibilityState);
		}
	}

	/// <summary>
	/// The ground texture the block's structures ask for: the ground structure's first, then the
	/// path's; Default when neither asks.
	/// </summary>
	public TerrainTextureType TerrainTextureOverride() {
		if (null != structure) {
			TerrainTextureType t = Data.GetStructureDefDefault(structure.type).terrainTextureOverwrite;
			if (t != TerrainTextureType.Default) {
				return t;
			}
		}
		if (null != pathStructure) {
			return Data.GetStructureDefDefault(pathStructure.type).terrainTextureOverwrite;
		}
		return TerrainTextureType.Default;
	}

	#endregion

	#region Placement

	/// <summary>
	/// How a structure of the given type would go into this block. An overlay replaces the overlay
	/// already there. A path of the same type adds a direction to a multi-path or pipe, turns a
	/// conveyor belt or another directional path, and is ignored on a direction-agnostic path; a
	/// path of the same equivalence layer replaces the old one. A ground structure of the same
	/// type is ignored and one of its equivalence layer replaces it. Anything else in the way
	/// blocks.
	/// </summary>
	public StructureLayerResult LayerResultForPotentialStructure(StructureType t) {
		if (Structure.IsOverlay(t)) {
			if (null != building || null != obstructingBuilding) {
				return StructureLayerResult.Block;
			}
			if (null != overlayStructure) {
				return Structure.IsDeleteCompatible(t, overlayStructure.type) ? StructureLayerResult.Replace : StructureLayerResult.Block;
			}
			return StructureLayerResult.DefaultValid;
		}

		if (Structure.IsPath(t)) {
			if (null != pathStructure) {
				if (pathStructure.type == t) {
					if (Structure.IsConveyorBelt(t)) {
						return StructureLayerResult.Update;
					}
					if (pathStructure is MultiPath || pathStructure is PipePath) {
						return StructureLayerResult.Append;
					}
					return Structure.IsDirectionAgnostic(t) ? StructureLayerResult.Ignore : StructureLayerResult.Update;
				}
				return Structure.IsDeleteCompatible(t, pathStructure.type) ? StructureLayerResult.Replace : StructureLayerResult.Block;
			}
			if (null != structure && !Structure.CanSupportPathsInSameBlock(structure.type)) {
				return StructureLayerResult.Block;
			}
			if (null != building || null != obstructingBuilding || null != itemSource) {
				return StructureLayerResult.Block;
			}
			return StructureLayerResult.DefaultValid;
		}

		if (null != structure) {
			if (structure.type == t) {
				return StructureLayerResult.Ignore;
			}
			return Structure.IsDeleteCompatible(t, structure.type) ? StructureLayerResult.Replace : StructureLayerResult.Block;
		}
		if (null != pathStructure && !Structure.CanSupportPathsInSameBlock(t)) {
			return StructureLayerResult.Block;
		}
		if (null != building || null != obstructingBuilding || null != itemSource || null != waterColumn) {
			return StructureLayerResult.Block;
		}
		return StructureLayerResult.DefaultValid;
	}

	/// <summary>
	/// Solid ground counts as a base: every fill state except none, full and cliff side.
	/// </summary>
	public static bool IsBaseFillState(GroundFillState fillState) {
		return fillState != GroundFillState.None && fillState != GroundFillState.Full && fillState != GroundFillState.CliffSide;
	}

	#endregion

	#region Metadata

	public void CalcLocalMetadata() {
		data.LoadLocalFillMetadata();
	}

	/// <summary>
	/// Lets the block's structures reconnect to their neighbours and redraw their path pieces.
	/// </summary>
	public void CalcPathConnectionsAndDisplay() {
		Structure[] structures = { structure, pathStructure, overlayStructure };
		foreach (Structure s in structures) {
			if (null != s) {
				s.CalcNeighborPathConnections();
				s.UpdatePathRenders();
			}
		}
	}

	/// <summary>
	/// A one-way overlay, else a conveyor belt's facing, gives the only direction agents may leave
	/// the node in, as an int of MoveDir; MoveDir.None otherwise.
	/// </summary>
	public int CalcSpecifiedOneWayDirection() {
		if (null != overlayStructure && overlayStructure.type == StructureType.OneWay) {
			return (int)overlayStructure.facingMoveDir;
		}
		if (pathStructure is ConveyorBelt) {
			return (int)pathStructure.facingMoveDir;
		}
		return (int)MoveDir.None;
	}

	/// <summary>
	/// A closed path gate blocks the node.
	/// </summary>
	public NavModifier CurrentNavModifier() {
		if (overlayStructure is PathGate gate && null != gate.logicStructure && !gate.logicStructure.currentBoolValue) {
			return NavModifier.GateBlocked;
		}
		return NavModifier.None;
	}

	/// <summary>
	/// Plain ground connects to neighbouring ground unless a structure that cannot be walked
	/// through stands in the block.
	/// </summary>
	public bool QualifiesForTerrainEdgeConnection() {
		return null == structure || Structure.IsCenterNavigable(structure.type);
	}

	/// <summary>
	/// The path type of the nav node at a position; None means no node belongs there. A path
	/// gives its own type, then a ground structure its centre type, then a structure below its top
	/// type. Terrain gives grass on its surface cell; over terrain that dips below the sea the node
	/// is at sea level, shore where part of the terrain rises above the water, ocean surface
	/// elsewhere. A natural resource alone (in the mining layer) gets an unwalkable node, so
	/// searches still find it.
	/// </summary>
	public static NavPathType GetSummaryNavPathType(GridPos p) {
		BlockManager bm = BlockManager.Instance;
		Block b = bm.GetBlock(p);
		if (null != b) {
			if (null != b.pathStructure) {
				return Structure.PathTypeForStructure(b.pathStructure.type);
			}
			if (null != b.structure) {
				NavPathType center = Structure.PathTypeForStructure(b.structure.type);
				if (center != NavPathType.None) {
					return center;
				}
			}
		}
		if (p.y < GridPos.minOverlayLayer) {
			Block below = bm.GetBlock(p.Down);
			if (null != below && null != below.structure) {
				NavPathType top = Structure.PathTypeForStructureTop(below.structure.type);
				if (top != NavPathType.None) {
					return top;
				}
			}
			TerrainColumn column = bm.GetTerrain(p);
			if (null != column) {
				if (column.globalMinBlockY < BlockManager.seaLevelBlockY) {
					if (p.y == BlockManager.seaLevelBlockY) {
						return column.globalMax > BlockManager.seaLevel ? NavPathType.OceanShore : NavPathType.OceanSurface;
					}
				} else if (p.y == column.globalMinBlockY) {
					return NavPathType.TerrainGrass;
				}
			}
		}
		if (null != b && null != b.itemSource) {
			return NavPathType.Unwalkable;
		}
		return NavPathType.None;
	}

	#endregion
}
