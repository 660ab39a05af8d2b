using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

//	The meat of the item transport system in Chroma. Individual items temporarily assume
//	control of a Path, transitioning between different moving and occupied PathNodes as
//	they make their way toward their destination. Each time a mover fully arrives at a
//	node, it re-evaluates which neighbouring node to move into next, taking sorters,
//	splitters, pushers, filters, blockers, chutes and pipe connectors into account.
//	When no move is possible, it waits and re-evaluates after a short cooldown.
public class AutoMover : ItemConveyor
{
	//	Which way the mover travels along a path segment.
	public int pathDirection;  //  1 or -1
	
	//	Set to true when the mover enters an existing path, such as when it is spawned
	//	into a Chute. Cleared once the mover advances to its next path segment.
	public bool isBeingSpawned = false;
	
	//	Pipe movers can also be leaving or entering a path inside a structure, which
	//	is another state that requires special handling when connecting to a path.
	public bool isExitingConnector = false;
	
	//	Before beginning a move, a mover will check to see if it's supposed to ignore slope, such
	//	as when pathing off a ledge.
	public bool ignoreSlope = false;
	
	//	These are for debugging - usually "set, show on screen, then look at later".
	public float debugPathForce;
	public float debugSlopeForce;
	public float debugFriction;
	
	//	This is useful for setting breakpoints
	public bool debugDestroy = false;
	
	//	Pipes and belts define speeds statically here, and pipes and belts consider
	//	researched speed boosts when deciding on their speed
	
	public static float ClothBeltSpeed;
	public static float MetalBeltSpeed;
	public static float MagicBeltSpeed;
	public static float ManaPipeSpeed;
	public static float OmniPipeSpeed;
	public static float WaterPipeSpeed;
	public static float SteamPipeSpeed;
	
	protected override void Awake()
	{
		base.Awake();
		moveDir = MoveDir.None;
	}

	public static void CalcBeltSpeed()
	{
		ClothBeltSpeed = Data.ConveyorBeltClothSpeed;
		MetalBeltSpeed = Data.ConveyorBeltMetalSpeed;
		MagicBeltSpeed = Data.ConveyorBeltMagicSpeed;
		
		// The research level scales the base speed linearly. For example, a base of 2, level 3 and
		// a bonus of 0.1 give 2 * (1 + 0.3) = 2.6.
		ManaPipeSpeed = Data.ManaMoveSpeed * (1 + Research.LevelOfKnowledge(ItemType.KnowledgeManaPipeSpeed) * Data.ManaMoveSpeedBonus);
		OmniPipeSpeed = Data.OmniPipeMoveSpeed * (1 + Research.LevelOfKnowledge(ItemType.KnowledgeOmniPipeSpeed) * Data.OmniPipeMoveSpeedBonus);
		WaterPipeSpeed = Data.WaterPipeSpeed;
		SteamPipeSpeed = Data.SteamPipeSpeed;
		// Belt visuals take their speed from the material manager, so belt research is applied
		// there and not to the per-type belt speeds above.
		MaterialManager.Instance.beltSpeed = MaterialManager.BaseBeltSpeed * (1 + Research.LevelOfKnowledge(ItemType.KnowledgeBeltSpeed) * Data.BeltMoveSpeedBonus);
	}
	
	//	Puts the mover immediately into a valid pathing state, moving toward the end
	//	of the current path segment. Used for Chute proxy PhysicalItemMovers
	public void RunAutomatically()
	{
		pathState = PathfindState.Valid;
		moveState = MoveState.Moving;

		RecalcPathFromOccupied();
	}
	
	public override void OnNearbyNodeChanged()
	{
		// Only a mover missing one of its path ends needs a fresh path when a neighbour changes; a
		// mover with both ends set keeps its current move.
		if(lastPathNode == null || nextPathNode == null)
		{
			QueuePathRecalc();
		}
	}
	
	public override AgentData GetData()
	{
		AgentData agentData = base.GetData();
		
		agentData.AddFloat("speed", currentMoveSpeed);
		
		if(isBeingSpawned)
			agentData.AddBool("isBeingSpawned", true);
		
		return agentData;
	}
	
