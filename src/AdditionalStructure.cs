/*
 * Describes an extra structure placed alongside a main placement: its type, grid position and
 * facing, plus a separate facing used for previews. Each of the three constructors fills
 * connectorModifier flags its own way. ConfigurePreview places and rotates a preview object from
 * the position and the preview facing.
 */
using UnityEngine;

public class AdditionalStructure {

   public StructureType structureType;
   public GridPos position;
   public int facingDir;
   public int previewFacingDir;

   public bool isValid;

   //pool connection
   public GridPos linkedPosition;
   public int dirTowardsLink;
   public int connectorModifier = 0; //bitmask; 0 = go towards link, 1 = go towards structure facing

   //used for conveyors
   public AdditionalStructure(StructureType type,GridPos position,int facingDir) {
      this.structureType = type;
      this.position = position;
      this.facingDir = facingDir;
      this.previewFacingDir = facingDir;
      this.isValid = true;
      // -1 means there is no link direction.
      this.dirTowardsLink = -1;
      this.connectorModifier = 0;
   }

   //used for extra conveyor markers
   public AdditionalStructure(StructureType type, GridPos position, int facingDir,ConnectorType connectorType) {
      this.structureType = type;
      this.position = position;
      this.facingDir = facingDir;
      // A Forward connector previews with its own facing; any other connector type previews facing
      // the inverse direction.
      this.previewFacingDir = (connectorType == ConnectorType.Forward) ? facingDir : GridData.Inverse(facingDir); //for previews; preview needs to recalculate modifier so they face the right way
      this.dirTowardsLink = -1;
      this.isValid = true;
      this.connectorModifier = 0;
      // The flag set is the connector type's enum value cast to int.
      GameUtility.SetFlag(ref this.connectorModifier, (int)connectorType, true);
   }

   //used for steam pipes
   public AdditionalStructure(StructureType type,GridPos position,int facingDir,GridPos linkedPosition,int dirTowardsLink) {
      this.structureType = type;
      this.position = position;
      this.facingDir = facingDir;
      this.previewFacingDir = facingDir;
      this.linkedPosition = linkedPosition;
      this.dirTowardsLink = dirTowardsLink;
      this.isValid = true;

      this.connectorModifier = 0;
      // A link straight ahead sets flag 1 and a link directly behind sets flag 2; a link to either
      // side sets neither, leaving connectorModifier at 0.
      if(dirTowardsLink == facingDir) {
         GameUtility.SetFlag(ref connectorModifier, 1, true);
      } else if(dirTowardsLink == GridData.Inverse(facingDir)){
         GameUtility.SetFlag(ref connectorModifier, 2, true);
      }
   }

   public override string ToString() {
      return string.Format("[AdditionalStructure] {0} {1} {2} {3}",structureType,position,dirTowardsLink,connectorModifier);
   }

   public void ConfigurePreview(GameObject previewObject) {
      previewObject.transform.position = position.WorldVector;
      previewObject.transform.rotation = GridData.RotationForDir(this.previewFacingDir);
   }
}
