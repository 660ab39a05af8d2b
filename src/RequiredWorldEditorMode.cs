/*
 * Met only in creative mode or with the debug world-editor flag set, both globally and for any
 * building.
 */
using UnityEngine;

public class RequiredWorldEditorMode : Requirement {
  public override bool IsMet() {
    return GameManager.Instance.creativeMode || DebugCommands.worldEditorMode;
  }

  public override bool IsBuildingMet(Building b) { return IsMet(); }
}
