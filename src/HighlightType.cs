using UnityEngine;

// The variants of highights available
public enum HighlightType
{
    /// <summary>
    /// Default is code 0, so an unset highlight is Default.
    /// </summary>
    Default,
    Glowing,
    Hydrated,
    Solid,
    Input,
    Output,
    Overlay
}
