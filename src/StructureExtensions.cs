/// <summary>
/// Extension methods on StructureType that look up its default structure definition through
/// Data.GetStructureDefDefault.
/// </summary>
internal static class StructureExtensions
{
    public static ScriptableStructureDef Def(this StructureType t)
    {
        return Data.GetStructureDefDefault(t);
    }

    public static StructureOverlayLayer OverlayLayer(this StructureType t)
    {
        // Repeats Def's lookup and returns only the definition's overlay layer.
        return Data.GetStructureDefDefault(t).overlayLayer;
    }
}
