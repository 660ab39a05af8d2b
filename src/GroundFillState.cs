using UnityEngine;

/// <summary>
/// Specifies the kind of fill that a new column should start with.
/// </summary>
public enum GroundFillState
{
    /// <summary>
    /// Code 0, distinct from EmptyButSupported (code 8); an unset fill is None.
    /// </summary>
    None,
    Full,
    PartialRamp,
    PartialUneven,
    // Not really a ~"valid" ground blend for regular ramps, ok for cliff situations
    SteepRamp,
    // Not valid for constructing ramps at all, regardless of situation
    SteepUneven,
    // This column is the new ground in the sense that it connects to anything
    // that was old so its missing blending relationships are irrelevant
    CliffBase,
    // A column that has no fill but the freedom to be judged based on rules for full
    // or partial uneven fill.
    CliffSide,
    EmptyButSupported,
}
