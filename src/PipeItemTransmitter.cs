using UnityEngine;

/// <summary>
/// Connector that moves items between a source building behind it and a destination building in
/// front, or to a paired connector of the same type. The access type sets which directions are
/// allowed.
/// </summary>
public class PipeItemTransmitter : ManaPipeStructure
{
	public PipeItemTransmitter pairedConnector; // Hopefully crafting doesn't produce a long chain of pipe connectors.
	public MeshRenderer circleConnector;	// producer, consumer and inline but not connected
	public MeshRenderer forwardConnector;	// producer or ConsumerProducer
	public MeshRenderer rearConnector;		// both non producer
	public SpriteRenderer forwardDirectionalSprite;
	public SpriteRenderer rearDirectionalSprite;
	public Building sourceBuilding;
	public Building destinationBuilding;
	protected bool queueDefaultAccessAssignment = false;
	public LogicProcessorConnector connectorLogicProcessor;
	public PropertyItem<AccessType> accessType;
	public PropertyItem<ItemType> itemFilter;

	[System.NonSerialized] public ItemType fixedPathFilter;

	private bool assignFilterOnBuildingLink = false;

	protected override void Awake()
	{
		base.Awake();

		// The filter is created in LoadDef, not here. A null accessType counts as both directions,
		// and a null itemFilter lets any item pass.
		accessType = new PropertyItem<AccessType>(OnPropertyChanged);
		connectorLogicProcessor = new LogicProcessorConnector();
		InitLogic(connectorLogicProcessor);
		connectorLogicProcessor.activeState = new PropertyItem<bool>(OnPropertyChanged);
		connectorLogicProcessor.activeState.InitializeValue(true);
		connectorLogicProcessor.AddPropertyFloat();
	}

	protected override void LoadDef(StructureType typeToAssign)
	{
		base.LoadDef(typeToAssign);
		itemFilter = new PropertyItem<ItemType>(OnPropertyChanged);
		// The structure definition's path filter is the starting filter until saved data or a
		// building link replaces it.
		fixedPathFilter = Crafting.GetCachedStructureDef(this.type).pathFilter;
		itemFilter.InitializeValue(fixedPathFilter);
	}

	public override void GetData(StructureData d)
	{
		base.GetData(d);
		// Saved as the enum name and read back with TryInitEnumFromProperty.
		d.AddProperty("accessType", accessType.value.ToString());

		if ( null != itemFilter )
		{
			d.AddItem("itemFilter", itemFilter.value);
		}
	}

	protected override void LoadFromData(StructureData data)
	{
		base.LoadFromData(data);

		// Saves without an access type get a default from the links found on the next
		// ScanConnections.
		if ( !data.HasProperty("accessType") )
		{
			queueDefaultAccessAssignment = true;
		}

		accessType.TryInitEnumFromProperty(data.GetProperty("accessType"));

		if ( data.HasProperty("itemFilter") )
		{
			itemFilter?.InitializeValue(data.ItemForProperty("itemFilter"));
		}
		else if (type == StructureType.SteamConnector)
		{
			// Compatibility for version 5.5.4.
			itemFilter?.InitializeValue(ItemType.UtilitySteamPower);
		}
	}
	
	protected override void PasteData(StructureData data)
	{
		// Only overwritten when the pasted data has it, so pasting other data keeps the current
		// direction.
		if ( data.HasProperty("accessType") )
		{
			accessType.TryInitEnumFromProperty(data.GetProperty("accessType"));
		}
		
		base.PasteData(data);
	}

	protected override void ConfigureDisplay()
	{
		base.ConfigureDisplay();
		// Blocks at or above the overlay layer count as in the air.
		bool isInAir = block.Position.y >= GridPos.minOverlayLayer;
		MaterialManager.AssignToPipeJunction(GetComponentInChildren<MeshRenderer>(), isInAir, pathTypeLayer);
	}

