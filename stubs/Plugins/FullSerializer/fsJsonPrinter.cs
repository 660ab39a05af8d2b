// Stand-in for FullSerializer's fsJsonPrinter: an fsData tree to JSON text, written with Newtonsoft.Json's JsonTextWriter.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace FullSerializer
{
	public static class fsJsonPrinter
	{
		public static string PrettyJson(fsData data)
		{
			return Print(data, Formatting.Indented);
		}

		public static string CompressedJson(fsData data)
		{
			return Print(data, Formatting.None);
		}

		private static string Print(fsData data, Formatting formatting)
		{
			StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
			using (JsonTextWriter writer = new JsonTextWriter(text))
			{
				writer.Formatting = formatting;
				writer.Indentation = 4;
				writer.IndentChar = ' ';
				Write(writer, data);
			}
			return text.ToString();
		}

		private static void Write(JsonTextWriter writer, fsData data)
		{
			switch (data.Type)
			{
				case fsDataType.Null:
					writer.WriteNull();
					break;
				case fsDataType.Boolean:
					writer.WriteValue(data.AsBool);
					break;
				case fsDataType.Int64:
					writer.WriteValue(data.AsInt64);
					break;
				case fsDataType.Double:
					// Whole doubles keep a ".0", so they read back as doubles and not as integers.
					writer.WriteValue(data.AsDouble);
					break;
				case fsDataType.String:
					writer.WriteValue(data.AsString);
					break;
				case fsDataType.Object:
					writer.WriteStartObject();
					foreach (KeyValuePair<string, fsData> entry in data.AsDictionary)
					{
						writer.WritePropertyName(entry.Key);
						Write(writer, entry.Value ?? fsData.Null);
					}
					writer.WriteEndObject();
					break;
				case fsDataType.Array:
					writer.WriteStartArray();
					foreach (fsData item in data.AsList)
					{
						Write(writer, item ?? fsData.Null);
					}
					writer.WriteEndArray();
					break;
			}
		}
	}
}
