using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a rule set changes about one entity. A null member (or a rule missing from rules) keeps
/// the entity's default; GameManager.ApplyRuleSet writes the others into the cached definitions.
/// Written by EntityOverrideConverter.
/// </summary>
public class EntityOverride
{
	public EntityId entityId;

	public PropertyItem<bool> enabled;
	public ItemList cost;
	public ItemList inputs;
	public ItemList outputs;
	public PropertyItem<float> productionTime;
	/// <summary>
	/// RecipeType values; replaces the building's default recipe list.
	/// </summary>
	public List<int> recipes;
	public string name;
	public ItemList sellValue;
	/// <summary>
	/// The remaining entity properties (those with a RuleSet.KeyForProperty key), boxed as the
	/// readers expect them: int, float, int[] or ItemList.
	/// </summary>
	public Dictionary<CreateGameProperty, object> rules;

	byte[] _iconTextureBytes;
	/// <summary>
	/// The encoded image of a custom icon; setting it marks the sprite stale.
	/// </summary>
	public byte[] iconTextureBytes
	{
		get { return _iconTextureBytes; }
		set
		{
			_iconTextureBytes = value;
			isIconSpriteStale = true;
		}
	}

	[NonSerialized]
	public Sprite sprite;
	[NonSerialized]
	public bool isIconSpriteStale;

	public EntityOverride()
	{
	}

	public EntityOverride(EntityId entityId)
	{
		this.entityId = entityId;
	}

	/// <summary>
	/// The enabled override, else the entity's default state, so an override of other properties
	/// does not change whether the entity is enabled.
	/// </summary>
	public bool isEnabled
	{
		get
		{
			if (enabled != null)
			{
				return enabled.value;
			}
			switch (entityId.type)
			{
			case EntityType.Building:
				return Data.IsBuildingEnabledDefault(entityId.AsBuilding);
			case EntityType.Structure:
				return Data.IsStructureEnabledDefault(entityId.AsStructure);
			case EntityType.Item:
				return Data.IsItemEnabledDefault(entityId.AsItem);
			case EntityType.NaturalResource:
				return Data.IsItemEnabledDefault(Item.ItemFromNaturalResource(entityId.AsNaturalResource));
			case EntityType.Recipe:
				return Data.IsRecipeEnabledDefault(entityId.AsRecipe);
			case EntityType.ItemConveyor:
				return Data.IsItemConveyorEnabledDefault(entityId.AsItemConveyor);
			case EntityType.CursorTool:
				return Data.IsCursorToolEnabledDefault(entityId.AsCursorTool);
			case EntityType.FarmingAction:
				return Data.IsFarmingActionEnabledDefault(entityId.AsFarmingAction);
			}
			return true;
		}
	}

	/// <summary>
	/// Properties with a member of their own are stored there (the value's type must match the
	/// member: bool, ItemList, float, List&lt;int&gt;, string or byte[]); any other goes into rules.
	/// </summary>
	public void SetEntityRule(CreateGameProperty p, object nextValue)
	{
		switch (p)
		{
		case CreateGameProperty.ObjectPropertyEnabled:
			enabled = new PropertyItem<bool>((bool)nextValue);
			return;
		case CreateGameProperty.ObjectPropertyCost:
			cost = (ItemList)nextValue;
			return;
		case CreateGameProperty.ObjectPropertyInput:
			inputs = (ItemList)nextValue;
			return;
		case CreateGameProperty.ObjectPropertyOutput:
			outputs = (ItemList)nextValue;
			return;
		case CreateGameProperty.ObjectPropertyProductionTime:
			productionTime = new PropertyItem<float>((float)nextValue);
			return;
		case CreateGameProperty.ObjectPropertyPotentialRecipes:
			recipes = (List<int>)nextValue;
			return;
		case CreateGameProperty.ObjectPropertyName:
			name = (string)nextValue;
			return;
		case CreateGameProperty.ObjectPropertyIcon:
			iconTextureBytes = (byte[])nextValue;
			return;
		case CreateGameProperty.ObjectPropertySellValue:
			sellValue = (ItemList)nextValue;
			return;
		}
		if (rules == null)
		{
			rules = new Dictionary<CreateGameProperty, object>(new CreateGamePropertyComparer());
		}
		rules[p] = nextValue;
	}

	public bool TryGetEntityRule(CreateGameProperty p, out object value)
	{
		if (rules == null)
		{
			value = null;
			return false;
		}
		return rules.TryGetValue(p, out value);
	}

	public bool IsPropertyModified(CreateGameProperty p)
	{
		switch (p)
		{
		case CreateGameProperty.ObjectPropertyEnabled:
			return enabled != null;
		case CreateGameProperty.ObjectPropertyCost:
			return cost != null;
		case CreateGameProperty.ObjectPropertyInput:
			return inputs != null;
		case CreateGameProperty.ObjectPropertyOutput:
			return outputs != null;
		case CreateGameProperty.ObjectPropertyProductionTime:
			return productionTime != null;
		case CreateGameProperty.ObjectPropertyPotentialRecipes:
			return recipes != null;
		case CreateGameProperty.ObjectPropertyName:
			return name != null;
		case CreateGameProperty.ObjectPropertyIcon:
			return iconTextureBytes != null;
		case CreateGameProperty.ObjectPropertySellValue:
			return sellValue != null;
		}
		return rules != null && rules.ContainsKey(p);
	}

	public void ResetPropertyToDefault(CreateGameProperty p)
	{
		switch (p)
		{
		case CreateGameProperty.ObjectPropertyEnabled:
			enabled = null;
			return;
		case CreateGameProperty.ObjectPropertyCost:
			cost = null;
			return;
		case CreateGameProperty.ObjectPropertyInput:
			inputs = null;
			return;
		case CreateGameProperty.ObjectPropertyOutput:
			outputs = null;
			return;
		case CreateGameProperty.ObjectPropertyProductionTime:
			productionTime = null;
			return;
		case CreateGameProperty.ObjectPropertyPotentialRecipes:
			recipes = null;
			return;
		case CreateGameProperty.ObjectPropertyName:
			name = null;
			return;
		case CreateGameProperty.ObjectPropertyIcon:
			iconTextureBytes = null;
			sprite = null;
			return;
		case CreateGameProperty.ObjectPropertySellValue:
			sellValue = null;
			return;
		}
		if (rules != null)
		{
			rules.Remove(p);
		}
	}

	/// <summary>
	/// Builds sprite from iconTextureBytes, decoded into a texture of the image's own size.
	/// </summary>
	public void LoadIconSpriteFromTextureBytes()
	{
		isIconSpriteStale = false;
		if (iconTextureBytes == null)
		{
			sprite = null;
			return;
		}
		Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
		texture.LoadImage(iconTextureBytes);
		sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
	}
}