	private void AssignDefaultAccess()
	{
		// Cleared first so the default is applied once. With no links and no inlets or outlets,
		// the access stays unchanged.
		queueDefaultAccessAssignment = false;
		// Better to have a default, but not override further configuration.
		if ( null != sourceBuilding && null != destinationBuilding )
		{
			accessType.ChangeValue(AccessType.InOut);
		}
		else if ( null != sourceBuilding )
		{
			accessType.ChangeValue(AccessType.Out);
		}
		else if ( null != destinationBuilding )
		{
			accessType.ChangeValue(AccessType.In);
		}
		else
		{
			bool anyInlets = HasAnyInlets();
			bool anyOutlets = HasAnyOutlets();

			if ( anyInlets && anyOutlets )
			{
				accessType.ChangeValue(AccessType.InOut);
			}
			else if ( anyInlets )
			{
				accessType.ChangeValue(AccessType.In);
			}
			else if ( anyOutlets )
			{
				accessType.ChangeValue(AccessType.Out);
			}
		}
	}

	public void ConfigureAccessFromFlags(int flags)
	{
		// Only the Inlet_0 and Outlet_0 bits are checked. With neither set, the access stays
		// unchanged.
		bool inlets = GameUtility.IsFlagSet( flags, (int)NeighborFlag.Inlet_0 );
		bool outlets = GameUtility.IsFlagSet( flags, (int)NeighborFlag.Outlet_0 );

		if ( inlets && outlets )
		{
			accessType.ChangeValue(AccessType.InOut);
		}
		else if ( inlets )
		{
			accessType.ChangeValue(AccessType.In);
		}
		else if ( outlets )
		{
			accessType.ChangeValue(AccessType.Out);
		}
	}

	// Because connector structures are given their paths by cursor placement, we need to scan over the paths for buildings to connect to.
	protected override void OnCreatedFromCursor(StructureType typeToAssign)
	{
		base.OnCreatedFromCursor(typeToAssign);

		// Queue up an operation to assign an item filter after this is initially wired in.
		// This way, the UI may assign the correct tile in the GridElement instead of using default.
		assignFilterOnBuildingLink = true;

		ScanConnections();
	}
	
	public override void CalcNeighborMetadata()
	{
		base.CalcNeighborMetadata();

		// Old links are dropped before rescanning, so buildings and pairs that are no longer
		// adjacent lose this connector.
		ClearAllEntityLinks();
		ScanConnections();
		UpdateDisplay();
	}

	public override void ScanConnections()
	{
		base.ScanConnections();

		// Overlay blocks link to buildings through TryLinkAsOverlay instead of by facing
		// direction.
		if ( !block.isOverlay )
		{
			Building forwardBuilding = BlockManager.FacingBuilding(block.Position, facingDir);
			if ( null != forwardBuilding )
			{
				forwardBuilding.AddConnector(this);
				destinationBuilding = forwardBuilding;
			}

			Building reverseBuilding = BlockManager.FacingBuilding(block.Position, GridData.Inverse(facingDir));
			if ( null != reverseBuilding )
			{
				reverseBuilding.AddConnector(this);
				sourceBuilding = reverseBuilding;
			}
		}

		if ( queueDefaultAccessAssignment )
		{
			AssignDefaultAccess();
		}

		// Done once. The request stays queued until a source building is linked and this connector
		// can transmit. Source types other than water or steam leave the filter as it is.
		if ( assignFilterOnBuildingLink && null != sourceBuilding && CanTransmit() )
		{
			assignFilterOnBuildingLink = false;

			StructureType type = Building.AutomaticOverlay(sourceBuilding.type);
			if ( StructureType.WaterConnector == type )
			{
				itemFilter?.InitializeValue(ItemType.Water);
			}
			else if ( StructureType.SteamConnector == type )
			{
				itemFilter?.InitializeValue(ItemType.UtilitySteamPower);
			}
		}
	}

