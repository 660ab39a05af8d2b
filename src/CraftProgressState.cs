using UnityEngine;
using Pool;

/// <summary>
/// State machine for current recipe processing status
/// </summary>
public enum CraftProgressState
{
    // 0: Process toward completion and take inputs out and move outputs to storage
    Normal,
    /// <summary>
    /// Normal above is code 0, so an unset state reads as processing; every other state is
    /// non-zero.
    /// </summary>
    ResourceEnhanced,
    Slow,
    InputStarved,
    SharedInputStarved,
    SharedInputPaused,
    ExternalInputStarved,
    OutputBlocked,
    LinkableOutputFull,
    Inactive,
    ManaPowerStarved,
    FireManaPowerStarved,
    WaterManaPowerStarved,
    EarthManaPowerStarved,
    AirManaPowerStarved,
    ResourcePenalty
}
