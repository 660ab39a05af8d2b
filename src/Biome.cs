using System.Collections.Generic;

/// <summary>
/// A region type of the generated map: the function stack that gives its terrain height, the
/// ground texture that overrides the default one, and per-resource adjustments to how often
/// resources appear in it.
/// </summary>
public class Biome
{
    public TerrainGenFunctionStack genFunction;

    public TerrainTextureType primaryTexture;

    /// <summary>
    /// Per item, an adjustment in hundredths added to that resource's noise threshold: positive
    /// makes the resource rarer in this biome, negative more common.
    /// </summary>
    public Dictionary<ItemType, int> resourceAdjustments;

    /// <summary>
    /// An empty biome generates no grass, resources or temples.
    /// </summary>
    public bool isEmpty;

    /// <summary>
    /// Starts with an empty function stack, so even a default biome can build a (flat) map.
    /// </summary>
    public Biome() : this(TerrainGenFunctionStack.CreateStack())
    {
    }

    public Biome(TerrainGenFunctionStack genFunction)
    {
        this.genFunction = genFunction;
        primaryTexture = TerrainTextureType.Default;
        resourceAdjustments = new Dictionary<ItemType, int>();
    }

    public float GetResourceAdjustment(ItemType itemType)
    {
        int adjustment;
        if (resourceAdjustments != null && resourceAdjustments.TryGetValue(itemType, out adjustment))
        {
            return adjustment / 100f;
        }
        return 0f;
    }
}
