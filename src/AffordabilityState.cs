/// <summary>
/// Ordered from least to most affordable; an unset value is NotAffordable.
/// </summary>
public enum AffordabilityState
{
    NotAffordable,
    Partial,
    Affordable
}
