/*
 * Copies a Block's building, item source, structure, overlay and path references at construction;
 * reassigning those fields on the Block later does not change this copy.
 */
using UnityEngine;

public class BlockReferences
{
    public Building building;
    public ItemSource itemSource;
    public Structure structure;
    public Structure overlayStructure;
    public AgentPath pathStructure;

    public BlockReferences(Block blockToCopy)
    {
        building = blockToCopy.building;
        itemSource = blockToCopy.itemSource;
        structure = blockToCopy.structure;
        overlayStructure = blockToCopy.overlayStructure;
        pathStructure = blockToCopy.pathStructure;
    }
}
