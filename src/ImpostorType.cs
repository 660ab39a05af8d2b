/// <summary>
/// Impostor kinds with explicit codes: Spherical 0, Octahedron 1, HemiOctahedron 2.
/// </summary>
public enum ImpostorType
{
	Spherical = 0,
	Octahedron = 1,
	HemiOctahedron = 2
}
