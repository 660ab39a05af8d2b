using UnityEngine;

/// <summary>
/// What the cursor points at: the grid position an action applies to, the entities there (each
/// layer in its own field), the terrain container and the menu element.
/// </summary>
public class CursorTarget {
	/// <summary>
	/// Set once a position or menu element is loaded; an empty terrain tile is assigned too.
	/// </summary>
	public bool isAssigned;
	/// <summary>
	/// The object the cursor hit.
	/// </summary>
	public GameObject gameObject;
	public GridPos actionPosition;

	/// <summary>
	/// The one entity with an inventory that the target stands for: the agent or conveyor hit
	/// first, else the building, else the natural resource.
	/// </summary>
	public BehaviorTarget behaviorTarget;
	public Building building;
	public ItemAgent agent;
	public ItemConveyor conveyor;
	public ItemSource itemSource;

	public Structure structure;
	public Structure pathStructure;
	public Structure overlayStructure;

	public TerrainContainer terrainContainer;
	public InteractiveMenuElement menuElement;

	/// <summary>
	/// True while an item or action icon of a target panel is hovered; the target then is that
	/// panel's building.
	/// </summary>
	public bool isActionIconTarget {
		get { return menuElement is TargetItemIcon; }
	}

	/// <summary>
	/// The item of the hovered target panel icon; None for an action icon.
	/// </summary>
	public ItemType actionIconItem {
		get {
			TargetItemIcon icon = menuElement as TargetItemIcon;
			return null != icon ? icon.itemType : ItemType.None;
		}
	}

	public void Clear() {
		isAssigned = false;
		gameObject = null;
		actionPosition = default(GridPos);
		behaviorTarget = null;
		building = null;
		agent = null;
		conveyor = null;
		itemSource = null;
		structure = null;
		pathStructure = null;
		overlayStructure = null;
		terrainContainer = null;
		menuElement = null;
	}

	/// <summary>
	/// Loads what is at a grid position: the entities of its block and of the hit object (agents
	/// and conveyors are not in blocks, so only the hit finds them), and the terrain container.
	/// </summary>
	public void Load(GameObject hitObject, GridPos position) {
		Clear();
		isAssigned = true;
		gameObject = hitObject;
		actionPosition = position;

		Block block = BlockManager.Instance.GetBlock(position);
		if (null != block) {
			building = null != block.building ? block.building : block.obstructingBuilding;
			itemSource = block.itemSource;
			structure = block.structure;
			pathStructure = block.pathStructure;
			overlayStructure = block.overlayStructure;
		}

		if (null != hitObject) {
			WorldEntity hitEntity = hitObject.GetComponent<WorldEntity>();
			if (hitEntity is ItemConveyor hitConveyor) {
				conveyor = hitConveyor;
				agent = hitConveyor as ItemAgent;
			} else if (hitEntity is Building hitBuilding) {
				building = hitBuilding;
			} else if (hitEntity is ItemSource hitSource) {
				itemSource = hitSource;
			}
		}

		if (null != conveyor) {
			behaviorTarget = conveyor;
		} else if (null != building) {
			behaviorTarget = building;
		} else {
			behaviorTarget = itemSource;
		}

		terrainContainer = TerrainManager.GetContainerForGlobalCoord(position.x, position.z);
	}

	/// <summary>
	/// Loads a hovered menu element. An icon of a target panel targets that panel's building, at
	/// the building's node.
	/// </summary>
	public void LoadMenuElement(InteractiveMenuElement element) {
		Clear();
		isAssigned = true;
		menuElement = element;
		gameObject = element.gameObject;

		TargetItemIcon icon = element as TargetItemIcon;
		if (null != icon && null != icon.parentTargetRow && null != icon.parentTargetRow.displayedTarget) {
			behaviorTarget = icon.parentTargetRow.displayedTarget;
			building = behaviorTarget as Building;
			NavData node = behaviorTarget.TargetNavNode();
			if (node != null) {
				actionPosition = node.position;
			}
		}
	}

	/// <summary>
	/// The structure an action on this tile applies to, in the order the panels show them:
	/// overlay, then path, then the ground structure.
	/// </summary>
	public Structure GetActionStructure() {
		if (null != overlayStructure) {
			return overlayStructure;
		}
		if (null != pathStructure) {
			return pathStructure;
		}
		return structure;
	}

	public LogicStructure GetLogicStructure() {
		if (null != behaviorTarget && null != behaviorTarget.GetLogicStructure()) {
			return behaviorTarget.GetLogicStructure();
		}
		Structure s = GetActionStructure();
		if (null != s) {
			return s.GetLogicStructure();
		}
		return null;
	}

	/// <summary>
	/// The nav node of the target: a structure's own node, else the node at the action position,
	/// else the behaviour target's node. Null when unassigned.
	/// </summary>
	public NavData TargetNode() {
		if (!isAssigned) {
			return null;
		}
		Structure s = GetActionStructure();
		if (null != s && s.cachedNavNode != null) {
			return s.cachedNavNode;
		}
		NavData node = NavManager.Instance.GetData(actionPosition);
		if (node == null && null != behaviorTarget) {
			node = behaviorTarget.TargetNavNode();
		}
		return node;
	}

	/// <summary>
	/// True when the target holds something highlighted on its own: a behaviour target, or a
	/// structure that is a primary highlight object.
	/// </summary>
	public bool IsTargetingPrimaryHighlightObject() {
		if (!isAssigned) {
			return false;
		}
		if (null != behaviorTarget) {
			return true;
		}
		return (null != overlayStructure && overlayStructure.IsPrimaryHighlightObject())
			|| (null != pathStructure && pathStructure.IsPrimaryHighlightObject())
			|| (null != structure && structure.IsPrimaryHighlightObject());
	}

	public Vector3 WorldVector() {
		return actionPosition.WorldVector;
	}

	/// <summary>
	/// Where arcs to this target end: on the behaviour target or structure, else on the tile.
	/// </summary>
	public Vector3 ArrowTargetPosition() {
		if (null != behaviorTarget) {
			return behaviorTarget.ArrowTargetPosition();
		}
		Structure s = GetActionStructure();
		if (null != s) {
			return s.ArrowTargetPosition();
		}
		return actionPosition.WorldVector;
	}
}
