// Stand-in for Snowplow.Tracker.Models (+ .Adapters, .Contexts, .Events): Subject, GenericContext and Structured
// build plain payload dictionaries; PayloadToJsonString serializes a payload with System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;
using Snowplow.Tracker.Models.Contexts;

namespace Snowplow.Tracker.Models
{
	public enum Platform { Pc }

	public class Subject
	{
		private readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

		public Subject SetPlatform(Platform platform) => Set("platform", platform.ToString().ToLowerInvariant());
		public Subject SetColorDepth(int depth) => Set("color_depth", depth);
		public Subject SetScreenResolution(int width, int height) => Set("screen_resolution", width + "x" + height);
		public Subject SetTimezone(string timezone) => Set("timezone", timezone);
		public Subject SetLang(string lang) => Set("lang", lang);
		public Subject SetUserId(string userId) => Set("user_id", userId);

		private Subject Set(string key, object value)
		{
			lock (_fields) _fields[key] = value;
			return this;
		}

		/// <summary>A copy of the fields set so far.</summary>
		internal Dictionary<string, object> GetFields()
		{
			lock (_fields) return new Dictionary<string, object>(_fields);
		}
	}
}

namespace Snowplow.Tracker.Models.Adapters
{
	public class PayloadToJsonString
	{
		internal string ToJson(Dictionary<string, object> payload) => JsonSerializer.Serialize(payload);
	}
}

namespace Snowplow.Tracker.Models.Contexts
{
	public interface IContext
	{
		/// <summary>{ "schema": ..., "data": { ... } }</summary>
		Dictionary<string, object> GetJson();
	}

	public class GenericContext : IContext
	{
		private string _schema;
		private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

		public GenericContext SetSchema(string schema)
		{
			_schema = schema;
			return this;
		}

		public GenericContext AddDict(Dictionary<string, object> dict)
		{
			foreach (KeyValuePair<string, object> entry in dict) _data[entry.Key] = entry.Value;
			return this;
		}

		public IContext Build() => this;

		public Dictionary<string, object> GetJson() => new Dictionary<string, object> { ["schema"] = _schema, ["data"] = _data };
	}
}

namespace Snowplow.Tracker.Models.Events
{
	public interface IEvent
	{
		Dictionary<string, object> GetPayload();
	}

	public class Structured : IEvent
	{
		private string _category, _action, _label, _property;
		private double _value;
		private List<IContext> _contexts = new List<IContext>();

		public Structured SetCategory(string category) { _category = category; return this; }
		public Structured SetAction(string action) { _action = action; return this; }
		public Structured SetLabel(string label) { _label = label; return this; }
		public Structured SetProperty(string property) { _property = property; return this; }
		public Structured SetValue(double value) { _value = value; return this; }
		public Structured SetCustomContext(List<IContext> contexts) { _contexts = contexts; return this; }
		/// <summary>
		/// Build returns the event without checking it, while Snowplow's Structured.Build throws
		/// when the category or action is null or empty.
		/// </summary>
		public IEvent Build() => this;

		public Dictionary<string, object> GetPayload()
		{
			List<Dictionary<string, object>> contexts = new List<Dictionary<string, object>>();
			foreach (IContext context in _contexts ?? new List<IContext>()) contexts.Add(context.GetJson());
			// Snowplow sends a structured event as e=se with the keys se_ca, se_ac, se_la, se_pr
			// and se_va; this stub writes plain keys of its own instead.
			return new Dictionary<string, object>
			{
				["event"] = "struct",
				["category"] = _category,
				["action"] = _action,
				["label"] = _label,
				["property"] = _property,
				["value"] = _value,
				["contexts"] = contexts,
			};
		}
	}
}
