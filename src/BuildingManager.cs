/*
 * Keeps the scene's registries of placed buildings grouped by type, structures, logic structures
 * and item sources, and runs searches and network refreshes over them. Each unpaused frame, Update
 * advances item-source spawn animations and regrowth, and drops each source once it finishes.
 * Static helpers find the nearest building or nav node that provides or accepts an item, mixing
 * registry scans with NavManager path searches. Other methods mark mines, houses and markets
 * stale, or queue metadata, and then rebuild their links, clearing the BlockManager stale flags
 * afterwards. The static members read the instance set in Awake, so they need Awake to have run
 * first.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingManager : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake. Static methods dereference it directly, so they fail with a null
	/// reference before then.
	/// </summary>
	static BuildingManager instance;
	public static BuildingManager Instance {
		get{ return instance; }
	}

	public DictionarySet<BuildingType, Building> buildings;
    public DictionarySet<StructureType, Structure> structures;
    public HashSet<LogicStructure> logicStructures;
	public HashSet<ItemSource> undergroundItemSources;
	/// <summary>
	/// Re-entry guard for CheckForExternalRecipeActivation.
	/// </summary>
	bool isRunningExternalActivationChecks = false;

	public List<ItemSource> animatingItemSources;//item sources that are currently playing an item spawn animation.
	List<ItemSource> growingItemSources;//item sources that are growing back into a full-size state.

	void Awake() {
		Debug.Log( "Building Manager Awake" );
		instance = this;
		buildings = new DictionarySet<BuildingType, Building>( new BuildingEqualityComparer() );
        structures = new DictionarySet<StructureType, Structure>( new StructureEqualityComparer() );
		logicStructures = new HashSet<LogicStructure>();
        animatingItemSources = new List<ItemSource>( 20 );
		growingItemSources = new List<ItemSource>( 50 );
		undergroundItemSources = new HashSet<ItemSource>();
	}
	void Update() {
		if( TimeManager.isPaused ) {
			return;
		}
		foreach( ItemSource source in this.animatingItemSources ) {
			source.UpdateAnimation( TimeManager.deltaGameTime );
		}
        // Finished sources are pruned after the loop, because removing from a List while
        // enumerating it with foreach throws.
        animatingItemSources.RemoveAll( x => x.isAnimationComplete );
		foreach( ItemSource source in this.growingItemSources ) {
			source.UpdateGrowth( TimeManager.deltaGameTime, source.growSpeed );
		}
        growingItemSources.RemoveAll( x => x.IsGrown() );
	}
    
    /// <summary>
    /// Empties every registry and list, but leaves the singleton and isHouseNetworkMetadataStale as
    /// they are.
    /// </summary>
    public void ClearAll() {
        this.buildings.Clear();
        this.structures.Clear();
        this.animatingItemSources.Clear();
        this.growingItemSources.Clear();
        this.logicStructures.Clear();
		this.undergroundItemSources.Clear();
    }

	/// <summary>
	/// The lookup can yield null when no Lodge is registered, which is why callers apply ?? to the
	/// result.
	/// </summary>
	public static HashSet<Building> Houses() {
		return instance.buildings.GetList( BuildingType.Lodge );
	}
	public static bool isHouseNetworkMetadataStale = false;

	public int NumBuildingsOfType( BuildingType type ) {
		// The total counts hidden buildings recorded by BlockManager as well as placed ones. For
		// example, 2 hidden Mines plus 3 placed returns 5.
		int hiddenCount = 0;
		foreach( KeyValuePair<Coord,BuildingType> pair in BlockManager.Instance.hiddenBuildings ) {
			if( pair.Value == type ) {
				hiddenCount++;
			}
		}
		HashSet<Building> placedBuildings = buildings.GetList( type );
		if( null != placedBuildings ) {
			return hiddenCount + placedBuildings.Count;
		}
		return hiddenCount;
	}

	public void RemoveItemSource( ItemSource source ) {
		if( null == source ) {
			return;
		}
		this.animatingItemSources.Remove( source );
		this.growingItemSources.Remove( source );
		this.undergroundItemSources.Remove( source );
	}

	public void SetGrowing( ItemSource source, bool nextState ) {
		if( null == source ) {
			return;
		}
		if( nextState ) {
			// The Contains check keeps a source in the list only once, so its growth is not
			// advanced twice per frame.
			if( !growingItemSources.Contains( source ) ) {
				this.growingItemSources.Add( source );
			}
		}
		else {
			this.growingItemSources.Remove( source );
		}
	}

	public void AddStructure( Structure s ) {
        structures.Add( s.type, s );
		if( s.logicStructure != null ) {
			logicStructures.Add( s.logicStructure );
		}
	}

	public void AddBuilding( Building b ) {
		buildings.Add( b.type, b );
	}

    public void RemoveBuilding( Building b ) {
        buildings.Remove( b.type, b );
    }

    public void RemoveStructure( Structure s ) {
        structures.Remove( s.type, s );
		// Path structures are also agent targets, so they must leave AgentManager when removed
		// from the registry.
		if( Structure.IsPath( s.type ) ) {
			AgentManager.RemoveTarget( s );
		}
		if( s.logicStructure != null ) {
			logicStructures.Remove( s.logicStructure );
		}
	}

	public void RemoveBehaviorTarget( BehaviorTarget b ) {
		// AutoMover targets are left registered with AgentManager.
		if( !(b is AutoMover) ) {
			AgentManager.RemoveTarget( b );
 		}
	}

	public static void TestOverlayVisbility( StructureType t, StructureOverlayLayer layerToProcess, bool visibilityState ) {
        HashSet<Structure> set = instance.structures.GetList( t );
        if( set != null ) {
            foreach(Structure s in set) {
                if( s.overlayLayer == layerToProcess ) {
					s.gameObject.SetActive( visibilityState );
				}
			}
		}
	}

	public NavData ClosestNaturalResource( ItemAgent agent, ItemType searchFilter, NavData startNode, int maxBlockDistance, bool requireUnobstructed ) {
		NavSearchCondition condition = new NavSearchCondition();
		condition.seekResourceType = searchFilter;
		condition.agentHarvestFilter = agent.harvestableFilter;
		condition.excludeOccupied = requireUnobstructed;
        condition.origin = startNode.position;
        condition.maxBlockDistance = maxBlockDistance;
		// The path's last node is the one that met the resource condition. A null or empty path
		// means nothing was found.
		List<NavData> resultPath = NavManager.Instance.NavPathWithCondition( startNode, condition, agent );
		if( resultPath != null && resultPath.Count > 0 ) {
			return resultPath[resultPath.Count-1];
		}
		return null;
	}
    

	//this searches all BuildingTypes and ignores roads, that's why it's such a mess.
	public static TargetData ClosestTargetProviding( ItemType itemType, ItemAgent agent, GridPos pos, BehaviorTarget excludeTarget, bool includeResources, bool requireCurrentInventory, int maxDistance ) {
		BehaviorTarget resultTarget = null;
		// The best distance starts at maxDistance and the comparison is strict. With maxDistance
		// 10, a building at distance 10 is never chosen, while one at 9 is.
		int resultDistance = maxDistance;
		foreach( KeyValuePair<BuildingType, HashSet<Building>> pair in instance.buildings.dictionary ) {
			foreach( Building b in pair.Value ) {
				if( null == b || b == excludeTarget ) {
					continue;
				}
				if( b.ProvidesItem( itemType ) ) {
					if( requireCurrentInventory && !b.inventory.HasItemWithFilter( itemType ) ) {
						continue;
					}
					int distance = pos.BlockDistance( b.TargetPos() );
					if( distance < resultDistance ) {
						resultTarget = b;
						resultDistance = distance;
					}
				}
			}
		}

		// Natural resources are searched only for an agent that has a harvest filter, and only for
		// item types listed as natural resources.
		if( includeResources && null != agent && agent.harvestableFilter != ItemType.Invalid && ( Crafting.naturalResourceFilters.Contains( itemType ) ) ) {
			NavData n = NavManager.Instance.GetData( pos );
			if( n != null ) {
				int maxSearchDistance = Item.MaxResourceSearchDistance( itemType );
                if (null != resultTarget)
                {
                    // When a building was already found, the resource search is capped at that
                    // building's distance. Any resource node returned then takes precedence over
                    // the building.
                    maxSearchDistance = resultDistance;
                }
				NavData resultNode = instance.ClosestNaturalResource( agent, itemType, n, maxSearchDistance, false );
				if( resultNode != null ) {
					// Prefers the item source on the found block over the bare nav node.
					if( resultNode.parentBlock != null && null != resultNode.parentBlock.itemSource ) {
						return new TargetData( resultNode.parentBlock.itemSource );
					}
					return new TargetData( resultNode );
				}
			}
		}
		if( null != resultTarget ) {
			return new TargetData( resultTarget );
		}
		return null;
	}

	/// Used to find GatherStand / PlantHere / ForestryHut dropoffs
	public static TargetData ClosestPlantTargetNode( ItemAgent agent, ItemType seedToPlant, NavData startNode, int maxBlockDistance, bool requireUnobstructed ) {

		StructureType plantAcceptingType = Structure.SeedAcceptingStructure( seedToPlant );

		NavSearchCondition searchCondition = new NavSearchCondition();
		searchCondition.seekStructureType = plantAcceptingType;
		searchCondition.excludeOccupied = requireUnobstructed;
        searchCondition.origin = startNode.position;
        searchCondition.maxBlockDistance = maxBlockDistance;

		List<NavData> resultPath = NavManager.Instance.NavPathWithCondition( startNode, searchCondition, agent );
		if( resultPath != null && resultPath.Count > 0 ) {
			NavData final = resultPath[resultPath.Count-1];
			// The target carries the seed type and whatever structure sits on the final node.
			return new TargetData( final ) { specifiedItem = seedToPlant, structure = final.GetStructure() };
		}
		return null;
	}

    public static TargetData ClosestTargetAccepting(ItemType itemType, NavData originNode, ItemType seekingAgentType, BehaviorTarget excludeTarget, bool allowAutoPathSuggestions) {
		//all roads in this system are itemTypeFilter roads, roads don't actually store items.

		if (originNode != null) {
			NavSearchConditionItemDropoff condition = new NavSearchConditionItemDropoff();
			condition.itemType = itemType;
			// Chutes are offered only when suggestions are allowed and the item matches the
			// rollable filter. Conveyors need only the suggestion flag.
			condition.allowChutes = allowAutoPathSuggestions && Item.MatchesFilterCache( itemType, ItemType.FilterRollable ); //only rollable 
			condition.allowConveyors = allowAutoPathSuggestions;
			condition.maxBlockDistance = Data.MaxSuggestionDistance;
			condition.excludeTarget = excludeTarget;
			condition.agentWalkabilityFilter = seekingAgentType;

			NavData foundNode = NavManager.Instance.ClosestNodeMatchingCondition( originNode, condition );
			if (foundNode != null) {
				//swap out the obstructing node for a building. higher-level building objects are higher-precedence routing targets.
				if (foundNode.parentBlock != null) {
					Building foundNodeBuilding = foundNode.parentBlock.obstructingBuilding;
					if (null != foundNodeBuilding) {
						return new TargetData( foundNodeBuilding );
					}
					// With no obstructing building, a path structure on the block comes next.
					// Otherwise the bare node is returned.
					Structure structure = foundNode.GetPathStructure();
					if( null != structure ) {
						return new TargetData( structure );
					}
				}
				return new TargetData( foundNode );
			}
		} 
		else {
			// A null origin is logged and the method returns null.
			Debug.LogError( "Null origin node, can't calculate closestTargetAccepting" );
		}
		return null;
	}

	public static void CalcValidDropoffTargets() {
		HashSet<ItemType> transferTypes = CustomCursor.Instance.transferItemTypes.hashSet;
		// Positions are added to the highlight manager's existing set. Nothing here clears it, so
		// earlier entries stay.
		HashSet<GridPos> resultSet = TileHighlightManager.Instance.validDropoffTargets;

		foreach( KeyValuePair<BuildingType, HashSet<Building>> pair in Instance.buildings.dictionary ) {
			foreach(Building b in pair.Value) {
				foreach( ItemType transferType in transferTypes ) {
					if( b.ShouldSuggestAsDropoff( transferType ) ) {	 
						resultSet.Add( b.block.Position );
						// One accepted transfer type is enough to mark the building, so the
						// remaining types are skipped.
						break;
					}
				}
			}
		}
		//all chutes accepting?
		bool includesRollable = false;
		foreach(ItemType transferType in transferTypes){
			if (Item.MatchesFilterCache( transferType, ItemType.FilterRollable )) {
				includesRollable = true;
				break;
			}
		}

		// Chutes are considered only when at least one transferred type is rollable.
		if( includesRollable ) {
			HashSet<Structure> validChutes = Instance.structures.GetList( StructureType.Chute );
            if (validChutes != null) {
                foreach (Chute c in validChutes) {
                    if (c.IsValidDropoff()) {
                        resultSet.Add(c.block.Position);
                    }
                }
			}
		}

	}
		
	public void FlagLinkableNearbyMinesWithStaleResources( GridPos pos, bool alsoFlagMineShaftNetwork ) {
		// Scans the 3x3 columns around pos. In each column it checks both the mine shaft on the
		// mining layer, through its linked Mines, and a Mine on the top terrain block.
		for( int offsetX = -1; offsetX <= 1; offsetX++ ) {
			for( int offsetZ = -1; offsetZ <= 1; offsetZ++ ) {
				GridPos testPos = new GridPos( pos.x + offsetX, GridPos.miningLayer, pos.z + offsetZ );
				Block b = BlockManager.Instance.GetBlock( testPos );
				if( null != b ) {
					MineShaft ms = b.pathStructure as MineShaft;
					if( ms != null ) {
						foreach(Building building in ms.dynamicLinkedBuildings) {
							Mine mine = building as Mine;
							if( null != mine ) {
								mine.isResourceNetworkStale = true;
								if( alsoFlagMineShaftNetwork ) {
									mine.isMineShaftNetworkStale = true;
								}
								// This global flag lets ScanStaleMiningNetworks know that some
								// mine needs recomputing.
								BlockManager.Instance.areAnyMineShaftLinksStale = true;
							}
						}
					}
				}
				Block topBlock = BlockManager.Instance.TopTerrainBlock( pos.x + offsetX, pos.z + offsetZ );
				if( null != topBlock && ( topBlock.obstructingBuilding is Mine ) ) {
					Mine m = (Mine)topBlock.obstructingBuilding;
					m.isResourceNetworkStale = true;
					if( alsoFlagMineShaftNetwork ) {
						m.isMineShaftNetworkStale = true;
					}
					BlockManager.Instance.areAnyMineShaftLinksStale = true;
				}
			}
		}
	}

	public void FlagLinkableMinesWithStaleMineShaftNetwork( GridPos pos ) {
		// Same neighborhood scan, but it also marks the mine shaft network stale.
		FlagLinkableNearbyMinesWithStaleResources( pos, true );
	}

	public void AddLinkableBuildingsToMetadataQueue( ItemType resourceType, GridPos pos ) {
		//okay, so this is hard-coded, would ideally knock this up into a series of localized functions.
		if( Item.MatchesFilterCache( resourceType, ItemType.FilterMineOutput ) ) {
			// Mines are queued only for resource changes below the overlay layers. Nearby mines
			// are flagged stale regardless.
			if( pos.y < GridPos.minOverlayLayer ) {
				Instance.AddLinkableBuildingsToMetadataQueue( BuildingType.Mine, Data.LinkResourceRangeMine, pos );
			}
			//an underground/dynamic resource update has occurred, but the local Mine/MineShaft network's cached resource lists may still be invalid.
			//to make refreshing less awkward and time-expensive, background task looks for building flags marked stale when lookup is needed.
			FlagLinkableNearbyMinesWithStaleResources( pos, false );
		}
		// Every building type whose potential resource links include this resource has its
		// buildings within that type's natural resource radius queued.
		foreach( KeyValuePair<BuildingType, HashSet<ItemType>> pair in Crafting.buildingPotentialResourceLinks ) {
			if( null != pair.Value && pair.Value.Contains( resourceType ) ) {
				int searchRadius = Building.NaturalResourceRadius( pair.Key );
				Instance.AddLinkableBuildingsToMetadataQueue( pair.Key, searchRadius, pos );
			}
		}
		if( Item.MatchesFilterCache( resourceType, ItemType.FilterEarthShrineRechargeable ) ) {
            Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.EarthShrine, Data.LinkResourceRangeEarthShrine, pos);
		}
	}
    
	public void AddLinkableBuildingsToMetadataQueue( BuildingType type, int maxRadiusInclusive, GridPos origin ) {
		HashSet<Building> buildings = this.buildings.GetList( type );
		if( null == buildings ) {
			return;
		}
		//makes sense for this to be called when new buildings appear, also for resources.
		foreach( Building b in buildings ) {
			// A radius of zero or less disables the distance filter, so every building of the type
			// is queued. Otherwise the test is a square on x and z that ignores y: radius 3 around
			// x = 10 accepts x from 7 to 13.
			if( maxRadiusInclusive > 0 ) {
				if( Mathf.Abs( b.block.Position.x - origin.x ) > maxRadiusInclusive ) {
                    continue;
				}
				if( Mathf.Abs( b.block.Position.z - origin.z ) > maxRadiusInclusive ) {
                    continue;
				}
			}
			BlockManager.Instance.TryQueueMetadata( b.block.Position );
			Mine m = b as Mine;
			if( null != m ) {
				//central nodes have a lot of other tiles associated with their footprint, set stale for refresh.
				m.isResourceNetworkStale = true;
				BlockManager.Instance.areAnyMineShaftLinksStale = true;
			}
		}
	}

	//these are static, rather than instance members, because their work gets backgrounded, so instance are fluid.
	public static void CalcHouseNetworkMetadata() {
		// ?? turns a missing Lodge set into an empty loop. The stale flag is cleared only after
		// every house has reloaded its neighbors.
		foreach( Building house in Houses() ?? new HashSet<Building>() ) {
			HouseNetwork.LoadNeighborHouses( (House) house );
		}
		isHouseNetworkMetadataStale = false;
	}

	public static void ScanStaleMiningNetworks( bool forceRecalcAll ) {
		//refresh the mine network metadata		
		HashSet<Building> mineTemp = instance.buildings.GetList( BuildingType.Mine );
		if (mineTemp != null) {
			foreach (Building b in mineTemp) {
				Mine m = ( Mine )b;
				// forceRecalcAll marks every mine's shaft network stale, so each one recomputes
				// its linked positions.
				if( forceRecalcAll ) {
					m.isMineShaftNetworkStale = true;
				}
				if( m.isMineShaftNetworkStale || m.isResourceNetworkStale ) {
					b.CalcAllLinkedPositions();
				}
			}
		}
		// Cleared even when no Mine is registered.
		BlockManager.Instance.areAnyMineShaftLinksStale = false;
	}

	//This method calcs all house<->market links between buildings and structures--used when vectors are stale.
	public static void CalcAllHouseMarketLinks( bool recalcLinkedPositions ) {
		//let's clear everyone first
		bool networkLinkMade = false;
		// First pass: optionally refresh stale market footprints and empty each market's
		// linkedHouses, so the house pass rebuilds every link from nothing.
		foreach( BuildingType type in Crafting.marketTypes ) {
			HashSet<Building> buildingsSet = instance.buildings.GetList( type );
			if( buildingsSet != null ) {
				foreach( Building building in buildingsSet ) {
					Market m = (Market)building;
					if( recalcLinkedPositions && m.isCachedNetworkStale ) {
						building.CalcAllLinkedPositions();
					}
					m.linkedHouses.Clear();
				}
			}
		}
		//now let's set all houses up
		HashSet<Building> houses = instance.buildings.GetList( BuildingType.Lodge );
		foreach( House h in houses ?? new HashSet<Building>() ) {
			if( recalcLinkedPositions && h.isCachedNavFootprintStale) {
				h.CalcAllLinkedPositions();
			}
			h.linkedMarkets.Clear();
			foreach( BuildingType type in Crafting.marketTypes ) {
				HashSet<Building> marketsSet = instance.buildings.GetList( type );
				if( marketsSet != null ) {
					foreach (Building building in marketsSet) {
						Market m = (Market) building;
						// A link is made when GridPos.IsSetInSet holds for the market's cached
						// influence network and the house's cached nav footprint. The link is
						// recorded on both sides.
						if( GridPos.IsSetInSet( m.cachedInfluenceNetwork, h.cachedNavFootprint ) ) {
							h.linkedMarkets.Add( m );
							m.linkedHouses.Add( h );
							networkLinkMade = true; //enough tutorial mechanisms are set up that we can now give directions based on this!
						}
					}
				}
	  		}
		}
		// The production modifier is computed only after all links exist, so it sees each market's
		// final linkedHouses.
		foreach( BuildingType type in Crafting.marketTypes ) {
			HashSet<Building> marketsSet = instance.buildings.GetList( type );
			if( marketsSet != null ) {
				foreach (Building building in marketsSet) {
					Market m = (Market) building;
					m.CalcStaticProductionModifier();
				}
			}
		}
		BlockManager.Instance.isHouseMarketRoadNetworkStale = false;
		// The tutorial is notified only when at least one house-market link was made in this run.
		if( networkLinkMade ) {
			TutorialManager.Instance.OnConnectedMarketToHouse();
		}
	}

	/// <summary>
	/// This overload ignores types with no potential resource links and uses IsInRadius with the
	/// type's natural resource radius, instead of the square test above.
	/// </summary>
	public void AddLinkableBuildingsToMetadataQueue( BuildingType type, GridPos origin ) {
		HashSet<Building> buildings = this.buildings.GetList( type );
		if( null == buildings ) {
			return;
		}
		if( !Crafting.buildingPotentialResourceLinks.ContainsKey( type ) ) {
			return;
		}
		int buildingResourceRadius = Building.NaturalResourceRadius( type );
		foreach( Building b in buildings ) {
			if( b.block.Position.IsInRadius( origin, buildingResourceRadius ) ) {
				BlockManager.Instance.TryQueueMetadata( b.block.Position );
			}
		}
	}

	public void CheckForExternalRecipeActivation() {
		if( isRunningExternalActivationChecks ) {
			return;
		}
		// The flag stops a call made during the scan from starting a nested scan. It is reset once
		// the scan returns.
		isRunningExternalActivationChecks = true;
		BuildingManager.ScanAllBuildingsForState( ProductionState.SharedInputStarved );
		isRunningExternalActivationChecks = false;
	}

	public static void ScanAllBuildingsForState( ProductionState testState ) {
		foreach( KeyValuePair<BuildingType, HashSet<Building>> pair in Instance.buildings.dictionary ) {
            foreach (Building b in pair.Value) {
                b.ScanForRecipeState(testState);
            }
		}
	}

	public Base NearestBaseForPosition( GridPos p ) {
		// The position is ignored; this always returns the base being displayed, cast to Base.
		return (Base)GameManager.Instance.baseToDisplay;
	}

	public static void RecalcBeltType( StructureType beltType ) {
		HashSet<Structure> set = instance.structures.GetList( beltType );
        if (set != null) {
            foreach (Structure s in set) {
				// Only ConveyorBelt instances in the set are reconfigured.
				if( s is ConveyorBelt ) {
					((ConveyorBelt)s).ConfigureBeltFromType();
				}
			}
		}
	}
		
}
