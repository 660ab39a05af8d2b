/*
 * Describes what a behavior aims at: a behavior target, a structure together with its nav node, or
 * a bare nav node, plus an optional specified item. The load methods and constructors reset the
 * other kinds of target, so normally only one kind is set. Queries resolve in a fixed priority,
 * with the node or behavior target first and the structure filter and node resource after.
 * SerializedValue and LoadTarget(TargetSavedData) round-trip it through saved data, and
 * LoadFromCursor fills it from the player's cursor.
 */
using System.Collections.Generic;


public class TargetData
{
    public BehaviorTarget behaviorTarget;

    public Structure structure;

    public NavData nodeTarget;

    /*
     * If true then the item will only be acquired from this object
     * If false then the storage module will be able to check every inventory for the item
     */
    public ItemType specifiedItem;

    /// <summary>
    /// When false, DisplayString shows the nearest-target text whatever is set. The structure
    /// constructor sets it true, and the LoadTarget overloads set it false.
    /// </summary>
    public bool isSpecified;

    public TargetData()
    {
    }

    public TargetData(BehaviorTarget behaviorTarget)
    {
        LoadTarget(behaviorTarget);
    }

    public TargetData(Structure structure)
    {
        this.behaviorTarget = null;
        this.structure = structure;
        // A structure target also needs its node, since saving, ToString and the node lookup read
        // nodeTarget.
        this.nodeTarget = structure.cachedNavNode;
		this.isSpecified = true;
		this.specifiedItem = structure.PathFilter();
	}

	public TargetData(NavData node)
	{
		LoadTarget(node);
	}

    public TargetData(BehaviorTarget behaviorTarget, AccessPoint accessPoint)
    {
		this.behaviorTarget = behaviorTarget;
        // Only the behavior target is kept; the access point is not stored.
        this.structure = null;
        this.nodeTarget = null;
		this.isSpecified = false;
		this.specifiedItem = ItemType.None;
    }

    public void Clear()
    {
        behaviorTarget = null;
        structure = null;
        nodeTarget = null;
        isSpecified = false;
		specifiedItem = ItemType.None;
    }

    public void LoadTarget(BehaviorTarget target)
    {
        behaviorTarget = target;
        structure = null;
        nodeTarget = null;
		isSpecified = false;
		specifiedItem = ItemType.None;
    }

    public void LoadTarget(NavData node)
    {
        behaviorTarget = null;
        structure = null;
        nodeTarget = node;
        isSpecified = false;
		specifiedItem = ItemType.None;
    }

    public void LoadTarget(TargetSavedData savedData)
    {
        // Starts cleared, so a null record or a failed lookup leaves an empty target.
        Clear();

        if (null == savedData)
        {
            return;
        }

        if (savedData.isTargetingStructure)
        {
            // Structure targets come back through their node: the node is parsed from its position
            // string and the structure is read from it.
            NavData targetNode = NavManager.GetNodeFromString(savedData.nodeString);
            if (targetNode != null)
            {
                nodeTarget = targetNode;
                structure = nodeTarget.GetNavStructure();
            }
            else
            {
                UnityEngine.Debug.LogError("Unable to read target structure node from " + savedData.nodeString);
            }
        }
		else if (savedData.nodeString != null)
		{
			nodeTarget = NavManager.GetNodeFromString(savedData.nodeString);
		} 
        else
        {
            // this is kind of risky if we are saving an empty tile
            // but we should never be saving these target nodes without assigning them to an empty terrain tile
            BehaviorTarget t = TargetManager.Get(savedData.targetID);
            if(null == t)
            {
                UnityEngine.Debug.LogError("No target for id: " + savedData.targetID);
                return;
            }

            // LoadTarget resets the specified item, which is why the saved values are applied
            // after this.
            LoadTarget(t); 
            
        } 

        isSpecified = savedData.isSpecified;
        // The item is only restored when the string names a defined ItemType; any other text
        // leaves None.
        if (savedData.itemType != null && System.Enum.IsDefined(typeof(ItemType), savedData.itemType))
        {
            specifiedItem = (ItemType)System.Enum.Parse(typeof(ItemType), savedData.itemType);
        }

    }

    public TargetSavedData SerializedValue()
    {
        TargetSavedData d = new TargetSavedData();

        d.isSpecified = isSpecified;

        if (null != structure)
        {
            // This branch reads nodeTarget, so a structure target must have its node set.
            d.nodeString = PositionData.Write(nodeTarget.position);
            d.isTargetingStructure = true;
        }
        else if (nodeTarget != null)
        {
            d.nodeString = PositionData.Write(nodeTarget.position);
        }

        if (specifiedItem != ItemType.None)
        {
            d.itemType = specifiedItem.ToString();
        }       
        
        if(null != behaviorTarget)
        {
            d.targetID = behaviorTarget.targetID;
        }

        return d;
    }

    public NavData TargetNavNode()
    {
        // The node takes priority; otherwise the behavior target supplies its own node, and null
        // when there is neither.
        if (nodeTarget != null)
        {
            return nodeTarget;
        }

        if (null == behaviorTarget)
        {
            return null;
        }

        return behaviorTarget.TargetNavNode();
    }

    public Inventory inventory
    {
        // Assumes a behavior target is set.
        get { return behaviorTarget.inventory; }
    }

    public void Load(TargetData other)
    {
        if (other == null)
        {
            Clear();
            return;
        }

        // Copies references, so both objects share the same targets.
        behaviorTarget = other.behaviorTarget;
        structure = other.structure;
        nodeTarget = other.nodeTarget;
        isSpecified = other.isSpecified;
        specifiedItem = other.specifiedItem;
    }

