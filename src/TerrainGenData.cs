/*
 * Holds the world-generation setup: resource generation records, the randomly available biomes, an
 * optional primary biome, the primary biome index, and an override generation function as a JSON
 * string. StoreCurrentGameState copies the first four from BlockManager. PushToGameState writes
 * the whole setup back, rebuilding the biome objects and choosing the primary biome.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine.Serialization;

[Serializable]
public class TerrainGenData
{
    // Terrain Gen
    public List<ResourceGenData> resourceGenRecords;
    public string terrainGenFunctionString;
    public List<BiomeData> biomes; // Gen functions converted back into strings
    public BiomeData optionalPrimaryBiome;
    public int primaryBiomeIndex;

    public TerrainGenData()
    {
        resourceGenRecords = new List<ResourceGenData>();
        biomes = new List<BiomeData>();
    }

    public void StoreCurrentGameState()
    {
        BlockManager blockManager = BlockManager.Instance;
        // Records and biomes are appended to the lists created in the constructor, and those lists
        // are not cleared first, so each call on the same instance adds the current state again.
        foreach (var entry in blockManager.cachedResourceConfig)
        {
            resourceGenRecords.Add(entry.Value);
        }

        primaryBiomeIndex = blockManager.primaryBiomeIndex;
        
        foreach (var biome in blockManager.randomlyAvailableBiomes)
        {
            BiomeData data = BiomeData.LoadFromBiome(biome);
            biomes.Add(data);
        }

        if (blockManager.optionalPrimaryBiome != null)
        {
            optionalPrimaryBiome = BiomeData.LoadFromBiome(blockManager.optionalPrimaryBiome);
        }
        else
        {
            optionalPrimaryBiome = null;
        }
    }

    public void PushToGameState()
    {
        BlockManager blockManager = BlockManager.Instance;
        foreach (var entry in resourceGenRecords)
        {
            // ResourceGenData has to be a reference type for the capacity assignment inside this
            // foreach to compile, so setting capacity below also updates the entry just stored in
            // the cache. Version 0 records take their capacity from the first resource
            // configuration's definition for the item, or 100 when there is none.
            blockManager.cachedResourceConfig[entry.itemType] = entry;
            if (entry.version == 0)
            {
                var def = Data.Instance.resourceConfigurations[0].DefForItem(entry.itemType);
                if (def != null)
                    entry.capacity = def.capacity;
                else
                    entry.capacity = 100;
            }
        }
        blockManager.LoadGenDataReferences();

        // The biome lists and the primary biome are reset before restoring, so nothing from the
        // previous game state survives.
        blockManager.randomlyAvailableBiomes.Clear();
        blockManager.biomeIndexCache.Clear();
        blockManager.optionalPrimaryBiome = null;

        blockManager.primaryBiomeIndex = primaryBiomeIndex;
        
        var bgSerializer = new fsSerializer();
        if (biomes != null)
        {
            foreach (var data in biomes)
            {
                Biome biome;
                // A biome with a JSON function stack is rebuilt from it, while a null or literal
                // "null" string falls back to RestoredBiome. Biomes without a function stack are
                // logged and dropped; the rest have their calculations cached before being added.
                if (data.dataString != null && data.dataString != "null")
                {
                    fsData serialized =
                        fsJsonParser.Parse(data.dataString);
                    object terrainGenStack = null;
                    bgSerializer.TryDeserialize(serialized, typeof(TerrainGenFunctionStack), ref terrainGenStack);
                    biome = new Biome((TerrainGenFunctionStack)terrainGenStack);
                }
                else
                {
                    biome = data.RestoredBiome();
                }

                if (biome.genFunction == null)
                {
                    UnityEngine.Debug.LogError("Got null function stack");
                    continue;
                }

                biome.genFunction.CacheCalculations();
                blockManager.randomlyAvailableBiomes.Add(biome);
            }
        }

        // An explicit primary biome wins; the override function string is parsed only when there
        // is none. Only a successful parse replaces the primary biome and sets primaryBiomeIndex
        // to -1, overriding the index restored above.
        if (optionalPrimaryBiome != null)
        {
            Biome biome = optionalPrimaryBiome.RestoredBiome();
            blockManager.optionalPrimaryBiome = biome;
        }
        // Restore an override function if needed
        else if (terrainGenFunctionString != null && terrainGenFunctionString != "null")
        {
            fsData serialized =
                fsJsonParser.Parse(terrainGenFunctionString);
            object terrainGenStack = null;
            var result = bgSerializer.TryDeserialize(serialized, typeof(TerrainGenFunctionStack), ref terrainGenStack);
            if (result.Succeeded)
            {
                var deserializedStack = (TerrainGenFunctionStack)terrainGenStack;
                deserializedStack.CacheCalculations();
                var biome = new Biome(deserializedStack);
                blockManager.optionalPrimaryBiome = biome;
                blockManager.primaryBiomeIndex = -1;
            }
        }
    }
}
