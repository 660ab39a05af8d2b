/// <summary>
/// A structure that draws power from a network (conveyor belts and powered rails).
/// </summary>
public class PowerConsumer
{
	public Structure structure;

	/// <summary>
	/// The power the structure's type draws (Structure.PowerConsumed).
	/// </summary>
	public int powerConsumed;

	/// <summary>
	/// Whether a producer of its network turned at the last recalculation.
	/// </summary>
	public bool isPowered;

	public PowerConsumer(Structure structure) {
		this.structure = structure;
		powerConsumed = Structure.PowerConsumed(structure.type);
	}
}
