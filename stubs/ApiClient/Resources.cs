// Stand-in for com.calvolio.api.APIResource (with Factory) and the packages around it:
// resource (Resource, FolderResource, ImageResource), callbacks (UploadStreamObserver),
// exceptions (APIResourceSaveException), endpoints (EndpointNames), util (APIUtils).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using com.calvolio.api.callbacks;
using com.calvolio.api.exceptions;
using com.calvolio.api.resource;
using org.json;

namespace com.calvolio.api
{
	/// <summary>
	/// One object of the API, held as its JSON data. Fields set on a new resource are that data, and
	/// save() posts them to the resource's creation URI; on success the data is the server's answer.
	/// </summary>
	public class APIResource : Resource
	{
		protected readonly Config config;
		private readonly string createUri;
		protected JSONObject data;

		internal APIResource(Config config, JSONObject data, string createUri)
		{
			this.config = config;
			this.data = data;
			this.createUri = createUri;
		}

		public JSONObject getDataJson() => data;
		public void set(string name, string value) => data.put(name, value);
		public string get(string name) => data.optString(name, null);
		public APIUri getUri() => data.optString("Uri", null) is string u ? APIUri.fromString(u) : null;

		/// <summary>The URI named in the data's "Uris": a string, or an object holding "Uri".</summary>
		public APIUri getUriByName(string name)
		{
			object value = data.optJSONObject("Uris")?.opt(name);
			string uri = value is JSONObject o ? o.optString("Uri", null) : value as string;
			return uri == null ? null : APIUri.fromString(uri);
		}

		public virtual bool save(java.util.Map headers, java.util.List layout)
		{
			if (createUri == null) throw new InvalidOperationException("Only a new resource can be saved");
			var builder = new APIRequest.BuilderWithUri(createUri, false).setConfig(config)
				.setMethod(APIRequest.APIRequestMethod.POST).setPayload(data);
			foreach (var h in headers ?? new java.util.HashMap())
				builder.addHeader(h.Key.ToString(), h.Value?.ToString());
			APIResponse response = builder.build().execute();
			JSONObject saved = response.succeeded() ? Factory.Payload(response.getResponseJSON(), 0) : null;
			if (saved != null) data = saved;
			return saved != null;
		}

		public static class Factory
		{
			/// <summary>The object under the answer's Locator (the first one when it is a list), or null.</summary>
			public static Resource resourceFromResponse(APIResponse response) =>
				Payload(response.getResponseJSON(), 0) is JSONObject o ? new APIResource(null, o, null) : null;

			public static Resource[] resourcesFromResponse(APIResponse response)
			{
				JSONObject json = response.getResponseJSON();
				var list = new List<Resource>();
				for (int i = 0; Payload(json, i) is JSONObject o; i++) list.Add(new APIResource(null, o, null));
				return list.ToArray();
			}

			internal static JSONObject Payload(JSONObject responseJson, int index)
			{
				object payload = responseJson?.opt(responseJson.optString("Locator"));
				if (payload is JSONArray a) return index < a.length() ? a.getJSONObject(index) : null;
				return index == 0 ? payload as JSONObject : null;
			}

			/// <summary>A new "Album" or "Folder" in the folder named by keys _userNickName and _folderPath.</summary>
			public static Resource newResourceOfType(string type, Config config, java.util.Map keys)
			{
				if (type != "Album" && type != "Folder") throw new ArgumentException("Cannot create a resource of type " + type);
				string nickname = null, folderPath = null;
				foreach (var k in keys)
				{
					if ((string)k.Key == "_userNickName") nickname = (string)k.Value;
					if ((string)k.Key == "_folderPath") folderPath = (string)k.Value;
				}
				return new APIResource(config, new JSONObject(), CreateUri(config, nickname, folderPath, type.ToLowerInvariant() + "s"));
			}

			/// <summary>"/api/v2/folder/user/{nickname}{folderPath}!{action}" (a folderPath of "/" is the root).</summary>
			internal static string CreateUri(Config config, string nickname, string folderPath, string action) =>
				new APIUri.Builder(config).setTypeWithKey("/folder/user", nickname + (folderPath == "/" ? "" : folderPath)).setAction(action).build().uriString();
		}
	}
}

namespace com.calvolio.api.resource
{
	public interface Resource
	{
		void set(string name, string value);
		string get(string name);
		bool save(java.util.Map headers, java.util.List layout);
		APIUri getUri();
		APIUri getUriByName(string name);
	}

