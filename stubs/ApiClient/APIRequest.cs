// Stand-in for com.calvolio.api (APIRequestParam, APIRequest with its Builder, APIResponse): the
// HTTP side of the web API client, over one shared HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using org.scribe.services;

namespace com.calvolio.api
{
	/// <summary>Where requests go (CALVOLIO_API_BASE, read each time) and the one HttpClient they go through.</summary>
	internal static class Wire
	{
		private const string DefaultHost = "api.calvolio.com";
		internal static int MaxConnections = int.MaxValue;
		internal static CookieContainer Cookies;
		private static HttpClient http;
		private static readonly object Lock = new object();

		internal static string Base()
		{
			string b = Environment.GetEnvironmentVariable("CALVOLIO_API_BASE");
			return (string.IsNullOrEmpty(b) ? "https://" + DefaultHost : b).TrimEnd('/');
		}

		/// <summary>A relative URI is appended to the base; an absolute URL on api.calvolio.com is moved to the base.</summary>
		internal static string Resolve(string url)
		{
			if (Uri.TryCreate(url, UriKind.Absolute, out Uri u) && (u.Scheme == "http" || u.Scheme == "https"))
				return u.Host == DefaultHost ? Base() + u.PathAndQuery : url;
			return Base() + (url.StartsWith("/") ? "" : "/") + url;
		}

		internal static HttpClient Http
		{
			get
			{
				lock (Lock)
				{
					// Uploads of large files take as long as they take: no overall timeout.
					return http ??= new HttpClient(new SocketsHttpHandler
					{
						MaxConnectionsPerServer = MaxConnections,
						UseCookies = Cookies != null,
						CookieContainer = Cookies ?? new CookieContainer(),
						RequestHeaderEncodingSelector = (_, _) => Encoding.UTF8,
					}) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
				}
			}
		}

		internal static bool Started => http != null;

		/// <summary>Adds a header to the request, or to its body when it is a content header (Content-Type, Content-MD5).</summary>
		internal static void AddHeader(HttpRequestMessage request, string name, string value)
		{
			if (request.Headers.TryAddWithoutValidation(name, value) || request.Content == null) return;
			request.Content.Headers.Remove(name);
			request.Content.Headers.TryAddWithoutValidation(name, value);
		}

		/// <summary>Signs request (OAuth 1.0a, HMAC-SHA1) with config's consumer and access token, unless config is unsigned.</summary>
		internal static void Sign(HttpRequestMessage request, Config config, IEnumerable<KeyValuePair<string, string>> formParams = null)
		{
			if (!config.signed) return;
			request.Headers.TryAddWithoutValidation("Authorization", HMACSha1Signer.AuthorizationHeader(request.Method.Method,
				request.RequestUri.AbsoluteUri, formParams, config.apiKey, config.apiSecret, config.token, config.tokenSecret));
		}

		internal static APIResponse Send(HttpRequestMessage request)
		{
			using HttpResponseMessage response = Http.Send(request);
			var body = new MemoryStream();
			response.Content.ReadAsStream().CopyTo(body);
			return new APIResponse((int)response.StatusCode, body.ToArray());
		}
	}

	public class APIRequestParam
	{
		public static readonly APIRequestParam ACCEPT_JSON = new APIRequestParam("_accept", "application/json");
		public static readonly APIRequestParam SHORTURIS = new APIRequestParam("_shorturis", "");
		public static readonly APIRequestParam QUIET = new APIRequestParam("_quiet", "");
		public static readonly APIRequestParam EXPANDMETHOD_INLINE = new APIRequestParam("_expandmethod", "inline");
		public static readonly APIRequestParam PRETTY = new APIRequestParam("_pretty", "");

		private readonly string name;
		internal readonly string Value;

		public APIRequestParam(string name, string value)
		{
			this.name = name;
			Value = value ?? "";
		}

		/// <summary>
		/// An expansion map: each key names an expansion, each value is a java.util.List of params
		/// for it. Sent as the JSON object {"key": {"param": "value", ...}, ...}.
		/// </summary>
		public APIRequestParam(string name, java.util.Map expansions) : this(name, ExpansionJson(expansions)) { }

		/// <summary>A param meant for inside an expansion (see the Map constructor); it is a plain name and value.</summary>
		public static APIRequestParam newNestedRequestParam(string name, string value) => new APIRequestParam(name, value);

		public string getName() => name;

		private static string ExpansionJson(java.util.Map expansions)
		{
			var json = new org.json.JSONObject();
			foreach (var entry in expansions)
			{
				var inner = new org.json.JSONObject();
				var list = (java.util.List)entry.Value;
				for (int i = 0; i < list.size(); i++)
				{
					var p = (APIRequestParam)list.get(i);
					inner.put(p.name, p.Value);
				}
				json.put(entry.Key.ToString(), inner);
			}
			return json.toString();
		}
	}

	/// <summary>
	/// One request to the web API. Parameters go on the query string, except for a POST without
	/// a JSON payload, where they are the form body. Signed unless the config is unsigned
	/// or apiKeyAsHeader was asked for (then only X-Smug-APIKey is sent).
	/// </summary>
	public class APIRequest
	{
		public enum APIRequestMethod { GET, POST }

