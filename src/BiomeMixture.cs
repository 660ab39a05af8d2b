/// <summary>
/// One weighted biome in the blend at a world position, filled by
/// BlockManager.CalcBiomeMixtureAtWorldPosition. biomeIndex -1 means the optional primary biome.
/// </summary>
public class BiomeMixture
{
    public int biomeIndex;
    public float distance;
    public float rawAmount;
    public float normalizedAmount;

    /// <summary>
    /// An unused slot: no weight, so it adds nothing to the blended height.
    /// </summary>
    public void Clear()
    {
        biomeIndex = -1;
        distance = 0f;
        rawAmount = 0f;
        normalizedAmount = 0f;
    }
}