	public override void TryLinkAsOverlay(WorldEntity terrainEntity)
	{
		if ( terrainEntity is Building toBuilding )
		{
			// If the connector is restricted in any way, we SHOULD use the appropriate building link so that overlays
			// will be able to use the connector even if that building doesn't facilitate the direct transfer to itself.
			// So really we want to make it so that the buildings have support for items that can go through the appropriate connector.

			// If anything goes in, the destination building is listed so that the overlay packages are supported.
			if ( HasAnyOutlets() )
			{
				// for this connector's focus, it might send a package INTO toBuilding.
				toBuilding.AddConnector(this);
				// With both inlets and outlets, toBuilding becomes source and destination, and
				// AddConnector runs twice.
				sourceBuilding = toBuilding;
			}

			if ( HasAnyInlets() )
			{
				// for this connector's focus, it might take a package explicitly from toBuilding.
				toBuilding.AddConnector(this);
				destinationBuilding = toBuilding;
			}
		}
		else if ( terrainEntity is PipeItemTransmitter check && check.type == this.type )
		{
			// Pairing is set on both sides so either one can find the other.
			check.pairedConnector = this;
			pairedConnector = check; // Hopefully that's all that should need to be assigned.

			// we need to reassess anything using navigation for the two connectors
			BlockManager.Instance.navAssessmentQueue.Add(block.Position);
			BlockManager.Instance.navAssessmentQueue.Add(check.block.Position);
		}
	}

	public bool HasUnoccupiedProductionNode()
	{
		// With no nav node cached, nothing can be produced.
		NavData node = cachedNavNode;
		if ( null == node )
		{
			return false;
		}

		return !node.isOccupied;
	}

	public void Produce(ItemType itemToProduce)
	{
		NavData node = cachedNavNode;
		if ( null == node )
		{
			return;
		}

		Produce(itemToProduce, node, MoveDir.None);
	}

	public override void UpdateDisplay()
	{
		base.UpdateDisplay();

		// Overlay connectors show only the circle. InOut access shows the arrows only when linked
		// to a building. Other access types show the arrows by direction and the circle only when
		// paired.
		if ( block.isOverlay )
		{
			forwardConnector.gameObject.SetActive(false);
			rearConnector.gameObject.SetActive(false);
			circleConnector.gameObject.SetActive(true);
		}
		else if ( AccessType.InOut == accessType.value )
		{
			circleConnector.gameObject.SetActive((null != pairedConnector) || !HasBuildingLinks());
			forwardConnector.gameObject.SetActive(CanReceive() && HasBuildingLinks());
			rearConnector.gameObject.SetActive(CanTransmit() && HasBuildingLinks());
		}
		else
		{
			circleConnector.gameObject.SetActive(null != pairedConnector);
			forwardConnector.gameObject.SetActive(CanReceive());
			rearConnector.gameObject.SetActive(CanTransmit());
		}
		

		// The arrow sprites never change. Only their color changes, to gray when the logic
		// processor is inactive.
		forwardDirectionalSprite.sprite = IconManager.SpriteForConnectorAccess(AccessType.In);
		rearDirectionalSprite.sprite = IconManager.SpriteForConnectorAccess(AccessType.Out);

		forwardDirectionalSprite.color = connectorLogicProcessor.isActive ? Color.white : Color.gray;
		rearDirectionalSprite.color = connectorLogicProcessor.isActive ? Color.white : Color.gray;
	}

	private bool HasBuildingLinks()
	{
		return null != sourceBuilding || null != destinationBuilding;
	}

	private void Produce(ItemType itemToProduce, NavData node, MoveDir moveDir)
	{
		// Checked again here. If the node is occupied, the item is logged and dropped.
		if ( !HasUnoccupiedProductionNode() )
		{
			Debug.LogError("Mana producer produced even though no space to produce?");
			return;
		}

		// Don't take the item out of whatever may have been stored in here before.
		// Produce it by the spawning manager.
		ItemConveyor item = AgentManager.Instance.CreateConveyor(ItemType.ManaPipeItem, node.position);
		item.inventory.AddItem(itemToProduce, 1);
		item.OnInventoryChanged(InventoryChangeMode.Add);

		// Relies on CreateConveyor returning a ManaPipeItem for ManaPipeItem. Any other type
		// throws here.
		ManaPipeItem manaItem = (ManaPipeItem)item;
		manaItem.chargeRemaining = 1f;
		manaItem.navigationLayer = StructureOverlayLayer.None;
		manaItem.ConfigureForInventory();
		manaItem.isBeingSpawned = true;
		item.moveDir = moveDir;
		manaItem.RunAutomatically();

		// The logic output fires only after an item has actually been spawned.
		connectorLogicProcessor?.TriggerOutput();
	}
	
