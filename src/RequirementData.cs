using System;

/// <summary>
/// Saved form of a BehaviorRequirement. The base requirement keeps no state, so it holds nothing.
/// </summary>
[Serializable]
public class RequirementData
{
}