	protected override void LoadFromData(AgentData data)
	{
		base.LoadFromData(data);
		
		// Speed is stored as a magnitude because ReversePath negates currentMoveSpeed, so a saved
		// value can be negative.
		currentMoveSpeed = Mathf.Abs(data.FloatProperty("speed"));
		
		isBeingSpawned = data.BoolProperty("isBeingSpawned");

		// A mover saved while waiting or at its target has no live path; any other saved state
		// resumes as a valid path.
		if(MoveState.ReachedTarget == moveState || MoveState.PendingPath == moveState)
		{
			pathState = PathfindState.None;
		}
		else
		{
			pathState = PathfindState.Valid;
		}
	}
	
	public void UpdateAutoMoverSimulation()
	{
		if(parentMover != null)
		{
			return;
		}
		// A negative cooldown means no wait is pending. NodeEventResponder sets it to 0.0001 so
		// the next tick counts it down and recalculates at once.
		if(recalcCooldown >= 0)
		{
			recalcCooldown -= TimeManager.deltaGameTime;
			if(recalcCooldown > 0)
			{
				return;
			}
			else if(progressToNextNodePosition > 0 && nextPathNode != lastPathNode &&
				nextPathNode != null && nextPathNode.isOccupied && nextPathNode.occupyingAgent != this)
			{
				recalcCooldown = 0.25f;
				return;
			}
		}
		UpdateMove();
		if(moveState == MoveState.ReachedTarget || moveState == MoveState.PendingPath)
		{
			UpdateWhileAtTarget();
		}
	}

	public virtual void RecalcSpeed()
	{
		
	}
	
	protected virtual void UpdateSpeedFromSlope(float simulationTime)
	{
		debugSlopeForce = 0;
		debugPathForce = 0;
		debugFriction = 0;
		
		if(ignoreSlope)
			return;
		
		Structure structure = terrainNode.GetPathStructure();
		
		// Belts drive items at their own fixed speed, so slope and friction are ignored there.
		if(null != structure && Structure.IsConveyorBelt(structure.type))
		{
			ConveyorBelt belt = (ConveyorBelt)structure;
			currentMoveSpeed =  belt.moveSpeed;
			debugPathForce = currentMoveSpeed;
			return;
		}
		
		float slope = CurrentSlope();
		//	riding up a slope
		
		if(slope > 0.1f)
		{
			debugSlopeForce = slope;
			// Uphill loses 60 speed per second per unit of slope. For example, slope 0.5 over 0.1
			// s takes 3 off the speed.
			currentMoveSpeed -= slope * 60f * simulationTime;
			// Physical item movers roll back once uphill drag stops them. Other movers are never
			// allowed to stall and are put back to speed 1.
			if(type == ItemType.PhysicalItemMover)
			{
				if(currentMoveSpeed < 0)
				{
					ReversePath();
				}
			}
			else
			{
				if(currentMoveSpeed < 0.1f)
				{
					currentMoveSpeed = 1;
				}	
			}
			
		}
		//	gentle hill, glides
		else if(slope < -0.1f)
		{
			debugSlopeForce = slope;
			// The slope is negative here, so this adds speed at a third of the uphill rate. For
			// example, slope -0.5 over 0.1 s adds 1.
			currentMoveSpeed -= slope * 20f * simulationTime;
		}
		else
		{
			ApplyCoastFriction();
		}
	}
    
	protected virtual void ApplyCoastFriction()
	{
		
	}
	
	//	Switch the path waaaay back to where it came from, flipping the last/next nodes. If the
	//	last path node is occupied, the mover stops and waits for a recalc instead.
	protected void ReversePath()
	{
		// The mover cannot roll back into an occupied node, so it halts and retries after a
		// quarter second.
		if(lastPathNode.isOccupied)
		{
			currentMoveSpeed = 0;
			recalcCooldown = 0.25f;
			return;
		}
		NavData swap = lastPathNode;

		lastPathNode = nextPathNode;
		nextPathNode = swap;

		queuedMoveDir = MoveDir.None;
		queuedPathNode = null;
		TransitionToOccupiedNode(nextPathNode);
		moveDir = GridData.InverseMove(moveDir);
		// Progress is mirrored so the mover keeps its world position. For example, 0.3 toward the
		// old next node becomes 0.7 toward the new one.
		progressToNextNodePosition = 1f - progressToNextNodePosition;
		// The negative speed left by uphill drag becomes positive travel in the new direction.
		currentMoveSpeed *= -1;
		// The terrain node is whichever path end the mover is nearer, matching the halfway split
		// used by CurrentSlope.
		SetTerrainNode(progressToNextNodePosition >= 0.5f ? nextPathNode : lastPathNode);
		MoveToCurrentPositionAndRotation();
	}
	
