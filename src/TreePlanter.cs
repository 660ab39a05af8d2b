/*
 * A placeable structure tied to foresters. Placing it queues nearby forester buildings for a
 * metadata update, and removing it with metadata updates queues the blocks of every dynamically
 * linked building, so those buildings recompute their links.
 */
using UnityEngine;

public class TreePlanter : Structure
{
    protected override void OnCreatedFromCursor(StructureType type)
    {
        base.OnCreatedFromCursor(type);
        BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.Forester, block.Position);
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        if(updateMetadata)
        {
            foreach(Building building in dynamicLinkedBuildings)
            {
                BlockManager.Instance.TryQueueMetadata(building.block.Position);
            }
        }

        base.RemoveFromGame(updateMetadata);
    }

    void CheckLinkedBuildingsForRecipeActivation()
    {
        foreach (Building linkedBuilding in dynamicLinkedBuildings)
        {
            linkedBuilding.ScanForRecipeState(ProductionState.LinkableOutputFull);
        }
    }
}
