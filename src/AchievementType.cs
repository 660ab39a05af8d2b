/// <summary>
/// Types of Steam achievements. <br/>
/// WARNING: only alter the list at the bottom to preserve Enum integer codes.
/// </summary>
public enum AchievementType
{
    /// <summary>
    /// Code 0, so an unset achievement is None; Omnistone1 is 1.
    /// </summary>
    None,
    Omnistone1
}