	/// <summary>A new folder called name inside folderPath of nickname's folders.</summary>
	public class FolderResource : APIResource
	{
		public FolderResource(Config config, string nickname, string folderPath, string name)
			: base(config, new JSONObject(), Factory.CreateUri(config, nickname, folderPath, "folders"))
		{
			set("Name", name);
		}
	}

	/// <summary>
	/// A new image: save(file, ...) streams the file to {base}/upload for albumUri, reporting progress
	/// to the observer; Title, Caption and Keywords set on it go along as X-Smug-* headers.
	/// </summary>
	public class ImageResource : APIResource
	{
		private const int ChunkSize = 64 * 1024;
		private readonly APIUri albumUri;
		private readonly string fileName;
		private int maxWaitSeconds;
		private APIResourceSaveException lastSaveException;

		public ImageResource(Config config, APIUri albumUri, string fileName) : base(config, new JSONObject(), null)
		{
			this.albumUri = albumUri;
			this.fileName = fileName;
		}

		/// <summary>After an upload, wait up to this long for the image to be readable and take its data.</summary>
		public void setMaxWaitForProcessingSecondsPostUpload(int seconds) { maxWaitSeconds = seconds; }
		public bool hasSaveException() => lastSaveException != null;
		public APIResourceSaveException getLastSaveException() => lastSaveException;

		public bool save(java.io.File file, UploadStreamObserver observer, java.util.Map headers, java.util.List layout)
		{
			lastSaveException = null;
			UploadContent content = null;
			try
			{
				string md5;
				using (var fs = File.OpenRead(file.getPath()))
					md5 = Convert.ToHexString(MD5.HashData(fs)).ToLowerInvariant();
				using var request = new HttpRequestMessage(HttpMethod.Post, Wire.Resolve("/upload"));
				request.Content = content = new UploadContent(file.getPath(), observer);
				var sent = new List<KeyValuePair<string, string>>
				{
					new("X-Smug-AlbumUri", albumUri.uriString()), new("X-Smug-FileName", fileName),
					new("X-Smug-ResponseType", "JSON"), new("X-Smug-Version", "v2"), new("Content-MD5", md5),
				};
				foreach (string field in new[] { "Title", "Caption", "Keywords" })
					if (get(field) != null) sent.Add(new("X-Smug-" + field, get(field)));
				foreach (var h in headers ?? new java.util.HashMap())
					sent.Add(new(h.Key.ToString(), h.Value?.ToString()));
				foreach (var h in sent) Wire.AddHeader(request, h.Key, h.Value);
				if (config.userAgent != null) request.Headers.TryAddWithoutValidation("User-Agent", config.userAgent);
				Wire.Sign(request, config);
				return Answer(Wire.Send(request));
			}
			catch (Exception e)
			{
				if (content?.ObserverFailure != null) ExceptionDispatchInfo.Capture(content.ObserverFailure).Throw();
				if (e is not (HttpRequestException or IOException)) throw;
				lastSaveException = new APIResourceSaveException(0, e.Message, true, true);
				return false;
			}
		}

		/// <summary>{"stat":"ok","Image":{...}} or {"stat":"fail","code":N,"message":"..."}.</summary>
		private bool Answer(APIResponse response)
		{
			JSONObject json = null;
			try { json = new JSONObject(response.getBodyString()); } catch (JSONException) { }
			if (json?.optString("stat") == "ok" && json.optJSONObject("Image") is JSONObject image)
			{
				string imageUri = image.optString("ImageUri", null);
				string key = imageUri?.Substring(imageUri.LastIndexOf('/') + 1);
				if (key != null && key.LastIndexOf('-') > 0) key = key.Substring(0, key.LastIndexOf('-'));
				data = new JSONObject().put("ImageKey", key).put("Uri", imageUri)
					.put("AlbumImageUri", image.optString("AlbumImageUri", null)).put("URL", image.optString("URL", null));
				if (maxWaitSeconds > 0 && imageUri != null) WaitForImage(imageUri);
				return true;
			}
			lastSaveException = json?.optString("stat") == "fail"
				? new APIResourceSaveException(json.optInt("code", 0), json.optString("message", null), false, false)
				: new APIResourceSaveException(response.getStatus(), response.getBodyString(), response.getStatus() >= 500, true);
			return false;
		}

