using UnityEngine;

/// <summary>
/// Specifies the tab selected on the GuidePanel
/// </summary>
public enum GuideCategory
{
    /// <summary>
    /// Code 0, so an unset tab value is None rather than Items.
    /// </summary>
    None,
    Items,
    Buildings,
    Structures,
    Units,
    Recipes,
    ProTips
}
