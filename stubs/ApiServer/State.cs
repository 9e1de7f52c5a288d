// Stand-in for the CalvoLio web API: the one account, its folders, galleries (albums) and images held in
// memory, and the JSON shape of each of them as the library reads it. Tests may seed and remove nodes
// through ServerState (lock Sync while they do).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace CalvoLio.ApiServer
{
	public class Node
	{
		public bool IsAlbum;
		public string NodeId, AlbumKey, Name, UrlName, Description, Password, PasswordHint, SortMethod, SortDirection;
		public string Privacy = "Public", SecurityType = "None";
		public Node Parent;
		public bool Removed;
		public readonly List<Node> Children = new List<Node>();
		public readonly List<ImageRec> Images = new List<ImageRec>();
		public readonly List<string> Grants = new List<string>();
		public string UrlPath => Parent == null ? "" : Parent.UrlPath + "/" + UrlName;
		public bool Within(Node scope) { for (var n = this; n != null; n = n.Parent) if (n == scope) return !Removed; return false; }
	}

	public class ImageRec
	{
		public string Key, FileName, Title, Caption, Keywords, Md5, Uploader;
		public byte[] Bytes;
		public DateTime LastUpdated;
		public Node Album;
	}

	/// <summary>One entry of !uploadlimits; a null MaxSize/MaxDuration is left out of the answer.</summary>
	public class UploadLimit
	{
		public string Type;
		public long? MaxSize, MaxDuration;
		public string[] Accepted, Additional;
	}

	public class ServerState
	{
		/// <summary>The one consumer it knows: the key and secret the program signs with.</summary>
		public const string ApiKey = "YOUR_API_KEY", ApiSecret = "YOUR_API_SECRET";

		public readonly object Sync = new object();
		public string BaseUrl, Nickname, Email, Password, Otp, TemplatePrivacy, Name = "John Doe", Plan = "Pro";
		public readonly Node Root;
		public readonly List<ImageRec> Images = new List<ImageRec>();
		public readonly List<UploadLimit> UploadLimits;
		public readonly Dictionary<string, string> RequestTokens = new Dictionary<string, string>(), Verifiers = new Dictionary<string, string>(), AccessTokens = new Dictionary<string, string>();
		private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
		private int seq;

		public ServerState(ServerOptions o)
		{
			Nickname = o.Nickname; Email = o.Email; Password = o.Password; Otp = o.Otp; TemplatePrivacy = o.TemplatePrivacy;
			Root = NewNode(null, false, o.Nickname, "");
			UploadLimits = new List<UploadLimit> {
				new UploadLimit { Type = "Image", MaxSize = o.ImageMaxBytes, Accepted = new[] { "jpg", "jpeg", "png", "gif", "heic" } },
				new UploadLimit { Type = "RAW", MaxSize = o.RawMaxBytes, Accepted = new[] { "cr2", "nef", "arw", "dng" }, Additional = new[] { "orf", "rw2" } },
				new UploadLimit { Type = "Sidecar", Accepted = new[] { "xmp" }, Additional = new[] { "thm" } },
				new UploadLimit { Type = "Video", MaxSize = o.VideoMaxBytes, MaxDuration = o.VideoMaxSeconds, Accepted = new[] { "mp4", "mov", "avi", "m4v" } },
			};
		}

		public static string Token() => Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
		public static string Md5(byte[] bytes) => Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();

		private Node NewNode(Node parent, bool album, string name, string urlName)
		{
			var n = new Node { IsAlbum = album, NodeId = "N" + (++seq), Name = name, UrlName = urlName, Parent = parent };
			if (album) n.AlbumKey = "A" + seq;
			nodes[n.NodeId] = n;
			parent?.Children.Add(n);
			return n;
		}

		/// <summary>Adds a folder or gallery under parent; null when its UrlName is taken and autoRename is off.</summary>
		public Node Add(Node parent, bool album, string name, string urlName = null, bool autoRename = true)
		{
			urlName ??= Nice(name);
			string baseName = name, baseUrl = urlName;
			for (int i = 2; parent.Children.Any(c => string.Equals(c.UrlName, urlName, StringComparison.OrdinalIgnoreCase)); i++)
			{
				if (!autoRename) return null;
				urlName = baseUrl + "-" + i;
				name = baseName + " (" + i + ")";
			}
			return NewNode(parent, album, name, urlName);
		}

		public Node AddFolder(Node parent, string name) => Add(parent ?? Root, false, name);
		public Node AddAlbum(Node parent, string name) => Add(parent ?? Root, true, name);

		/// <summary>Takes a node (and all below it) out of the tree; images of a removed gallery stay in Images, as on the real service.</summary>
		public void Remove(Node node)
		{
			node.Parent?.Children.Remove(node);
			void Mark(Node n) { n.Removed = true; n.Children.ForEach(Mark); }
			Mark(node);
		}

		public ImageRec AddImage(Node album, string fileName, byte[] bytes)
		{
			var img = new ImageRec { Key = "I" + (++seq), Album = album, FileName = fileName };
			SetBytes(img, bytes);
			album.Images.Add(img);
			Images.Add(img);
			return img;
		}

		public static void SetBytes(ImageRec img, byte[] bytes)
		{
			img.Bytes = bytes;
			img.Md5 = Md5(bytes);
			img.LastUpdated = DateTime.UtcNow;
		}

		/// <summary>Simple URL name from a display name, for nodes seeded without one.</summary>
		public static string Nice(string name)
		{
			string s = Regex.Replace(name.Replace(' ', '-'), "[^\\p{L}\\p{Nd}-]", "");
			return s.Length > 0 ? char.ToUpperInvariant(s[0]) + s.Substring(1) : s;
		}

		private Node FindFolder(string urlPath)
		{
			Node n = Root;
			foreach (var part in urlPath.Split('/', StringSplitOptions.RemoveEmptyEntries))
			{
				n = n.Children.FirstOrDefault(c => !c.IsAlbum && string.Equals(c.UrlName, part, StringComparison.OrdinalIgnoreCase));
				if (n == null) return null;
			}
			return n;
		}

		private Node FindNodeId(string id) => nodes.TryGetValue(id, out var n) && !n.Removed ? n : null;
		private Node FindAlbum(string key) => nodes.Values.FirstOrDefault(n => n.AlbumKey == key && !n.Removed);
		public ImageRec FindImage(string key) => Images.FirstOrDefault(i => i.Key == key && !i.Album.Removed);

		/// <summary>Folder, gallery or node for an API path (or absolute URL); null when it is not held.</summary>
		public Node FindByUri(string uri)
		{
			if (uri == null) return null;
			if (Uri.TryCreate(uri, UriKind.Absolute, out var abs)) uri = Uri.UnescapeDataString(abs.AbsolutePath);
			string folderPrefix = "/api/v2/folder/user/" + Nickname;
			if (uri.Equals(folderPrefix, StringComparison.OrdinalIgnoreCase) || uri.StartsWith(folderPrefix + "/", StringComparison.OrdinalIgnoreCase))
				return FindFolder(uri.Substring(folderPrefix.Length));
			if (uri.StartsWith("/api/v2/album/")) return FindAlbum(uri.Substring(14));
			if (uri.StartsWith("/api/v2/node/")) return FindNodeId(uri.Substring(13));
			return null;
		}

		// ---- JSON shapes, as the library reads them ----

		public string UserUri => "/api/v2/user/" + Nickname;
		public string IdentityId => "identity-" + Nickname;
		public string UriOf(Node n) => n.IsAlbum ? "/api/v2/album/" + n.AlbumKey : "/api/v2/folder/user/" + Nickname + n.UrlPath;
		public string WebUriOf(Node n) => BaseUrl + "/" + Nickname + n.UrlPath + (n.IsAlbum ? "/n-" + n.AlbumKey : "");
		public static string ImageUri(ImageRec i) => "/api/v2/image/" + i.Key + "-0";
		public static string AlbumImageUri(ImageRec i) => "/api/v2/album/" + i.Album.AlbumKey + "/image/" + i.Key + "-0";
		public string DownloadUrl(ImageRec i) => BaseUrl + "/download/" + i.Key + "/" + Uri.EscapeDataString(i.FileName);
		private static string Date(DateTime d) => d.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'+00:00'");

		private ImageRec Highlight(Node n) => n.IsAlbum ? n.Images.FirstOrDefault() : n.Children.Select(Highlight).FirstOrDefault(i => i != null);

		/// <summary>A folder or gallery; its highlight image (the first image within it) expanded down to the small size's Url.</summary>
		public JObject NodeJson(Node n)
		{
			var j = new JObject {
				["Uri"] = UriOf(n), ["WebUri"] = WebUriOf(n), ["NodeID"] = n.NodeId, [n.IsAlbum ? "Title" : "Name"] = n.Name,
				["Description"] = n.Description ?? "", ["Privacy"] = n.Privacy, ["SecurityType"] = n.SecurityType, ["Uris"] = new JObject(),
			};
			if (n.IsAlbum) j["ImageCount"] = n.Images.Count;
			else { j["UrlPath"] = n.UrlPath; j["IsEmpty"] = n.Children.Count == 0; }
			if (Highlight(n) is ImageRec h)
				j["Uris"]["HighlightImage"] = new JObject { ["Image"] = new JObject { ["Uris"] = new JObject { ["ImageSizeDetails"] = new JObject {
					["ImageSizeDetails"] = new JObject { ["ImageSizeSmall"] = new JObject { ["Url"] = DownloadUrl(h) } } } } } };
			return j;
		}

		public JObject ImageJson(ImageRec i) => new JObject {
			["Uri"] = ImageUri(i), ["ImageKey"] = i.Key, ["FileName"] = i.FileName, ["LastUpdated"] = Date(i.LastUpdated),
			["Uris"] = new JObject { ["Image"] = ImageUri(i) },
		};

		/// <summary>The user; the name is read from the expanded UserProfile.</summary>
		public JObject UserJson() => new JObject {
			["Uri"] = UserUri, ["WebUri"] = BaseUrl + "/" + Nickname, ["NickName"] = Nickname, ["Plan"] = Plan, ["RefTag"] = "ref-" + Nickname,
			["Uris"] = new JObject { ["UserProfile"] = new JObject { ["UserProfile"] = new JObject { ["DisplayName"] = Name, ["Uris"] = new JObject() } } },
		};

		public JArray LimitsJson()
		{
			JArray Types(string[] t) => new JArray(t.Select(e => new JObject { ["Extension"] = e }));
			var a = new JArray();
			foreach (var l in UploadLimits)
			{
				var j = new JObject { ["Type"] = l.Type };
				if (l.MaxSize != null) j["MaxSize"] = l.MaxSize;
				if (l.MaxDuration != null) j["MaxDuration"] = l.MaxDuration;
				if (l.Accepted != null) j["AcceptedFileTypes"] = Types(l.Accepted);
				if (l.Additional != null) j["AdditionalKnownFileTypes"] = Types(l.Additional);
				a.Add(j);
			}
			return a;
		}

		/// <summary>The size limit for a file name: by its extension's type (Video, RAW), otherwise Image.</summary>
		public long? LimitFor(string fileName)
		{
			string ext = System.IO.Path.GetExtension(fileName ?? "").TrimStart('.').ToLowerInvariant();
			var l = UploadLimits.FirstOrDefault(u => u.Type != "Image" && u.Accepted != null && u.Accepted.Contains(ext))
				?? UploadLimits.FirstOrDefault(u => u.Type == "Image");
			return l?.MaxSize;
		}
	}
}
