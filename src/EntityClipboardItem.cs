/// <summary>
/// One copied entity: a snapshot of its data, its offset from the anchor and the result of its last
/// placement check.
/// </summary>
public class EntityClipboardItem
{
    public readonly int itemID; // index store for updating links
    public readonly WorldEntity copiedEntity; // originating object

    public readonly PropertyList copiedData; // templated copy for restoring state
    public InvalidReason invalidReason; // block placement validation result for agent/structure/building
    public StructureLayerResult calculatedStructureLayerResult;
    GridPos offsetFromActionPos; // notes over relative block position from cursor anchor

    readonly int fixedOverlayLayer;



    public EntityClipboardItem(WorldEntity entityToCopy, GridPos anchor, int flags, int index)
    {
        this.copiedEntity = entityToCopy;
        this.copiedData = GetEntityData(entityToCopy, flags);
        this.itemID = index;

        // copy position as an offset from anchor selected ie actionPos or top left of selection
        Block originBlock = null;
        if (entityToCopy is Building)
            originBlock = ((Building)entityToCopy).block;
        else if (entityToCopy is Structure)
            originBlock = ((Structure)entityToCopy).block;
        else if (entityToCopy is ItemSource)
            originBlock = ((ItemSource)entityToCopy).block;
        if (originBlock != null)
        {
            // Offset is origin block minus anchor, e.g. a block at (5,2,7) with anchor (3,2,4)
            // stores (2,0,3).
            offsetFromActionPos = originBlock.Position.Minus(anchor);

            // preserve overlays only if being moved over a new location
            if (originBlock != null && originBlock.isOverlay)
                fixedOverlayLayer = originBlock.Position.y; // locked to height of original
            else
                fixedOverlayLayer = 0;
        }
    }
        

    /// <summary>
    /// The offset and the copied data are rotated in the same direction so position and facing stay
    /// in step.
    /// </summary>
    public void RotateData(bool reverse)
    {
        // rotate offset
        offsetFromActionPos = offsetFromActionPos.Rotated(reverse ? -1 : 1);

        // rotate item
        if (copiedData != null)
            copiedData.RotateData(reverse);
    }

    public bool CanPasteBlock()
    {
        return invalidReason == InvalidReason.None || invalidReason == InvalidReason.Ignore;
    }

    /// <summary>
    /// Sets invalidReason and the structure layer result for one target position; the first failing
    /// check wins and stops the rest.
    /// </summary>
    public void CalcValidity(GridPos actualPosition)
    {
        // ensure this created first so it can serve as default to compare/move
        BlockManager.Instance.GetBlock(actualPosition);

        // Default to valid so that buildings, agents and uncopied entities keep a neutral layer
        // result.
        calculatedStructureLayerResult = StructureLayerResult.DefaultValid;

        invalidReason = BlockValidator.CalcValidityGlobal(actualPosition);
        if (invalidReason != InvalidReason.None)
        {
            // A global failure marks the layer result as Ignore so later layer logic does not act
            // on it.
            calculatedStructureLayerResult = StructureLayerResult.Ignore;
            return;
        }

        if (copiedData != null)
        {
            if (copiedData is BuildingData)
            {
                var copyBuildingData = (BuildingData)copiedData;
                invalidReason = BlockValidator.CalcValidityBuilding(copyBuildingData.type, actualPosition, copyBuildingData.facingDir);
                return;
            }
            else if (copiedData is AgentData)
            {
                var copyAgentData = (AgentData)copiedData;
                invalidReason = BlockValidator.CalcValidityWorker(actualPosition, copyAgentData.agentType);
                return;
            } 
            else if (copiedData is StructureData)
            {
                var structureData = (StructureData)copiedData;

                // first need to determine base validity which impacts whether append (if flag set)
                var targetBlock = BlockManager.Instance.GetBlock(actualPosition);
                if (targetBlock != null)
                    calculatedStructureLayerResult = targetBlock.LayerResultForPotentialStructure(structureData.structureType);

                // With appending allowed, only a Block layer conflict is fatal; otherwise anything
                // but DefaultValid counts as Occupied.
                if (GameManager.allowPasteAppending)
                {
                    // only check for block layer
                    if (calculatedStructureLayerResult == StructureLayerResult.Block)
                    {
                        invalidReason = InvalidReason.Occupied;
                        return;
                    }
                }
                else 
                {
                    // so now know not conflicting with block so check for other options 
                    if (calculatedStructureLayerResult != StructureLayerResult.DefaultValid)
                    {
                        invalidReason = InvalidReason.Occupied; // structured error reasons deferred to dedicated clipboard info
                        return;
                    }
                }

                // deal with special handling of paths as need to test against individual directions
                if (Structure.IsPath(structureData.structureType))
                {
                    if (structureData.HasProperty("includedPaths"))
                        { 
                        // pipepath
                        int includedPathsFlags = structureData.IntProperty("includedPaths");
                        // Checks each of the six path direction bits separately; one invalid
                        // direction makes the whole item invalid.
                        for (int i = 0; i < 6; ++i)
                        {
                            if (GameUtility.IsFlagSet(includedPathsFlags, i))
                            {
                                invalidReason = BlockValidator.CalcValidityStructure(actualPosition, structureData.structureType, structureData.facingDir, i, false);
                                if (invalidReason != InvalidReason.None)
                                    return;
                            }
                        }
                        return;
                    }
                    else
                    {
                        // mine - handled differently for now
                        invalidReason = BlockValidator.CalcValidityStructure(actualPosition, structureData.structureType, structureData.facingDir, -1, false); // -1 to use data from facing dir so not needed here
                        return;
                    }
                }

                else if (Structure.IsOverlay(structureData.structureType))
                {
                    invalidReason = BlockValidator.CalcValidityStructure(actualPosition, structureData.structureType, structureData.facingDir, -1, false);
                    return;
                }

                // anything else for now (not offering append as no upgrades currently)
                invalidReason = BlockValidator.CalcValidityStructure(actualPosition, structureData.structureType, structureData.facingDir, -1, false);
            }
        }
    }


