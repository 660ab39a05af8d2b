// Stand-in for FullSerializer's converter base: a custom (de)serializer that an fsSerializer asks before its reflection.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
	public abstract class fsConverter
	{
		/// <summary>The serializer this converter was added to; set by fsSerializer.AddConverter.</summary>
		public fsSerializer Serializer;

		public abstract bool CanProcess(Type type);

		public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);

		public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);

		/// <summary>Called before TryDeserialize when there is no instance to fill yet.</summary>
		public virtual object CreateInstance(fsData data, Type storageType)
		{
			return fsSerializer.CreateInstanceOf(storageType);
		}

		protected fsResult CheckType(fsData data, fsDataType type)
		{
			if (data.Type != type)
			{
				return fsResult.Fail(GetType().Name + " expected " + type + " but got " + data.Type + " in " + data);
			}
			return fsResult.Success;
		}

		/// <summary>Serializes value as a T through Serializer and stores it under name.</summary>
		protected fsResult SerializeMember<T>(Dictionary<string, fsData> data, Type overrideConverterType, string name, T value)
		{
			fsData memberData;
			fsResult result = Serializer.TrySerialize(typeof(T), overrideConverterType, value, out memberData);
			if (result.Succeeded)
			{
				data[name] = memberData;
			}
			return result;
		}

		/// <summary>Reads the entry under name as a T through Serializer; a missing entry gives default(T) and a failure.</summary>
		protected fsResult DeserializeMember<T>(Dictionary<string, fsData> data, Type overrideConverterType, string name, out T value)
		{
			fsData memberData;
			if (!data.TryGetValue(name, out memberData))
			{
				value = default(T);
				return fsResult.Fail("Unable to find member \"" + name + "\"");
			}
			object storage = null;
			fsResult result = Serializer.TryDeserialize(memberData, typeof(T), overrideConverterType, ref storage);
			value = storage == null ? default(T) : (T)storage;
			return result;
		}
	}
}
