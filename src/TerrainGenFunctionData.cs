using System;

[Serializable]
public class TerrainGenFunctionData : PropertyList
{
    // Important for serializing superclass data. Not used yet.
    public TerrainGenFunctionData()
    {
        
    }
}
