/*
 * Tracks the set of world entities, plus an optional terrain container and menu element, that the
 * cursor currently targets as a hover or selection group, and keeps summary flags about that set.
 * Clear, SetFromCursorHover, SetFromTarget and CopyFromGroup rebuild the group and fire
 * onGroupStateChanged, while AddEntity, RemoveEntity and Toggle change single members and fire
 * onEntityStateChanged. Listeners such as OnGroupHighlightChanged or HighlightChangeDelegate turn
 * those callbacks into highlight or selection flags on the entities. The query methods read the
 * list in insertion order, and GetCenter and GetBase share a bounds object that is rebuilt on each
 * call.
 */
using UnityEngine;
using System.Collections.Generic;

public class CursorTargetGroup {
	public List<WorldEntity> worldEntities;
	public TerrainContainer terrainContainer; 
	public InteractiveMenuElement menuElement;
	public bool isAssigned = false;
	public bool containsBehaviorAgent = false;
	public bool containsBuilding = false; 
	public bool debug = false;

	/// <summary>
	/// Scratch bounds that GetCenter refills on every call; GetBase reads its minY right after
	/// GetCenter.
	/// </summary>
	private GridBounds gridBounds;

	public CursorTargetGroup()
	{
		worldEntities = new List<WorldEntity>(10);
		gridBounds = new GridBounds();
	}

	public delegate void GroupChangeDelegate(bool nextValue);
	public GroupChangeDelegate onGroupStateChanged;

	public delegate void EntityChangeDelegate(WorldEntity entity, bool nextValue);
	public EntityChangeDelegate onEntityStateChanged;
	
	public void Clear()
    {
		// The false callback fires before the list is emptied, so a listener such as
		// OnGroupHighlightChanged can still reach the members it must un-highlight.
		if (onGroupStateChanged != null)
        {
			onGroupStateChanged(false);
        }

		isAssigned = false;
		containsBehaviorAgent = false;
		containsBuilding = false;

		worldEntities.Clear();
		terrainContainer = null;
        menuElement = null;
		gridBounds.Reset();
    }

	public void AddBlock(Block b)
    {
		if (null != b.building)
        {
			AddEntity(b.building);
		}
		if (null != b.structure)
        {
			AddEntity(b.structure);
        }
		if (null != b.overlayStructure)
        {
			AddEntity(b.overlayStructure);
        }
		if (null != b.pathStructure)
        {
			AddEntity(b.pathStructure);
        }
    }

	/// <summary>
	/// Flags are only ever raised here, never lowered, and there is no duplicate check, so adding
	/// the same entity twice lists it twice.
	/// </summary>
	public void AddEntity(WorldEntity e)
    {
		worldEntities.Add(e);
		isAssigned = true;
		if (e is Building)
        {
			containsBuilding = true;
        }
		if (e is ItemAgent)
        {
			containsBehaviorAgent = true;
        }
		if (onEntityStateChanged != null)
        {
			onEntityStateChanged(e, true);
        }
	}

	private void RecalcAllFlags()
	{
		isAssigned = false;
		containsBuilding = false;
		containsBehaviorAgent = false;

		// Any one of terrain, menu element or at least one entity makes the group count as
		// assigned.
		isAssigned = (terrainContainer != null) || (null != menuElement) || (worldEntities.Count > 0);

		foreach (WorldEntity e in worldEntities)
		{
			if (e is Building)
			{
				containsBuilding = true;
			}
			if (e is ItemAgent)
			{
				containsBehaviorAgent = true;
			}
		}
	}

	/// <summary>
	/// The removal callback fires even when the entity was not in the list, and the flags are
	/// recomputed first so listeners see the updated state.
	/// </summary>
	public void RemoveEntity(WorldEntity e)
    {
		worldEntities.Remove(e);
		RecalcAllFlags();
		
		if (onEntityStateChanged != null)
		{
			onEntityStateChanged(e, false);
		}
	}