	protected virtual void UpdateWhileAtTarget()
	{
		
	}
	
	//	Tries to transfer cargo into a building, such as the hopper.
	protected bool TryDepositInto(Building hitBuilding)
	{
		ItemType itemType = inventory.AnyItem();
		
		if(ItemType.None == itemType)
		{
			Debug.LogError("No item type assigned to conveyor: " + this + " pos " + occupiedNode.position);
			return false;
		}
		
		Inventory hitInventory = hitBuilding.inventory;
		
		int numItems = inventory.Count ( itemType );

		if(0 == numItems)
			return false;
		
		if(null != hitBuilding.itemFilter)
		{
			if(!Item.MatchesFilterCache(itemType, hitBuilding.itemFilter.value))
			{
				return false;
			}
		}
		
		// The transfer is all or nothing: the whole stack of one item type must fit outside output
		// slots, or nothing moves.
		if(!hitInventory.HasSpaceForItem(itemType, numItems, SlotFilter.ExcludeOutput))
			return false;

		//	For now we only deal with generic "count" transfers
		if(Item.TryTransfer(
			itemType, 
			numItems,
			numItems,
			inventory,
			hitInventory).numTransfers > 0)
		{
			OnInventoryChanged(InventoryChangeMode.Remove);
			hitBuilding.OnInventoryChanged(InventoryChangeMode.Add);
			return true;
		}
		
		return false;
	}
	
	protected override void OnFullyArrivedAtOccupiedNode()
	{
		// The state is set before the recalculation, so a failed search takes the waiting branch
		// of OnFailedToFindValidAutoNode and does not call StopMovementAtEndOfPath.
		moveState = MoveState.PendingPath;
		RecalcPathFromOccupied();
	}

	protected override void AdvancePathToNextSegment()
	{
		isBeingSpawned = false;
		isExitingConnector = false;
		lastPathNode = occupiedNode;
		if(lastPathNode == null)
		{
			pathState = PathfindState.Error;
			return;
		}
		
		if(TestReachBehaviorTarget())
		{
			OnReachedTarget();
		}
		else
		{
			TryAdvancedOccupied(nextPathNode);
		}
	}
	
	 //	If AutoMover wants to move to an occupied hop, it'll wait for a path reevaluation.
	 	protected override void TryAdvancedOccupied(NavData testNode)
	 	{
	 		// The mover stays at the start of the hop with zero progress and lets the pending-path
	 		// cycle choose again.
	 		if(testNode.isOccupied)
 			{
 				//	We don't want to explicitly wait for the node to become unoccupied,
 				//	instead, we re-evaluate the path later. This will likely come back
 				//	to request the same node, or request a new one.
 				moveState = MoveState.PendingPath;
  				progressToNextNodePosition = 0;
 				return;
 			}
		 	
		 	AdvanceOccupiedBlock(testNode);
	 	}
	 	
	 	protected override void AdvanceOccupiedBlock(NavData testNode)
	 	{
		 	// This reads the structure of the node occupied before the advance. The first mover to
		 	// leave a chute whose direction is still unset fixes that chute's derivedMoveDir to
		 	// its own move direction.
		 	AgentPath chute = occupiedNode.GetPathStructure();	//	Flag if chute outlet
		 	base.AdvanceOccupiedBlock(testNode);
		 	Chute chuteStructure;
	 		if(null != (chuteStructure = chute as Chute))
		 	{
		 		if(MoveDir.None == chuteStructure.derivedMoveDir )
		 		{
			 		chuteStructure.derivedMoveDir = moveDir;
		 		}
		 	}
	 	}

