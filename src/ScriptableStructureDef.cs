using UnityEngine;

[CreateAssetMenu(fileName = "Structure Def", menuName = "New Structure Def")]
public class ScriptableStructureDef : ScriptableObject
{
	public string type;
    public bool enabled;
    public bool usesBlockCursor;
    public bool isDirectionAgnostic;
    /// <summary>
    /// Paired with fillState and the anchor patterns, which set the structure's footprint on the
    /// terrain.
    /// </summary>
    public bool requiresTerrainBase; // If this structure forces a cut to level ground

    public StructureCategory category;

    // Force shape.
    public GroundFillState fillState;
    public AnchorPattern anchorPattern;
    public AnchorPattern externalAnchorPattern;

    public StructureOverlayLayer overlayLayer;
    public StructureEquivalenceLayer equivalenceLayer;
	public NavPathType navTypeForCenter;
	public NavPathType navTypeForTop;
	public WaterPermeability waterPermeability;
	public TerrainTextureType terrainTextureOverwrite;
    
    // Can keep scene object references out of the .asset dir, because scene object references can't be loaded at runtime.
    public GameObject prefab;

    // It's useful to have a separate icon specifically because it retains sprite packing.
    public Sprite icon;
}
