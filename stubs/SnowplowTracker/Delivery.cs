// Stand-in for Snowplow.Tracker.Endpoints, .Emitters, .Queues and .Storage: the analytics collector is not rebuilt,
// so nothing is sent to the endpoint; the emitter puts each payload on the persistent queue, which appends it as one
// JSON line to the storage file.
using System;
using System.Collections.Generic;
using System.IO;
using Snowplow.Tracker.Endpoints;
using Snowplow.Tracker.Logging;
using Snowplow.Tracker.Models.Adapters;
using Snowplow.Tracker.Queues;
using Snowplow.Tracker.Storage;

namespace Snowplow.Tracker.Endpoints
{
	public enum HttpProtocol { HTTPS }

	public enum HttpMethod { POST }

	/// <summary>The collector the events would go to; nothing is sent to it.</summary>
	public class SnowplowHttpCollectorEndpoint
	{
		public SnowplowHttpCollectorEndpoint(string host, HttpProtocol protocol, int port, HttpMethod method,
			object postPath, object callback, int postByteLimit, int getByteLimit, ILogger logger)
		{
		}
	}
}

namespace Snowplow.Tracker.Emitters
{
	public class AsyncEmitter
	{
		private readonly PersistentBlockingQueue _queue;

		/// <summary>The send limits, callbacks and logger are accepted and not used here.</summary>
		public AsyncEmitter(SnowplowHttpCollectorEndpoint endpoint, PersistentBlockingQueue queue, int sendLimit, int stopPollIntervalMs,
			object onSuccess, object onFailure, ILogger logger)
		{
			_queue = queue;
		}

		internal void Input(Dictionary<string, object> payload) => _queue.Enqueue(payload);
	}
}

namespace Snowplow.Tracker.Queues
{
	public class PersistentBlockingQueue
	{
		private readonly LiteDBStorage _storage;
		private readonly PayloadToJsonString _adapter;

		public PersistentBlockingQueue(LiteDBStorage storage, PayloadToJsonString adapter)
		{
			_storage = storage;
			_adapter = adapter;
		}

		internal void Enqueue(Dictionary<string, object> payload) => _storage.Put(_adapter.ToJson(payload));
	}
}

namespace Snowplow.Tracker.Storage
{
	/// <summary>An append-only file of JSON lines at the given path.</summary>
	public class LiteDBStorage : IDisposable
	{
		private readonly string _path;
		private bool _disposed;

		public LiteDBStorage(string path)
		{
			_path = path;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
		}

		internal void Put(string json)
		{
			lock (this)
			{
				if (_disposed) throw new ObjectDisposedException(nameof(LiteDBStorage));
				File.AppendAllText(_path, json + Environment.NewLine);
			}
		}

		public void Dispose()
		{
			lock (this) _disposed = true;
		}
	}
}
