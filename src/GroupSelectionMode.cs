using UnityEngine;

/// <summary>
/// Used for the Cursor to tell what kind of selections to make and how to handle the panel
/// </summary>
public enum GroupSelectionMode
{
    /// <summary>
    /// Code 0; Block is the only other selection mode.
    /// </summary>
    None,
    Block
}
