using UnityEngine;

/// <summary>
/// Sensor on a path node: each carrier entering the node while the sensor is active (and whose tag
/// matches its signal tag filter) sets its number to how many items the carrier holds that match
/// the item filter (all items when the filter is None), and that number is sent on.
/// </summary>
public class InventorySensor : SensorStructure
{
	public PropertyItem<ItemType> itemFilter;

	protected override void Awake() {
		base.Awake();
		itemFilter = new PropertyItem<ItemType>(OnPropertyChanged);
		logicStructure.AddPropertyFloat();
	}

	public void EvalInventory(Inventory inventory) {
		if (!IsActive() || null == inventory) {
			return;
		}
		int count = (itemFilter.value == ItemType.None) ? inventory.totalItemCount : inventory.CountFilter(itemFilter.value);
		logicStructure.floatValue.ChangeValue(count);
	}

	public override void GetData(StructureData d) {
		base.GetData(d);
		d.AddItem("itemFilter", itemFilter.value);
	}

	protected override void LoadFromData(StructureData data) {
		itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
		base.LoadFromData(data);
	}

	protected override void PasteData(StructureData data) {
		base.PasteData(data);
		itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
	}
}