	public override void HighlightAllEntityLinks()
	{
		base.HighlightAllEntityLinks();

		if ( null != sourceBuilding )
		{
			TileHighlightManager.HighlightExistingLink(sourceBuilding);
		}

		if ( null != destinationBuilding )
		{
			TileHighlightManager.HighlightExistingLink(destinationBuilding);
		}
	}

	public override void ClearAllEntityLinks()
	{
		base.ClearAllEntityLinks();

		// Unpairing clears both sides and queues both positions for nav reassessment.
		if ( null != pairedConnector )
		{
			BlockManager.Instance.navAssessmentQueue.Add(block.Position);
			BlockManager.Instance.navAssessmentQueue.Add(pairedConnector.block.Position);

			pairedConnector.pairedConnector = null;
			pairedConnector = null;
		}

		if ( null != sourceBuilding )
		{
			sourceBuilding.RemoveConnector(this);
			sourceBuilding = null;
		}

		if ( null != destinationBuilding )
		{
			destinationBuilding.RemoveConnector(this); 
			destinationBuilding = null;
		}
	}

	public bool CanTransmitFromSource(Building testSourceBuilding)
	{
		// A reference comparison. A null argument matches when no source is linked.
		if ( sourceBuilding != testSourceBuilding )
		{
			return false;
		}

		return CanTransmit();
	}

	private bool CanTransmit()
	{
		return null == accessType || AccessType.Out == accessType.value || AccessType.InOut == accessType.value;
	}

	public bool CanReceiveIntoDestination(Building testDestinationBuilding)
	{
		if ( destinationBuilding != testDestinationBuilding )
		{
			return false;
		}

		return CanReceive();
	}

	public bool CanReceive()
	{
		return null == accessType || AccessType.In == accessType.value || AccessType.InOut == accessType.value;
	}

	public virtual bool CanTransmitItem(ItemType testItem)
	{
		return null == itemFilter || Item.MatchesPackageFilter(testItem, itemFilter.value);
	}

	public TransmissionResult CanTransferToPairedConnector(ItemType t)
	{
		// Checks run in order and the first failure is returned. This side must receive and the
		// pair must transmit.
		if ( null == pairedConnector || !pairedConnector.IsActive() )
		{
			return TransmissionResult.NoPairedConnector;
		}
		if ( pairedConnector.type != this.type )
		{
			return TransmissionResult.ConnectorTypeMismatch;
		}
		if ( !CanTransmitItem(t) || !pairedConnector.CanTransmitItem(t) )
		{
			return TransmissionResult.ItemFilterRestricted;
		}
		if ( !CanReceive() )
		{
			return TransmissionResult.CanNotReceive;
		}

		if ( !pairedConnector.CanTransmit() )
		{
			return TransmissionResult.CanNotTransmit;
		}

		return TransmissionResult.Success;
	}
	
	private bool HasAnyInlets()
	{
		if ( null != block.pathStructure )
		{
			// Indices 0 to 3 cover the four MoveDir directions checked.
			for ( int i = 0; i < 4; i++ )
			{
				if ( block.pathStructure.HasPathInletFacing((MoveDir)i) )
				{
					return true;
				}
			}
		}

		return false;
	}
	
	private bool HasAnyOutlets()
	{
		if ( null != block.pathStructure )
		{
			for ( int i = 0; i < 4; i++ )
			{
				if ( block.pathStructure.HasPathOutletFacing((MoveDir)i) )
				{
					return true;
				}
			}
		}

		return false;
	}
}
