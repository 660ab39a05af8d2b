/*
 * Unlock condition met when the given knowledge item counts as completed research. It sets no
 * per-building limit, and its label names the research recipe that yields the item.
 */
using UnityEngine;

public class RequiredResearch : Requirement {
  public ItemType requiredResearch;

  public RequiredResearch(ItemType researchItem) {
    requiredResearch = researchItem;
  }

  public override bool IsMet() {
    return Research.IsCompleted(requiredResearch);
  }

  public override bool IsBuildingMet(Building b) { return true; }

  public override string ToString() {
    return string.Format("Research " + TextDisplay.LabelForRecipeType(Research.ResearchTypeForKnowledgeItem(requiredResearch)));
  }
}
