/*
 * Unlock condition met once the building manager reports at least a set number of buildings of one
 * type. IsBuildingMet always passes, so this condition never blocks a recipe for one particular
 * building.
 */
using UnityEngine;

public class RequiredMinBuildingCount : Requirement {
  public BuildingType buildingType;
  public int minBuildingsRequired;

  /// <summary>
  /// The one-argument form defaults the minimum to 1, which ToString shows as the bare building
  /// label.
  /// </summary>
  public RequiredMinBuildingCount(BuildingType type) {
    buildingType = type;
    minBuildingsRequired = 1;
  }

  public RequiredMinBuildingCount(BuildingType type, int count) {
    buildingType = type;
    minBuildingsRequired = count;
  }


  public override bool IsMet() {
    return BuildingManager.Instance.NumBuildingsOfType(buildingType) >= minBuildingsRequired;
  }

  public override bool IsBuildingMet(Building b) { return true; }

  public override string ToString() {
    // A minimum of 1 shows only the label; a minimum of 3 shows the label followed by "(3)".
    if (minBuildingsRequired == 1) {
      return TextDisplay.LabelForBuilding(buildingType);
    } else {
      return string.Format("{0} ({1})", TextDisplay.LabelForBuilding(buildingType), minBuildingsRequired);
    }
  }
}
