/*
 * Scene singleton, assigned in Awake, that tracks item agents and rail carts in hash sets and owns
 * pools for physical item movers and mana pipe items. Creation funnels through CreateAgentWithID
 * and CreateItemConveyorWithID, which instantiate a prefab or take a pooled object and register it
 * with TargetManager under a given ID. The node-based overloads read the ID from
 * TargetManager.Index and finish setup. ClearAll removes everything from play. The static helpers
 * scan the agent set for idle workers, counts by type, and behaviors waiting on inventory.
 */
using System.Collections.Generic;
using UnityEngine;

public class AgentManager : MonoBehaviour {
   private static AgentManager instance;
   public static AgentManager Instance { get {
         return instance;
      } }

   public HashSet<ItemAgent> agents;
   public HashSet<RailCart> railCarts;
   public DynamicPool<PhysicalItemMover> physicalMoverPool;
   public DynamicPool<ManaPipeItem> manaPipeItemPool;

   public int debugDiscardedMovers;

   private void Awake() {
      // The static helpers dereference instance directly, so they are only usable after this Awake
      // has run.
      instance = this;
		agents = new HashSet<ItemAgent>();
      railCarts = new HashSet<RailCart>();
      physicalMoverPool = new DynamicPool<PhysicalItemMover>(PrefabManager.Instance.physicalItemMover,0,null,false);
      manaPipeItemPool = new DynamicPool<ManaPipeItem>(PrefabManager.Instance.manaPipeItem,0,null,true);
	}

   public void ClearAll() {
      // Each collection is emptied only after its loop ends, so no loop runs over a set this
      // method is changing mid-iteration.
      foreach(ItemAgent agent in agents) {
         agent.RemoveFromGame(false);
      }
      agents.Clear();

      foreach(RailCart railCart in railCarts ) {
         railCart.RemoveFromGame(false);
      }
      railCarts.Clear();

      foreach(PhysicalItemMover mover in physicalMoverPool) {
         mover.RemoveFromGame(false);
      }
      physicalMoverPool.Clear();

      foreach(ManaPipeItem manaPipe in manaPipeItemPool) {
         manaPipe.RemoveFromGame(false);
      }
      manaPipeItemPool.Clear();
   }

   public static void AddAgent(ItemAgent agent) {
      instance.agents.Add(agent);
   }

   public static void RemoveAgent(ItemAgent agent) {
      instance.agents.Remove(agent);
      // Removal is also reported to GameManager.
      GameManager.Instance.OnRemoveAgent(agent);
   }

   public static void RemoveTarget(WorldEntity e) {
      foreach(ItemAgent agent in instance.agents) {
         agent.RemoveFromBehaviors(e);
      }
   }

   /// <summary>
   /// Logs and returns null when no nav node exists at pos.
   /// </summary>
   public ItemAgent CreateAgent (ItemType agentType,GridPos pos) {
      NavData node = NavManager.Instance.GetData(pos);
      if(node == null) {
         Debug.LogError("No nav node at "+pos);
         return null;
      }
      return CreateAgent(agentType,node);
   }

   public ItemAgent CreateAgent(ItemType agentType,NavData node) {
      // The ID is read from TargetManager.Index; the WithID variants take an explicit ID instead.
      uint agentTargetID = TargetManager.Index;
      ItemAgent newAgent = CreateAgentWithID(agentType,node.position,agentTargetID);
      // Setup order: create state from the cursor type, load behaviors, take the node's terrain
      // and occupancy, snap the transform to it, then mark the agent idle and raise the idle
      // alert.
      newAgent.PerformCreateFromCursor(agentType);
      newAgent.LoadDefaultBehaviors();
      newAgent.SetTerrainAndOccupied(node);
      newAgent.MoveToCurrentPositionAndRotation();
      newAgent.SetAsIdle();
      newAgent.SetEntityAlertState(EntityAlertType.AgentIsIdle);
      return newAgent;
   }

   public ItemAgent CreateAgentWithID(ItemType agentType,GridPos pos,uint targetID) {
      GameObject newAgentObj = MonoBehaviour.Instantiate(ItemAgent.AgentPrefab(agentType),pos.WorldVector,Quaternion.identity);
      ItemAgent newAgent = newAgentObj.GetComponent<ItemAgent>();
      newAgentObj.transform.SetAsFirstSibling();
      // Agents are hidden in the hierarchy unless the debug flag shows them, and are always hidden
      // while capturing a trailer.
      if(DebugCommands.showAgentsInHierarchy == false || DebugCommands.isCapturingTrailer) {
         newAgentObj.hideFlags = HideFlags.HideInHierarchy;
      }
      AddAgent(newAgent);
      TargetManager.Add(newAgent,targetID);

      return newAgent;
   }

