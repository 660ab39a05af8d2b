using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Hands out the icon of an item, building, structure, tool and the like: one sprite per value,
/// loaded once from Resources/Icons/&lt;kind&gt;/&lt;name&gt; and kept. A custom item's own icon (its
/// ItemDef sprite) comes before the built-in one. The named sprites below are the interface's icons.
/// </summary>
public class IconManager : MonoBehaviour
{
	public Sprite accessInput;

	public Sprite accessOutput;

	public Sprite actionBuild;

	public Sprite actionMove;

	public Sprite actionPause;

	public Sprite actionPlaceGroup;

	public Sprite actionUnpause;

	public Sprite activeStateOff;

	public Sprite activeStateOn;

	public Sprite agentIdle;

	public Sprite agentSleep;

	public Sprite alertNoBuilding;

	public Sprite alertNoCrops;

	public Sprite alertNoMinerals;

	public Sprite alertNoPath;

	public Sprite alertNoPipe;

	public Sprite alertNoRail;

	public Sprite alertNoRecipe;

	public Sprite alertNoResearch;

	public Sprite alertNoTrees;

	public Sprite alertNoWaterToFish;

	public Sprite alertNoWorkers;

	public Sprite alertUpgradeReady;

	public Sprite backButton;

	public Sprite baseBuilding;

	public Sprite basicAlert;

	public Sprite categoryPower;

	public Sprite elementalAirBoost;

	public Sprite elementalEarthBoost;

	public Sprite elementalFireBoost;

	public Sprite elementalWaterBoost;

	public Sprite filterSchoolKnowledge;

	public Sprite happinessGeneral;

	public Sprite house;

	public Sprite inputLMB;

	public Sprite inputMMB;

	public Sprite inputRMB;

	public Sprite invalidAction;

	public Sprite itemTooltipHarvestSource;

	public Sprite itemTooltipProducingBuilding;

	public Sprite itemTooltipResearchUnlock;

	public Sprite itemTooltipSellableValue;

	public Sprite mathOperatorAdd;

	public Sprite mathOperatorSubtract;

	public Sprite menuQuestionMark;

	public Sprite move;

	public Sprite omnistone;

	public Sprite pickaxe;

	public Sprite powerElementalAir;

	public Sprite powerElementalEarth;

	public Sprite powerElementalFire;

	public Sprite powerElementalWater;

	public Sprite powerMana;

	public Sprite powerManaConnector;

	public Sprite productionTime;

	public Sprite sleep;

	public Sprite stamina;

	public Sprite star;

	public Sprite terrainGenNoise;

	public Sprite terrainGenStack;

	public Sprite upgrade;

	public Sprite water;

	public Sprite waterBlock;

	public Sprite woodAxe;

	public Sprite worker;

	private static IconManager instance;

	// Loaded sprites by their path below Resources.
	private static readonly Dictionary<string, Sprite> cachedSprites = new Dictionary<string, Sprite>();

	public static IconManager Instance => instance;

	private void Awake()
	{
		instance = this;
		// Interface icons that the prefab leaves unassigned are loaded from Icons/Interface by
		// their field name.
		foreach (FieldInfo field in typeof(IconManager).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (field.FieldType == typeof(Sprite) && (Sprite)field.GetValue(this) == null)
			{
				field.SetValue(this, CachedSprite("Interface", field.Name));
			}
		}
	}

	private static Sprite CachedSprite(string kind, string name)
	{
		string path = "Icons/" + kind + "/" + name;
		Sprite sprite;
		if (!cachedSprites.TryGetValue(path, out sprite) || sprite == null)
		{
			sprite = Resources.Load<Sprite>(path);
			cachedSprites[path] = sprite;
		}
		return sprite;
	}

	/// <summary>
	/// None has no icon (null); see SpriteForNoneItem.
	/// </summary>
	public static Sprite SpriteForItem(ItemType t)
	{
		if (t == ItemType.None)
		{
			return null;
		}
		ItemDef def = Crafting.GetCachedItemDef(t);
		if (def != null && def.sprite != null)
		{
			return def.sprite;
		}
		return CachedSprite("Items", t.ToString());
	}

	public static Sprite SpriteForNoneItem()
	{
		return CachedSprite("Items", ItemType.None.ToString());
	}

	/// <summary>
	/// The icon of an item where it stands on a logistic block in the world.
	/// </summary>
	public static Sprite SpriteForBlockItem(ItemType t)
	{
		if (t == ItemType.None)
		{
			return null;
		}
		return CachedSprite("BlockItems", t.ToString());
	}

	public static Sprite SpriteForNaturalResource(ItemType t)
	{
		return CachedSprite("NaturalResources", t.ToString());
	}

	public static Sprite SpriteForSellCategory(ItemType category)
	{
		return CachedSprite("SellCategories", category.ToString());
	}

	/// <summary>
	/// A house tier counted from 1, in its locked or its reached form.
	/// </summary>
	public static Sprite SpriteForItemTier(int tier, bool isLocked)
	{
		return CachedSprite("ItemTiers", "Tier" + tier + (isLocked ? "Locked" : string.Empty));
	}

	public static Sprite SpriteForBuilding(BuildingType t)
	{
		return CachedSprite("Buildings", t.ToString());
	}