		/// <summary>Polls the new image once a second until it answers (or the wait is over); its data then becomes this one's.</summary>
		private void WaitForImage(string imageUri)
		{
			DateTime until = DateTime.UtcNow.AddSeconds(maxWaitSeconds);
			do
			{
				try
				{
					APIResponse r = new APIRequest.BuilderWithUri(imageUri, false).setConfig(config)
						.addParameter(APIRequestParam.ACCEPT_JSON).build().execute();
					if (r.succeeded() && Factory.Payload(r.getResponseJSON(), 0) is JSONObject image)
					{
						foreach (string field in new[] { "ImageKey", "Uri", "AlbumImageUri", "URL" })
							if (!image.has(field)) image.put(field, data.opt(field));
						data = image;
						return;
					}
				}
				catch (Exception e) when (e is HttpRequestException or JSONException) { }
				Thread.Sleep(1000);
			} while (DateTime.UtcNow < until);
		}

		/// <summary>The file's bytes in chunks, telling the observer before the first and after each one.</summary>
		private class UploadContent : HttpContent
		{
			private readonly string path;
			private readonly UploadStreamObserver observer;
			internal Exception ObserverFailure;

			public UploadContent(string path, UploadStreamObserver observer)
			{
				this.path = path;
				this.observer = observer;
				Headers.ContentLength = new FileInfo(path).Length;
			}

			protected override bool TryComputeLength(out long length)
			{
				length = Headers.ContentLength ?? 0;
				return true;
			}

			protected override Task SerializeToStreamAsync(Stream stream, System.Net.TransportContext context) =>
				Task.Run(() => SerializeToStream(stream, context, CancellationToken.None));

			protected override void SerializeToStream(Stream stream, System.Net.TransportContext context, CancellationToken cancellationToken)
			{
				using var file = File.OpenRead(path);
				long length = file.Length, written = 0;
				var buffer = new byte[ChunkSize];
				Notify(() => observer?.streamFirstWrite(length));
				for (int n; (n = file.Read(buffer, 0, buffer.Length)) > 0;)
				{
					stream.Write(buffer, 0, n);
					written += n;
					Notify(() => observer?.streamBytesWritten(written, length));
				}
				Notify(() => observer?.allBytesWritten(written));
			}

			private void Notify(Action report)
			{
				try { report(); }
				catch (Exception e) { ObserverFailure = e; throw; }
			}
		}
	}
}

namespace com.calvolio.api.callbacks
{
	/// <summary>Told of an upload's progress; every method does nothing unless overridden.</summary>
	public abstract class UploadStreamObserver
	{
		public virtual void streamFirstWrite(long expectedLength) { }
		public virtual void streamBytesWritten(long count, long expectedLength) { }
		public virtual void allBytesWritten(long finalCount) { }
	}
}

namespace com.calvolio.api.exceptions
{
	/// <summary>
	/// Why a save failed: the server's code and message, whether trying again may help, and whether
	/// the cause is nonspecific (network, or an answer without an error code).
	/// </summary>
	public class APIResourceSaveException : java.lang.Throwable
	{
		private readonly int code;
		private readonly string errorMessage;
		private readonly bool retryable, nonspecific;

		public APIResourceSaveException(int code, string message, bool retryable, bool nonspecific) : base(message)
		{
			(this.code, errorMessage, this.retryable, this.nonspecific) = (code, message, retryable, nonspecific);
		}

		public int getErrorCode() => code;
		public string getErrorMessage() => errorMessage;
		public bool isRetryable() => retryable;
		public bool isNonspecificCause() => nonspecific;
	}
}

namespace com.calvolio.api.endpoints
{
	/// <summary>Names of API endpoints (a Java enum): name() is the name as the API spells it.</summary>
	public sealed class EndpointNames
	{
		public static readonly EndpointNames HighlightImage = new EndpointNames("HighlightImage");
		public static readonly EndpointNames FolderByID = new EndpointNames("FolderByID");
		public static readonly EndpointNames BioImage = new EndpointNames("BioImage");

		private readonly string endpointName;
		private EndpointNames(string name) { endpointName = name; }
		public string name() => endpointName;
	}
}

namespace com.calvolio.api.util
{
	public static class APIUtils
	{
		/// <summary>An ISO-8601 date ("2024-05-01T10:00:00+00:00"; UTC when it has no offset).</summary>
		public static java.util.Date dateFromString(string date) =>
			new java.util.Date(DateTimeOffset.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUnixTimeMilliseconds());
	}
}
