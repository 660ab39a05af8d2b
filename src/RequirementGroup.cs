/*
 * Either-or condition: IsMet checks the alternatives in list order and succeeds on the first one
 * met, so an empty group is never met. Per-building checks always pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class RequirementGroup : Requirement {
  public List<Requirement> alternativeRequirements;

  public RequirementGroup() {
    alternativeRequirements = new List<Requirement>();
  }

  public void AddAltRequirement(Requirement r) {
    alternativeRequirements.Add(r);
  }

  public override bool IsMet() {
    foreach (Requirement r in alternativeRequirements) {
      if (r.IsMet()) return true;
    }
    return false;
  }

  public override bool IsBuildingMet(Building b) { return true; }
}
