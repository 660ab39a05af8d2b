/*
 * Converts a RecipeInstance to and from a FullSerializer dictionary. DoSerialize writes seven
 * members under their names, and DoDeserialize reads the same names back into the model. Each
 * member's fsResult is added into one result, so reading or writing carries on past a member that
 * fails and its problem is still reported.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

/// <summary>
/// Writes a running recipe's own state under its field names. The template and what derives from
/// it (category, rates, preserveIngredients) are not written: RecipeInstance.PostProcessLoad
/// fetches the template for the type after loading.
/// </summary>
public class RecipeInstanceConverter : CustomConverter<RecipeInstance>
{
	/// <summary>
	/// RecipeInstance is a ScriptableObject, so Unity must create it through
	/// ScriptableObject.CreateInstance rather than a constructor.
	/// </summary>
	public override object CreateInstance(fsData data, Type storageType)
	{
		return ScriptableObject.CreateInstance<RecipeInstance>();
	}

	protected override fsResult DoSerialize(RecipeInstance model, Dictionary<string, fsData> serialized)
	{
		fsResult result = SerializeMember(serialized, null, "type", model.type);
		result += SerializeMember(serialized, null, "productionState", model.productionState);
		result += SerializeMember(serialized, null, "progress", model.progress);
		result += SerializeMember(serialized, null, "baselineModifier", model.baselineModifier);
		result += SerializeMember(serialized, null, "missingPowerElement", model.missingPowerElement);
		result += NullSafeSerialize(serialized, "inputs", model.inputs);
		result += NullSafeSerialize(serialized, "outputs", model.outputs);
		return result;
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref RecipeInstance model)
	{
		fsResult result = NullSafeDeserialize(data, "type", out model.type);
		result += NullSafeDeserialize(data, "productionState", out model.productionState);
		result += NullSafeDeserialize(data, "progress", out model.progress);
		result += NullSafeDeserialize(data, "baselineModifier", out model.baselineModifier);
		result += NullSafeDeserialize(data, "missingPowerElement", out model.missingPowerElement);
		result += NullSafeDeserialize(data, "inputs", out model.inputs);
		result += NullSafeDeserialize(data, "outputs", out model.outputs);
		// However the lists were read, a null one is replaced by an empty list, so the model
		// leaves here with both lists set.
		if (model.inputs == null)
		{
			model.inputs = new List<ItemCount>();
		}
		if (model.outputs == null)
		{
			model.outputs = new List<ItemCount>();
		}
		return result;
	}
}
