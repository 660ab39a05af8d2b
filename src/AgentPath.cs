/*
 * A path structure that works out its links to neighboring paths. CalcNeighborPathConnections
 * fills arrays indexed by direction. Matching neighbors share this path type, and connected
 * neighbors also face each other. NumPathInlets, RemoveNeighborPathsFacingThis and
 * IsLocalPathOutletForMoveDir read these arrays. The road mesh is built from the nav node's corner
 * heights and its matching neighbors. DefaultMoveDir and GetSoloMoveDirection pick a direction for
 * agents from a one-way setting or a single outlet. House-market connectors mark network metadata
 * stale when created or removed.
 */
using UnityEngine;

public class AgentPath : Structure {
   public bool[] matchingNeighbors;
   public int numMatchingNeighbors;

   public bool[] connectedNeighbors;
   public int numConnectedNeighbors;

   public AgentPath[] matchingNeighborStructures;

   public GameObject[] pathRenders;
   public MeshFilter roadMesh;

   [System.NonSerialized]
   public ItemType pathFilter = ItemType.None;

   protected override void Awake() {
      // Arrays are sized by NumConnectionDirections: GameManager.maxPipeDirs for SteamPipe and
      // ManaPipe, 4 otherwise.
      matchingNeighbors = new bool[NumConnectionDirections()];
      connectedNeighbors = new bool[NumConnectionDirections()];

      matchingNeighborStructures = new AgentPath[NumConnectionDirections()];
      base.Awake();
   }

   protected override void LoadDef(StructureType typeToAssign) {
      base.LoadDef(typeToAssign);
      this.pathFilter = Crafting.GetCachedStructureDef(type).pathFilter;
   }

   protected override void OnCreatedFromCursor(StructureType typeToAssign) {
      base.OnCreatedFromCursor(typeToAssign);
      // Placing a house-market connector invalidates the road network, the house network metadata
      // and the static highlights.
      if (Structure.IsHouseMarketConnector(type)) {
         BlockManager.Instance.isHouseMarketRoadNetworkStale = true;
         BuildingManager.isHouseNetworkMetadataStale = true;
         TileHighlightManager.Instance.areStaticHighlightsStale = true;
      }
   }

   protected virtual int NumConnectionDirections() {
      if(this is SteamPipe || this is ManaPipe) {
         return GameManager.maxPipeDirs;
      }
      return 4;
   }

   //the agent is crossing this node from this location and moving in this dirction;
   //should it transfer their movements to a new direction or not?
   public virtual bool AcceptsInputFrom(MoveDir moveDir) {
      
      return true;
   }

   /// <summary>
   /// Tests bit dir of the mask; e.g. combined 0b0101 gives true for dir 2 (4 &amp; 5 = 4) and
   /// false for dir 1 (2 &amp; 5 = 0).
   /// </summary>
   protected static bool HasMatchingDir(int dir, int combinedNeighbors) {
      return ((1 << dir) & combinedNeighbors) > 0;
   }

