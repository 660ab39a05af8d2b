/// <summary>
/// Structure equivalence layers, None at 0 followed by five named layers.
/// </summary>
public enum StructureEquivalenceLayer
{
	None,
	WorkerPaths,
	ConveyorBelts,
	Overlays,
	Scaffolds,
	Rails
}
