using System.Collections.Generic;
using FullSerializer;

/// <summary>
/// Base of the game's converters: a direct converter for T with helpers that leave out null
/// members when writing and read a missing (or null) member as its default without failing.
/// </summary>
public abstract class CustomConverter<T> : fsDirectConverter<T>
{
	protected fsResult NullSafeSerialize<TMember>(Dictionary<string, fsData> serialized, string name, TMember value)
	{
		if (value == null)
		{
			return fsResult.Success;
		}
		return SerializeMember(serialized, null, name, value);
	}

	protected fsResult NullSafeDeserialize<TMember>(Dictionary<string, fsData> data, string name, out TMember value)
	{
		fsData memberData;
		if (!data.TryGetValue(name, out memberData) || memberData.IsNull)
		{
			value = default(TMember);
			return fsResult.Success;
		}
		return DeserializeMember(data, null, name, out value);
	}

	/// <summary>
	/// Writes the property's value alone, under name; a null property writes nothing.
	/// </summary>
	protected fsResult NullSafeSerializeProperty<TValue>(Dictionary<string, fsData> serialized, string name, PropertyItem<TValue> property)
	{
		if (property == null)
		{
			return fsResult.Success;
		}
		return NullSafeSerialize(serialized, name, property.value);
	}
}
