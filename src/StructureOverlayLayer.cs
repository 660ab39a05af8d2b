/// <summary>
/// Overlay layer kinds, None at 0 followed by seven named overlays.
/// </summary>
public enum StructureOverlayLayer
{
	None,
	Mana,
	Steam,
	Terrain,
	Omni,
	Grid,
	Mining,
	Water
}