    public ItemSource GetItemSource()
    {
        if (null != behaviorTarget)
        {
            return behaviorTarget.GetComponent<ItemSource>();
        }

        if (nodeTarget != null)
        {
            return nodeTarget.GetItemSource();
        }
        return null;
    }

    public void LoadFromCursor(CursorTarget other)
    {
        // An unassigned cursor wipes the target instead of partly loading it.
        if (!other.isAssigned)
        {
            UnityEngine.Debug.Log("Trying to load from unassigned cursor. Clear data");
            Clear();
            return;
        }

        behaviorTarget = other.behaviorTarget;

        // A behavior target wins; the structure and node are only taken from the cursor when there
        // is none.
        if(null == other.behaviorTarget)
        {
            structure = other.GetActionStructure();
            nodeTarget = other.TargetNode();
        }
        else
        {
            nodeTarget = null;
            structure = null;
        }
       
        if (other.isActionIconTarget)
        {
            specifiedItem = other.actionIconItem;
        }
        else
        {
            specifiedItem = ItemType.None;
        }
    }

    /// <summary>
    /// A structure without a node counts as unassigned.
    /// </summary>
    public static bool IsAssigned(TargetData testData)
    {
        if (testData == null)
            return false;

        if (null == testData.behaviorTarget && testData.nodeTarget == null)
        {
            return false;
        }
        return true;
    }

    public static bool IsTargeting(TargetData testData, WorldEntity testEntity)
    {
        if (null == testData || null == testEntity)
            return false;

        // Reference comparison against either the behavior target or the structure.
        return (testData.behaviorTarget == testEntity) 
            || (testData.structure == testEntity);
    }

    public override string ToString()
    {
        if (null != structure)
        {
            return structure + " " + nodeTarget.position;
        }
        else if (null != nodeTarget)
        {
            return "Node " + nodeTarget.position;
        }
        else if (null == behaviorTarget)
        {
            return "Empty";
        }

        return behaviorTarget.Title() + " " + behaviorTarget.targetID;
    }

    public void CopyFrom(TargetData other)
    {
        if (other == null)
        {
            Clear();
            return;
        }

        behaviorTarget = other.behaviorTarget;
        structure = other.structure;
        nodeTarget = other.nodeTarget;        
        isSpecified = other.isSpecified;
        specifiedItem = other.specifiedItem;
    }

    public static TargetData GetCopy(TargetData old)
    {
        if (null == old)
        {
            return null;
        }

        TargetData n = new TargetData();
        n.Load(old);
        return n;
    }

    /// <summary>
    /// Uses the target's transform and the node's world vector, and returns zero without logging
    /// when nothing is set.
    /// </summary>
    public UnityEngine.Vector3 GetTargetingVector()
    {
        if (null != behaviorTarget)
        {
            return behaviorTarget.transform.position;
        }
        else if(nodeTarget != null)
        {
            return nodeTarget.worldVector;
        }
        return UnityEngine.Vector3.zero;
    }
    

    /// <summary>
    /// Uses the arrow position and the node position's world vector, and logs an error before
    /// returning zero when nothing is set.
    /// </summary>
    public UnityEngine.Vector3 GetWorldVector()
    {
        if (null != behaviorTarget)
        {
            return behaviorTarget.ArrowTargetPosition();
        }
        else if (nodeTarget != null)
        {
            return nodeTarget.position.WorldVector;
        }

        UnityEngine.Debug.LogError("Can't calculate world vector on " + this);
        return UnityEngine.Vector3.zero;
    }

    /// <summary>
    /// Priority order: specified item, item source, building, structure filter, node resource.
    /// Returns null when none yields an item.
    /// </summary>
    public HashSet<ItemType> ItemsAvailableForPickup()
    {
		if (specifiedItem != ItemType.None)
		{
			return GameUtility.ReusableHashSetWithItem(specifiedItem);
		}

		if (null != behaviorTarget)
		{
			if (behaviorTarget is ItemSource)
			{
				return GameUtility.ReusableHashSetWithItem(((ItemSource)behaviorTarget).item);
			}
			else if (behaviorTarget is Building)
			{
				HashSet<ItemType> newItemHash = GameUtility.GetFreshItemHashSet();
				newItemHash.UnionWith(((Building)behaviorTarget).ItemsPotentiallyAvailableForPickup());
				return newItemHash;
			}
		}

		// direct structure target
		if (null != structure)
		{
			ItemType filter = structure.PathFilter();
			if (filter != ItemType.None)
			{
				return GameUtility.ReusableHashSetWithItem(filter);
			}
		}

		// last check for node specifier
		if (nodeTarget != null && nodeTarget.resourceItem != ItemType.None)
		{
			return GameUtility.ReusableHashSetWithItem(nodeTarget.resourceItem);
		}

		return null;
    }

    public HashSet<ItemType> ItemsAccepted()
    {
        if (specifiedItem != ItemType.None)
        {
            return new HashSet<ItemType>() { specifiedItem };
        }

        if (null != behaviorTarget)
        {
            return behaviorTarget.ItemsAccepted();
        }

        if (null != structure)
        {
            // Unlike the pickup lookup, the structure's filter is returned even when it is None.
            return new HashSet<ItemType>() { structure.PathFilter() };
        }

        return null;
    }

    public string DisplayString()
    {
        // Checked first, so an unspecified target reads as the nearest choice even if a structure
        // is set.
        if (!isSpecified)
        {
            return TextDisplay.Text("BehaviorTargetNearest");
        }
        else if (null != structure)
        {
            return structure.Title();
        }
        else if (null != nodeTarget)
        {
            return TextDisplay.Text("BehaviorTargetLocation");
        }
        else if (null == behaviorTarget)
        {
            return TextDisplay.Text("None");
        }

        return behaviorTarget.Title();
    }
}