	/// <summary>
	/// The same path as the structure definitions' icons (Data), so both give one sprite.
	/// </summary>
	public static Sprite SpriteForStructure(StructureType t)
	{
		return CachedSprite("Structures", t.ToString());
	}

	/// <summary>
	/// How a logic block shows its type in the world.
	/// </summary>
	public static Sprite SpriteForLogicBlockRender(StructureType t)
	{
		return CachedSprite("LogicBlocks", t.ToString());
	}

	public static Sprite SpriteForCursorTool(CursorTool t)
	{
		return CachedSprite("CursorTools", t.ToString());
	}

	public static Sprite SpriteForFarmAction(FarmingAction f)
	{
		return CachedSprite("FarmingActions", f.ToString());
	}

	/// <summary>
	/// A recipe shows its first output; a recipe without outputs has its own icon.
	/// </summary>
	public static Sprite SpriteForRecipe(Recipe recipe)
	{
		if (recipe == null)
		{
			return SpriteForNoneItem();
		}
		if (recipe.cachedOutput.Count > 0)
		{
			return SpriteForItem(recipe.cachedOutput[0].itemType);
		}
		return CachedSprite("Recipes", recipe.type.ToString());
	}

	public static Sprite SpriteForEntity(EntityId id)
	{
		switch (id.type)
		{
		case EntityType.Building:
			return SpriteForBuilding(id.AsBuilding);
		case EntityType.Structure:
			return SpriteForStructure(id.AsStructure);
		case EntityType.Recipe:
			return SpriteForRecipe(Crafting.GetRecipe(id.AsRecipe));
		case EntityType.ItemConveyor:
			return SpriteForItem(id.AsItemConveyor);
		case EntityType.Item:
			return SpriteForItem(id.AsItem);
		case EntityType.CursorTool:
			return SpriteForCursorTool(id.AsCursorTool);
		case EntityType.FarmingAction:
			return SpriteForFarmAction(id.AsFarmingAction);
		case EntityType.NaturalResource:
			return SpriteForNaturalResource(Item.ItemFromNaturalResource(id.AsNaturalResource));
		default:
			return SpriteForNoneItem();
		}
	}

	/// <summary>
	/// Connector arrows of pipes and previews: input or output.
	/// </summary>
	public static Sprite SpriteForConnectorAccess(AccessType access)
	{
		return CachedSprite("ConnectorAccess", access.ToString());
	}

	public static Sprite SpriteForAccess(AccessType access)
	{
		switch (access)
		{
		case AccessType.In:
			return Instance.accessInput;
		case AccessType.Out:
			return Instance.accessOutput;
		default:
			return CachedSprite("Access", access.ToString());
		}
	}

	public static Sprite SpriteForToggleState(bool isOn)
	{
		return isOn ? Instance.activeStateOn : Instance.activeStateOff;
	}

	public static Sprite SpriteForTriggerType(AgentTriggerType t)
	{
		return CachedSprite("TriggerTypes", t.ToString());
	}

	public static Sprite SpriteForLogic(LogicGateType t)
	{
		return CachedSprite("LogicGates", t.ToString());
	}

	public static Sprite SpriteForSlot(SlotType t)
	{
		return CachedSprite("Slots", t.ToString());
	}

	public static Sprite SpriteForAction(TargetAction action)
	{
		return CachedSprite("TargetActions", action.ToString());
	}

	/// <summary>
	/// Only add and subtract have an operator icon; the others give null.
	/// </summary>
	private static Sprite SpriteForMathOperator(MathOperator op)
	{
		switch (op)
		{
		case MathOperator.Add:
			return Instance.mathOperatorAdd;
		case MathOperator.Subtract:
			return Instance.mathOperatorSubtract;
		default:
			return null;
		}
	}

	/// <summary>
	/// The icon of any displayable object: the kinds above by their type, any other enum value from
	/// Icons/&lt;enum name&gt;/&lt;value&gt;; null for anything else.
	/// </summary>
	public static Sprite GetSprite(object obj)
	{
		switch (obj)
		{
		case null:
			return null;
		case EntityId id:
			return SpriteForEntity(id);
		case EnumObject enumObject:
			return enumObject.GetSprite();
		case ItemType item:
			return SpriteForItem(item);
		case BuildingType building:
			return SpriteForBuilding(building);
		case StructureType structure:
			return SpriteForStructure(structure);
		case CursorTool tool:
			return SpriteForCursorTool(tool);
		case FarmingAction farmingAction:
			return SpriteForFarmAction(farmingAction);
		case NaturalResource naturalResource:
			return SpriteForNaturalResource(Item.ItemFromNaturalResource(naturalResource));
		case Recipe recipe:
			return SpriteForRecipe(recipe);
		case RecipeType recipeType:
			return SpriteForRecipe(Crafting.GetRecipe(recipeType));
		case MathOperator op:
			return SpriteForMathOperator(op);
		case AccessType access:
			return SpriteForAccess(access);
		case AgentTriggerType trigger:
			return SpriteForTriggerType(trigger);
		case LogicGateType logic:
			return SpriteForLogic(logic);
		case SlotType slot:
			return SpriteForSlot(slot);
		case TargetAction action:
			return SpriteForAction(action);
		case bool toggleState:
			return SpriteForToggleState(toggleState);
		case Enum value:
			return CachedSprite(value.GetType().Name, value.ToString());
		default:
			return null;
		}
	}
}