	public void SetTarget(BehaviorTarget t)
    {
		Clear();
		AddEntity(t);
    }


	public void SetFromCursorHover(CustomCursor c)
    {
		// Members are added straight to the list, so no per-entity callback fires; listeners get
		// the single group callback at the end. menuElement stays null after Clear because this
		// method never sets it.
		Clear();
		CursorTarget t = c.highlightedTarget;

		// The behavior target is added regardless of which structure branch follows.
		if (null != t.behaviorTarget)
			worldEntities.Add(t.behaviorTarget);

		bool isMoveMode = c.cursorTool == CursorTool.Move;

		// Only one layer is taken, in priority order overlay, path structure, structure, terrain.
		// For example, a block with both an overlay and a structure contributes only the overlay.
		if (null != t.overlayStructure)
        {
			worldEntities.Add(t.overlayStructure);
        }
		else if (null != t.pathStructure)
        {
			// A path structure qualifies if it is a primary highlight object, if the cursor's
			// structure type is delete-compatible with it, or if the Move tool is active.
			if (t.pathStructure.IsPrimaryHighlightObject())
			{
				worldEntities.Add(t.pathStructure);
			}
			else if (Structure.IsDeleteCompatible(c.cursorStructureType, t.pathStructure.type))
			{
				worldEntities.Add(t.pathStructure);
			}
			else if (isMoveMode)
            {
				worldEntities.Add(t.pathStructure);
			}
        }
        else if (null != t.structure)
        {
			if (t.structure.IsPrimaryHighlightObject())
			{
				worldEntities.Add(t.structure);
			}
			else if (Structure.IsDeleteCompatible(c.cursorStructureType, t.structure.type))
			{
				worldEntities.Add(t.structure);
			}
			else if (isMoveMode)
			{
				worldEntities.Add(t.structure);
			}
		}
        else if (t.terrainContainer != null)
        {
			// As an exceptional case, install the TerrainContainer only if we're revealing
			if (c.displayedPreviewType == PreviewType.RevealTerrain)
            {
				terrainContainer = t.terrainContainer;
            }
        }

		RecalcAllFlags();

		if (onGroupStateChanged != null) {
			onGroupStateChanged(true);
		}
	}

	public void Toggle(WorldEntity e)
	{
		// Each call flips membership: an entity already present is removed, otherwise it is added,
		// with the matching callback either way.
		if (worldEntities.Contains(e))
		{
			worldEntities.Remove(e);
			if (onEntityStateChanged != null)
			{
				onEntityStateChanged(e, false);
			}
		}
		else
		{
			worldEntities.Add(e);
			if (onEntityStateChanged != null)
			{
				onEntityStateChanged(e, true);
			}
		}

		RecalcAllFlags();
	}

	public void ToggleFromTarget(CursorTarget t)
    {
		// Terrain and menu element are overwritten from the target rather than toggled, and each
		// non-null entity on the target is toggled independently.
		terrainContainer = t.terrainContainer;
		menuElement = t.menuElement;

        if (null != t.structure)
        {
			Toggle(t.structure);
        }
		if (null != t.pathStructure)
		{
			Toggle(t.pathStructure);
		}
		if (null != t.overlayStructure)
		{
			Toggle(t.overlayStructure);
		}
		if (null != t.behaviorTarget)
		{
			Toggle(t.behaviorTarget);
		}

		RecalcAllFlags();
	}

	public void SetFromTarget(CursorTarget t)
	{
		Clear();
		terrainContainer = t.terrainContainer;
		menuElement = t.menuElement;

		// An overlay excludes the structure and path structure; without one, both may be added
		// together.
		if (null != t.overlayStructure)
		{
			worldEntities.Add(t.overlayStructure);
		}
		else
        {
			if (null != t.structure)
            {
				worldEntities.Add(t.structure);
            }
			if (null != t.pathStructure)
			{
				worldEntities.Add(t.pathStructure);
			}
		}
		if (null != t.behaviorTarget)
			worldEntities.Add(t.behaviorTarget);

		RecalcAllFlags();

		if (onGroupStateChanged != null) {
			onGroupStateChanged(true);
		}
	}

