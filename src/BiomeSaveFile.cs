/*
 * Saves a biome's generation stack, primary texture and resource adjustments as a JSON file with
 * FullSerializer, and reads such files back, including the default biomes shipped under the
 * "Biomes" resources folder. All the static methods share one serializer that is created on first
 * use, so each entry point calls ConfigureProcessor before touching it. Save turns the biome's
 * dictionary of resource adjustments into a list of ItemCount pairs, then serializes the data,
 * pretty-prints it and passes the text to FileManager under the generation stack's display name.
 */
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

public class BiomeSaveFile
{
    public TerrainGenFunctionStack rootStack = null;

    public TerrainTextureType primaryTextureType;

    public List<ItemCount> resourceAdjustments = null;

    private static fsSerializer _serializer;

    /// <summary>
    /// Only the first call builds the serializer; later calls return at once.
    /// </summary>
    private static void ConfigureProcessor()
    {
        if (_serializer != null)
            return;
        _serializer = new fsSerializer();
    }

    public static void Save(Biome biome)
    {
        //Process the biome into the file
        var file = new BiomeSaveFile();
        ConfigureProcessor();
        file.rootStack = biome.genFunction;
        file.primaryTextureType = biome.primaryTexture;
        if (biome.resourceAdjustments != null)
        {
            // An empty dictionary leaves resourceAdjustments null, the same as when the biome has
            // no dictionary at all.
            if (biome.resourceAdjustments.Count > 0)
            {
                file.resourceAdjustments = new List<ItemCount>();
                foreach (var item in biome.resourceAdjustments)
                {
                    file.resourceAdjustments.Add(new ItemCount(item.Key, item.Value));
                }
            }
        }

        //Serialize the biome
        fsData data;
        fsResult fsResult = _serializer.TrySerialize(typeof(BiomeSaveFile), file, out data);
        // On failure the error is logged and nothing is written.
        if (fsResult.Failed)
        {
            Debug.LogError("ERROR SAVING BIOME FILE: " + fsResult.FormattedMessages);
            return;
        }

        string finalJson = fsJsonPrinter.PrettyJson(data);
        if (finalJson == null)
            return;

        FileManager.SaveFileContentsAs(biome.genFunction.displayName, FileType.Biome, Platform.Instance.GetFileSource(), finalJson);
    }

    // Attempts to process and deserialize a string from a file into a BiomeSaveFile data structure.
    public static BiomeSaveFile TryProcessContents(string fileContents)
    {
        ConfigureProcessor();

        fsData data = fsJsonParser.Parse(fileContents);
        object deserialized = null;
        _serializer.TryDeserialize(data, typeof(BiomeSaveFile), ref deserialized);

        var file = (BiomeSaveFile)deserialized;
        return file;
    }

    public static List<BiomeSaveFile> DefaultBiomeFiles()
    {
        var returnList = new List<BiomeSaveFile>();
        // Parses every TextAsset in a Resources folder named Biomes, one BiomeSaveFile per asset,
        // in the order LoadAll returns them.
        var allBiomeTexts = Resources.LoadAll<TextAsset>("Biomes");
        foreach (var biomeText in allBiomeTexts)
        {
            var file = TryProcessContents(biomeText.text);
            returnList.Add(file);
        }

        return returnList;
    }
}
