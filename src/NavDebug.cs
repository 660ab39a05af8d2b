/*
 * Shows the values of one linked NavData node in public fields the Unity inspector can display.
 * LinkData stores the node, points its debugNode back here and copies its values through Refresh.
 * Later node changes appear only on another Refresh, except layer, which Update rereads each
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class NavDebug : MonoBehaviour
{
    [SerializeField]
    NavData linkedData;
    public bool isPartial;
    public bool isSubNode;
    public bool isAltNode;
    public int layer;
    public MeshRenderer meshRenderer;
    public List<string> assessments;

    public NavPathType navPathType;
    public NavModifier navModifier;
    public ItemType resourceType;
    public bool[] waterNavigability;
    public int numMatchingNeighbors;
    public Vector3 worldVector;
    public OffsetType navOffset;

    void Awake()
    {
        // Replaces any serialized list contents with an empty list at startup.
        assessments = new List<string>();
    }

    void Update()
    {
        if (linkedData != null)
        {
            layer = linkedData.position.y;
        }
    }

    /// <summary>
    /// Has no null check, so it relies on linkedData already being set, as LinkData does before
    /// calling it.
    /// </summary>
    public void Refresh()
    {
        navPathType = linkedData.navPathType;
        resourceType = linkedData.resourceItem;
        waterNavigability = linkedData.waterNavigability;
        navModifier = linkedData.navModifier;
        numMatchingNeighbors = linkedData.numMatchingNeighbors;
        worldVector = linkedData.worldVector;
        isSubNode = linkedData.isSubNode;
        isAltNode = linkedData.isAltNode;
        navOffset = linkedData.navOffset;
    }

    public void LinkData(NavData data)
    {
        linkedData = data;
        // A null argument clears the link without refreshing, so the values copied earlier stay in
        // place.
        if (data != null)
        {
            data.debugNode = this;
            Refresh();
        }
    }
}
