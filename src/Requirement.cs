/// <summary>
/// Base for unlock conditions: IsMet checks the condition globally, and IsBuildingMet checks it
/// against one building.
/// </summary>
public abstract class Requirement {
  public abstract bool IsMet();
  public abstract bool IsBuildingMet(Building b);
}
