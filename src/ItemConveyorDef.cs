/// <summary>
/// The definition of an item conveyor (a worker, cart, boat or other mover): whether the player
/// may use it and what placing one costs.
/// </summary>
public class ItemConveyorDef
{
	public ItemType type;
	public bool enabled;
	public readonly ItemList cost;

	public ItemConveyorDef(ItemType type)
	{
		// Starts enabled and free, like the other definitions.
		this.type = type;
		enabled = true;
		cost = new ItemList();
	}
}
