/*
 * A path logic piece that saves which outlet it will use next and recounts how many directions are
 * available whenever neighbor metadata changes.
 */
using UnityEngine;

public class Splitter : PathLogicStructure
{

    public int nextOutletDirection;

    public int maxDirections;

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.AddInt("nextDir", nextOutletDirection);
    }

    protected override void LoadFromData(StructureData data)
    {
        nextOutletDirection = data.IntProperty("nextDir");
        base.LoadFromData(data);
    }

    public override void CalcNeighborMetadata()
    {
        base.CalcNeighborMetadata();
        // these are based on input facing, which is no more than 3
        AgentPath p = block.pathStructure;
        if (null != p)
        {
            // The count comes from the path structure's neighbor array, with 4 as the fallback
            // when no path structure exists.
            maxDirections = p.matchingNeighbors.Length;
        }
        else
        {
            maxDirections = 4;
        }
    }
}
