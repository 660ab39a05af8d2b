/// <summary>
/// After None come five happiness levels, from VeryNegative (1) to VeryPositive (5).
/// </summary>
public enum HappinessState
{
    None,
    VeryNegative,
    Negative,
    Neutral,
    Positive,
    VeryPositive
}
