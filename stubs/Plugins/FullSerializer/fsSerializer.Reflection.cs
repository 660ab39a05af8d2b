// Stand-in for FullSerializer's built-in converters: primitives, enums, arrays, collections, dictionaries and public fields by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace FullSerializer
{
	public partial class fsSerializer
	{
		private static readonly Dictionary<Type, FieldInfo[]> _fieldsByType = new Dictionary<Type, FieldInfo[]>();

		private fsResult TrySerializeBuiltIn(Type type, object instance, out fsData data)
		{
			if (type.IsEnum)
			{
				// Enums are written by name ("A, B" for combined flags).
				data = new fsData(instance.ToString());
				return fsResult.Success;
			}
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean:
					data = new fsData((bool)instance);
					return fsResult.Success;
				case TypeCode.String:
				case TypeCode.Char:
					data = new fsData(instance.ToString());
					return fsResult.Success;
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
					data = new fsData(Convert.ToInt64(instance));
					return fsResult.Success;
				case TypeCode.UInt64:
					data = new fsData(unchecked((long)(ulong)instance));
					return fsResult.Success;
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					data = new fsData(Convert.ToDouble(instance, CultureInfo.InvariantCulture));
					return fsResult.Success;
			}

			fsResult result = fsResult.Success;
			Type keyType, valueType, elementType;
			if (type.IsArray)
			{
				if (type.GetArrayRank() != 1)
				{
					data = fsData.Null;
					return fsResult.Fail("Multi-dimensional arrays are not supported: " + type.FullName);
				}
				data = SerializeItems((IEnumerable)instance, type.GetElementType(), ref result);
				return result;
			}
			if (IsDictionaryType(type, out keyType, out valueType))
			{
				data = SerializeDictionary((IDictionary)instance, keyType, valueType, ref result);
				return result;
			}
			if (IsCollectionType(type, out elementType))
			{
				data = SerializeItems((IEnumerable)instance, elementType, ref result);
				return result;
			}

			// Any other type becomes a JSON object of the fields that SerializedFields lists, and
			// TryDeserializeBuiltIn reads it back by the same list. This stub leaves out public
			// properties, even auto-properties, and non-public fields marked [fsProperty] or
			// Unity's [SerializeField]. FullSerializer writes and reads all of these.
			Dictionary<string, fsData> fields = new Dictionary<string, fsData>();
			foreach (FieldInfo field in SerializedFields(type))
			{
				fsData fieldData;
				result += TrySerialize(field.FieldType, null, field.GetValue(instance), out fieldData);
				fields[field.Name] = fieldData;
			}
			data = new fsData(fields);
			return result;
		}

		private fsData SerializeItems(IEnumerable items, Type elementType, ref fsResult result)
		{
			List<fsData> list = new List<fsData>();
			foreach (object item in items)
			{
				fsData itemData;
				result += TrySerialize(elementType, null, item, out itemData);
				list.Add(itemData);
			}
			return new fsData(list);
		}

		/// <summary>
		/// A JSON object when every key is written as a string (string and enum keys); otherwise a
		/// list of {"Key": ..., "Value": ...} objects.
		/// </summary>
		private fsData SerializeDictionary(IDictionary dictionary, Type keyType, Type valueType, ref fsResult result)
		{
			List<KeyValuePair<fsData, fsData>> entries = new List<KeyValuePair<fsData, fsData>>();
			bool allStringKeys = true;
			foreach (DictionaryEntry entry in dictionary)
			{
				fsData keyData, valueData;
				result += TrySerialize(keyType, null, entry.Key, out keyData);
				result += TrySerialize(valueType, null, entry.Value, out valueData);
				allStringKeys &= keyData.IsString;
				entries.Add(new KeyValuePair<fsData, fsData>(keyData, valueData));
			}
			if (allStringKeys)
			{
				Dictionary<string, fsData> obj = new Dictionary<string, fsData>();
				foreach (KeyValuePair<fsData, fsData> entry in entries)
				{
					obj[entry.Key.AsString] = entry.Value;
				}
				return new fsData(obj);
			}
			List<fsData> list = new List<fsData>();
			foreach (KeyValuePair<fsData, fsData> entry in entries)
			{
				Dictionary<string, fsData> pair = new Dictionary<string, fsData>();
				pair["Key"] = entry.Key;
				pair["Value"] = entry.Value;
				list.Add(new fsData(pair));
			}
			return new fsData(list);
		}

		private fsResult TryDeserializeBuiltIn(fsData data, Type type, ref object result)
		{
			if (type.IsEnum)
			{
				return ReadEnum(data, type, ref result);
			}
			TypeCode code = Type.GetTypeCode(type);
			if (code != TypeCode.Object && code != TypeCode.DateTime && code != TypeCode.DBNull)
			{
				return ReadPrimitive(data, type, code, ref result);
			}

			Type keyType, valueType, elementType;
			if (type.IsArray)
			{
				if (!data.IsList)
				{
					return fsResult.Fail("Expected a list for " + type.FullName + " but got " + data.Type);
				}
				elementType = type.GetElementType();
				List<fsData> items = data.AsList;
				Array array = Array.CreateInstance(elementType, items.Count);
				fsResult arrayResult = fsResult.Success;
				for (int i = 0; i < items.Count; i++)
				{
					object item = null;
					arrayResult += TryDeserialize(items[i], elementType, null, ref item);
					if (item != null)
					{
						array.SetValue(item, i);
					}
				}
				result = array;
				return arrayResult;
			}
			if (IsDictionaryType(type, out keyType, out valueType))
			{
				return ReadDictionary(data, type, keyType, valueType, ref result);
			}
			if (IsCollectionType(type, out elementType))
			{
				return ReadCollection(data, type, elementType, ref result);
			}

			if (!data.IsDictionary)
			{
				return fsResult.Fail("Expected an object for " + type.FullName + " but got " + data.Type);
			}
			if (result == null)
			{
				result = CreateInstanceOf(type);
			}
			// Missing keys leave their fields as they are; unknown keys are ignored.
			fsResult fieldsResult = fsResult.Success;
			Dictionary<string, fsData> dict = data.AsDictionary;
			foreach (FieldInfo field in SerializedFields(type))
			{
				fsData fieldData;
				if (!dict.TryGetValue(field.Name, out fieldData))
				{
					continue;
				}
				object value = field.GetValue(result);
				fieldsResult += TryDeserialize(fieldData, field.FieldType, null, ref value);
				if (value != null || !field.FieldType.IsValueType)
				{
					field.SetValue(result, value);
				}
			}
			return fieldsResult;
		}

		private static fsResult ReadEnum(fsData data, Type type, ref object result)
		{
			if (data.IsString)
			{
				object value;
				if (Enum.TryParse(type, data.AsString, false, out value))
				{
					result = value;
					return fsResult.Success;
				}
				return fsResult.Fail("\"" + data.AsString + "\" is not a value of " + type.FullName);
			}
			if (data.IsInt64)
			{
				result = Enum.ToObject(type, data.AsInt64);
				return fsResult.Success;
			}
			return fsResult.Fail("Expected a string for enum " + type.FullName + " but got " + data.Type);
		}

		private static fsResult ReadPrimitive(fsData data, Type type, TypeCode code, ref object result)
		{
			switch (code)
			{
				case TypeCode.String:
					if (!data.IsString) break;
					result = data.AsString;
					return fsResult.Success;
				case TypeCode.Char:
					if (!data.IsString || data.AsString.Length != 1) break;
					result = data.AsString[0];
					return fsResult.Success;
				case TypeCode.Boolean:
					if (!data.IsBool) break;
					result = data.AsBool;
					return fsResult.Success;
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					double d;
					if (data.IsDouble || data.IsInt64)
					{
						d = data.AsDouble;
					}
					else if (!data.IsString || !double.TryParse(data.AsString, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					{
						break;
					}
					if (code == TypeCode.Single) result = (float)d;
					else if (code == TypeCode.Double) result = d;
					else result = (decimal)d;
					return fsResult.Success;
				default:
					long l;
					if (data.IsInt64)
					{
						l = data.AsInt64;
					}
					else if (data.IsDouble)
					{
						l = (long)data.AsDouble;
					}
					else if (!data.IsString || !long.TryParse(data.AsString, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
					{
						break;
					}
					unchecked
					{
						switch (code)
						{
							case TypeCode.SByte: result = (sbyte)l; break;
							case TypeCode.Byte: result = (byte)l; break;
							case TypeCode.Int16: result = (short)l; break;
							case TypeCode.UInt16: result = (ushort)l; break;
							case TypeCode.Int32: result = (int)l; break;
							case TypeCode.UInt32: result = (uint)l; break;
							case TypeCode.Int64: result = l; break;
							case TypeCode.UInt64: result = (ulong)l; break;
						}
					}
					return fsResult.Success;
			}
			return fsResult.Fail("Cannot read " + data + " as " + type.FullName);
		}

		private fsResult ReadCollection(fsData data, Type type, Type elementType, ref object result)
		{
			if (!data.IsList)
			{
				return fsResult.Fail("Expected a list for " + type.FullName + " but got " + data.Type);
			}
			Type collectionInterface = typeof(ICollection<>).MakeGenericType(elementType);
			if (result == null)
			{
				result = CreateInstanceOf(type);
			}
			else
			{
				collectionInterface.GetMethod("Clear").Invoke(result, null);
			}
			MethodInfo add = collectionInterface.GetMethod("Add");
			fsResult itemsResult = fsResult.Success;
			foreach (fsData itemData in data.AsList)
			{
				object item = null;
				itemsResult += TryDeserialize(itemData, elementType, null, ref item);
				add.Invoke(result, new object[] { item });
			}
			return itemsResult;
		}

		private fsResult ReadDictionary(fsData data, Type type, Type keyType, Type valueType, ref object result)
		{
			List<KeyValuePair<fsData, fsData>> entries = new List<KeyValuePair<fsData, fsData>>();
			if (data.IsDictionary)
			{
				foreach (KeyValuePair<string, fsData> entry in data.AsDictionary)
				{
					entries.Add(new KeyValuePair<fsData, fsData>(new fsData(entry.Key), entry.Value));
				}
			}
			else if (data.IsList)
			{
				foreach (fsData pairData in data.AsList)
				{
					fsData key, value;
					if (!pairData.IsDictionary || !pairData.AsDictionary.TryGetValue("Key", out key) || !pairData.AsDictionary.TryGetValue("Value", out value))
					{
						return fsResult.Fail("Expected {\"Key\", \"Value\"} entries for " + type.FullName + " but got " + pairData);
					}
					entries.Add(new KeyValuePair<fsData, fsData>(key, value));
				}
			}
			else
			{
				return fsResult.Fail("Expected an object or a list for " + type.FullName + " but got " + data.Type);
			}

			if (result == null)
			{
				result = CreateInstanceOf(type);
			}
			IDictionary dictionary = (IDictionary)result;
			dictionary.Clear();
			fsResult entriesResult = fsResult.Success;
			foreach (KeyValuePair<fsData, fsData> entry in entries)
			{
				object key = null;
				object value = null;
				entriesResult += TryDeserialize(entry.Key, keyType, null, ref key);
				entriesResult += TryDeserialize(entry.Value, valueType, null, ref value);
				if (key == null)
				{
					entriesResult += fsResult.Fail("Null key " + entry.Key + " for " + type.FullName);
					continue;
				}
				if (value == null && valueType.IsValueType)
				{
					value = Activator.CreateInstance(valueType);
				}
				dictionary[key] = value;
			}
			return entriesResult;
		}

		private static bool IsDictionaryType(Type type, out Type keyType, out Type valueType)
		{
			Type generic = GenericInterface(type, typeof(IDictionary<,>));
			if (generic != null && typeof(IDictionary).IsAssignableFrom(type))
			{
				keyType = generic.GetGenericArguments()[0];
				valueType = generic.GetGenericArguments()[1];
				return true;
			}
			keyType = null;
			valueType = null;
			return false;
		}

		private static bool IsCollectionType(Type type, out Type elementType)
		{
			Type generic = GenericInterface(type, typeof(ICollection<>));
			elementType = generic == null ? null : generic.GetGenericArguments()[0];
			return generic != null;
		}

		private static Type GenericInterface(Type type, Type definition)
		{
			if (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == definition)
			{
				return type;
			}
			foreach (Type candidate in type.GetInterfaces())
			{
				if (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == definition)
				{
					return candidate;
				}
			}
			return null;
		}

		/// <summary>
		/// Public instance fields, base classes first, without [NonSerialized], readonly, delegate
		/// and pointer fields; a field hidden by a derived one of the same name is left out.
		/// </summary>
		private static FieldInfo[] SerializedFields(Type type)
		{
			lock (_fieldsByType)
			{
				FieldInfo[] fields;
				if (_fieldsByType.TryGetValue(type, out fields))
				{
					return fields;
				}
				List<Type> chain = new List<Type>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					chain.Insert(0, t);
				}
				Dictionary<string, FieldInfo> byName = new Dictionary<string, FieldInfo>();
				List<string> order = new List<string>();
				foreach (Type t in chain)
				{
					foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken))
					{
						// Only [NonSerialized] keeps a public field out here. FullSerializer's
						// [fsIgnore] is not checked, although FullSerializer skips fields that
						// carry it.
						if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || field.FieldType.IsPointer || typeof(Delegate).IsAssignableFrom(field.FieldType))
						{
							continue;
						}
						if (!byName.ContainsKey(field.Name))
						{
							order.Add(field.Name);
						}
						byName[field.Name] = field;
					}
				}
				fields = order.Select(name => byName[name]).ToArray();
				_fieldsByType[type] = fields;
				return fields;
			}
		}
	}
}