	public void CopyFromGroup(CursorTargetGroup otherGroup)
	{
		Clear();
		// The entity references are copied into this group's own list, so later changes to either
		// list do not affect the other.
		foreach (WorldEntity e in otherGroup.worldEntities)
		{
			worldEntities.Add(e);
		}
		terrainContainer = otherGroup.terrainContainer;
		menuElement = otherGroup.menuElement;
		RecalcAllFlags();

		if (onGroupStateChanged != null)
        {
			onGroupStateChanged(true);
        }
	}

	/// <summary>
	/// Returns true as soon as any member differs from the argument, so a group holding only that
	/// entity, or nothing, gives false.
	/// </summary>
	public bool IncludesEntityOtherThan(WorldEntity other)
    {
		foreach (WorldEntity e in worldEntities)
        {
			if (e != other)
            {
				return true;
            }
        }
		return false;
    }

	/// <summary>
	/// The arrow positions are averaged, e.g. (0,0,0) and (2,4,0) give (1,2,0); an empty group
	/// returns the zero vector instead of dividing by zero.
	/// </summary>
	public Vector3 AverageEntityArrowPosition()
    {
		Vector3 avgPos = Vector3.zero;
		int acc = 0;
		foreach (WorldEntity e in worldEntities)
		{
			avgPos += e.ArrowTargetPosition();
			++acc;
		}

		if (acc > 0)
        {
			return avgPos / acc;
        }
		return Vector3.zero;
    }

	public bool HasBoatSelected()
    {
		foreach (WorldEntity e in worldEntities)
        {
            if (e is ItemAgent && Item.IsBoat(((ItemAgent)e).type)  )
            {
				return true;
            }
        }
		return false;
    }

	/// <summary>
	/// Returns the member only when exactly one entity is listed; zero or several give null.
	/// </summary>
	public WorldEntity SingleSelectedEntity()
    {
		if (worldEntities.Count == 1) {
			foreach (WorldEntity e in worldEntities)
			{
				return e;
			}
		}
		return null;
	}

	public Building SingleBuilding()
    {
		WorldEntity entity = SingleSelectedEntity();
		if (null != entity)
        {
            if (entity is Building)
            {
				return (Building)entity;
			}
		}
		return null;
	}

	/// <summary>
	/// True if any member is not an ItemConveyor; an empty group or one holding only conveyors
	/// gives false.
	/// </summary>
	public bool ContainsCopyable()
    {
		foreach (WorldEntity e in worldEntities)
		{
			if (!(e is ItemConveyor))
            {
				return true;
            }
		}
		return false;
	}

	/// <summary>
	/// Returns a non-null element if present; otherwise null
	/// </summary>
	public WorldEntity GetAnyEntity()
    {
		foreach (WorldEntity e in worldEntities)
		{
			return e;
		}
		return null;
    }

	public bool ContainsGameObject(GameObject testObject)
    {
		foreach (WorldEntity e in worldEntities)
		{
			if (e.gameObject == testObject)
            {
				return true;
            }
		}
		return false;
    }

	/// <summary>
	/// Returns the first logic structure found in list order, skipping members that have none.
	/// </summary>
	public LogicStructure GetAnyLogicStructure()
    {
		foreach (WorldEntity e in worldEntities)
		{
			LogicStructure ls = e.GetLogicStructure();
			if (ls != null)
            {
				return ls;
            }
		}
		return null;
	}

	public ItemAgent GetAnyAgent()
    {
		foreach (WorldEntity e in worldEntities)
		{
			if (e is ItemAgent)
			{
				return (ItemAgent)e;
			}
		}
		return null;
	}

