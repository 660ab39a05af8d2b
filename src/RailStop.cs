/*
 * Rail stops sit on rail, link to an adjacent building and decide for each train whether it halts
 * there to load or unload. On placement the stop picks In or Out from what lies in front of it or
 * behind it. For Out it reverses facingDir so the building ends up in the facing direction.
 * CalcNeighborMetadata then drops the old links, rescans along facingDir and refreshes the alert.
 * The TrainStop type links only to rail stations and gets the hold-until-complete option, while
 * the RailStop type links to any building it finds. ShouldStopTrain combines the active state, the
 * linked station, the access direction, the cargo and the tag filter.
 */
using UnityEngine;

public class RailStop : LogicBlockStructure
{
    /// <summary>
    /// In or Out. It sets which way the icon faces and which cargo test ShouldStopTrain runs, and
    /// it is saved as the enum's name.
    /// </summary>
    public PropertyItem<AccessType> accessType;

    // train stop only
    public PropertyItem<bool> holdUntilComplete;

    public MeshRenderer directionalIconRenderer;

    protected override void Awake()
    {
        base.Awake();
        InitLogic();

        accessType = new PropertyItem<AccessType>(OnPropertyChanged);
        logicStructure.activeState = new PropertyItem<bool>(OnPropertyChanged);
        logicStructure.activeState.InitializeValue(true);
    }

	/// <summary>
	/// Only a TrainStop creates this property in LoadDef, so every other stop reads false here
	/// instead of failing on null.
	/// </summary>
	public bool HoldUntilComplete()
	{
		if (holdUntilComplete == null)
		{
			return false;
		}
		return holdUntilComplete.value;
	}

    protected override void LoadDef(StructureType typeToAssign)
    {
        base.LoadDef(typeToAssign);

        if (type == StructureType.TrainStop)
        {
            holdUntilComplete = new PropertyItem<bool>(OnPropertyChanged);
        }
        
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.AddProperty("accessType", accessType.value.ToString());
    }

    protected override void LoadFromData(StructureData data)
    {
        // Access is restored before the base load, so anything the base load triggers already sees
        // the saved value.
        accessType.TryInitEnumFromProperty(data.GetProperty("accessType"));
        base.LoadFromData(data);
    }

    protected override void PasteData(StructureData data)
    {
        accessType.TryInitEnumFromProperty(data.GetProperty("accessType"));
        base.PasteData(data);
    }

    protected override void OnCreatedFromCursor(StructureType type)
    {
        base.OnCreatedFromCursor(type);

        // Example: a building directly behind and nothing in front gives Out, and facingDir is
        // then reversed so it points at the building, because ScanConnections only looks along
        // facingDir.
        AccessType defaultAccess = DefaultAccessType();
        if (defaultAccess == AccessType.Out)
        {
            facingDir = GridData.Inverse(facingDir);
        }
        ConfigureAccess(defaultAccess);
    }

    public override void CalcNeighborMetadata()
    {
        base.CalcNeighborMetadata();
        // Old links are dropped first so that a rotated stop, or one whose building is gone, does
        // not stay registered. ScanConnections then relinks from the current facingDir, and the
        // alert is computed last on the fresh state.
        ClearAllEntityLinks();
        ScanConnections();
        CalcEntityAlertState();
    }


    /// <summary>
    /// The front side wins over the back: a building or item path in front gives In, one behind
    /// gives Out, and with neither it falls back to In. Missing blocks are simply skipped.
    /// </summary>
    AccessType DefaultAccessType()
    {
        GridPos frontPos = block.Position.Offset(facingDir);
        Block frontBlock = BlockManager.Instance.GetBlock(frontPos);
        if (frontBlock != null)
        {
            // the front is facing an obstructing building
            if (null != frontBlock.obstructingBuilding)
            {
                return AccessType.In;
            }

            // the front is facing a conveyor or chute
            if (null != frontBlock.pathStructure && Structure.IsPhysicalItemPathStructure(frontBlock.pathStructure.type))
            {
                return AccessType.In;
            }
        }

        GridPos backPos = block.Position.Offset(GridData.Inverse(facingDir));
        Block backBlock = BlockManager.Instance.GetBlock(backPos);
        if (backBlock != null)
        {
            // the back is facing an obstructing building
            if (null != backBlock.obstructingBuilding)
            {
                return AccessType.Out;
            }

            // the back is facing a conveyor or chute
            if (null != backBlock.pathStructure && Structure.IsPhysicalItemPathStructure(backBlock.pathStructure.type))
            {
                return AccessType.Out;
            }
        }

        // default is always in
        return AccessType.In;
    }