		/// <summary>Takes effect only before the first request.</summary>
		public static void setMaxHttpConnections(int max) { if (!Wire.Started) Wire.MaxConnections = max; }

		/// <summary>Keeps cookies across all requests; takes effect only before the first request.</summary>
		public static void enableCookieStore() { if (!Wire.Started) Wire.Cookies ??= new CookieContainer(); }

		private readonly string uri;
		private readonly Config config;
		private readonly APIRequestMethod method;
		private readonly List<APIRequestParam> parameters;
		private readonly List<KeyValuePair<string, string>> headers;
		private readonly org.json.JSONObject payload;
		private readonly bool apiKeyAsHeader;

		private APIRequest(Builder b)
		{
			(uri, config, method, payload, apiKeyAsHeader) = (b.uri, b.config, b.method, b.payload, b.apiKeyHeader);
			parameters = new List<APIRequestParam>(b.parameters);
			headers = new List<KeyValuePair<string, string>>(b.headers);
		}

		private bool FormBody => payload == null && method == APIRequestMethod.POST;

		private static string Encoded(IEnumerable<APIRequestParam> ps) =>
			string.Join("&", ps.Select(p => HMACSha1Signer.Encode(p.getName()) + "=" + HMACSha1Signer.Encode(p.Value)));

		/// <summary>The URL the request goes to, with its query string.</summary>
		public string getCompleteUrl()
		{
			string url = Wire.Resolve(uri);
			string query = FormBody ? "" : Encoded(parameters);
			return query.Length == 0 ? url : url + (url.Contains('?') ? "&" : "?") + query;
		}

		public APIResponse execute()
		{
			using var request = new HttpRequestMessage(new HttpMethod(method.ToString()), getCompleteUrl());
			if (payload != null)
				request.Content = new StringContent(payload.toString(), Encoding.UTF8, "application/json");
			else if (FormBody)
				request.Content = new StringContent(Encoded(parameters), Encoding.UTF8, "application/x-www-form-urlencoded");
			if (config?.userAgent != null)
				request.Headers.TryAddWithoutValidation("User-Agent", config.userAgent);
			foreach (var h in headers)
				Wire.AddHeader(request, h.Key, h.Value);
			if (apiKeyAsHeader)
				request.Headers.TryAddWithoutValidation("X-Smug-APIKey", config.apiKey);
			else if (config != null)
				Wire.Sign(request, config, FormBody ? parameters.Select(p => new KeyValuePair<string, string>(p.getName(), p.Value)) : null);
			return Wire.Send(request);
		}

		public class Builder
		{
			internal readonly string uri;
			internal Config config;
			internal APIRequestMethod method = APIRequestMethod.GET;
			internal readonly List<APIRequestParam> parameters = new List<APIRequestParam>();
			internal readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
			internal org.json.JSONObject payload;
			internal bool apiKeyHeader;

			protected Builder(string uri) { this.uri = uri; }

			public Builder setConfig(Config config) { this.config = config; return this; }
			public Builder setMethod(APIRequestMethod method) { this.method = method; return this; }
			public Builder addParameter(APIRequestParam param) { parameters.Add(param); return this; }
			public Builder addHeader(string name, string value) { headers.Add(new KeyValuePair<string, string>(name, value)); return this; }
			/// <summary>The JSON body of the request.</summary>
			public Builder setPayload(org.json.JSONObject payload) { this.payload = payload; return this; }
			/// <summary>Identify with the consumer key in the X-Smug-APIKey header instead of an OAuth signature.</summary>
			public Builder apiKeyAsHeader() { apiKeyHeader = true; return this; }

			public Builder addParameters(java.util.List list)
			{
				for (int i = 0; list != null && i < list.size(); i++) parameters.Add((APIRequestParam)list.get(i));
				return this;
			}

			public APIRequest build() => new APIRequest(this);
		}

		/// <summary>
		/// A builder for uri: either an API path ("/api/v2/...") or, with isCompleteUrl, a whole URL
		/// (which may hold a query). Both resolve against the base URL alike (see Wire.Resolve).
		/// </summary>
		public class BuilderWithUri : Builder
		{
			public BuilderWithUri(string uri, bool isCompleteUrl) : base(uri) { }
		}
	}

	public class APIResponse
	{
		private readonly int status;
		private readonly byte[] body;

		internal APIResponse(int status, byte[] body)
		{
			this.status = status;
			this.body = body;
		}

		public int getStatus() => status;
		public bool succeeded() => status >= 200 && status < 300;
		public string getBodyString() => Encoding.UTF8.GetString(body);
		public java.io.InputStream getBodyInputStream() => new BodyStream(new MemoryStream(body, false));

		/// <summary>The "Response" object of the JSON answer, or null when it has none.</summary>
		public org.json.JSONObject getResponseJSON() => new org.json.JSONObject(getBodyString()).optJSONObject("Response");

		private class BodyStream : java.io.InputStream
		{
			private readonly Stream stream;
			public BodyStream(Stream stream) { this.stream = stream; }
			public override int read(byte[] b) => b.Length == 0 ? 0 : stream.Read(b, 0, b.Length) is int n && n > 0 ? n : -1;
			public override void close() => stream.Dispose();
		}
	}
}
