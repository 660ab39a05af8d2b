/*
 * Serializable targeting record: a target id, whether the target is a structure, node and
 * item-type strings, and a flag, each saved as a one-letter XML attribute.
 */
using System;
using UnityEngine;

[Serializable]
public class TargetSavedData
{
    [System.Xml.Serialization.XmlAttribute("t")]
    public uint targetID;

    [System.Xml.Serialization.XmlAttribute("s")]
    public bool isTargetingStructure;

    [System.Xml.Serialization.XmlAttribute("n")]
    public string nodeString;

    [System.Xml.Serialization.XmlAttribute("i")]
    public string itemType;

    [System.Xml.Serialization.XmlAttribute("p")]
    public bool isSpecified;
}
