/*
 * Holds per-type structure settings derived from a scripted definition: anchors, cost, enabled
 * state and path filter. Also defines a hashable value that pairs a structure type with an integer
 * modifier.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Anchor lists hold local direction indices.
/// </summary>
public class StructureDef {
    public StructureType type;
    public List<int> internalAnchorPoints;
    public List<int> externalAnchorPoints;
    public bool hasBaseAnchor;
    public bool enabled;
    /// <summary>
    /// readonly fixes only the list reference; ResetToDefault still clears its contents.
    /// </summary>
    public readonly ItemList cost;
    public ScriptableStructureDef baseScriptableDef;
    public ItemType pathFilter;

    /// <summary>
    /// Creates an empty definition: no anchors, empty cost, disabled, with no scripted base.
    /// </summary>
    public StructureDef () {
        internalAnchorPoints = new List<int>();
        externalAnchorPoints = new List<int>();
        cost = new ItemList();
        enabled = false;
    }

    public StructureDef (StructureType t, ScriptableStructureDef scriptedDef) {
        type = t;
        internalAnchorPoints = Data.AnchorsForPattern(scriptedDef.anchorPattern);
        externalAnchorPoints = Data.AnchorsForPattern(scriptedDef.externalAnchorPattern);
        // hasBaseAnchor is derived once here. A null list from AnchorsForPattern leaves it false,
        // and the lookup methods below also treat null lists as having no anchors.
        hasBaseAnchor = internalAnchorPoints != null && internalAnchorPoints.Contains(9);
         enabled = scriptedDef.enabled;
        cost = new ItemList();
        pathFilter = Data.PathFilterForStructure(t);
        baseScriptableDef = scriptedDef;
    }

    /// <summary>
    /// Clears the cost and restores enabled from the scripted definition, or sets it to false when
    /// there is none.
    /// </summary>
    public void ResetToDefault() {
        cost.Clear();
        if (null != baseScriptableDef) {
            enabled = baseScriptableDef.enabled;
            return;
        }
        enabled = false;
    }

    public bool HasInternalAnchorFacingLocalDir(int localDir) {
        if (internalAnchorPoints == null) {
            return false;
        }
        return internalAnchorPoints.Contains(localDir);
    }

    public bool HasExternalAnchorFacingLocalDir(int localDir) {
        if (externalAnchorPoints == null) {
            return false;
        }
        return externalAnchorPoints.Contains(localDir);
    }
}
public readonly struct StructureRenderPair: System.IEquatable<StructureRenderPair> {
    
    public readonly StructureType structureType;
    public readonly int modifier;

    public StructureRenderPair(StructureType structureType) {
        this.structureType = structureType;
        this.modifier = 0;
    }

    public StructureRenderPair(StructureType structureType, int modifier) {
        this.structureType = structureType;
        this.modifier = modifier;
    }

    public override string ToString() {
        return structureType.ToString()+ " " + modifier.ToString();
    }
    /// <summary>
    /// Distinct pairs can share a hash; for example, type 1 with modifier 10 and type 2 with
    /// modifier 0 both give 20. Equals still tells them apart.
    /// </summary>
    public override int GetHashCode () {
        return ((int)structureType * 10) + modifier;
    }

    public override bool Equals(object obj) {
        return (obj is StructureRenderPair && Equals((StructureRenderPair)obj));
    }

    public bool Equals(StructureRenderPair other) {
        return structureType == other.structureType && modifier == other.modifier;
    }
}
