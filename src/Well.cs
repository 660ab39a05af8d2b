/*
 * Switches the water material between full and empty as the stored water count crosses zero.
 * isWaterDisplayed caches the state last shown, so the material is only reassigned when that state
 * changes.
 */
using JalleLor.Common;
using UnityEngine;

public class Well : Building
{
	const int MaxWellPath = 10;
	const int MaxWellRadius = 7;
	public const int MaxTileCount = 185;
	public Material emptyMaterial;
	public Material fullMaterial;
	public MeshRenderer waterRenderer;
	bool isWaterDisplayed = false;

	public override Vector3 CubeHighlightSize()
	{
		return new Vector3(1.1f, 1f, 1.1f);
	}
	protected override void LoadFromData(BuildingData data)
	{
		base.LoadFromData(data);
		// Set directly on load so the display matches the saved inventory before any inventory
		// change is processed.
		isWaterDisplayed = inventory.Count(ItemType.Water) > 0;
		UpdateWellDisplay();
	}

	private void UpdateWellDisplay()
	{
		waterRenderer.sharedMaterial = isWaterDisplayed ? fullMaterial : emptyMaterial;
	}

	public override void ProcessInventoryChange(InventoryChangeMode pendingInventoryChange)
	{
		base.ProcessInventoryChange(pendingInventoryChange);
		int waterCount = inventory.Count(ItemType.Water);
		// Only a transition between none and some water updates the material; changes such as
		// going from 3 to 5 leave it alone.
		if ((waterCount > 0) != isWaterDisplayed)
		{
			isWaterDisplayed = waterCount > 0;
			UpdateWellDisplay();
		}
	}
}