		protected override void RecalcPathFromOccupied()
		{
			pathIndex = 0;
			if(null == occupiedNode)
			{
				Debug.LogError("Tried to RecalcPathFromOccupied on " + gameObject.name + " id:" + targetID + " with conveyed " + inventory.AnyItem() + " but null occupied - removing");
				Debug.Break();
				RemoveFromGame(true);
				return;
			}
			try
			{
				lastPathNode = occupiedNode;    
			}
			catch(Exception e)
			{
				Debug.LogError("Tried to RecalcPathFromOccupied on " + gameObject.name + " with conveyed " + inventory.AnyItem() + " hit exception " + e);
				RemoveFromGame(true);
				return;
			}

			// A mana item that an overlay interrupts stops here as if it had reached its target,
			// with no direction, so no neighbour is tried.
			if(this is ManaPipeItem && ((ManaPipeItem)this).TryInterruptFromOverlay())
			{
				StopMovementAtEndOfPath();
				moveState = MoveState.ReachedTarget;
				moveDir = MoveDir.None;
				return;
			}
			//	If there's only one viable direction out, fail early when its node is missing or blocked
			if(occupiedNode.onlyViableNextMoveDir != MoveDir.None)
			{
				NavData onlyViableNode = occupiedNode.GetNeighbor(occupiedNode.onlyViableNextMoveDir);
				if(null == onlyViableNode || onlyViableNode.isOccupied)
				{
					OnFailedToFindValidAutoNode();
					return;
				}
			}
			
			// A mover with no direction inside a chute waits for the chute to push it out instead
			// of choosing a direction itself.
			if(MoveDir.None == moveDir && NavPathType.Chute == occupiedNode.navPathType)
			{
				QueuePathRecalc();
				StopMovementAtEndOfPath();
				//	The chute is responsible for pushing us out a turn or two later.
				return;
			}
			
			if(TryAddNextAutoNode())
			{
				UnregisterFromNodeEvents();
				
				// Depositing into a building during TryAddNextAutoNode can remove this mover;
				// advancing it afterwards must be skipped.
				if(isBeingRemoved)
				{
					//	If we try to add the node and the building obstruction
					//	is a dropoff building, this might remove us from the game
					return;
				}
				
				pathState = PathfindState.Valid;
				AdvancePathToNextSegment();
				// ignoreSlope lasts only until the next successful advance.
				ignoreSlope = false;
				return;
			}
			//	We've run out of options. Occupy it and switch to a 1/4 second update cycle.
			OnFailedToFindValidAutoNode();
			
		}
		
		protected virtual void OnFailedToFindValidAutoNode()
		{
			if(moveState == MoveState.Moving)
			{
				StopMovementAtEndOfPath();				
			}
			else
			{
				//	Otherwise, we're at the end of our path. Move to the pending state
				//	and re-evaluate the situation later.
				moveState = MoveState.PendingPath;
			}
			if(occupiedNode != null && occupiedNode.onlyViableNextMoveDir != MoveDir.None)
			{
				//	Recalc right away when there's a viable outlet 
				recalcCooldown = 0;
			}
			else
			{
				recalcCooldown = 0.25f;
			}
		}
		
		public void NodeEventResponder( NodeEvent nodeEvent )
		{
			if(nodeEvent == NodeEvent.BecameUnoccupied)
			{
				//	Immediately re-evaluate the path
				recalcCooldown = 0.0001f;
			}
			UnregisterFromNodeEvents();
		}
		
		private void UnregisterFromNodeEvents()
		{
		}
		