    public bool IsValidPlacement()
    {
        return invalidReason == InvalidReason.None || invalidReason == InvalidReason.Ignore;
    }


    /// <summary>
    /// Returns null for entity kinds other than structure, building or conveyor, and such items
    /// skip type-specific checks.
    /// </summary>
    static PropertyList GetEntityData(WorldEntity e, int flags)
    {
        if (e is Structure)
        {
            var structureData = new StructureData();
            var structureEntity = (Structure)e;
            structureEntity.GetData(structureData);

            if (structureEntity is MultiPath)
            {
                MultiPath multiPathEntity = (MultiPath)structureEntity;
                structureData.AddInt("pd", multiPathEntity.additionalPathDef);
            }

            return structureData;
        }
        else if (e is Building)
        {
            var buildingData = ((Building)e).GetData();

            // Unless flag bit 2 is set, the copy drops inventory contents and status and power
            // values so it carries no stored resources.
            if (!GameUtility.IsShiftedFlagSet(flags, 2)) // buildings untouched by default
            {
                if (buildingData.inventory != null)
                {
                    foreach (var i in buildingData.inventory)
                        i.SetAsEmpty();
                }
                buildingData.RemoveProperty("StatusManaPower");
                buildingData.RemoveProperty("StatusFirePower");
                buildingData.RemoveProperty("StatusWaterPower");
                buildingData.RemoveProperty("StatusEarthPower");
                buildingData.RemoveProperty("StatusAirPower");
                buildingData.RemoveProperty("StatusSteam");
                buildingData.RemoveProperty("StatusFire");
                buildingData.RemoveProperty("StatusWater");
                buildingData.RemoveProperty("StatusEarth");
                buildingData.RemoveProperty("StatusAir");

                if (((Building)e).itemConsumer != null)
                {
                    // extra properties where present
                    foreach (var resPair in ((Building)e).itemConsumer.resourceValues)
                        buildingData.RemoveProperty("p_" + (int)resPair.Key);
                }
            }

            return buildingData;
        }
        else if (e is ItemConveyor)
        {
            return ((ItemConveyor)e).GetData();
        }

        return null;
    }


    /// <summary>
    /// Fixed-layer overlays keep their original height, e.g. fixed layer 9 with origin (1,0,1) and
    /// offset (2,0,0) gives (3,9,1).
    /// </summary>
    public GridPos ActualPositionForOrigin(GridPos origin)
    {
        // a fixed layer 
        if (fixedOverlayLayer > 0)
            return new GridPos(origin.x + offsetFromActionPos.x, fixedOverlayLayer, origin.z + offsetFromActionPos.z);
        // original 
        return origin.Offset(offsetFromActionPos);
    }
}
