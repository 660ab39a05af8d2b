/*
 * Models one access point of a building. An immutable template plus a grid offset give its local
 * facing and position. CalcWorldPos turns these into a world position and facing, using the
 * parent's origin and facing. RecalcNavLink then looks up a nav node from that world data and
 * subscribes to the node's destroy delegate. When the node is destroyed, OnAccessNodeDestroyed
 * drops the link and adds the point to BlockManager's accessPointMetadataQueue. CalcWorldPos must
 * run before RecalcNavLink, because the lookup reads worldPosition and worldFacingDir.
 */
using UnityEngine;

public class AccessPoint {
   private readonly AccessPointTemplate template;
   public int localFacingDir { get { return template.localFacingDir; } }
   public AccessType accessType { get { return template.accessType; } }

   public Building parentBuilding;
   private GridPos offset;
   public GridPos worldPosition;

   public int worldFacingDir = 0;
   public int index;

   public Vector3 worldVector;

   public bool isNavigable;

   public NavData accessNode = null;

   public AccessPointIndicator indicator;

   public PreviewTile previewTile;

   public AccessPoint(AccessType accessType, int facingDir, int offsetX, int offsetZ) {
      template = new AccessPointTemplate(accessType, facingDir, offsetX, offsetZ);
      this.offset = new GridPos(offsetX, 0, offsetZ);
   }

   /// <summary>
   /// Only the type, local facing and offset are copied, so the copy has no world position, parent
   /// building, node link or indicator until it gets its own CalcWorldPos and RecalcNavLink.
   /// </summary>
   public AccessPoint GetCopy() {
      AccessPoint copy = new AccessPoint(accessType, localFacingDir, offset.x, offset.z);
      return copy;
   }

   public void CalcWorldPos(GridPos origin, int parentFacingDir) {
      // The local offset is rotated by the parent's facing before it is added to the origin, so
      // turning the building carries its access points around with it.
      this.worldPosition = origin.Offset(offset.Rotated(parentFacingDir));
      worldVector = worldPosition.WorldVector;

      this.worldFacingDir = GridData.Rotate(localFacingDir,parentFacingDir);
   }

   /// <summary>
   /// Does nothing when no node is linked; otherwise the old node can no longer call back into this
   /// point.
   /// </summary>
   public void RemoveNodeDestroyResponder() {
      
      if (accessNode != null) {
         accessNode.nodeDestroyDelegate -= OnAccessNodeDestroyed;
      }
   }

   public void OnAccessNodeDestroyed() {
      //make sure the old node no longer has a responder; avoid the invoking method being removed from itself durring iteration

      if (accessNode != null) {
         RemoveNodeDestroyResponder();
         accessNode = null;
      }
      // The point is queued even when it had no linked node.
      BlockManager.Instance.accessPointMetadataQueue.Add(this);
   }

   //set map visibility flags appropriately (indicator)
   
   public void RecalcNavLink() {
      // The old node's subscription is removed first, so relinking never leaves a handler on a
      // node that is no longer the access node.
      RemoveNodeDestroyResponder();
      NavData testNode = NavManager.Instance.GetData(worldPosition.Offset(worldFacingDir));

      if(testNode != null) {
         // The link is the tested node's neighbor in the opposite direction, so it can still be
         // null when that node has no nav connection stored for that direction.
         accessNode = testNode.navNeighbors[GridData.Inverse(worldFacingDir)];
      } else {
         accessNode = null;
      }

      isNavigable = accessNode != null;

      // Subscribing only after the new node is set lets OnAccessNodeDestroyed find and unsubscribe
      // exactly this node.
      if (accessNode != null) {
         accessNode.nodeDestroyDelegate += OnAccessNodeDestroyed;
      }

      if(null != indicator) {
         indicator.RecalcNavLink();
      }
   }

   public override string ToString() {
      return string.Format("Access:{0} at:{1} type:{2} node:{3} nav:{4}",this.parentBuilding, worldPosition,accessType,accessNode,isNavigable);
   }

   public PreviewTile AccessPreview() {
      PreviewTile tile = TileHighlightManager.GetPreviewTileUnpooled();
      tile.LoadAccessPoint(this);
      return tile;
   }

   public Quaternion IconRotation() {
      // The icon uses the rotation for the inverse of worldFacingDir.
      return GridData.RotationForDir(GridData.Inverse(this.worldFacingDir));
   }
}
