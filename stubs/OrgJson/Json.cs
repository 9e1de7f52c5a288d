// Stand-in for org.json (JSONObject, JSONArray, JSONException), handing on to Newtonsoft.Json.
// Java semantics kept: get* throw JSONException when a key is missing or of the wrong kind,
// opt* return a default instead; put with a null value removes the key.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace org.json
{
	public class JSONException : java.lang.RuntimeException
	{
		public JSONException(string message) : base(message) { }
		public JSONException(string message, Exception cause) : base(message, cause) { }
	}

	public class JSONObject
	{
		private readonly JObject obj;

		public JSONObject() { obj = new JObject(); }
		public JSONObject(string json) { obj = Parse(json) as JObject ?? throw new JSONException("A JSONObject text must begin with '{'"); }
		internal JSONObject(JObject obj) { this.obj = obj; }

		/// <summary>Strings stay strings (no date guessing), as org.json reads them.</summary>
		internal static JToken Parse(string json)
		{
			try
			{
				using var reader = new JsonTextReader(new StringReader(json ?? "")) { DateParseHandling = DateParseHandling.None };
				return JToken.ReadFrom(reader);
			}
			catch (JsonException e)
			{
				throw new JSONException(e.Message, e);
			}
		}

		/// <summary>Objects and arrays come back wrapped; strings, numbers and booleans as themselves; JSON null as null.</summary>
		internal static object Wrap(JToken token) => token switch
		{
			JObject o => new JSONObject(o),
			JArray a => new JSONArray(a),
			JValue v => v.Value,
			_ => null,
		};

		/// <summary>
		/// A key holding JSON null counts as missing here, so opt gives null and get* throw the
		/// not-found error, whereas org.json keeps JSONObject.NULL, which opt returns and get*
		/// reject as the wrong kind.
		/// </summary>
		private JToken Token(string key) => obj.TryGetValue(key, out JToken t) && t.Type != JTokenType.Null ? t : null;
		private JToken Required(string key) => Token(key) ?? throw new JSONException("JSONObject[\"" + key + "\"] not found.");
		private static JSONException Wrong(string key, string kind) => new JSONException("JSONObject[\"" + key + "\"] is not a " + kind + ".");

		public bool has(string key) => obj.ContainsKey(key);
		public object opt(string key) => Wrap(Token(key));

		public bool optBoolean(string key, bool defaultValue)
		{
			JToken t = Token(key);
			if (t?.Type == JTokenType.Boolean) return (bool)t;
			return t?.Type == JTokenType.String && bool.TryParse((string)t, out bool b) ? b : defaultValue;
		}

		public int optInt(string key, int defaultValue) => ToLong(Token(key)) is long l ? (int)l : defaultValue;

		public string optString(string key) => optString(key, "");
		public string optString(string key, string defaultValue) => Token(key) is JToken t ? Text(t) : defaultValue;

		public JSONObject optJSONObject(string key) => Token(key) is JObject o ? new JSONObject(o) : null;
		public JSONArray optJSONArray(string key) => Token(key) is JArray a ? new JSONArray(a) : null;

		public JSONObject getJSONObject(string key) => Required(key) is JObject o ? new JSONObject(o) : throw Wrong(key, "JSONObject");
		public JSONArray getJSONArray(string key) => Required(key) is JArray a ? new JSONArray(a) : throw Wrong(key, "JSONArray");
		public int getInt(string key) => (int)getLong(key);
		public long getLong(string key) => ToLong(Required(key)) ?? throw Wrong(key, "number");
		public string getString(string key) => Required(key) is JValue v ? Text(v) : throw Wrong(key, "string");

		/// <summary>Puts a string, number, boolean, JSONObject or JSONArray; null removes the key.</summary>
		public JSONObject put(string key, object value)
		{
			if (value == null) obj.Remove(key);
			else obj[key] = value switch
			{
				JSONObject o => o.obj,
				JSONArray a => a.Array,
				_ => new JValue(value),
			};
			return this;
		}

		public string toString() => obj.ToString(Formatting.None);
		/// <summary>
		/// Any positive indentFactor gives Newtonsoft's fixed two-space indentation, unlike
		/// org.json, which indents each level by indentFactor spaces.
		/// </summary>
		public string toString(int indentFactor) => obj.ToString(indentFactor > 0 ? Formatting.Indented : Formatting.None);

		internal static string Text(JToken t) => t.Type switch
		{
			JTokenType.String => (string)t,
			JTokenType.Boolean => (bool)t ? "true" : "false",
			JTokenType.Integer or JTokenType.Float => Convert.ToString(((JValue)t).Value, CultureInfo.InvariantCulture),
			_ => t.ToString(Formatting.None),
		};

		private static long? ToLong(JToken t) => t?.Type switch
		{
			JTokenType.Integer => (long)t,
			JTokenType.Float => (long)(double)t,
			JTokenType.String => long.TryParse((string)t, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l : null,
			_ => null,
		};
	}

	public class JSONArray
	{
		internal JArray Array { get; }
		internal JSONArray(JArray array) { Array = array; }

		public int length() => Array.Count;
		/// <summary>
		/// An index out of range also gets the is-not-a-JSONObject error, where org.json reports it
		/// as not found.
		/// </summary>
		public JSONObject getJSONObject(int index) =>
			index >= 0 && index < Array.Count && Array[index] is JObject o ? new JSONObject(o) : throw new JSONException("JSONArray[" + index + "] is not a JSONObject.");
	}
}
