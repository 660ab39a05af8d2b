/// <summary>
/// An item conveyor's definition together with what its agent loads on creation
/// (ItemConveyor.LoadDef): its base speed, whether it plants, and the filter of what it harvests.
/// </summary>
public class AgentDefinition : ItemConveyorDef
{
	public bool canPlant;
	public float defaultSpeed;
	public ItemType harvestableFilter;

	public AgentDefinition(ItemType type) : base(type)
	{
		harvestableFilter = ItemType.None;
	}
}
