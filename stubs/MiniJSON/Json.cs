// Stand-in for MiniJSON (MiniJSON.Json): turns JSON text into Dictionary<string, object>, List<object>,
// string, long, double, bool and null, and such values back into JSON text. Newtonsoft.Json reads and
// writes the text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Parses one JSON value. Returns null for null or malformed text; text after the value is ignored.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					if (!reader.Read())
					{
						return null;
					}
					return ReadValue(reader);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ReadValue(JsonTextReader reader)
		{
			switch (reader.TokenType)
			{
			case JsonToken.StartObject:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				while (reader.Read() && reader.TokenType != JsonToken.EndObject)
				{
					string key = (string)reader.Value;
					if (!reader.Read())
					{
						throw new JsonReaderException("unexpected end of object");
					}
					dict[key] = ReadValue(reader);
				}
				if (reader.TokenType != JsonToken.EndObject)
				{
					throw new JsonReaderException("unterminated object");
				}
				return dict;
			case JsonToken.StartArray:
				List<object> list = new List<object>();
				while (reader.Read() && reader.TokenType != JsonToken.EndArray)
				{
					list.Add(ReadValue(reader));
				}
				if (reader.TokenType != JsonToken.EndArray)
				{
					throw new JsonReaderException("unterminated array");
				}
				return list;
			case JsonToken.Integer:
				if (reader.Value is long)
				{
					return reader.Value;
				}
				// An integer too large for a long arrives from Newtonsoft as a BigInteger and
				// becomes a double here, while MiniJSON's parser gives 0 for such a number because
				// its long parse fails.
				return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
			case JsonToken.Float:
				return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
			case JsonToken.String:
				return reader.Value.ToString();
			case JsonToken.Boolean:
				return reader.Value;
			case JsonToken.Null:
			case JsonToken.Undefined:
				return null;
			default:
				throw new JsonReaderException("unexpected token " + reader.TokenType);
			}
		}

		/// <summary>
		/// Writes dictionaries as objects, other collections as arrays, numbers, bools, strings and null
		/// as themselves, and any other value as the string of its ToString.
		/// </summary>
		public static string Serialize(object obj)
		{
			StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
			using (JsonTextWriter writer = new JsonTextWriter(text))
			{
				WriteValue(writer, obj);
			}
			return text.ToString();
		}

		static void WriteValue(JsonTextWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value is string || value is char)
			{
				writer.WriteValue(value.ToString());
			}
			else if (value is bool)
			{
				writer.WriteValue((bool)value);
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(entry.Key.ToString());
					WriteValue(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)value)
				{
					WriteValue(writer, item);
				}
				writer.WriteEndArray();
			}
			else if (value is float || value is double || value is decimal)
			{
				writer.WriteRawValue(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long)
			{
				writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			else if (value is ulong)
			{
				writer.WriteValue((ulong)value);
			}
			else
			{
				writer.WriteValue(value.ToString());
			}
		}
	}
}
