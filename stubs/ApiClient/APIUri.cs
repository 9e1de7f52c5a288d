// Stand-in for com.calvolio.api.APIUri and its Builder: API paths such as "/api/v2/folder/user/nick"
// with an optional action suffix ("!albums").
namespace com.calvolio.api
{
	public class APIUri
	{
		private readonly string uri;
		private APIUri(string uri) { this.uri = uri; }

		public static APIUri fromString(string uri) => new APIUri(uri);
		public static APIUri fromString(Config config, string uri) => new APIUri(uri);

		public string uriString() => uri;
		public string toString() => uri;

		public class Builder
		{
			private string path, action;

			/// <summary>Starts at the API root of config's version, "/api/v2".</summary>
			public Builder(Config config) { path = "/api/" + config.version.ToString().ToLowerInvariant(); }

			/// <summary>type "/folder/user", key "nick" gives "/api/v2/folder/user/nick".</summary>
			public Builder setTypeWithKey(string type, string key) { path += type + "/" + key; return this; }
			public Builder setAction(string action) { this.action = action; return this; }
			public Builder fromUri(APIUri uri) { path = uri.uri; return this; }
			public Builder fromUriWithAction(APIUri uri, string action) => fromUri(uri).setAction(action);
			public Builder setBaseUrlAndAction(string baseUrl, string action) { path = baseUrl; return setAction(action); }

			public APIUri build() => new APIUri(action == null ? path : path + "!" + action);
		}
	}
}
