using System.Collections.Generic;

/// <summary>
/// Holds a group of copied entities with their offsets from a shared anchor so the whole group can
/// be validated, rotated and dropped together.
/// </summary>
public class EntityClipboard
{
    // group of entity items for actions such as move
    public readonly List<EntityClipboardItem> groupData;

    public EntityClipboard()
    {
        groupData = new List<EntityClipboardItem>();
    }


    public void CalcValidity(GridPos anchor)
    {
        // Placement data is loaded for the whole clipboard before any item is checked, so each
        // item's check sees the group state.
        BlockValidator.LoadPlacementData(this, anchor);

        foreach (var i in groupData)
            i.CalcValidity(i.ActualPositionForOrigin(anchor));
    }


    /// <summary>
    /// Rebuilds the group from scratch; item IDs are the order of copying and count only entities
    /// actually kept.
    /// </summary>
    public void LoadFromTargets(CursorTargetGroup targetGroup, GridPos anchor, int filterFlags)
    {
        groupData.Clear();

        int codedEntityID = 0;
        bool includeConveyors = GameUtility.IsShiftedFlagSet(filterFlags, 4);
        foreach (var worldEntity in targetGroup.worldEntities)
        {
            if (!includeConveyors && worldEntity is ItemConveyor) // we are using global filter to stop conveyor selection 
                continue;
            groupData.Add(new EntityClipboardItem(worldEntity, anchor, filterFlags, codedEntityID));
            // Bumped only after an add, so skipped conveyors leave no gaps in the IDs that links
            // refer to.
            ++codedEntityID;
        }

        // second pass once all objects copied
        foreach (var item in groupData)
        {
            // Links are rewritten only after every entity is copied, because a link may point to
            // an entity copied later in the list.
            var logistStruct = item.copiedEntity.GetLogicStructure();
            if (logistStruct != null)
            {
                // update links for being references rather than actual blocks
                item.copiedData.RemoveProperty("linkedStructurePos");

                List<int> idList = null;
                if (logistStruct.linkedStructures != null)
                {
                    foreach (var linked in logistStruct.linkedStructures) // done in two steps as can't gaurentee sequence of list nodes.
                    {
                        // links to entities outside the copied group are dropped
                        int copiedID;
                        if (GetEntityID(linked.entity, out copiedID))
                        {
                            if (idList == null) // defer creating list until got one for it
                                idList = new List<int>();
                            idList.Add(copiedID);
                        }
                    }
                }
                // No "logic_c" entry is written when no link stays inside the group.
                if (idList != null)
                    item.copiedData.AddList("logic_c", idList, ',');
            }
        }
    }


    /// <summary>
    /// Linear search over the group; returns false with ID 0 when the entity was not copied.
    /// </summary>
    bool GetEntityID(WorldEntity e, out int itemID)
    {
        foreach (var i in groupData)
        {
            if (i.copiedEntity == e)
            {
                itemID = i.itemID;
                return true;
            }
        }

        itemID = 0;
        return false;
    }


    public bool ContainsEntity(WorldEntity e)
    {
        foreach (var i in groupData)
        {
            if (i.copiedEntity == e)
                return true;
        }
        return false;
    }
}