	/// <summary>
	/// Matches EntityChangeDelegate, so it can be assigned to onEntityStateChanged; entities being
	/// destroyed are left unchanged.
	/// </summary>
	public void HighlightChangeDelegate(WorldEntity entity, bool nextValue)
    {
		if (!entity.isBeingDestroyed)
        {
			entity.isHighlighted = nextValue;
			entity.OnHighlightStateChanged();
		}
	}

	/// <summary>
	/// Same shape as HighlightChangeDelegate, but drives the selection state.
	/// </summary>
	public void SelectionChangeDelegate(WorldEntity entity, bool nextValue)
    {
		if (!entity.isBeingDestroyed)
        {
			// Lock out selection changes for WorldEntities being destroyed, as it simplifies
			// logic elsewhere...at least for now
			entity.isSelected = nextValue;
			entity.OnSelectedStateChanged();
		}
	}

	public void OnGroupHighlightChanged(bool nextState)
    {
		// All flags are set before any entity is notified, so each OnHighlightStateChanged call
		// sees the whole group's final state.
		foreach (WorldEntity e in worldEntities)
		{
			e.isHighlighted = nextState;
		}
		foreach (WorldEntity e in worldEntities)
        {
			e.OnHighlightStateChanged();
        }

		if (terrainContainer != null)
        {
			terrainContainer.OnHighlightStateChanged(nextState);
        }

		// The menu element is only told about hover-out; a true state leaves it untouched.
		if (null != menuElement && !nextState)
        {
			menuElement.OnHoverOut();
        }
	}

	public void OnGroupSelectionChanged(bool nextState)
    {
		// Flags first, then notifications, as in OnGroupHighlightChanged; terrain and menu element
		// are not involved in selection.
		foreach (WorldEntity e in worldEntities)
		{
			e.isSelected = nextState;
		}
		foreach (WorldEntity e in worldEntities)
		{
			e.OnSelectedStateChanged();
		}
	}

	// Returns center, mirrored as the base in the y dimension.
	public GridPos GetBase() {
		// GetCenter must run first because it rebuilds gridBounds, whose minY becomes the base
		// height.
		GridPos gp = GetCenter();
		return new GridPos(gp.x, gridBounds.minY, gp.z);
	}

	public GridPos GetCenter()
    {
		gridBounds.Reset();
		// Only buildings, structures and conveyors that occupy a node add to the bounds, so agents
		// and other entities do not move the center.
		foreach (WorldEntity e in worldEntities)
        {
			if (e is Building b)
            {
				gridBounds.Assess(b.block.Position);
            }
			else if (e is Structure s)
			{
				gridBounds.Assess(s.block.Position);
            }
			else if (e is ItemConveyor c && c.occupiedNode != null)
            {
				gridBounds.Assess(c.occupiedNode.position);
            }
        }

		return gridBounds.GetCenter();
    }

	public bool ContainsCursorTarget(CursorTarget target)
    {
		// Unlike the setters, this also matches the target's agent field, so an agent added by
		// other means still counts as contained.
		foreach (WorldEntity e in worldEntities)
        {
			if (e == target.agent)
            {
				return true;
            }
			if (e == target.behaviorTarget)
			{
				return true;
			}
			if (e == target.structure)
            {
				return true;
            }
			if (e == target.pathStructure)
			{
				return true;
			}
			if (e == target.overlayStructure)
			{
				return true;
			}
        }
		return false;
    }

	/// <summary>
	/// Evaluate entities contained inside this group.
	/// </summary>
	public bool ContainsMatch(TargetEval evalFunction)
    {
		// An unassigned group returns false without calling the evaluator.
		if (isAssigned) {
			foreach (WorldEntity worldEntity in worldEntities) {
				if (evalFunction(worldEntity))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// These predicates match TargetEval, so they can be passed to ContainsMatch.
	/// </summary>
	public static bool IsMarket(WorldEntity e)
    {
		return e is Market;
	}

	public static bool IsHouse(WorldEntity e)
	{
		return (e is House);
	}

	public static bool IsMine(WorldEntity e)
	{
		return (e is Mine);
	}

	public delegate bool TargetEval(WorldEntity e);
}
