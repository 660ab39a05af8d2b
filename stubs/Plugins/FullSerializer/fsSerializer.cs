// Stand-in for FullSerializer's fsSerializer: converts objects to and from fsData, asking registered converters first.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FullSerializer
{
	public partial class fsSerializer
	{
		private const string TypeKey = "$type";
		private const string ContentKey = "$content";

		// Direct converters match their ModelType exactly; the others are asked through CanProcess, latest added first.
		private readonly Dictionary<Type, fsDirectConverter> _directConverters = new Dictionary<Type, fsDirectConverter>();
		private readonly List<fsConverter> _converters = new List<fsConverter>();
		private readonly Dictionary<Type, fsConverter> _converterCache = new Dictionary<Type, fsConverter>();
		private readonly Dictionary<Type, fsConverter> _overrideConverters = new Dictionary<Type, fsConverter>();
		private readonly List<fsObjectProcessor> _processors = new List<fsObjectProcessor>();
		// Objects on the path being serialized, so that a reference cycle fails instead of recursing forever.
		private readonly HashSet<object> _serializing = new HashSet<object>(ReferenceEqualityComparer.Instance);

		private static readonly Dictionary<string, Type> _typesByName = new Dictionary<string, Type>();

		public void AddConverter(fsConverter converter)
		{
			converter.Serializer = this;
			fsDirectConverter direct = converter as fsDirectConverter;
			if (direct != null)
			{
				_directConverters[direct.ModelType] = direct;
			}
			else
			{
				_converters.Insert(0, converter);
			}
			_converterCache.Clear();
		}

		/// <summary>
		/// In this stub processors only get OnBeforeDeserialize, while FullSerializer also calls
		/// their serialize hooks and their after-deserialize hooks.
		/// </summary>
		public void AddProcessor(fsObjectProcessor processor)
		{
			_processors.Add(processor);
		}

		public fsResult TrySerialize<T>(T instance, out fsData data)
		{
			return TrySerialize(typeof(T), null, instance, out data);
		}

		public fsResult TrySerialize(Type storageType, object instance, out fsData data)
		{
			return TrySerialize(storageType, null, instance, out data);
		}

		public fsResult TryDeserialize<T>(fsData data, ref T instance)
		{
			object storage = instance;
			fsResult result = TryDeserialize(data, typeof(T), null, ref storage);
			if (storage != null || default(T) == null)
			{
				instance = (T)storage;
			}
			return result;
		}

		public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
		{
			return TryDeserialize(data, storageType, null, ref result);
		}

		/// <summary>
		/// Writes instance as a storageType. When its runtime type differs from storageType, the data
		/// names it under "$type" (objects get the key added, other values are wrapped with "$content").
		/// </summary>
		internal fsResult TrySerialize(Type storageType, Type overrideConverterType, object instance, out fsData data)
		{
			if (instance == null)
			{
				data = fsData.Null;
				return fsResult.Success;
			}
			Type type = instance.GetType();
			bool tracked = !type.IsValueType && !(instance is string);
			// A reference cycle fails in this stub, while FullSerializer marks shared objects with
			// $id and $ref entries so that cyclic graphs can be written and read back.
			if (tracked && !_serializing.Add(instance))
			{
				data = fsData.Null;
				return fsResult.Fail("Reference cycle through an instance of " + type.FullName);
			}
			try
			{
				fsResult result;
				fsConverter converter = GetConverter(type, overrideConverterType);
				if (converter != null)
				{
					result = converter.TrySerialize(instance, out data, type);
				}
				else
				{
					result = TrySerializeBuiltIn(type, instance, out data);
				}
				if (data == null)
				{
					data = fsData.Null;
				}
				Type plainStorageType = Nullable.GetUnderlyingType(storageType) ?? storageType;
				if (type != plainStorageType)
				{
					data = WithTypeInfo(type, data);
				}
				return result;
			}
			finally
			{
				if (tracked)
				{
					_serializing.Remove(instance);
				}
			}
		}

		/// <summary>
		/// Reads data as a storageType (or the type its "$type" names). A non-null result of the same
		/// type is filled in place; otherwise a new instance is made.
		/// </summary>
		internal fsResult TryDeserialize(fsData data, Type storageType, Type overrideConverterType, ref object result)
		{
			fsResult messages = fsResult.Success;
			Type type = Nullable.GetUnderlyingType(storageType) ?? storageType;
			if (data == null || data.IsNull)
			{
				if (!type.IsValueType || type != storageType)
				{
					result = null;
				}
				return messages;
			}
			RunBeforeDeserialize(storageType, ref data);

			fsData typeData;
			if (data.IsDictionary && data.AsDictionary.TryGetValue(TypeKey, out typeData))
			{
				Type named = typeData.IsString ? FindType(typeData.AsString) : null;
				if (named == null)
				{
					messages += fsResult.Warn("Unknown " + TypeKey + " " + typeData + "; reading as " + type.FullName);
				}
				else if (!type.IsAssignableFrom(named))
				{
					messages += fsResult.Warn(TypeKey + " " + named.FullName + " is not a " + type.FullName + "; reading as " + type.FullName);
				}
				else if (named != type)
				{
					type = named;
					RunBeforeDeserialize(type, ref data);
				}
				// Only $type and $content are taken out here, so any $ref, $id or $version key
				// that FullSerializer would read stays in the data as an ordinary entry.
				data = WithoutTypeInfo(data);
			}
			else if (result != null && type.IsInstanceOfType(result))
			{
				type = result.GetType();
			}
			else if (type == typeof(object))
			{
				type = InferredType(data);
			}

			if (result != null && result.GetType() != type)
			{
				result = null;
			}

			fsConverter converter = GetConverter(type, overrideConverterType);
			if (converter != null)
			{
				if (result == null)
				{
					result = converter.CreateInstance(data, type);
				}
				return messages + converter.TryDeserialize(data, ref result, type);
			}
			if (type.IsAbstract || type.IsInterface)
			{
				return messages + fsResult.Fail("Cannot create an instance of " + type.FullName + " without a " + TypeKey);
			}
			return messages + TryDeserializeBuiltIn(data, type, ref result);
		}

		private fsConverter GetConverter(Type type, Type overrideConverterType)
		{
			if (overrideConverterType != null)
			{
				fsConverter chosen;
				if (!_overrideConverters.TryGetValue(overrideConverterType, out chosen))
				{
					foreach (fsDirectConverter direct in _directConverters.Values)
					{
						if (direct.GetType() == overrideConverterType) chosen = direct;
					}
					foreach (fsConverter other in _converters)
					{
						if (other.GetType() == overrideConverterType) chosen = other;
					}
					if (chosen == null)
					{
						chosen = (fsConverter)CreateInstanceOf(overrideConverterType);
						chosen.Serializer = this;
					}
					_overrideConverters[overrideConverterType] = chosen;
				}
				return chosen;
			}

			fsConverter converter;
			if (_converterCache.TryGetValue(type, out converter))
			{
				return converter;
			}
			fsDirectConverter directConverter;
			if (_directConverters.TryGetValue(type, out directConverter))
			{
				converter = directConverter;
			}
			else
			{
				foreach (fsConverter candidate in _converters)
				{
					if (candidate.CanProcess(type))
					{
						converter = candidate;
						break;
					}
				}
			}
			_converterCache[type] = converter;
			return converter;
		}

		private void RunBeforeDeserialize(Type type, ref fsData data)
		{
			foreach (fsObjectProcessor processor in _processors)
			{
				if (processor.CanProcess(type))
				{
					processor.OnBeforeDeserialize(type, ref data);
				}
			}
		}

		private static fsData WithTypeInfo(Type type, fsData data)
		{
			string name = type.FullName;
			if (data.IsDictionary && !data.AsDictionary.ContainsKey(TypeKey))
			{
				Dictionary<string, fsData> typed = new Dictionary<string, fsData>();
				typed[TypeKey] = new fsData(name);
				foreach (KeyValuePair<string, fsData> entry in data.AsDictionary)
				{
					typed[entry.Key] = entry.Value;
				}
				return new fsData(typed);
			}
			Dictionary<string, fsData> wrapper = new Dictionary<string, fsData>();
			wrapper[TypeKey] = new fsData(name);
			wrapper[ContentKey] = data;
			return new fsData(wrapper);
		}

		private static fsData WithoutTypeInfo(fsData data)
		{
			Dictionary<string, fsData> dict = data.AsDictionary;
			fsData content;
			if (dict.TryGetValue(ContentKey, out content))
			{
				return content;
			}
			Dictionary<string, fsData> plain = new Dictionary<string, fsData>();
			foreach (KeyValuePair<string, fsData> entry in dict)
			{
				if (entry.Key != TypeKey)
				{
					plain[entry.Key] = entry.Value;
				}
			}
			return new fsData(plain);
		}

		/// <summary>The type an object-typed member gets from data that names none.</summary>
		private static Type InferredType(fsData data)
		{
			switch (data.Type)
			{
				case fsDataType.Boolean: return typeof(bool);
				case fsDataType.Int64: return typeof(long);
				case fsDataType.Double: return typeof(double);
				case fsDataType.String: return typeof(string);
				case fsDataType.Array: return typeof(List<object>);
				default: return typeof(Dictionary<string, object>);
			}
		}

		private static Type FindType(string name)
		{
			lock (_typesByName)
			{
				Type type;
				if (_typesByName.TryGetValue(name, out type))
				{
					return type;
				}
				type = Type.GetType(name, false);
				if (type == null)
				{
					foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
					{
						type = assembly.GetType(name, false);
						if (type != null)
						{
							break;
						}
					}
				}
				if (type != null)
				{
					_typesByName[name] = type;
				}
				return type;
			}
		}

		/// <summary>A new instance: a parameterless constructor (public or not) when there is one, else an uninitialized object.</summary>
		internal static object CreateInstanceOf(Type type)
		{
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			if (type.IsArray)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type == typeof(string))
			{
				return "";
			}
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (constructor != null)
			{
				return constructor.Invoke(null);
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}
	}
}
