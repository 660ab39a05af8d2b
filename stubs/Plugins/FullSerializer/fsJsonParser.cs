// Stand-in for FullSerializer's fsJsonParser: JSON text to an fsData tree, read with Newtonsoft.Json's JsonTextReader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;

namespace FullSerializer
{
	public static class fsJsonParser
	{
		/// <summary>Integers become Int64 values and other numbers doubles; malformed text throws.</summary>
		public static fsData Parse(string input)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(input)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				reader.MaxDepth = null;
				if (!ReadToken(reader))
				{
					throw new FormatException("No JSON value in the input");
				}
				return ReadValue(reader);
			}
		}

		private static bool ReadToken(JsonTextReader reader)
		{
			while (reader.Read())
			{
				if (reader.TokenType != JsonToken.Comment)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>The next token inside an object or list, which must not be the end of the text.</summary>
		private static JsonToken ReadInside(JsonTextReader reader)
		{
			if (!ReadToken(reader))
			{
				throw new FormatException("Unexpected end of JSON at " + reader.Path);
			}
			return reader.TokenType;
		}

		private static fsData ReadValue(JsonTextReader reader)
		{
			switch (reader.TokenType)
			{
				case JsonToken.StartObject:
					Dictionary<string, fsData> dict = new Dictionary<string, fsData>();
					while (ReadInside(reader) != JsonToken.EndObject)
					{
						if (reader.TokenType != JsonToken.PropertyName)
						{
							throw new FormatException("Unexpected JSON token " + reader.TokenType + " at " + reader.Path);
						}
						string key = (string)reader.Value;
						ReadInside(reader);
						dict[key] = ReadValue(reader);
					}
					return new fsData(dict);
				case JsonToken.StartArray:
					List<fsData> list = new List<fsData>();
					while (ReadInside(reader) != JsonToken.EndArray)
					{
						list.Add(ReadValue(reader));
					}
					return new fsData(list);
				case JsonToken.Integer:
					if (reader.Value is BigInteger)
					{
						return new fsData((double)(BigInteger)reader.Value);
					}
					return new fsData(Convert.ToInt64(reader.Value));
				case JsonToken.Float:
					return new fsData(Convert.ToDouble(reader.Value));
				case JsonToken.String:
					return new fsData((string)reader.Value);
				case JsonToken.Boolean:
					return new fsData((bool)reader.Value);
				case JsonToken.Null:
				case JsonToken.Undefined:
					return new fsData();
				default:
					throw new FormatException("Unexpected JSON token " + reader.TokenType + " at " + reader.Path);
			}
		}
	}
}
