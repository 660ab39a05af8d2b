using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// A block is a section of the grid, represented on a disk.  This object is just a representation of a saved block, with all of the objects that block had in it.  
/// </summary>
[System.Serializable]
public class BlockData
{
    public WaterData water;
    public StructureData structure;  //normal structures, not building overlay or path
    public StructureData overlay;
    public StructureData pathStructure;
    public BuildingData building;
    public ItemSourceData itemSource;
    [XmlAttribute("p")]
    public string positionString;

    //Transient references to objects
    public GridPos cachedLoadPos;
    /// <summary>
    /// Set only when the position string parses, and gates RestoreBlockObjects so a block that was
    /// never created is not filled.
    /// </summary>
    private bool didLoadPosCorrectly = false;

    public BlockData()
    {
    }

    public GridPos GetGridPos()
    {
        return cachedLoadPos;
    }

    public BlockData(Block b)
    {

        //water
        if (null != b.waterColumn)
            water = new WaterData(b.waterColumn);

        //overlays
        if (null != b.overlayStructure)
        {
            overlay = new StructureData();
            b.overlayStructure.GetData(overlay);
        }

        //paths
        if (null != b.pathStructure)
        {
            pathStructure = new StructureData();
            b.pathStructure.GetData(pathStructure);
        }

        //buildings
        if (null != b.building)
        {
            building = b.building.GetData();
        }

        //structures
        if (null != b.structure)
        {
            structure = new StructureData();
            b.structure.GetData(structure);
        }

        //item sources
        if (null != b.itemSource)
        {
            itemSource = b.itemSource.GetData();
        }

        //Position
        positionString = PositionData.Write(b.Position);
    }

    /// <summary>
    /// Restore the core part of the block object.  This just creates the block objects, and doesn't initialize them, so that inter-block information is valid
    /// </summary>
    public void RestoreBlock()
    {
        //Fix the data objects before loading them.
        //This function will call all the functions that handle the adding and subbing of objects from stuff I change.
        BackwardsCompatibility.PreprocessBlock(this);

        if (!PositionData.ReadPosition(positionString, out cachedLoadPos))
        {
            UnityEngine.Debug.LogError("Could not readPosition for blockData at positionString:" + positionString);
            return;
        }

        didLoadPosCorrectly = true;

        // Only the empty block is made here, so every block exists before any object that refers
        // to its neighbours is created.
        Block loadBlock = BlockManager.Instance.CreateEmptyBlock(cachedLoadPos);

        //NOTE: blocks are now going to be responsible for loading their own special objects on init.  
        //Former subclasses such as building sub classes will reference their block to get any special data in initialize.
    }

    /// <summary>
    /// This is a secondary step after restoring the blocks in the world, and any other blocks necessary for cross-communication
    /// </summary>
    public void RestoreBlockObjects()
    {
        // Blocks whose position failed to parse get no objects.
        if (!didLoadPosCorrectly)
            return;

        BlockManager blockMan = BlockManager.Instance;

        //Buildings
        if (null != building)
        {
            //Special Case: Construction buildings
            if (building.isConstruction == "1")
            {
                // Constructions are always created as the Construction type, then given the real
                // building type to build toward.
                var construction = (Construction)blockMan.CreateBuilding(BuildingType.Construction, cachedLoadPos, building.facingDir, building.targetID);
                construction.AssignConstructionType(building.type);
                construction.PerformLoadFromData(building);
            }
            else
            {
                // Saves older than 0.037 stored silos and rechargers facing the opposite way, so
                // their direction is inverted before creation.
                if (GameManager.Instance.lastSavedVersion < 0.037f)
                {
                    if (building.type == BuildingType.Silo || building.type == BuildingType.Recharger)
                    {
                        building.facingDir = GridData.Inverse(building.facingDir);
                    }
                }
                var loadBuilding = blockMan.CreateBuilding(building.type, cachedLoadPos, building.facingDir, building.targetID);

                if (null != loadBuilding)
                {
                    loadBuilding.PerformLoadFromData(building);

                    //Special Case: Base.  Store the location of the bas when saving and load it when we're resotring a base
                    if (loadBuilding.type == BuildingType.Base)
                    {
                        GameManager.Instance.SetDisplayBase(loadBuilding);
                    }
                }
            }
        }

        //Item Sources.
        if (null != itemSource)
        {
            // Item sources without a saved progress load fully grown at 1.0.
            float grow = 1.0f;
            if (itemSource.HasProperty("growProgress"))
            {
                grow = itemSource.FloatProperty("growProgress");
            }

            var loadItemSource = blockMan.CreateItemSource(itemSource.item, cachedLoadPos, itemSource.targetID, grow);

            if (null == loadItemSource)
            {
                UnityEngine.Debug.LogWarning("Could not restore item source: " + itemSource.item);
            }
            else
            {
                loadItemSource.PerformLoadFromData(itemSource);
                // Inventory is filled from saved slots before its metadata is recalculated from
                // them.
                loadItemSource.inventory.InitializeFromSlots(itemSource.inventory);
                loadItemSource.CalcInventoryMetadata();
            }
        }

        // Structures are restored after buildings and item sources, in the order main, path, then
        // overlay.
        TryRestoreStructure(structure, cachedLoadPos);
        TryRestoreStructure(pathStructure, cachedLoadPos);
        TryRestoreStructure(overlay, cachedLoadPos);
    }

    private void TryRestoreStructure(StructureData structureData, GridPos loadPos)
    {
        if (structureData == null)
            return;

        // Structure data is preprocessed here, separately from the whole-block preprocessing in
        // RestoreBlock.
        BackwardsCompatibility.PreProcessStructureData(structureData);

        //HACK: This backwords compatibility doesn't stop checking in a place where we want it to save in, so only prevent loading that position for 2 specific types
        if (BackwardsCompatibility.IsInvalidPosition(structureData.structureType, loadPos))
        {
            UnityEngine.Debug.LogWarning("Invalid position " + loadPos + " for loading structure " + structureData.structureType);
            return;
        }

        // The created structure is used without a null check.
        var restoreStructure = BlockManager.Instance.CreateStructure(structureData.structureType, loadPos, structureData.facingDir);
        restoreStructure.PerformLoadFromData(structureData);
    }

    /// <summary>
    /// Rotation. 
    /// Rotate a blockData based on a position and a specific, save.
    /// </summary>
    public void RotateData(bool reverse)
    {
        //rotate the block's position
        cachedLoadPos = cachedLoadPos.Rotated(reverse ? -1 : 1);
        positionString = PositionData.Write(cachedLoadPos);

        building?.RotateData(reverse);
        structure?.RotateData(reverse);
        pathStructure?.RotateData(reverse);
        overlay?.RotateData(reverse);
    }
}
