using System;
using System.Xml.Serialization;

/// <summary>
/// Saved representation of a hidden building
/// </summary>
[Serializable]
public class HiddenBuildingData : PropertyList
{
    /// <summary>
    /// Short attribute names keep saved XML compact; renaming them breaks older saves.
    /// </summary>
    [XmlAttribute("t")]
    public BuildingType type;

    [XmlAttribute("x")]
    public int x;

    [XmlAttribute("z")]
    public int z;

    public HiddenBuildingData()
    {
    }
}