   public ItemConveyor CreateConveyor(ItemType conveyorType,GridPos pos) {
      NavData node = NavManager.Instance.GetData(pos);
      if(node == null) {
         Debug.LogError("No nav node at "+pos);
         return null;
      }
      return CreateConveyor(conveyorType,node);
   }
   

   public ItemConveyor CreateConveyor(ItemType conveyorType,NavData node) {

      // Checked here as well because this overload can be called directly with a null node.
      if(node == null) {
         Debug.LogError("Trying to create conveyor at null node");
         return null;
      }

      uint targetID = TargetManager.Index;

      ItemConveyor newConveyor = CreateItemConveyorWithID(conveyorType,node.position,targetID);
      newConveyor.PerformCreateFromCursor(conveyorType);
      // The conveyor is moved to the node's agent position, replacing the grid world vector used
      // at spawn.
      newConveyor.transform.position = node.AgentPosition();

      newConveyor.SetTerrainAndOccupied(node);

      return newConveyor;
   }

   public ItemConveyor CreateItemConveyorWithID(ItemType conveyorType,GridPos pos,uint targetID) {
      // RailCart and SteamTrainEngine differ only in prefab, and both are tracked in railCarts.
      // Mana pipe items and physical movers come from pools, are flagged isPooled, and go in
      // neither set. Any other type logs an error and returns null.
      if(conveyorType == ItemType.RailCart) {
         GameObject newRailCartObj = MonoBehaviour.Instantiate(PrefabManager.Instance.railCart,pos.WorldVector,Quaternion.identity);
         RailCart newRailCart = newRailCartObj.GetComponent<RailCart>();
         railCarts.Add(newRailCart);
         newRailCart.ResetState();
         TargetManager.Add(newRailCart,targetID);
         return newRailCart;
      }else if(conveyorType == ItemType.SteamTrainEngine) {
         GameObject newRailCartObj = MonoBehaviour.Instantiate(PrefabManager.Instance.steamTrainEngine, pos.WorldVector, Quaternion.identity);
         RailCart newRailCart = newRailCartObj.GetComponent<RailCart>();
         railCarts.Add(newRailCart);
         newRailCart.ResetState();
         TargetManager.Add(newRailCart, targetID);
         return newRailCart;
      } else if(conveyorType == ItemType.ManaPipeItem) {
         ManaPipeItem newManaPipeItem = manaPipeItemPool.PooledObject();

         newManaPipeItem.ResetState();
         newManaPipeItem.isPooled = true;
         newManaPipeItem.transform.position = pos.WorldVector;
         TargetManager.Add(newManaPipeItem,targetID);
         return newManaPipeItem;
      } else if(conveyorType == ItemType.PhysicalItemMover) {
         PhysicalItemMover newPhysicalItemMover = physicalMoverPool.PooledObject();
         newPhysicalItemMover.ResetState();
         newPhysicalItemMover.isPooled = true;
         newPhysicalItemMover.transform.position = pos.WorldVector;
         TargetManager.Add(newPhysicalItemMover,targetID);
         return newPhysicalItemMover;
      } else {
         Debug.LogError("Not a valid conveyor type: "+conveyorType);
         return null;
      }
   }

   public static void TestAgentsWaitingFor(BehaviorTarget target) {
      foreach(ItemAgent agent in instance.agents) {
         // Only agents whose current behavior is invalid for WaitForInventoryChange are told about
         // the target's change.
         if(agent.currentBehavior != null && agent.currentBehavior.invalidReason == InvalidBehaviorReason.WaitForInventoryChange) {
            agent.currentBehavior.OnTargetStateChanged(target);
         }
      }
   }
	
   /// <summary>
   /// Idle means no current behavior; HashSet order is not defined, so which idle agent comes back
   /// is arbitrary. Returns null when none is idle.
   /// </summary>
   public static ItemAgent NextIdleWorker() {
      foreach(ItemAgent agent in instance.agents) {
         if(agent.currentBehavior == null) {
            return agent;
         }
      }
      return null;
   }

   /// <summary>
   /// Linear scan over all agents; returns 0 when none match.
   /// </summary>
   public static int NumAgentsOfType(ItemType type) {
      int agentCount = 0;
      foreach(ItemAgent agent in instance.agents) {
         if(agent.type == type) {
            agentCount++;
         }
      }
      return agentCount;
   }

}
