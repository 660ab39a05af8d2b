using UnityEngine;

/// <summary>
///  The definition of a cursor tool
/// </summary>
public class CursorToolDef
{
   public CursorTool toolType;
   //Should this be available to the player?
   public bool enabled;
   //Resource cost to use the tool.
   public readonly ItemList cost;

   public CursorToolDef(CursorTool toolType)
   {
      // Each definition starts enabled with an empty cost, so a new tool is free and offered to
      // the player until configured otherwise.
      this.toolType = toolType;
      enabled = true;
      cost = new ItemList();
   }
}
