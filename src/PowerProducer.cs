/// <summary>
/// A structure that drives a power network (a water wheel on a drive shaft network).
/// </summary>
public class PowerProducer
{
	public Structure structure;

	public PowerProducer(Structure structure) {
		this.structure = structure;
	}

	/// <summary>
	/// An active producer turns; a water wheel only while its output is above 0.
	/// </summary>
	public bool IsProducing() {
		if (!structure.IsActive()) {
			return false;
		}
		WaterWheel wheel = structure as WaterWheel;
		return wheel == null || wheel.outputPercent > 0f;
	}
}
