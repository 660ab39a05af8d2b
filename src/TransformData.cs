/*
 * Stores a position and a rotation quaternion as seven floats, taken from a Transform's
 * world-space values or parsed from a comma-separated string. The values can be read back as a
 * string, a Vector3 or a Quaternion.
 */
using System;
using UnityEngine;

[Serializable]
public class TransformData
{
    [System.Xml.Serialization.XmlAttribute("pX")]
    public float pX;

    [System.Xml.Serialization.XmlAttribute("pY")]
    public float pY;

    [System.Xml.Serialization.XmlAttribute("pZ")]
    public float pZ;

    [System.Xml.Serialization.XmlAttribute("rX")]
    public float rX;

    [System.Xml.Serialization.XmlAttribute("rY")]
    public float rY;

    [System.Xml.Serialization.XmlAttribute("rZ")]
    public float rZ;

    [System.Xml.Serialization.XmlAttribute("rW")]
    public float rW;

    public TransformData()
    {
    }

    /// <summary>
    /// Expects at least seven comma-separated values in the order ToString writes them:
    /// "1,2,3,0,0,0,1" gives position (1, 2, 3) and the identity rotation.
    /// </summary>
    public TransformData(string s)
    {
        string[] transformData = s.Split(',');
        this.pX = GameUtility.ParsedFloat(transformData[0]);
        this.pY = GameUtility.ParsedFloat(transformData[1]);
        this.pZ = GameUtility.ParsedFloat(transformData[2]);
        this.rX = GameUtility.ParsedFloat(transformData[3]);
        this.rY = GameUtility.ParsedFloat(transformData[4]);
        this.rZ = GameUtility.ParsedFloat(transformData[5]);
        this.rW = GameUtility.ParsedFloat(transformData[6]);
    }

    public TransformData(UnityEngine.Transform t)
    {
        this.pX = t.position.x;
        this.pY = t.position.y;
        this.pZ = t.position.z;
        this.rX = t.rotation.x;
        this.rY = t.rotation.y;
        this.rZ = t.rotation.z;
        this.rW = t.rotation.w;
    }

    public override string ToString()
    {
        // Floats are formatted with the invariant culture, so no decimal separator can break
        // the split in the string constructor.
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6}", pX, pY, pZ, rX, rY, rZ, rW);
    }


    public Vector3 GetPosition()
    {
        return new Vector3(pX, pY, pZ);
    }

    /// <summary>
    /// The stored components are used as given, with no normalization.
    /// </summary>
    public Quaternion GetRotation()
    {
        return new Quaternion(rX, rY, rZ, rW);
    }
}