    /// <summary>
    /// Proposes a stop for a rail tile at p. It returns null when the block already has an overlay
    /// structure or the default access is InOut, and otherwise picks TrainStop when the reported
    /// potential link is a rail station and RailStop in every other case.
    /// </summary>
    public static AdditionalStructure EvaluateAdditionalRailStop(GridPos p)
    {
        // don't add this structure over another object
        Block b = BlockManager.Instance.GetBlock(p);
        if (null != b && null != b.overlayStructure)
        {
            return null;
        }

        int direction;
        BuildingType potentialLinkType;
        AccessType accessType = BlockManager.Instance.DefaultAccessForPos(StructureType.Rail, p, out direction, out potentialLinkType);
        if (accessType != AccessType.InOut)
        {
            StructureType toAssign = StructureType.RailStop;
            if (potentialLinkType == BuildingType.RailStation)
            {
                toAssign = StructureType.TrainStop;
            }

            
            // In maps to a Forward connector, and any other non-InOut access maps to Backward.
            ConnectorType overlayType = ConnectorType.Backward;
            if (accessType == AccessType.In)
            {
                overlayType = ConnectorType.Forward;
            }

            return new AdditionalStructure(toAssign, p, direction, overlayType);
        }

        // no access evaluated
        return null;
    }


    public void ConfigureAccess(AccessType nextAccessType)
    {
        accessType.ChangeValue(nextAccessType);
    }


    public override void UpdateDisplay()
    {
        base.UpdateDisplay();

        directionalIconRenderer.sharedMaterial = MaterialManager.MaterialForAccess(accessType.value);

        int effectiveFacingDir = facingDir; // only let the display face the direction of the linked building
        if (accessType.value == AccessType.Out)
        {
            effectiveFacingDir = (GridData.Inverse(facingDir));
        }

        // Each direction step is a quarter turn about Y; for example, an effective direction of 1
        // gives 90 degrees.
        transform.rotation = Quaternion.Euler(0, effectiveFacingDir * 90f, 0);

        Menu.Instance.TestForStateDisplayChange(this);
    }

    public override void Rotate(bool reverse)
    {
        base.Rotate(reverse);
        // UpdateDisplay reapplies the rotation from facingDir and the access, so the model matches
        // the new direction.
        UpdateDisplay();
    }

