using System;

/// <summary>
/// Names one entity of any kind: intId is the value of the enum that type refers to (see
/// EntityType). Used as a dictionary key, so equality and hash are by value.
/// </summary>
[Serializable]
public struct EntityId : IEquatable<EntityId>
{
	/// <summary>
	/// Ids from here up are entities added by a rule set (RuleSet.GetNextId starts here).
	/// </summary>
	const int firstCustomId = 1000000;

	public int intId;
	public EntityType type;

	public EntityId(int intId, EntityType type)
	{
		this.intId = intId;
		this.type = type;
	}

	public static EntityId FromItem(ItemType t)
	{
		return new EntityId((int)t, EntityType.Item);
	}

	public static EntityId FromRecipe(RecipeType r)
	{
		return new EntityId((int)r, EntityType.Recipe);
	}

	public static EntityId FromNaturalResource(NaturalResource r)
	{
		return new EntityId((int)r, EntityType.NaturalResource);
	}

	/// <summary>
	/// The natural resource that yields the item.
	/// </summary>
	public static EntityId FromNaturalResource(ItemType t)
	{
		return FromNaturalResource(Item.NaturalResourceFromItem(t));
	}

	public bool isCustom => intId >= firstCustomId;

	public BuildingType AsBuilding => (BuildingType)intId;
	public StructureType AsStructure => (StructureType)intId;
	public RecipeType AsRecipe => (RecipeType)intId;
	public ItemType AsItem => (ItemType)intId;
	public ItemType AsItemConveyor => (ItemType)intId;
	public CursorTool AsCursorTool => (CursorTool)intId;
	public FarmingAction AsFarmingAction => (FarmingAction)intId;
	public NaturalResource AsNaturalResource => (NaturalResource)intId;

	public bool TryAsBuilding(out BuildingType result)
	{
		result = AsBuilding;
		return type == EntityType.Building;
	}

	public bool TryAsStructure(out StructureType result)
	{
		result = AsStructure;
		return type == EntityType.Structure;
	}

	public bool TryAsRecipe(out RecipeType result)
	{
		result = AsRecipe;
		return type == EntityType.Recipe;
	}

	public bool TryAsItem(out ItemType result)
	{
		result = AsItem;
		return type == EntityType.Item;
	}

	public bool TryAsConveyor(out ItemType result)
	{
		result = AsItemConveyor;
		return type == EntityType.ItemConveyor;
	}

	public bool TryAsCursorTool(out CursorTool result)
	{
		result = AsCursorTool;
		return type == EntityType.CursorTool;
	}

	public bool TryAsFarmingAction(out FarmingAction result)
	{
		result = AsFarmingAction;
		return type == EntityType.FarmingAction;
	}

	public bool Equals(EntityId other)
	{
		return intId == other.intId && type == other.type;
	}

	public override bool Equals(object obj)
	{
		return obj is EntityId other && Equals(other);
	}

	public override int GetHashCode()
	{
		return intId * 16 + (int)type;
	}

	/// <summary>
	/// The kind and the enum name, e.g. "Building Farm".
	/// </summary>
	public override string ToString()
	{
		switch (type)
		{
		case EntityType.Building:
			return type + " " + AsBuilding;
		case EntityType.Structure:
			return type + " " + AsStructure;
		case EntityType.Recipe:
			return type + " " + AsRecipe;
		case EntityType.Item:
		case EntityType.ItemConveyor:
			return type + " " + AsItem;
		case EntityType.CursorTool:
			return type + " " + AsCursorTool;
		case EntityType.FarmingAction:
			return type + " " + AsFarmingAction;
		case EntityType.NaturalResource:
			return type + " " + AsNaturalResource;
		}
		return type + " " + intId;
	}
}
