using UnityEngine;

public class WaterDuct : AgentPath 
{
    public GameObject wall0;
    public GameObject wall1;
    public GameObject wall2;
    public GameObject wall3;

    public WaterColumn waterColumn;

    // this was initially made to allow water ducts to pass water to any neighbors that face the duct, but in practice this is just bad
    // it makes ducts expelling water visually distracting
    // so now it is an array of all false values
    public bool[] forcedOutlets;

    public float groundOffset;

    protected override void Awake()
    {
        base.Awake();
        forcedOutlets = new bool[4];
        groundOffset = 0.2f;
    }

    public override void UpdatePathRenders()
    {
        wall0.SetActive(!matchingNeighbors[0] && !forcedOutlets[0]);
        wall1.SetActive(!matchingNeighbors[1] && !forcedOutlets[1]);
        wall2.SetActive(!matchingNeighbors[2] && !forcedOutlets[2]);
        wall3.SetActive(!matchingNeighbors[3] && !forcedOutlets[3]);

        // Water is recomputed after the walls change, because outlets change flow.
        WaterManager.Instance.OnDuctDataChanged(block.Position);
    }

    /// <summary>
    /// An open side sits at groundOffset (0.2) and a walled side at 1.
    /// </summary>
    public float LocalHeightForSide(int dirInt)
    {
        if (matchingNeighbors[dirInt] || forcedOutlets[dirInt])
        {
            return groundOffset;
        }
        return 1f;
    }
}
