/*
 * Logic block on an item path that filters, blocks or redirects items by an item filter and an
 * active flag. The item filter, signal tag filter and active flag all report changes to
 * OnPropertyChanged, and the active flag starts true. While active, Blocker rejects matching items
 * and Filter passes only matching ones. Pusher, Splitter and Sorter refuse output in the direction
 * opposite their facing. When inactive, or for any other type, the base rule decides.
 */
using UnityEngine;

public class PathLogicStructure : LogicBlockStructure
{
	public PropertyItem<ItemType> itemFilter;

	public SpriteRenderer typeSpriteRender;

	public SpriteRenderer itemSpriteRender;

	protected override void Awake()
	{
		base.Awake();
		itemFilter = new PropertyItem<ItemType>(OnPropertyChanged);
		InitLogic();
		// Created after InitLogic, which sets up the logic structure this property is attached to.
		logicStructure.activeState = new PropertyItem<bool>(OnPropertyChanged);
		logicStructure.activeState.InitializeValue(initialValue: true);
	}

	protected override void LoadDef(StructureType typeToAssign)
	{
		base.LoadDef(typeToAssign);
		// Recreated on every definition load, replacing any earlier filter property.
		signalTagFilter = new PropertyItem<string>(OnPropertyChanged);
	}

	public override void GetData(StructureData d)
	{
		base.GetData(d);
		d.AddItem("itemFilter", itemFilter.value);
	}

	protected override void LoadFromData(StructureData data)
	{
		// The filter is set before the base load runs.
		itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
		base.LoadFromData(data);
	}

	protected override void PasteData(StructureData data)
	{
		base.PasteData(data);
		itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
	}

	public override void UpdateDisplay()
	{
		base.UpdateDisplay();
		itemSpriteRender.sprite = IconManager.SpriteForBlockItem(itemFilter.value);
		// The item icon is drawn smaller and semi-transparent over the block-type icon, both using
		// the block's current overlay layer.
		itemSpriteRender.size = new Vector2(0.64f, 0.64f);
		itemSpriteRender.color = new Color(1f, 1f, 1f, 0.7f);
		typeSpriteRender.sprite = IconManager.SpriteForLogicBlockRender(type);
		typeSpriteRender.size = new Vector2(1f, 1f);
		StructureOverlayLayer layer = block.CurrentGridLayer();
		MaterialManager.AssignToOverlayLogisticSprite(typeSpriteRender, layer);
		MaterialManager.AssignToOverlayLogisticSprite(itemSpriteRender, layer);
	}

	public override void OnDoubleClick()
	{
		base.OnDoubleClick();
		if (itemFilter != null)
		{
			Menu.Instance.itemFilterPanel.ShowFromPropertyItem(itemFilter);
		}
	}

	public override bool CanSpawnOutputItem(ItemType t, int outputDir)
	{
		if (IsActive())
		{
			if (type == StructureType.Blocker)
			{
				return !Item.MatchesPackageFilter(t, itemFilter.value);
			}
			if (type == StructureType.Filter)
			{
				return Item.MatchesPackageFilter(t, itemFilter.value);
			}
			if (type == StructureType.Pusher || type == StructureType.Splitter || type == StructureType.Sorter)
			{
				// Example: facing east, output west is refused and every other direction is
				// allowed.
				return facingDir != GridData.Inverse(outputDir);
			}
		}
		return base.CanSpawnOutputItem(t, outputDir);
	}
}
