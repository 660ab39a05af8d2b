using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

/// <summary>
///  This is the encapsulated representation of a biome.
///  It should serialize/deserialize neat, and contain the whole representation of a biome.
/// </summary>
public class BiomeData
{
    public string dataString;

    public TerrainGenFunctionStack genFunction;

    public List<ItemCount> resourceAdjustments;

    public TerrainTextureType primaryTexture;

    //Converts a biome into a BiomeData
    public static BiomeData LoadFromBiome(Biome b)
    {
        var data = new BiomeData();
        data.genFunction = b.genFunction;
        data.primaryTexture = b.primaryTexture;
        // An empty dictionary leaves resourceAdjustments null rather than an empty list, and
        // RestoredBiome accepts both.
        if (b.resourceAdjustments.Count > 0)
        {
            data.resourceAdjustments = new List<ItemCount>();
            foreach (var keyValuePair in b.resourceAdjustments)
            {
                data.resourceAdjustments.Add(new ItemCount(keyValuePair.Key, keyValuePair.Value));
            }
        }

        return data;
    }

    //Generates a biome is restored from the Data
    public Biome RestoredBiome()
    {
        Biome biome = new Biome();
        biome.genFunction = genFunction;
        biome.primaryTexture = primaryTexture;
        if (resourceAdjustments != null)
        {
            foreach (var item in resourceAdjustments)
            {
                // Later entries for the same item type overwrite earlier ones.
                biome.resourceAdjustments[item.itemType] = item.count;
            }
        }

        // A stack with no functions marks the biome empty; genFunction must not be null here or
        // this throws.
        if (biome.genFunction.functions.Count == 0)
        {
            biome.isEmpty = true;
        }

        return biome;
    }
}
