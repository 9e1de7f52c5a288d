// Stand-in for the CalvoLio web API: an HTTP server on 127.0.0.1 that serves OAuth 1.0a sign-in (HMAC-SHA1
// verified), the /api/v2 endpoints the library calls, /upload and image download, answering from ServerState.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CalvoLio.ApiServer
{
	/// <summary>
	/// Runs a local HTTP server configured from flag/value argument pairs. Start binds the
	/// listener, probing for a free loopback port when the port is 0, and Loop passes each accepted
	/// request to Handle on the thread pool. Handle buffers the body, parses the query, form and
	/// OAuth header, then routes by path. Sign-in goes in order: a request token, then
	/// authorizeWithPassword for a verifier, then an access token, whose secret signs later /upload
	/// and /api/v2 calls. Token tables and the node tree live in ServerState and are changed under
	/// its Sync lock. An exception while routing becomes a 500 JSON error.
	/// </summary>
	public class ServerOptions
	{
		public int Port = 8080;
		public string Nickname = "jdoe", Email = "jdoe@example.com", Password = "secret", Otp, TemplatePrivacy = "Unlisted", UpdateVersion, UpdateFile;
		public long ImageMaxBytes = 50L << 20, RawMaxBytes = 100L << 20, VideoMaxBytes = 2L << 30, VideoMaxSeconds = 1200;

		private const string Usage = "options: --port N --nickname X --email X --password X --otp X --template-privacy X"
			+ " --image-max-bytes N --raw-max-bytes N --video-max-bytes N --video-max-seconds N --update-version X --update-file PATH";

		public static ServerOptions Parse(string[] args)
		{
			var o = new ServerOptions();
			for (int i = 0; i < args.Length; i += 2)
			{
				string v = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException("No value for " + args[i] + "; " + Usage);
				switch (args[i])
				{
					case "--port": o.Port = int.Parse(v); break;
					case "--nickname": o.Nickname = v; break;
					case "--email": o.Email = v; break;
					case "--password": o.Password = v; break;
					case "--otp": o.Otp = v; break;
					case "--template-privacy": o.TemplatePrivacy = v; break;
					case "--image-max-bytes": o.ImageMaxBytes = long.Parse(v); break;
					case "--raw-max-bytes": o.RawMaxBytes = long.Parse(v); break;
					case "--video-max-bytes": o.VideoMaxBytes = long.Parse(v); break;
					case "--video-max-seconds": o.VideoMaxSeconds = long.Parse(v); break;
					case "--update-version": o.UpdateVersion = v; break;
					case "--update-file": o.UpdateFile = Path.GetFullPath(v); break;
					default: throw new ArgumentException("Unknown option " + args[i] + "; " + Usage);
				}
			}
			return o;
		}
	}

	public class ApiServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly ServerOptions options;
		public ServerState State { get; }
		public string BaseUrl { get; }

		private ApiServer(ServerOptions o, int port)
		{
			BaseUrl = "http://127.0.0.1:" + port;
			options = o;
			State = new ServerState(o) { BaseUrl = BaseUrl };
			listener.Prefixes.Add(BaseUrl + "/");
		}

		/// <summary>Starts listening; port 0 picks a free port.</summary>
		public static ApiServer Start(ServerOptions options)
		{
			int port = options.Port;
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			var server = new ApiServer(options, port);
			server.listener.Start();
			Task.Run(server.Loop);
			return server;
		}

		public void Dispose() { if (listener.IsListening) listener.Close(); }

		private async Task Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); } catch { return; }
				_ = Task.Run(() => Handle(ctx));
			}
		}

		// ---- HTTP plumbing ----

		private sealed class Answer
		{
			public readonly int Status;
			public readonly string Type;
			public readonly byte[] Body;
			public Answer(int status, string type, byte[] body) { Status = status; Type = type; Body = body; }
		}

		private static Answer Json(int status, JObject j) => new Answer(status, "application/json", Encoding.UTF8.GetBytes(j.ToString(Newtonsoft.Json.Formatting.None)));
		private static Answer Error(int code, string message) => Json(code, new JObject { ["Code"] = code, ["Message"] = message });
		private static Answer Ok(JObject response, int code = 200) => Json(code, new JObject { ["Response"] = response, ["Code"] = code, ["Message"] = code == 201 ? "Created" : "Ok" });
		private static Answer Text(string s) => new Answer(200, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(s));

		/// <summary>A Response object holding one payload (or an array of them) under its Locator.</summary>
		private static JObject Loc(string uri, string locator, JToken payload)
		{
			var r = new JObject { ["Uri"] = uri, ["Locator"] = locator, ["LocatorType"] = payload is JArray ? "Objects" : "Object" };
			r[locator] = payload;
			return r;
		}

		private static Dictionary<string, string> ParseForm(string s)
		{
			var d = new Dictionary<string, string>();
			foreach (var pair in (s ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string k = eq < 0 ? pair : pair.Substring(0, eq), v = eq < 0 ? "" : pair.Substring(eq + 1);
				d[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
			}
			return d;
		}

		private void Handle(HttpListenerContext ctx)
		{
			Answer a;
			try
			{
				var req = ctx.Request;
				string raw = req.RawUrl ?? "/";
				int qi = raw.IndexOf('?');
				string rawPath = qi < 0 ? raw : raw.Substring(0, qi);
				var query = ParseForm(qi < 0 ? "" : raw.Substring(qi + 1));
				var ms = new MemoryStream();
				req.InputStream.CopyTo(ms);
				byte[] body = ms.ToArray();
				string path = Uri.UnescapeDataString(rawPath);
				var form = path != "/upload" && (req.ContentType ?? "").StartsWith("application/x-www-form-urlencoded") ? ParseForm(Encoding.UTF8.GetString(body)) : new Dictionary<string, string>();
				var oauth = ParseOAuth(req.Headers["Authorization"]);
				string signedUrl = "http://" + req.Url.Host.ToLowerInvariant() + (req.Url.Port == 80 ? "" : ":" + req.Url.Port) + rawPath;
				bool Signed(Dictionary<string, string> tokens) => Verify(req.HttpMethod, signedUrl, query, form, oauth, tokens);

				if (path == "/services/oauth/1.0a/getRequestToken")
					a = Signed(null) ? RequestToken() : Error(401, "Unauthorized");
				else if (path == "/services/oauth/1.0a/authorizeWithPassword")
					a = Authorize(query.Concat(form).GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value));
				else if (path == "/services/oauth/1.0a/getAccessToken")
					a = Signed(State.RequestTokens) ? AccessToken(oauth) : Error(401, "Unauthorized");
				else if (path == "/services/desktop/uploader/windows/index.mg")
					a = UpdateCheck();
				else if (options.UpdateVersion != null && options.UpdateFile != null && path == "/update/" + Path.GetFileName(options.UpdateFile))
					a = new Answer(200, "application/octet-stream", File.ReadAllBytes(options.UpdateFile));
				else if (path.StartsWith("/download/"))
					a = Download(path, req.Headers["X-Smug-APIKey"]);
				else if (path == "/upload")
					a = Signed(State.AccessTokens) ? Upload(req.Headers, body) : Error(401, "Unauthorized");
				else if (path.StartsWith("/api/v2"))
				{
					if (!Signed(State.AccessTokens)) a = Error(401, "Unauthorized");
					else
					{
						JObject json = null;
						if ((req.ContentType ?? "").StartsWith("application/json") && body.Length > 0) json = JObject.Parse(Encoding.UTF8.GetString(body));
						lock (State.Sync) a = Api(req.HttpMethod, path, query, json ?? new JObject());
					}
				}
				else a = Error(404, "Not Found");
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				a = Error(500, "Internal Server Error");
			}
			try
			{
				ctx.Response.StatusCode = a.Status;
				ctx.Response.ContentType = a.Type;
				ctx.Response.ContentLength64 = a.Body.Length;
				ctx.Response.OutputStream.Write(a.Body, 0, a.Body.Length);
				ctx.Response.Close();
			}
			catch (Exception) { /* client went away */ }
		}

		// ---- OAuth 1.0a ----

		private static Dictionary<string, string> ParseOAuth(string header)
		{
			var d = new Dictionary<string, string>();
			if (header == null || !header.StartsWith("OAuth ")) return d;
			foreach (var part in header.Substring(6).Split(','))
			{
				int eq = part.IndexOf('=');
				if (eq < 0) continue;
				d[Uri.UnescapeDataString(part.Substring(0, eq).Trim())] = Uri.UnescapeDataString(part.Substring(eq + 1).Trim().Trim('"'));
			}
			return d;
		}

		/// <summary>RFC 5849 HMAC-SHA1 check with the one consumer and, when tokens is given, the secret of a token it holds.</summary>
		private bool Verify(string method, string url, Dictionary<string, string> query, Dictionary<string, string> form, Dictionary<string, string> oauth, Dictionary<string, string> tokens)
		{
			if (!oauth.TryGetValue("oauth_signature", out var signature) || oauth.GetValueOrDefault("oauth_consumer_key") != ServerState.ApiKey) return false;
			string tokenSecret = "";
			if (tokens != null)
				lock (State.Sync)
					if (!oauth.TryGetValue("oauth_token", out var token) || !tokens.TryGetValue(token, out tokenSecret)) return false;
			var ps = query.Concat(form).Concat(oauth.Where(p => p.Key.StartsWith("oauth_") && p.Key != "oauth_signature"))
				.Select(p => (K: Uri.EscapeDataString(p.Key), V: Uri.EscapeDataString(p.Value)))
				.OrderBy(p => p.K, StringComparer.Ordinal).ThenBy(p => p.V, StringComparer.Ordinal).Select(p => p.K + "=" + p.V);
			string baseString = method.ToUpperInvariant() + "&" + Uri.EscapeDataString(url) + "&" + Uri.EscapeDataString(string.Join("&", ps));
			using var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(Uri.EscapeDataString(ServerState.ApiSecret) + "&" + Uri.EscapeDataString(tokenSecret)));
			return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseString))) == signature;
		}

		private Answer RequestToken()
		{
			string token = ServerState.Token(), secret = ServerState.Token();
			lock (State.Sync) State.RequestTokens[token] = secret;
			return Text("oauth_token=" + token + "&oauth_token_secret=" + secret + "&oauth_callback_confirmed=true");
		}

		private Answer Authorize(Dictionary<string, string> p)
		{
			Answer Problem(int status, string problem, string key, string value) => Json(status, new JObject { ["problem"] = problem, [key] = value });
			lock (State.Sync)
			{
				string token = p.GetValueOrDefault("oauth_token") ?? "";
				if (!State.RequestTokens.ContainsKey(token)) return Problem(400, "other", "extra", "token_not_found");
				if (State.Verifiers.ContainsKey(token)) return Problem(400, "other", "extra", "token_already_authorized");
				if (!string.Equals(p.GetValueOrDefault("Email"), State.Email, StringComparison.OrdinalIgnoreCase)) return Problem(401, "invalid", "problem_detail", "invalid_user");
				if (p.GetValueOrDefault("Password") != State.Password) return Problem(401, "invalid", "problem_detail", "invalid_password");
				if (!string.IsNullOrEmpty(State.Otp))
				{
					if (!p.TryGetValue("OTPCode", out var otp)) return Json(400, new JObject { ["problem"] = "need_otp" });
					if (otp != State.Otp) return Json(400, new JObject { ["problem"] = "invalid_otp" });
				}
				string verifier = ServerState.Token();
				State.Verifiers[token] = verifier;
				return Json(200, new JObject { ["ok"] = true, ["verifier"] = verifier });
			}
		}

		private Answer AccessToken(Dictionary<string, string> oauth)
		{
			lock (State.Sync)
			{
				string request = oauth["oauth_token"];
				if (!State.Verifiers.TryGetValue(request, out var verifier) || verifier != oauth.GetValueOrDefault("oauth_verifier")) return Error(401, "Unauthorized");
				State.RequestTokens.Remove(request);
				State.Verifiers.Remove(request);
				string token = ServerState.Token(), secret = ServerState.Token();
				State.AccessTokens[token] = secret;
				return Text("oauth_token=" + token + "&oauth_token_secret=" + secret);
			}
		}

		// ---- upload and download ----

		private static Answer Fail(int code, string message) => Json(200, new JObject { ["stat"] = "fail", ["code"] = code, ["message"] = message });

		private Answer Upload(System.Collections.Specialized.NameValueCollection h, byte[] bytes)
		{
			lock (State.Sync)
			{
				var album = State.FindByUri(h["X-Smug-AlbumUri"]);
				if (album == null || !album.IsAlbum) return Fail(5, "system error");
				string fileName = h["X-Smug-FileName"] ?? "file";
				if (bytes.Length > (State.LimitFor(fileName) ?? long.MaxValue)) return Fail(1, "Too many bytes");
				if (h["Content-MD5"] != null && !string.Equals(h["Content-MD5"], ServerState.Md5(bytes), StringComparison.OrdinalIgnoreCase)) return Fail(2, "MD5 mismatch");
				string replace = h["X-Smug-ImageUri"];
				var img = replace == null ? null : album.Images.FirstOrDefault(i => replace.EndsWith(ServerState.ImageUri(i)));
				if (img == null) img = State.AddImage(album, fileName, bytes);
				else { img.FileName = fileName; ServerState.SetBytes(img, bytes); }
				img.Title = h["X-Smug-Title"]; img.Caption = h["X-Smug-Caption"]; img.Keywords = h["X-Smug-Keywords"]; img.Uploader = h["X-Smug-Uploader"];
				return Json(200, new JObject { ["stat"] = "ok", ["method"] = "calvolio.images.upload", ["Image"] = new JObject {
					["ImageUri"] = ServerState.ImageUri(img), ["AlbumImageUri"] = ServerState.AlbumImageUri(img), ["URL"] = State.WebUriOf(album) + "/i-" + img.Key } });
			}
		}

		private Answer Download(string path, string apiKey)
		{
			if (apiKey != ServerState.ApiKey) return Error(401, "Unauthorized");
			var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
			ImageRec img;
			lock (State.Sync) img = parts.Length == 3 ? State.FindImage(parts[1]) : null;
			if (img == null || img.FileName != parts[2]) return Error(404, "Not Found");
			return new Answer(200, "application/octet-stream", img.Bytes);
		}

		/// <summary>The program's version check: the --update-version on offer, with a URL on this server and the MD5 of --update-file; no url without a version or file.</summary>
		private Answer UpdateCheck()
		{
			var j = new JObject();
			if (options.UpdateVersion != null) j["version"] = options.UpdateVersion;
			if (options.UpdateVersion != null && options.UpdateFile != null)
			{
				j["url"] = BaseUrl + "/update/" + Uri.EscapeDataString(Path.GetFileName(options.UpdateFile));
				j["md5"] = ServerState.Md5(File.ReadAllBytes(options.UpdateFile));
			}
			return Json(200, j);
		}

		// ---- /api/v2 ----

		private Answer Api(string method, string path, Dictionary<string, string> q, JObject body)
		{
			string action = null;
			int bang = path.IndexOf('!');
			if (bang >= 0) { action = path.Substring(bang + 1); path = path.Substring(0, bang); }
			bool get = method == "GET", post = method == "POST";
			var s = State;

			if (action == "authuser" && get) return Ok(Loc(path + "!authuser", "User", s.UserJson()));
			if (path == "/api/v2/albumtemplate" && action == "userdefault" && get)
				return Ok(Loc(path + "!userdefault", "AlbumTemplateUserDefault", new JObject { ["Privacy"] = s.TemplatePrivacy }));
			if (path == "/api/v2/permissions" && get) return Ok(Loc(path, "Permission", new JObject { ["IdentityId"] = s.IdentityId }));
			if (path.StartsWith("/api/v2/user/"))
			{
				if (!string.Equals(path.Substring(13), s.Nickname, StringComparison.OrdinalIgnoreCase)) return Error(404, "Not Found");
				if (action == "uploadlimits" && get) return Ok(Loc(s.UserUri + "!uploadlimits", "UserUploadLimits", s.LimitsJson()));
				if (action == "imagesignature" && post) return ImageSignature(body);
				return Error(404, "Not Found");
			}
			var im = Regex.Match(path, "^/api/v2/image/([^/-]+)-0$");
			if (im.Success && get)
			{
				var img = s.FindImage(im.Groups[1].Value);
				return img == null ? Error(404, "Not Found") : Ok(Loc(path, "Image", s.ImageJson(img)));
			}

			var node = s.FindByUri(path);
			if (node == null) return Error(404, "Not Found");
			string uri = s.UriOf(node);
			switch (action)
			{
				case null when get:
					return Ok(Loc(path, node.IsAlbum ? "Album" : "Folder", s.NodeJson(node)));
				case "folders" when get && !node.IsAlbum:
					return Page(uri + "!folders", "Folder", node.Children.Where(c => !c.IsAlbum).Select(s.NodeJson), q);
				case "albums" when get && !node.IsAlbum:
					return Page(uri + "!albums", "Album", node.Children.Where(c => c.IsAlbum).Select(s.NodeJson), q);
				case "images" when get && node.IsAlbum:
					return Page(uri + "!images", "AlbumImage", node.Images.Select(s.ImageJson), q);
				case "folders" when post && !node.IsAlbum:
				case "albums" when post && !node.IsAlbum:
					return Create(node, action == "albums", body);
				case "grants" when post:
					string email = body.Value<string>("Email") ?? "";
					if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return Error(400, "Invalid email address");
					node.Grants.Add(email);
					return Ok(Loc(uri + "!grants", "Grant", new JObject { ["Email"] = email, ["Uri"] = uri + "!grants/" + node.Grants.Count }), 201);
				case "unlocksessionredirect" when post:
					return Ok(Loc(path + "!unlocksessionredirect", "RedirectToken", new JObject { ["WebUri"] = s.WebUriOf(node) + "?unlock=" + ServerState.Token() }));
			}
			return Error(404, "Not Found");
		}

		/// <summary>One page of a listing: start is 1-based, count defaults to 100; Pages.Total is the whole listing's size.</summary>
		private static Answer Page(string uri, string locator, IEnumerable<JObject> all, Dictionary<string, string> q)
		{
			var list = all.ToList();
			int start = Math.Max(1, int.TryParse(q.GetValueOrDefault("start"), out var st) ? st : 1);
			int count = int.TryParse(q.GetValueOrDefault("count"), out var c) && c > 0 ? c : 100;
			var page = list.Skip(start - 1).Take(count).ToList();
			var r = Loc(uri, locator, new JArray(page));
			r["Pages"] = new JObject { ["Total"] = list.Count, ["Start"] = start, ["Count"] = page.Count, ["RequestedCount"] = count };
			return Ok(r);
		}

		/// <summary>POST !folders / !albums: Name required; UrlName clash renamed with AutoRename, else 409; a Password node needs a password of its own or a Password parent.</summary>
		private Answer Create(Node parent, bool album, JObject b)
		{
			string Field(string name) { var v = b.Value<string>(name); return string.IsNullOrEmpty(v) ? null : v; }
			string name = Field("Name");
			string urlName = Field("UrlName") ?? (name == null ? null : ServerState.Nice(name));
			string privacy = Field("Privacy") ?? "Public", security = Field("SecurityType") ?? "None";
			if (name == null || string.IsNullOrEmpty(urlName)) return Error(400, "Name and UrlName are required");
			if (!new[] { "Public", "Unlisted", "Private" }.Contains(privacy) || !new[] { "None", "Password", "GrantAccess" }.Contains(security))
				return Error(400, "Invalid Privacy or SecurityType");
			string password = Field("Password"), hint = Field("PasswordHint");
			if (security == "Password" && password == null)
			{
				// A Password node made without one inside a Password folder takes that folder's password and hint.
				if (parent.SecurityType != "Password") return Error(400, "Password required");
				(password, hint) = (parent.Password, parent.PasswordHint);
			}
			var node = State.Add(parent, album, name, urlName, string.Equals(Field("AutoRename"), "true", StringComparison.OrdinalIgnoreCase));
			if (node == null) return Error(409, "Conflict");
			node.Description = Field("Description"); node.Privacy = privacy; node.SecurityType = security;
			if (security == "Password") { node.Password = password; node.PasswordHint = hint; }
			node.SortMethod = Field("SortMethod"); node.SortDirection = Field("SortDirection");
			return Ok(Loc(State.UriOf(node), album ? "Album" : "Folder", State.NodeJson(node)), 201);
		}

		/// <summary>Matches each Metadata entry's MD5 among the account's images (those of removed galleries too), within SearchScopeURI when given.</summary>
		private Answer ImageSignature(JObject b)
		{
			Node scope = null;
			string scopeUri = b.Value<string>("SearchScopeURI");
			if (scopeUri != null && (scope = State.FindByUri(scopeUri)) == null) return Error(404, "Not Found");
			bool exclude = b.Value<bool?>("ExcludeNoMatches") ?? false;
			var matches = new JObject();
			foreach (var entry in (b["Metadata"] as JObject ?? new JObject()).Properties())
			{
				string md5 = ((JObject)entry.Value).Value<string>("MD5");
				var found = State.Images.Where(i => (scope == null || i.Album.Within(scope)) && string.Equals(i.Md5, md5, StringComparison.OrdinalIgnoreCase))
					.Select(i => new JObject { ["ImageURI"] = ServerState.ImageUri(i), ["MatchScopeURI"] = State.UriOf(i.Album), ["FileName"] = i.FileName, ["MD5"] = i.Md5 }).ToList();
				if (found.Count > 0 || !exclude) matches[entry.Name] = new JArray(found);
			}
			return Ok(Loc(State.UserUri + "!imagesignature", "ImageSignature", new JObject { ["Matches"] = matches }));
		}
	}

	internal static class Program
	{
		private static void Main(string[] args)
		{
			using var server = ApiServer.Start(ServerOptions.Parse(args));
			Console.WriteLine("CalvoLio API stand-in for " + server.State.Nickname + " listening on " + server.BaseUrl + " (Ctrl+C to stop)");
			var done = new ManualResetEventSlim();
			Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
			done.Wait();
		}
	}
}
