/*
 * Converts a RuleSet to and from a FullSerializer dictionary. DoSerialize writes the two mode
 * flags only when they are true, the localization key, the entity overrides as a list of
 * separately serialized records, and each global rule holding an int or float under the key
 * RuleSet.KeyForProperty gives it. DoDeserialize reads the flags and the key, then six named
 * global properties through TryDeserializeGlobalProperty, then the overrides. When no "overrides"
 * list is present, it reads an older "structureOverrides" layout of key/value pairs instead.
 * Loading stops at the first failing step but keeps whatever it has already set on the model.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

public class RuleSetConverter : CustomConverter<RuleSet>
{
    public override Type ModelType
    {
        get { return typeof(RuleSet); }
    }

    public override object CreateInstance(fsData data, Type storageType)
    {
        return new RuleSet();
    }

    protected override fsResult DoSerialize(RuleSet sourceRuleSet, Dictionary<string, fsData> serialized)
    {
        // Only a true flag is written, so a rule set with the flag off produces no "creativeMode"
        // key at all; infiniteMarkets below works the same way.
        if (sourceRuleSet.creativeMode)
        {
            serialized["creativeMode"] = new fsData(sourceRuleSet.creativeMode);
        }

        if (sourceRuleSet.infiniteMarkets)
        {
            serialized["infiniteMarkets"] = new fsData(sourceRuleSet.infiniteMarkets);
        }

        NullSafeSerialize(serialized, "localizationKey", sourceRuleSet.localizationKey);

        // Iterate through overrides and serialize
        if (sourceRuleSet.overrides != null)
        {
            List<fsData> structureOverridesList = new List<fsData>();
            serialized["overrides"] = new fsData(structureOverridesList);

            // Overrides are written as a flat list, not a map; on load, each record's own entityId
            // becomes its dictionary key again.
            foreach (var item in sourceRuleSet.overrides)
            {
                var buildingOverride = item.Value;
                // A record whose entityId has type None would come back under the wrong key, so
                // the dictionary key is copied into the record before serializing and a warning is
                // logged.
                if (buildingOverride.entityId.type == EntityType.None)
                {
                    buildingOverride.entityId = item.Key;
                    Debug.LogWarning("Tried serializing buildingOverride with no entity type");
                }

                fsData probe;
                Serializer.TrySerialize(buildingOverride, out probe);
                structureOverridesList.Add(probe);
            }
        }

        // Save and load all registered global properties
        if (sourceRuleSet.globalRules != null)
        {
            foreach (var globalRuleValue in sourceRuleSet.globalRules)
            {
                var globalRuleProperty = globalRuleValue.Key;
                // Properties without a serialized key are skipped here, just as
                // TryDeserializeGlobalProperty skips them on load.
                string serializedKey = RuleSet.KeyForProperty(globalRuleProperty);
                if (serializedKey == null)
                    continue;

                PropertyItem<int> intValue;
                // Only PropertyItem<int> and PropertyItem<float> values are written; a value of
                // any other type is skipped with no message.
                if ((intValue = globalRuleValue.Value as PropertyItem<int>) != null)
                {
                    NullSafeSerializeProperty(serialized, serializedKey, intValue);
                }
                else
                {
                    PropertyItem<float> floatValue;
                    if ((floatValue = globalRuleValue.Value as PropertyItem<float>) != null)
                    {
                        NullSafeSerializeProperty(serialized, serializedKey, floatValue);
                    }
                }
            }
        }

        return fsResult.Success;
    }

    private void DebugPrintData(Dictionary<string, fsData> data)
    {
        foreach (var item in data)
        {
            if (item.Value.IsList)
            {
                DebugPrintData(item.Value.AsList);
            }
            else if (item.Value.IsDictionary)
            {
                DebugPrintData(item.Value.AsDictionary);
            }
        }
    }

    private void DebugPrintData(List<fsData> data)
    {
        foreach (var item in data)
        {
            if (item.IsList)
            {
                DebugPrintData(item.AsList);
            }
            else if (item.IsDictionary)
            {
                DebugPrintData(item.AsDictionary);
            }
        }
    }

    /// <summary>
    /// Reads one global property from data into model.globalRules. A value stored as a double
    /// becomes a PropertyItem&lt;float&gt;, and an integer becomes a PropertyItem&lt;int&gt;. A
    /// missing key or any other kind of value leaves the existing entry untouched. For example, 1.5
    /// under the property's key stores PropertyItem&lt;float&gt;(1.5f), while an integer 2 stores
    /// PropertyItem&lt;int&gt;(2). It always returns success.
    /// </summary>
    private fsResult TryDeserializeGlobalProperty(CreateGameProperty property, Dictionary<string, fsData> data, RuleSet model)
    {
        var serializedKey = RuleSet.KeyForProperty(property);
        if (serializedKey == null)
        {
            return fsResult.Success;
        }

        if (model.globalRules == null)
        {
            // The same comparer as in DoDeserialize is used, so lookups by property behave alike
            // whichever method creates the dictionary.
            model.globalRules = new Dictionary<CreateGameProperty, object>(new CreateGamePropertyComparer());
        }

        if (data.TryGetValue(serializedKey, out fsData probe))
        {
            if (probe.IsDouble)
            {
                var newProperty = new PropertyItem<float>((float)probe.AsDouble);
                model.globalRules[property] = newProperty;
            }
            else if (probe.IsInt64)
            {
                var newProperty = new PropertyItem<int>((int)probe.AsInt64);
                model.globalRules[property] = newProperty;
            }
        }

        return fsResult.Success;
    }

    protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref RuleSet model)
    {
        // Every step below adds its fsResult into result, so messages from earlier steps are kept.
        // The first time the combined result has failed, the method returns it at once, and fields
        // already set on the model stay set.
        fsResult result = fsResult.Success;

        // Whether we have anything or not, we should always have a
        // new dictionary of global rules.
        if (model.globalRules == null)
        {
            model.globalRules = new Dictionary<CreateGameProperty, object>(
                new CreateGamePropertyComparer());
        }

        fsResult serializeResult;

        if ((serializeResult = result += NullSafeDeserialize(data, "creativeMode", out bool creativeModeBool)).Failed)
        {
            return result;
        }
        model.creativeMode = creativeModeBool;

        if ((serializeResult = result += NullSafeDeserialize(data, "infiniteMarkets", out model.infiniteMarkets))
            .Failed)
        {
            return result;
        }

        if ((serializeResult = result += NullSafeDeserialize(data, "localizationKey", out model.localizationKey))
            .Failed)
        {
            return result;
        }

        // The global rules are read one named property at a time in this fixed order; a key in
        // data for any property not listed here is not read back by this method.
        if ((serializeResult = result += TryDeserializeGlobalProperty(CreateGameProperty.MinecartsUseGravity, data,
                model)).Failed)
        {
            return result;
        }

        if ((serializeResult = result += TryDeserializeGlobalProperty(CreateGameProperty.OverallProductionMultiplier,
                data, model)).Failed)
        {
            return result;
        }

        if ((serializeResult = result += TryDeserializeGlobalProperty(CreateGameProperty.ResearchCostMultiplier, data,
                model)).Failed)
        {
            return result;
        }

        if ((serializeResult = result += TryDeserializeGlobalProperty(CreateGameProperty.ResearchSpeedMultiplier, data,
                model)).Failed)
        {
            return result;
        }

        if ((serializeResult = result += TryDeserializeGlobalProperty(CreateGameProperty.HappinessDecayMultiplier,
                data, model)).Failed)
        {
            return result;
        }

        if ((serializeResult = result += TryDeserializeGlobalProperty(CreateGameProperty.ConsumptionSpeedMultiplier,
                data, model)).Failed)
        {
            return result;
        }

        // A list under "overrides" takes precedence; the legacy "structureOverrides" layout is
        // only read when that key is absent or does not hold a list.
        if (data.TryGetValue("overrides", out fsData overrideRecords) && overrideRecords.IsList)
        { 
            // Loading replaces any existing overrides dictionary. Records that are not
            // dictionaries are skipped, and if two records carry the same entityId the later one
            // wins.
            model.overrides = new Dictionary<EntityId, EntityOverride>();
            foreach (fsData record in overrideRecords.AsList)
            {
                if (record.IsDictionary)
                {
                    EntityOverride newRecord = new EntityOverride();
                    Serializer.TryDeserialize(record, ref newRecord);
                    model.overrides[newRecord.entityId] = newRecord;
                }
            }
        }

        // Legacy Read:
        else if (data.TryGetValue("structureOverrides", out fsData so) && so.IsList)
        {
            // Each legacy entry is a dictionary with a "Key" dictionary holding "intId" and a
            // "type" name, and a "Value" dictionary holding an optional bool "enabled" and "cost".
            // An entry whose shape does not match is logged and skipped, and the rest of the list
            // is still read.
            model.overrides = new Dictionary<EntityId, EntityOverride>();

            foreach (fsData h in so.AsList)
            {
                if (!h.IsDictionary)
                {
                    Debug.LogError("Expected dictionary in structureOverrides list");
                    continue;
                }

                Dictionary<string, fsData> h_data = h.AsDictionary;

                // Parse the key
                if (!h_data.TryGetValue("Key", out fsData key))
                {
                    Debug.LogError("Did not find fsData for Key");
                    continue;
                }
                else if (!key.IsDictionary)
                {
                    Debug.LogError("Expected dictionary as Key");
                    continue;
                }

                Dictionary<string, fsData> key_data = key.AsDictionary;
                var intInt = key_data["intId"].AsInt64;
                int intId = (int)intInt;
                var typeString = key_data["type"].AsString;
                // The type name must parse through Data.TryParse into an EntityType; otherwise the
                // whole entry is dropped.
                if (!Data.TryParse(typeString, out EntityType entityType))
                {
                    Debug.LogError($"Unable to parse type {typeString}");
                    continue;
                }

                EntityId entity = new EntityId(intId, entityType);

                fsData serializedValue;
                if (!h_data.TryGetValue("Value", out serializedValue))
                {
                    Debug.LogError("Did not find Value data");
                    continue;
                }

                if (!serializedValue.IsDictionary)
                {
                    Debug.LogError("Value data is not dictionary");
                    continue;
                }

                Dictionary<string, fsData> value_data = serializedValue.AsDictionary;

                EntityOverride theOverride = new EntityOverride();
                // The override is stored before its fields are filled, so an entry with a valid
                // Value dictionary is kept even when it has no "enabled" key.
                model.overrides[entity] = theOverride;

                if (value_data.TryGetValue("enabled", out fsData enabledValue))
                {
                    if (enabledValue.IsBool)
                    {
                        // A non-bool "enabled" value only produces a warning, and the override
                        // keeps its default enabled value.
                        theOverride.enabled = new PropertyItem<bool>(enabledValue.AsBool);
                    }
                    else
                    {
                        Debug.LogWarning("Enabled value existed, but was not bool!");
                    }
                }

                NullSafeDeserialize(value_data, "cost", out theOverride.cost);
            }
        }

        return result;
    }
}
