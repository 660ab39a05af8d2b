using System.Collections.Generic;

/// <summary>
/// The pipette: copies an entity's settings (its saved data) to paste onto entities of the same
/// type, and puts the entity's type on the cursor.
/// </summary>
public class CopyPropertiesTool
{
	private StructureData copiedStructureData;

	private AgentData copiedAgentData;

	static CustomCursor c { get { return CustomCursor.Instance; } }

	/// <summary>
	/// The entity the pipette reads: the single selected one, else the one under the cursor.
	/// </summary>
	WorldEntity CurrentEntity()
	{
		WorldEntity selected = c.selectedWorldEntities.SingleSelectedEntity();
		if (null != selected)
		{
			return selected;
		}
		CursorTarget target = c.highlightedTarget;
		if (null != target.conveyor)
		{
			return target.conveyor;
		}
		Structure structure = target.GetActionStructure();
		if (null != structure)
		{
			return structure;
		}
		return target.building;
	}

	public void PipettePropertiesFromCurrent()
	{
		WorldEntity entity = CurrentEntity();
		if (entity is Structure structure)
		{
			copiedStructureData = new StructureData();
			structure.GetData(copiedStructureData);
			copiedAgentData = null;
		}
		else if (entity is ItemConveyor conveyor)
		{
			copiedAgentData = conveyor.GetData();
			copiedStructureData = null;
		}
	}

	public void PipetteCursorStateFromCurrent()
	{
		WorldEntity entity = CurrentEntity();
		if (entity is Structure structure)
		{
			c.TrySetCursor(structure.type);
		}
		else if (entity is Building building)
		{
			c.TrySetCursor(building.type);
		}
		else if (entity is ItemConveyor conveyor)
		{
			c.TrySetCursor(conveyor.type);
		}
	}

	/// <summary>
	/// Copied settings go only onto an entity of the type they were copied from.
	/// </summary>
	public void PasteTo(WorldEntity target)
	{
		if (target is Structure structure && null != copiedStructureData && copiedStructureData.structureType == structure.type)
		{
			structure.PerformPasteData(copiedStructureData);
		}
		else if (target is ItemConveyor conveyor && null != copiedAgentData && copiedAgentData.agentType == conveyor.type)
		{
			conveyor.PerformPasteData(copiedAgentData);
		}
	}

	/// <summary>
	/// Pastes onto the selection, or onto the entity under the cursor when nothing is selected.
	/// </summary>
	public void PasteToCurrent()
	{
		List<WorldEntity> targets = new List<WorldEntity>(c.selectedWorldEntities.worldEntities);
		if (targets.Count == 0)
		{
			WorldEntity entity = CurrentEntity();
			if (null != entity)
			{
				targets.Add(entity);
			}
		}
		foreach (WorldEntity target in targets)
		{
			PasteTo(target);
		}
		GameManager.Instance.isSaveFileStale = true;
	}
}