		private bool TryAddNextAutoNode()
		{
			if(null == occupiedNode)
			{
				Debug.LogError("Null occupied node, remove from game");
				RemoveFromGame(true);
				// Returning true stops the search after the mover has been removed.
				return true;
			}

			//	Special case for 'branching' paths, where this item was given a
			//	queued next move towards and/or after something like an intersection.
			//	In that case, we check what's next first, since it's explicitly requested.
			if(MoveDir.None != queuedMoveDir)
			{
				// A queued direction skips the outlet check and is final: if it fails, no other
				// direction is tried.
				return TryAddNode(occupiedNode, queuedMoveDir, false) == AutoNodeResult.Ok;
			}
			
			MoveDir nextDir = MoveDir.None;
			
			if(occupiedNode.IsNondirectionalPipe())
			{
				//	For in-line pipes, we'll fall through, but prevent an extra "forward" option
				//	before trying some other directions out, in case we hit an occupied node
				nextDir = GridData.InverseMove(moveDir);
			}
			
			//	Priority 0: etc - filtered directions, next node(s)
			Structure structure = occupiedNode.cachedOverlayStructure;
			PathLogicStructure pathLogic;
			if(null != (pathLogic = structure as PathLogicStructure)
				&& pathLogic.IsActive())
			{
				ItemType filterItemType = pathLogic.itemFilter.value; 
				bool meetsReqirement = MeetsAgentFilterReqirement(filterItemType) &&
					MatchesTagRequirement(pathLogic.signalTagFilter);
					
				if(StructureType.Sorter == pathLogic.type)
				{
					if(meetsReqirement)
					{
						return TryAddNode(occupiedNode, structure.facingMoveDir, occupiedNode.RequiresOutletForDirectionPush()) == AutoNodeResult.Ok;
					}
					else
					{
						//	Exclude the outlet from the options below
						nextDir = structure.facingMoveDir;
					}
				}
				else
				{
					Splitter splitter;
					if(null != (splitter = structure as Splitter))
					{
						if(meetsReqirement)
						{
							for(int i = 0; i < splitter.maxDirections; i++)
							{
								//	Starts by trying to output in the nextOutletDirection for round-robin,
								//	then over the next direction, and so on
								int outletDir = (splitter.nextOutletDirection + i) % splitter.maxDirections;
								if(outletDir != GridData.Inverse(splitter.facingDir))
								{
									MoveDir splitterMove = GridData.moveDirections[outletDir];
									if(TryAddNode(occupiedNode, splitterMove, occupiedNode.RequiresOutletForDirectionPush()) == AutoNodeResult.Ok)
									{
										// Only a successful output moves the round robin on, so a
										// blocked outlet is tried first again next time.
										splitter.nextOutletDirection = (outletDir + 1) % splitter.maxDirections;
										return true;
									}				
								}
							}
							//	If we try to set the per-node path when recalcing, we'll bounce
							//	between two splitters and lose mass
							return false;
						}
					}
					else if(StructureType.Pusher == structure.type)
					{
						if(meetsReqirement)
						{
							//	We're potentially trying to route full stop in this direction
							if(TryAddNode(occupiedNode, structure.facingMoveDir, occupiedNode.RequiresOutletForDirectionPush()) == AutoNodeResult.Ok)
								return true;
							else
								//	Exclude the outlet from the options below
								nextDir = structure.facingMoveDir;
						}
					}
				}
			}
			
			//	Try to continue straight on first. On nondirectional pipes, remember if
			//	a mover coming the other way blocks us, so we may still reverse later.
			bool consideredOppositeFirst = false;
			
			// Continuing straight is tried first unless straight is the excluded direction.
			if(moveDir != nextDir && moveDir != MoveDir.None)
			{
				AutoNodeResult result = TryAddNodeResult(occupiedNode, moveDir);
				if(AutoNodeResult.Ok == result)
				{
					return true;
				}
				// An opposite mover blocking the way ahead is remembered so that turning back is
				// still allowed below, even when it is excluded.
				if(occupiedNode.IsNondirectionalPipe() &&
					result == AutoNodeResult.OccupiedByOppositeMover)
				{
					consideredOppositeFirst = true;
				}
			}

			//	If this direction is preselected into the future, use that
			if(occupiedNode.specifiedOneWayDirection != MoveDir.None && occupiedNode.specifiedOneWayDirection != nextDir &&
				occupiedNode.specifiedOneWayDirection != moveDir)
			{
				// A node with a preset one-way direction allows only that direction; the result is
				// final either way.
				if(TryAddNode(occupiedNode, occupiedNode.specifiedOneWayDirection))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			
			if(isBeingSpawned && NavPathType.Chute == occupiedNode.navPathType)
			{
				Structure ownStructure = occupiedNode.GetPathStructure();
				if(StructureType.Chute == ownStructure.type)
				{
					Chute chute = (Chute)ownStructure;
					//	Chutes don't just push out of one end when they have items
					//	in them, they pick the direction to spawn into
					MoveDir spawnMoveDirection = chute.SpawnMoveDirection();
					// The chute's chosen spawn direction is used unless it would send the item
					// straight back the way it entered.
					if(MoveDir.None != spawnMoveDirection && 
					   spawnMoveDirection != GridData.InverseMove(moveDir) && 
					   TryAddNode(occupiedNode, spawnMoveDirection, false) == AutoNodeResult.Ok)
					{
						return true;
					}
				}
			}

			if(MoveDir.None == moveDir)
			{
				//	Go anywhere that has an outlet
				if(occupiedNode.IsPipePath())
				{
					foreach(MoveDir dir in GridData.moveDirections)
					{
						if(TryAddNode(occupiedNode, dir))
						{
							return true;
						}
					}
				}
			}
			else if(MoveDir.Up == moveDir || MoveDir.Down == moveDir)
			{			
				//	Iterate over compass directions
				for (int moveDirNum = 0; moveDirNum < GameManager.maxPipeDirs; ++moveDirNum)
				{
					MoveDir testDir = (MoveDir)moveDirNum;
					if(testDir != moveDir && testDir != nextDir)
					{
						if(TryAddNode(occupiedNode, testDir))
						{
							return true;
						}		
					}
				}			
			}
			else
			{
				int dirIndex = 1;
				//	Optionally prefer rotating the other way along pipes
				if(occupiedNode.IsNondirectionalPipe() && UnityEngine.Random.Range(0, 2) == 1)
				{
					dirIndex = -1;
				}
				//	Try rotate directions in the same way that it traveled
				MoveDir rotatedDir = GridData.RotateMoveDir(moveDir, dirIndex);
				if(rotatedDir != nextDir && TryAddNode(occupiedNode, rotatedDir))
				{
					return true;
				}					
				MoveDir oppositeRotatedDir = GridData.InverseMove(rotatedDir);
				if(oppositeRotatedDir != nextDir && TryAddNode(occupiedNode, oppositeRotatedDir))
				{
					return true;
				}
			}
			if(occupiedNode.IsPipePath())
			{
				MoveDir inverse = GridData.InverseMove(moveDir);
				//	Turn back only when it isn't excluded, or a mover coming the other way blocked us
				if(inverse != nextDir || consideredOppositeFirst)
				{
					if(TryAddNode(occupiedNode, inverse))
					{
						return true;
					}
				}

				//	We'll continue to look up and down when testing pipeline continuation
				if(TryAddNode(occupiedNode, MoveDir.Up))
				{
					return true;
				}
				if(TryAddNode(occupiedNode, MoveDir.Down))
				{
					return true;
				}
			}
			else if (occupiedNode.navPathType == NavPathType.Chute && currentMoveSpeed == 0 && CurrentSlope() > 0)
			{
				//	Stalled on an upward slope in a chute, try to go back
				MoveDir backward = GridData.InverseMove(moveDir);
				if(backward != nextDir && TryAddNode(occupiedNode, backward))
				{
					return true;
				}
			}
			//	No options left on the immediate structure
			
			//	If this is a regular pipe, try to link to something
			if(occupiedNode.IsPipePath())
			{
				PipeItemTransmitter transmitter;
				if(null != (transmitter = occupiedNode.cachedOverlayStructure as PipeItemTransmitter))
				{
					// A pipe that has run out of neighbours can hand the item to a paired
					// connector. A mana item leaving a connector can instead enter any active
					// linked connector of the destination building that accepts it.
					if(CanTransferToPairedConnector(transmitter) == TransmissionResult.Success &&
					   TryAddConnectorNode(transmitter.pairedConnector))
					{
						return true;
					}
					ManaPipeItem manaItem;
					if(this is ManaPipeItem &&
					   (manaItem = this as ManaPipeItem).isExitingConnector &&
					   null != transmitter.destinationBuilding)
					{
						foreach(ManaConnector connector in transmitter.destinationBuilding.linkedManaConnectors.childEntities)
						{
							//	CanTransmitFromSource verifies that the source building is allowed to transmit
							if(connector.IsActive() && 
							   connector.CanTransmitFromSource(transmitter.destinationBuilding) && 
							   connector.CanTransmitItem(manaItem.carriedItem) && 
							   TryAddConnectorNode(connector))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// The connector node is claimed only if some direction out of it passes TryAddNode, which
		/// also sets nextPathNode.
		/// </summary>
		private bool TryAddConnectorNode(PipeItemTransmitter p)
		{
			NavData connectorNode = p.cachedNavNode;
			if (connectorNode != null && !connectorNode.isOccupied)
			{
				foreach (MoveDir dir in GridData.moveDirections)
				{
					if(TryAddNode(connectorNode, dir))
					{
						TransitionToOccupiedNode(connectorNode);
						if(p.connectorLogicProcessor != null)
						{
							p.connectorLogicProcessor.TriggerOutput();
						}
						if(this is ManaPipeItem)
						{
							(this as ManaPipeItem).CalcLayerVisibility();
						}
						return true;
					}
				}
			}
			return false;
		}
		
		//	Checks whether the transmitter has a paired connector to move into.
		protected virtual TransmissionResult CanTransferToPairedConnector(PipeItemTransmitter source)
		{
			if(null == source || null == source.pairedConnector)
			{
				return TransmissionResult.NoPairedConnector;
			}
			
			return TransmissionResult.Success;
		}
		
		public bool TryAddNode(NavData originNode, MoveDir dir)
		{
			return TryAddNode(originNode, dir, true) == AutoNodeResult.Ok;
		}
		
		public AutoNodeResult TryAddNodeResult(NavData originNode, MoveDir dir)
		{
			return TryAddNode(originNode, dir, true);
		}
		
		/// <summary>
		/// Checks run in this order: outlet, neighbour, out and in navigability, building, gates,
		/// occupancy, reassessment, overlay. nextPathNode is set only when every check passes. A
		/// deposit into a building also returns Ok but leaves nextPathNode unchanged.
		/// </summary>
		public AutoNodeResult TryAddNode(NavData originNode, MoveDir dir, bool requireOutlet)
		{
			
			if(dir == MoveDir.None)
			{
				return AutoNodeResult.NoSpecifiedMoveDir;
			}
			
			//	When the mover is arriving at the point of making a decision, the node must
			//	contain a path structure in the direction it's trying to move in.
			if(requireOutlet && null != originNode.cachedPathStructure)
			{
				AgentPath pathStruct = originNode.cachedPathStructure;

				if(isBeingSpawned)
				{
					//	If spawned from a chute that has an inlet facing back along the move,
					//	we test the local outlet, otherwise any path facing the direction
					if((pathStruct is Chute) && pathStruct.HasPathInletFacing(GridData.InverseMove(moveDir)))
					{
						if(!pathStruct.IsLocalPathOutletForMoveDir(moveDir, dir))
						{
							return AutoNodeResult.NoAgentPathOutlet;
						}
					}
					else if(!pathStruct.HasPathFacing(dir))
					{
						return AutoNodeResult.NoAgentPathOutlet;
					}
				}
				else if(!pathStruct.IsLocalPathOutletForMoveDir(moveDir, dir))
				{
					return AutoNodeResult.NoAgentPathOutlet;
				}
			}
			
			NavData potentialNextTruth = originNode.GetNeighbor(dir);
			
			if(null == potentialNextTruth)
			{
				return AutoNodeResult.NoNodeFound;
			}

			if(requireOutlet && 
				!originNode.IsNavigableDirectionOut(dir))
			{
				return AutoNodeResult.NotNavigableOut;
			}
			
			if(!potentialNextTruth.IsNavigableDirectionIn(dir))
			{
				//	We can't go into the node in the direction we're trying to move
				return AutoNodeResult.NotNavigableIn;
			}
			
			if(potentialNextTruth.isBuildingObstructed && ItemType.PhysicalItemMover == type)
			{
				Building obstructingBuilding = potentialNextTruth.parentBlock.obstructingBuilding;
				
				for(int i = 0; i < obstructingBuilding.accessPoints.Count; i++)
				{
					AccessPoint accessPoint = obstructingBuilding.accessPoints[i];

					// An output access point without a one-way direction never feeds items back
					// into its own building.
					if(originNode == accessPoint.accessNode && accessPoint.accessType == AccessType.Out
					&& accessPoint.accessNode.specifiedOneWayDirection == MoveDir.None)
					{
						return AutoNodeResult.IsBuildingInput;
						//	Hit an output point, but don't want to go into buildings from there
					}
				}
				if(TryDepositInto(obstructingBuilding))
				{
					return AutoNodeResult.Ok;
				}

				return AutoNodeResult.BuildingNotAvailable;
			}
			
			if(potentialNextTruth.navModifier == NavModifier.GateBlocked)
			{
				return AutoNodeResult.GateBlocked;
			}
			if(potentialNextTruth.navModifier == NavModifier.OverheadBlocked)
			{
				return AutoNodeResult.OverheadBlocked;
			}
							
			//	this next path needs to occupy, but it's occupied
			if(potentialNextTruth.isOccupied)
			{
				// An occupant moving straight at this mover is reported separately, so
				// nondirectional pipes can let the two turn around.
				if(potentialNextTruth.occupyingAgent.moveDir == GridData.InverseMove(dir))
				{
					//	special swap scenario
					return AutoNodeResult.OccupiedByOppositeMover;
				}
				return AutoNodeResult.Occupied;
			}
			
			if(potentialNextTruth.isQueuedForReAssess)
			{
				//	ja, this can happen.
				return AutoNodeResult.NodeQueuedForAssess;
			}
			if(!IsCompatibleWithPotentialNextNode(potentialNextTruth))
			{
				//	Blocked or filtered out by the next node's overlay structure
				return AutoNodeResult.NotCompatibleWithNextNode;
			}
			nextPathNode = potentialNextTruth;
			return AutoNodeResult.Ok;
		}
		
		//	Called directly after instantiation by a spawner. 
		public void InitializeFromOutput(NavData originNode)
		{
			if(occupiedNode == null)
			{
				return;
			}
			if(originNode != null)
			{
				lastPathNode = originNode;
			}
			else
			{
				lastPathNode = occupiedNode;
			}
			nextPathNode = occupiedNode;
			queuedPathNode = null;
			queuedMoveDir = MoveDir.None;

			SetTerrainNode(occupiedNode);

			// The node's one-way direction can be None, which leaves the mover without a direction
			// until a recalculation gives it one.
			moveDir = occupiedNode.specifiedOneWayDirection;

			pathState = PathfindState.Valid;
			moveState = MoveState.Moving;
			// pathIndex is 1 because the origin and occupied nodes already form the first segment.
			pathIndex = 1;
			MoveTo(PositionForCurrentProgress(), RotationForCurrentProgress());
			occupiedNode.OnAgentEntered(this);
		}
	
		//	When moving east or west, switches over to the occupied node's alternate node.
		public override void TestRepositionToNewAltNode()
		{
			if(occupiedNode.altNode != null)
			{
				// Only east or west moves switch to the alternate node.
				if(moveDir == MoveDir.E || moveDir == MoveDir.W)
				{
					TransitionToOccupiedNode(occupiedNode.altNode);
				}
			}
		}
		
		//	Returns true if the next node is compatible with what we're looking for.
		public virtual bool IsCompatibleWithPotentialNextNode(NavData node)
		{
			Structure structure = node.GetOverlayStructure();
			if(null != structure)
			{
				// A blocker stops items that match its filter, while a filter stops items that do
				// not match. Either one applies only while active.
				if(StructureType.Blocker == structure.type)
				{
					PathLogicStructure logic = (PathLogicStructure)structure;
					ItemType filterItemType = logic.itemFilter.value;
					if(logic.IsActive() && 
						MeetsAgentFilterReqirement(filterItemType))
					{
						return false;
					}
				}
				else if(StructureType.Filter == structure.type)
				{
					PathLogicStructure logic = (PathLogicStructure)structure;
					ItemType filterItemType = logic.itemFilter.value;
					if(logic.IsActive() &&
						!MeetsAgentFilterReqirement(filterItemType))
					{
						return false;
					}
				}
			}
			return true;
		}

		protected void DebugDrawPosition(float duration)
		{
			Debug.DrawLine(transform.position, 
						   transform.position + new Vector3(0, 2, 0), 
						   Color.green,
			               duration);
		}
		
		//	Debug draw of the current slope
		private void DebugDrawSlope()
		{
			float slope = CurrentSlope();
			Vector3 start = transform.position + Vector3.up;
			Vector3 end = transform.position + Vector3.up + GridPos.VectorForBlockDir(moveDir);
			end = new Vector3(end.x, end.y + slope, end.z);
			
			Debug.DrawLine(start, end, Color.green, 1.0f);
			if(progressToNextNodePosition < 0.5f)
			{
				Debug.DrawLine(start, terrainNode.position.Vector, Color.yellow, 1f);
			}
		}
		
		//	We need to reset types set during the Awake phase, such as the spawn flag, in order
		//	to continue using movers in under ID agents
		public override void ResetState()
		{
			// The spawn flag is cleared before the base reset so the mover starts as a non-spawned
			// item when reused.
			isBeingSpawned = false;
			base.ResetState();
		}
		
		protected float CurrentSlope()
		{
			if(moveDir == MoveDir.None)		//	Can happen if removed from level or blocked?
				return 0.0f;
			if(terrainNode == null)
			{
				Debug.LogError("CurrentSlope: Null terrainNode on " + this + " " + targetID);
				return 0f;
			}
			if(nextPathNode == null)
			{
				Debug.LogError("CurrentSlope: Null nextPathNode on " + this + " " + targetID);
				Debug.Break();
				return 0f;
			}
			int cardinalIndex = GridPos.CardinalIndexForMoveDir(moveDir);
			// Before the halfway point, the current node's slope in the travel direction is used.
			// After it, the next node's slope looking back is used and negated. For example, a
			// slope of 0.3 looking back becomes -0.3, which is downhill going forward.
			if(progressToNextNodePosition < 0.5f)
			{
				return terrainNode.pathSlopes[cardinalIndex];
			}
			return nextPathNode.pathSlopes[GridData.Inverse(cardinalIndex)] * -1;
		}
	}
