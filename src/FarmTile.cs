using UnityEngine;

/// <summary>
/// Farm plot that crops are planted on. Water and fertilizer are charges from 0 to 1 that speed
/// the regrowth of the crop on the tile; the growing crop uses them up (ItemSource.UpdateGrowth).
/// Building a tile queues nearby farms for relinking; removing it requeues the buildings it was
/// linked to.
/// </summary>
public class FarmTile : Structure
{
	public ProgressValue waterAmount;
	public ProgressValue fertilizerAmount;

	protected override void Awake() {
		base.Awake();
		waterAmount = new ProgressValue(ItemType.UtilityApplyWater);
		fertilizerAmount = new ProgressValue(ItemType.UtilityApplyFertilizer);
	}

	protected override void OnCreatedFromCursor(StructureType typeToAssign) {
		base.OnCreatedFromCursor(typeToAssign);
		BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.Farm, block.Position);
	}

	public override void GetData(StructureData d) {
		base.GetData(d);
		d.AddFloat("water", waterAmount.currentValue);
		d.AddFloat("fertilizer", fertilizerAmount.currentValue);
	}

	protected override void LoadFromData(StructureData data) {
		base.LoadFromData(data);
		waterAmount.InitializeValue(data.FloatProperty("water"));
		fertilizerAmount.InitializeValue(data.FloatProperty("fertilizer"));
	}

	public override void RemoveFromGame(bool updateMetadata) {
		if (updateMetadata && null != dynamicLinkedBuildings) {
			foreach (Building building in dynamicLinkedBuildings) {
				BlockManager.Instance.TryQueueMetadata(building.block.Position);
			}
		}
		base.RemoveFromGame(updateMetadata);
	}
}
