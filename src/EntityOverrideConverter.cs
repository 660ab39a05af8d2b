using System;
using System.Collections.Generic;
using FullSerializer;

/// <summary>
/// Writes an EntityOverride as an object holding its id and only the properties it changes;
/// a missing key reads back as "not overridden". The icon is kept as base64 text, and the sprite
/// is rebuilt from it when the rule set is applied.
/// </summary>
public class EntityOverrideConverter : CustomConverter<EntityOverride>
{
	public override object CreateInstance(fsData data, Type storageType)
	{
		return new EntityOverride();
	}

	protected override fsResult DoSerialize(EntityOverride model, Dictionary<string, fsData> serialized)
	{
		fsResult result = SerializeMember(serialized, null, "entityId", model.entityId);
		result += NullSafeSerializeProperty(serialized, "enabled", model.enabled);
		result += NullSafeSerialize(serialized, "cost", model.cost);
		result += NullSafeSerialize(serialized, "inputs", model.inputs);
		result += NullSafeSerialize(serialized, "outputs", model.outputs);
		result += NullSafeSerializeProperty(serialized, "productionTime", model.productionTime);
		result += NullSafeSerialize(serialized, "recipes", model.recipes);
		result += NullSafeSerialize(serialized, "name", model.name);
		result += NullSafeSerialize(serialized, "sellValue", model.sellValue);
		if (model.iconTextureBytes != null)
		{
			serialized["icon"] = new fsData(Convert.ToBase64String(model.iconTextureBytes));
		}
		// Rule values are stored with their type, so an int and a float of equal value stay apart.
		result += NullSafeSerialize(serialized, "rules", model.rules);
		return result;
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref EntityOverride model)
	{
		fsResult result = NullSafeDeserialize(data, "entityId", out model.entityId);

		bool? enabled;
		result += NullSafeDeserialize(data, "enabled", out enabled);
		model.enabled = enabled.HasValue ? new PropertyItem<bool>(enabled.Value) : null;

		result += NullSafeDeserialize(data, "cost", out model.cost);
		result += NullSafeDeserialize(data, "inputs", out model.inputs);
		result += NullSafeDeserialize(data, "outputs", out model.outputs);

		float? productionTime;
		result += NullSafeDeserialize(data, "productionTime", out productionTime);
		model.productionTime = productionTime.HasValue ? new PropertyItem<float>(productionTime.Value) : null;

		result += NullSafeDeserialize(data, "recipes", out model.recipes);
		result += NullSafeDeserialize(data, "name", out model.name);
		result += NullSafeDeserialize(data, "sellValue", out model.sellValue);

		fsData icon;
		if (data.TryGetValue("icon", out icon) && icon.IsString)
		{
			model.iconTextureBytes = Convert.FromBase64String(icon.AsString);
		}

		Dictionary<CreateGameProperty, object> rules;
		result += NullSafeDeserialize(data, "rules", out rules);
		model.rules = rules == null ? null : new Dictionary<CreateGameProperty, object>(rules, new CreateGamePropertyComparer());
		return result;
	}
}
