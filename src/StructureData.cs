/*
 * Placement record for one structure: its type and facing, plus path data kept in the inherited
 * property list. RotateData turns all of it by a quarter turn in either direction. It treats "pd"
 * as four 4-bit path fields and rotates them one slot, recomputes "includedPaths" from the result
 * through IncludedPathsFromRenderDetails, and cycles the four "dir" values the same way.
 */
using System;
using UnityEngine;

[Serializable]
public class StructureData : PropertyList
{
   [System.Xml.Serialization.XmlAttribute("t")]
   public StructureType structureType;

   [System.Xml.Serialization.XmlAttribute("f")]
   public int facingDir;

   /// <summary>
   /// Places the preview at the anchor's world position with the rotation for renderOrientation;
   /// facingDir is not consulted.
   /// </summary>
   public void ConfigurePreview(GameObject previewObject, GridPos anchor, int renderOrientation)
   {
      previewObject.transform.position = anchor.WorldVector;
      previewObject.transform.rotation = GridData.RotationForDir(renderOrientation);
   }

   public override void RotateData(bool reverse)
   {
      // Direction-agnostic structure types keep their facing, but their path properties below are
      // still rotated.
      if (!Structure.IsDirectionAgnostic(structureType))
      {
         facingDir = GridData.Rotate(facingDir, reverse ? -1 : 1);
      }
      
      if (HasProperty("pd"))
      {
         int rawDetails = IntProperty("pd");
         int rotatedPath = 0;
         // A forward turn rotates the low 16 bits left by one nibble, moving slot j to slot j+1
         // and slot 3 around to slot 0. For example, 0x000F becomes 0x00F0, and 0xF000 becomes
         // 0x000F. The reverse branch rotates right by one nibble: 0x000F becomes 0xF000.
         if (reverse)
         {
            rotatedPath = rawDetails >> 4;
            rotatedPath = rotatedPath | (rawDetails << 12);
            rotatedPath &= 0xffff;
         } else
         {
            rotatedPath = rawDetails << 4;
            rotatedPath = rotatedPath | (rawDetails >> 12);
            rotatedPath &= 0xffff;
         }
         
         UpdateInt("pd", rotatedPath);

         int includedPaths = IncludedPathsFromRenderDetails(rotatedPath);
         UpdateInt("includedPaths", includedPaths);
      }

      if (HasProperty("dir0"))
      {
         // All four values are read into a temporary array before any is written, so no update
         // overwrites a value still to be read. On a forward turn, dir0 takes the old dir3 and
         // each other slot takes its predecessor, matching the nibble shift of "pd".
         int[] rotatedPaths = new int[4];

         if (reverse)
         {
            rotatedPaths[0] = IntProperty("dir1");
            rotatedPaths[1] = IntProperty("dir2");
            rotatedPaths[2] = IntProperty("dir3");
            rotatedPaths[3] = IntProperty("dir0");
         }
         else
         {
            rotatedPaths[0] = IntProperty("dir3");
            rotatedPaths[1] = IntProperty("dir0");
            rotatedPaths[2] = IntProperty("dir1");
            rotatedPaths[3] = IntProperty("dir2");
         }

         UpdateInt("dir0", rotatedPaths[0]);
         UpdateInt("dir1", rotatedPaths[1]);
         UpdateInt("dir2", rotatedPaths[2]);
         UpdateInt("dir3", rotatedPaths[3]);
      }
   }

   /// <summary>
   /// Packs the four 4-bit slots into a six-bit mask. A Corner path in slot j sets bit 2 + j, and
   /// any other path type sets bit j % 2, so slots 0 and 2 share bit 0 and slots 1 and 3 share bit
   /// 1. For example, slot 2 holding only a non-corner path sets bit 0 (value 1), while a Corner
   /// path there sets bit 4 (value 16). Empty slots add nothing.
   /// </summary>
   public static int IncludedPathsFromRenderDetails(int autoPathSummaryBits)
   {
      int includedPaths = 0;

      for (int j = 0; j < 4; j++)
      {
         int corner = GameUtility.ExtractedBits(autoPathSummaryBits, 4, 4 * (j));
         if (corner <= 0)
            continue;

         var values = (AutoPathType[])Enum.GetValues(typeof(AutoPathType));
         foreach (var pathId in values)
         {
            if (pathId == AutoPathType.None)
               continue;

            // All paths are tracked individually still in the
            // serialized structure pd column. We just need to group
            // some of them to conserve bits in the json.
            var hasPath = MultiPath.HasPathFromBitValue(corner, pathId);
            if (hasPath)
            {
               if (pathId == AutoPathType.Corner)
               {
                  // straight bend paths are grouped with corner
                  // paths to save a bit.
                  includedPaths |= 1 << (2 + j);
               }
               else
               {
                  // Note: basics and vertical will be grouped
                  // here
                  includedPaths |= 1 << (j % 2);
               }
            }
         }
      }

      return includedPaths;
   }
}