   public override void CalcNeighborPathConnections() {
      //base calculation checks for just matching type
      base.CalcNeighborPathConnections();
      numMatchingNeighbors = 0;
      numConnectedNeighbors = 0;

      for(int i=0;i<matchingNeighbors.Length;i++) {
         MoveDir moveDir = (MoveDir)i;
         
         //check to see if the frame work path is a match
         Block testBlock = null;
         // The nav-node lookup is used only for up to four directions; it prefers the matching
         // path neighbor and falls back to the plain nav neighbor. Otherwise the neighbor block is
         // taken straight from the grid.
         if(cachedNavNode != null && NumConnectionDirections() <= 4) {
            NavData matchingNeighborData = cachedNavNode.matchingPathNeighbors[i];
            if (matchingNeighborData != null) {
               testBlock = matchingNeighborData.parentBlock;
            } else {
               NavData navNeighborData = cachedNavNode.navNeighbors[i];
               if(navNeighborData != null) {
                  testBlock = navNeighborData.parentBlock;
               }
            }
         } else {
            testBlock = block.NeighborBlock(moveDir);
         }

         if (testBlock != null && IsCompatiblePathType(testBlock)) {
            matchingNeighbors[i] = true;
            numMatchingNeighbors++;
            matchingNeighborStructures[i] = testBlock.pathStructure;
            // A connection needs both sides: this path faces moveDir and the neighbor's path faces
            // back the inverse way.
            if (HasPathFacing(moveDir)) {
               if(null != testBlock.pathStructure 
                  && testBlock.pathStructure.HasPathFacing(GridData.InverseMove(moveDir))) {
                  numConnectedNeighbors++;
                  connectedNeighbors[i] = true;
               } else {
                  connectedNeighbors[i] = false;
               }
            } else {
               connectedNeighbors[i] = false;
            }
         } else {
            matchingNeighbors[i] = false;
            connectedNeighbors[i] = false;
            matchingNeighborStructures[i] = null;
            // A non-matching neighbor with an obstructing building still adds to
            // numConnectedNeighbors when this path faces it, though its connectedNeighbors entry
            // stays false.
            if (testBlock != null && null != testBlock.obstructingBuilding && HasPathFacing(moveDir)) {
               numConnectedNeighbors++;
            }
         }

      }
   }

   private bool IsCompatiblePathType(Block other) {
      return null != other.pathStructure && PathTypeForStructure(this.type) == PathTypeForStructure(other.pathStructure.type);
   }

   #region conveyorInformation
   /// <summary>
   /// The base path faces every direction; subclasses override this to narrow it.
   /// </summary>
   public virtual bool HasPathFacing(MoveDir moveDir) {
      return true;
   }

   public virtual bool HasPathOutletFacing(MoveDir dir) {
      return this.HasPathFacing(dir);
   }

   public virtual bool HasPathInletFacing(MoveDir moveDir) {
      return true;
   }

   #endregion

   public override void UpdatePathRenders() {
      base.UpdatePathRenders();

      if(null != roadMesh) {
         CalcRoadMesh();
      }
   }


   protected void CalcRoadMesh() {
      if(null == roadMesh) {
         Debug.LogError("Tried to calc road mesh when none existed: "+this.block.Position);
         return;
      }
      if (this.cachedNavNode == null) {
         Debug.LogError("Tried to calc road mesh with null node: "+this.block.Position);
         return;
      }
      // Scale is reset before the mesh is replaced.
      this.roadMesh.gameObject.transform.localScale = new Vector3(1,1,1);
      float[] corners = new float[4];
      
      for(int i=0;i<4;i++) {
         // Global corner heights become local by subtracting the block's base height, y times
         // blockHeight.
         corners[i] = this.cachedNavNode.globalNavCorners[i] - (this.block.Position.y * GridPos.blockHeight);
      }

      //calculate which neighbors it is connected to
      int combinedNeighbors = 0;
      // Sets bit i for each matching neighbor in the first four directions; e.g. neighbors at 0
      // and 3 give 0b1001 = 9.
      for(int i=0;i<4;i++) {
         if(this.cachedNavNode.matchingPathNeighbors[i] != null) {
            combinedNeighbors |= 1 << i;
         }
      }
      this.roadMesh.mesh = MeshManager.Instance.MeshWithDirections( combinedNeighbors,corners);
   }

   public override MoveDir DefaultMoveDir(NavData originNode) {
      //look for any one ways
      if(this.cachedNavNode.specifiedOneWayDirection != MoveDir.None) {
         return this.cachedNavNode.specifiedOneWayDirection;
      }
      //otherwise, look for a natural single in/out way
      //by default, look for an exiting path to send an entering agent
      for (int i=0;i<this.cachedNavNode.matchingPathNeighbors.Length;i++) {
         MoveDir moveDir = (MoveDir)i;
         NavData navNeighbor = this.cachedNavNode.matchingPathNeighbors[i];

         // Returns the first direction in index order where this node can exit, a matching
         // neighbor exists, and that neighbor can be entered moving the same way.
         if(this.cachedNavNode.IsNavigableDirectionOut(moveDir) && navNeighbor != null && navNeighbor.IsNavigableDirectionIn(moveDir) ) {
            return moveDir;
         }
      }
      return MoveDir.None;
   }