	bool MatchesFilters(RailCart r)
	{
		if (!r.MatchesTagRequirement(signalTagFilter))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// True only while the stop is active and a steam engine occupies its node; any other agent on
	/// the node does not count.
	/// </summary>
	public bool CanMoveCargo()
	{
		if (IsActive() && null != cachedNavNode?.occupyingAgent)
		{
			return (cachedNavNode.occupyingAgent.type == ItemType.SteamTrainEngine);
		}
		return false;
	}

	/// <summary>
	/// Same occupancy test without the active check, returning the engine or null.
	/// </summary>
	public ItemConveyor TrainAtStation()
	{
		if (null != cachedNavNode?.occupyingAgent && cachedNavNode.occupyingAgent.type == ItemType.SteamTrainEngine)
		{
			return cachedNavNode.occupyingAgent;
		}
		return null;
	}

	// check all linked buildings to see if this cart can be accepted
	public bool ShouldStopTrain(RailCart r)
	{
		// Any failed check lets the train pass: the stop must be an active TrainStop linked to an
		// active RailStation.
		if (!IsActive() || type != StructureType.TrainStop)
		{
			return false;
		}

		Building b = loadTargetBuilding;
		if (b == null || b.type != BuildingType.RailStation || b.isInactive)
		{
			return false;
		}



		// check if there are goods needed
		if (accessType.value == AccessType.In)
		{
			// In: halt only when the train has items to hand over that the station accepts.
			if (!r.HasTransferItemsRecursive(loadTargetBuilding.ItemsAccepted()))
			{
				return false;
			}
		}
		else if (accessType.value == AccessType.Out)
		{
			// this train has nothing to pick up, check if the station has goods
			if (!HoldUntilComplete() && loadTargetBuilding.inventory.totalItemCount == 0)
			{
				// Out: an empty station is passed by unless hold-until-complete is on, in which
				// case the train still halts with nothing yet to collect.
				return false;
			}

			// station has goods, but no room to take
			if (!r.HasTransferCapacityRecursive(r.acceptedGoodsCache))
			{
				// Even when there are goods or holding is on, the train needs room for its
				// accepted goods.
				return false;
			}
		}

		// Access values other than In and Out go straight to the tag filter.
		return MatchesFilters(r);
	}

    public void NotifyLinkedBuildingOfArrivingTrain()
    {
        if(loadTargetBuilding != null)
        {
            // Prompts the linked building to rescan recipes stalled on external input; nothing
            // happens when no building is linked.
            loadTargetBuilding.ScanForRecipeState(ProductionState.ExternalInputStarved);
        }
    }

    #region Connections

    public override void ClearAllEntityLinks()
    {
        base.ClearAllEntityLinks();

        loadTargetNode = null;

        // Unregisters from the link list that matches this stop's type, mirroring ScanConnections,
        // then drops the building reference.
        if (null != loadTargetBuilding)
        {
            if (type == StructureType.TrainStop)
            {
                loadTargetBuilding.trainStopLinks.RemoveChild(this, true);
            }
            else if (type == StructureType.RailStop)
            {
                loadTargetBuilding.minecartLoaderLinks.RemoveChild(this, true);
            }
            loadTargetBuilding = null;
        }
    }

    /// <summary>
    /// The rail-side neighbor opposite facingDir, set by AssignBuilding and cleared with the links.
    /// </summary>
    public NavData loadTargetNode;

    public Building loadTargetBuilding;


    public override void ScanConnections()
    {
        base.ScanConnections();

        if (!block.isOverlay)
        {
            // check our facing dir first for an obstructing building
            Building linkedBuilding = GetBuildingAtDir(facingDir);
            if (null != linkedBuilding)
            {
                // linked train to rail station
                if (type == StructureType.TrainStop
                    && linkedBuilding.type == BuildingType.RailStation)
                {
                    // A TrainStop facing anything other than a rail station stays unlinked.
                    linkedBuilding.trainStopLinks.TryAddChild(this);
                }
                else if (type == StructureType.RailStop)
                {
                    linkedBuilding.minecartLoaderLinks.TryAddChild(this);
                }
            }
        }
    }

    public override void HighlightAllEntityLinks()
    {
        base.HighlightAllEntityLinks();

        if (null != loadTargetBuilding)
        {
            TileHighlightManager.HighlightExistingLink(loadTargetBuilding);
        }
    }

    #endregion

    protected override EntityAlertType GetCurrentEntityAlertState()
    {
        // Reports NoRail when the stop has no node or its node's path is not rail; otherwise the
        // base alert applies.
        if(cachedNavNode == null
            || cachedNavNode.cachedPathStructure == null
            || Structure.IsRail(cachedNavNode.cachedPathStructure.type) == false)
        {
            return EntityAlertType.NoRail;
        }

        return base.GetCurrentEntityAlertState();
    }

    public void AssignBuilding(Building buildingToLink)
    {
        // Null input leaves the current link untouched. With a node, loadTargetNode becomes the
        // neighbor on the side away from the building; without one it is null.
        if (null != buildingToLink)
        {
            loadTargetBuilding = buildingToLink;

            NavData node = cachedNavNode;
            if (node != null)
            {
                // the output face of a rail stop is the side facing the build
                // the input face of the train stat is the opposite side
                loadTargetNode = node.navNeighbors[GridData.Inverse(facingDir)];
                return;
            }
            loadTargetNode = null;
        }
    }
}
