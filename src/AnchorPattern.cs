/// Defines how new block positions are set and how they relate to the main anchor.
public enum AnchorPattern
{
    /// <summary>
    /// None is code 0, so an unset AnchorPattern field maps to None.
    /// </summary>
    None,
    // Maps to all directions.
    All,
    // Sets new position in all base positions (S-E-W-N).
    BaseOnly,
    // Maps to (S-E-W-N-Top).
    BaseAndTop,
    // Maps to (S-E-W-N-Front).
    BaseAndFront,
    // Maps to (S-E-W-N-Back).
    BaseAndBack,
    // Maps to (Front-Back)
    FrontAndBack,
    // Maps to (Left-Right)
    LeftAndRight,
    // Maps to (Left-Right-Front-Back)
    Lateral,
    // Custom: Ramp prefab needs special positions so it is handled manually.
    Ramp
}
