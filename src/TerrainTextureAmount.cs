/// <summary>
/// The weight of one splat texture at a terrain texel.
/// </summary>
public struct TerrainTextureAmount
{
    public TerrainTextureType type;
    public float amount;

    public TerrainTextureAmount(TerrainTextureType type, float amount)
    {
        this.type = type;
        this.amount = amount;
    }
}
