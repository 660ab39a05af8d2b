/*
 * Small value types. ItemTargetPair pairs an item type with a slot type. AccessPointTemplate holds
 * the read-only access type, local facing and 2D offset that an AccessPoint is built from.
 */
using UnityEngine;

public struct ItemTargetPair {
   public ItemType itemType;
   public SlotType accessType;

   public ItemTargetPair(ItemType itemType, SlotType accessType) {
      this.itemType = itemType;
      this.accessType = accessType;
   }
}

public struct AccessPointTemplate {

   public readonly Coord offset;
   public readonly int localFacingDir;
   public readonly AccessType accessType;

   public AccessPointTemplate(AccessType accessType, int localFacingDir, int offsetX, int offsetZ) {
      this.accessType = accessType;
      this.localFacingDir = localFacingDir;

      this.offset = new Coord(offsetX, offsetZ);
   }
}
