using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Saved representation of a building
/// </summary>
[Serializable]
public class BuildingData : PropertyList
{
    [XmlAttribute("id")]
    public uint targetID;

    [XmlAttribute("t")]
    public BuildingType type;

    [XmlAttribute("f")]
    public int facingDir;

    //Save just the names of recipes.  Buildings may have multiple as of version 0.033

    [XmlAttribute("ar")]
    public string legacyActiveRecipe;

    [XmlArray("ActiveRecipes")]
    [XmlArrayItem("RecipeInstance")]
    public List<RecipeInstance> currentlyAssignedRecipes;
    public RecipeInstance recipeInstance;

    //Persisting information on progress
    [XmlAttribute("ps")]
    public string legacyProductionState;
    [XmlAttribute("lv")]
    public int upgradeLevel;

    [XmlAttribute("p")]
    public float productionProgress;
    //Slots that this building had.
    [XmlArray("i")]
    [XmlArrayItem("s")]
    public List<ItemSlot> inventory;

    //Is this building a unfinished construct?
    [XmlAttribute("c")]
    public string isConstruction = null;

    //If this is a construction, does it have any outstanding upgrades?
    [XmlArray("upgrades")]
    [XmlArrayItem("upgrade")]
    public List<RecipeCount> upgradeList;

    public string environmentalEffect;

    public BuildingData()
    {
    }

    public void ConfigurePreview(GameObject previewObject, GridPos anchor)
    {
        // Places the preview at the anchor's world position, facing the saved direction.
        previewObject.transform.position = anchor.WorldVector;
        previewObject.transform.rotation = GridData.RotationForDir(facingDir);
    }

    public override void RotateData(bool reverse)
    {
        // Rotates one step, anticlockwise or clockwise by sign, matching the block position
        // rotation.
        facingDir = GridData.Rotate(facingDir, reverse ? -1 : 1);
    }
}