   protected virtual void ClearPathRenders() {
      ClearOutlines();
      // Every slot is set to null, whether or not it held an object.
      for(int i=0;i<pathRenders.Length;i++) {
         if(null != pathRenders[i]) {
            GameObject.Destroy(pathRenders[i].gameObject);
         }
         pathRenders[i] = null;
      }
   }

   public override void SetVisible(bool visibilityState) {
      base.SetVisible(visibilityState);
      foreach (GameObject g in this.pathRenders) {
         if(null != g) {
            g.SetActive(visibilityState);
         }
      }
   }

   public int NumPathInlets() {
      int count = 0;
      foreach(MoveDir dir in GridData.moveDirections) {
         AgentPath neighbor = matchingNeighborStructures[(int)dir];
         // Counts neighbors whose path faces back toward this one, using the structures stored by
         // the last CalcNeighborPathConnections.
         if(null != neighbor && neighbor.HasPathFacing(GridData.InverseMove(dir))) {
            count++;
         }
      }
      return count;
   }

   public override void RemoveNeighborPathsFacingThis() {
      //we destroy a connection in one direction; remove that as a possibility from that neighbor
      for(int i=0;i<this.matchingNeighborStructures.Length;i++) {
         AgentPath neighbor = matchingNeighborStructures[i];
         if(null != neighbor) {
            MoveDir neighborDir = GridData.moveDirections[i];
            // Each neighbor clears its direction that points back at this path.
            neighbor.ClearPipeDir(GridData.InverseMove(neighborDir));
         }
      }
   }

   public virtual bool IsLocalPathOutletForMoveDir(MoveDir moveDir,MoveDir outletDir) {
      // The base version ignores moveDir and only reports whether outletDir is connected.
      return connectedNeighbors[(int)outletDir];
   }

   public MoveDir GetSoloMoveDirection(NavData testNode) {
      if(testNode == null) {
         return MoveDir.None;
      }
      //do not use if we have a structure overlay that is capable of overriding the outlet
      if(this.block.overlayStructure != null) {
         if(Structure.CanOverrideOutlet(this.block.overlayStructure.type)) {
            return MoveDir.None;
         } else if(block.overlayStructure is PipeItemTransmitter) {
            PipeItemTransmitter transmitter = block.overlayStructure as PipeItemTransmitter;
            if(null != transmitter.pairedConnector) {
               return MoveDir.None;
            }
         } 
      }

      //no overrides; do the check
      MoveDir soloDir = MoveDir.None;

      // Succeeds only if exactly one matching neighbor has an outlet facing it; e.g. outlets
      // toward neighbors 1 and 3 give None, and so does having none.
      for(int i = 0;i<testNode.matchingPathNeighbors.Length;i++) {
         NavData data = testNode.matchingPathNeighbors[i];
         if (data != null && this.HasPathOutletFacing((MoveDir)i)) {
            if(soloDir != MoveDir.None) {
               return MoveDir.None;
            } else {
               soloDir = (MoveDir)i;
            }
         }
      }

      return soloDir;
   }

   public override void RemoveFromGame(bool updateMetadata) {
      // Network flags are marked stale before the base removal runs.
      if (Structure.IsHouseMarketConnector(type)) {
         BlockManager.Instance.isHouseMarketRoadNetworkStale = true;
         BuildingManager.isHouseNetworkMetadataStale = true;
      }
      base.RemoveFromGame(updateMetadata);
   }

   public virtual string PrintDebug(MoveDir moveDir, MoveDir outletDir) {
      return "No info";
   }
}
