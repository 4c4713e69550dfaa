// Stand-in for the JsonFx JSON library's reader: System.Text.Json parses, and the result takes the
// shapes JsonFx gives: objects as Dictionary<string, object>, arrays as arrays of their one element
// type (string[], int[], ...) or object[], numbers as int, long or double. Deserialize<T> maps that
// onto T: arrays, lists, dictionaries, enums, numbers and the public fields and properties of
// classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace JsonFx.Json
{
	public class JsonReader
	{
		private readonly string input;

		private readonly JsonReaderSettings settings;

		public JsonReader(string input, JsonReaderSettings settings)
		{
			this.input = input;
			this.settings = (settings == null) ? new JsonReaderSettings() : settings;
		}

		public object Deserialize()
		{
			return this.Deserialize(null);
		}

		private object Deserialize(Type type)
		{
			object value;
			using (JsonDocument doc = JsonDocument.Parse(this.input, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
			{
				value = JsonReader.Read(doc.RootElement);
			}
			return (type == null) ? value : this.Coerce(value, type);
		}

		public static T Deserialize<T>(string value)
		{
			return (T)new JsonReader(value, null).Deserialize(typeof(T));
		}

		private static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
			{
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					dict[p.Name] = JsonReader.Read(p.Value);
				}
				return dict;
			}
			case JsonValueKind.Array:
			{
				List<object> items = new List<object>();
				Type common = null;
				bool mixed = false;
				foreach (JsonElement item in e.EnumerateArray())
				{
					object v = JsonReader.Read(item);
					items.Add(v);
					Type t = (v == null) ? null : v.GetType();
					if (items.Count == 1)
					{
						common = t;
					}
					else if (t != common)
					{
						mixed = true;
					}
				}
				Array array = Array.CreateInstance((mixed || common == null) ? typeof(object) : common, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					array.SetValue(items[i], i);
				}
				return array;
			}
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
			{
				int i;
				long l;
				if (e.TryGetInt32(out i))
				{
					return i;
				}
				if (e.TryGetInt64(out l))
				{
					return l;
				}
				return e.GetDouble();
			}
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		private object Coerce(object value, Type type)
		{
			if (value == null)
			{
				if (!type.IsValueType || (this.settings.AllowNullValueTypes && Nullable.GetUnderlyingType(type) != null))
				{
					return null;
				}
				return Activator.CreateInstance(type);
			}
			if (type.IsInstanceOfType(value))
			{
				return value;
			}
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				return this.Coerce(value, underlying);
			}
			if (type.IsEnum)
			{
				string name = value as string;
				return (name != null) ? Enum.Parse(type, name, true) : Enum.ToObject(type, value);
			}
			IList list = value as IList;
			if (type.IsArray && list != null)
			{
				Type elementType = type.GetElementType();
				Array array = Array.CreateInstance(elementType, list.Count);
				for (int i = 0; i < list.Count; i++)
				{
					array.SetValue(this.Coerce(list[i], elementType), i);
				}
				return array;
			}
			if (type.IsGenericType && list != null && typeof(IList).IsAssignableFrom(type))
			{
				Type elementType = type.GetGenericArguments()[0];
				IList result = (IList)Activator.CreateInstance(type);
				foreach (object item in list)
				{
					result.Add(this.Coerce(item, elementType));
				}
				return result;
			}
			Dictionary<string, object> dict = value as Dictionary<string, object>;
			if (dict != null)
			{
				if (typeof(IDictionary).IsAssignableFrom(type))
				{
					Type valueType = type.IsGenericType ? type.GetGenericArguments()[1] : typeof(object);
					IDictionary result = (IDictionary)Activator.CreateInstance(type);
					foreach (KeyValuePair<string, object> pair in dict)
					{
						result[pair.Key] = this.Coerce(pair.Value, valueType);
					}
					return result;
				}
				object obj = Activator.CreateInstance(type);
				foreach (KeyValuePair<string, object> pair in dict)
				{
					FieldInfo field = type.GetField(pair.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
					if (field != null)
					{
						field.SetValue(obj, this.Coerce(pair.Value, field.FieldType));
						continue;
					}
					PropertyInfo property = type.GetProperty(pair.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
					if (property != null && property.CanWrite)
					{
						property.SetValue(obj, this.Coerce(pair.Value, property.PropertyType), null);
					}
				}
				return obj;
			}
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
