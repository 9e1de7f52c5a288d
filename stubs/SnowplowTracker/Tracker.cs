// Stand-in for Snowplow.Tracker's Tracker and Snowplow.Tracker.Logging: the tracker adds an event id, time, app id
// and the subject's fields to each event's payload and hands it to the emitter, which stores it locally.
using System;
using System.Collections.Generic;
using Snowplow.Tracker.Emitters;
using Snowplow.Tracker.Logging;
using Snowplow.Tracker.Models;
using Snowplow.Tracker.Models.Events;

namespace Snowplow.Tracker
{
	public class Tracker
	{
		public static Tracker Instance { get; } = new Tracker();

		private readonly object _lock = new object();
		private AsyncEmitter _emitter;
		private Subject _subject;
		private string _appId;

		private Tracker() { }

		/// <summary>The session, namespace, flag, platform/context and logger arguments are accepted and not used here.</summary>
		public void Start(AsyncEmitter emitter, Subject subject, object clientSession, string trackerNamespace, string appId,
			bool encodeBase64, bool synchronous, object platform, object desktopContext, object mobileContext, ILogger logger)
		{
			lock (_lock)
			{
				_emitter = emitter;
				_subject = subject;
				_appId = appId;
			}
		}

		public void SetSubject(Subject subject)
		{
			lock (_lock) _subject = subject;
		}

		public void Track(IEvent newEvent)
		{
			lock (_lock)
			{
				if (_emitter == null) throw new InvalidOperationException("The tracker is not started");
				Dictionary<string, object> payload = _subject?.GetFields() ?? new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> field in newEvent.GetPayload()) payload[field.Key] = field.Value;
				payload["event_id"] = Guid.NewGuid().ToString();
				payload["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				payload["app_id"] = _appId;
				_emitter.Input(payload);
			}
		}

		/// <summary>Each event is stored as it is tracked, so nothing is left to send.</summary>
		public void Flush()
		{
		}

		public void Stop()
		{
			lock (_lock) _emitter = null;
		}
	}
}

namespace Snowplow.Tracker.Logging
{
	/// <summary>Only passed along (as null) by the program.</summary>
	public interface ILogger
	{
	}
}
