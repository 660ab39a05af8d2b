using System.Xml.Serialization;
using System;
using UnityEngine;

/// <summary>
/// This is a serializable container that Unity can use to preserve Coords with the inspector.
/// </summary>
[Serializable]
public class CoordData
{
	/// <summary>
	/// The single-letter attribute names are the saved format and must stay fixed for existing
	/// data.
	/// </summary>
	[XmlAttribute ("x")]
	public int x;

	[XmlAttribute ("z")]
	public int z;

	public CoordData ()
	{
	}

	public CoordData (Coord c)
	{
        this.x = c.x;
        this.z = c.z;
	}

    //For debugging the class
    public override string ToString()
    {
        // The string is joined before Format runs, so braces in it would be read as format items.
        return String.Format("CoordData " + x + "/" + z);
    }
}
