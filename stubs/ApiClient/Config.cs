// Stand-in for com.calvolio.api (APIVersion, Config) and the client's own OAuth API definition,
// org.scribe.builder.api.CalvoLioApi / CalvoLioDevServerApi.
using System;
using System.Text;
using com.calvolio.api;
using org.scribe.builder.api;
using org.scribe.model;
using org.scribe.oauth;

namespace com.calvolio.api
{
	public enum APIVersion { V2 }

	/// <summary>
	/// Consumer key/secret, access token and request settings. A signed config (the default) signs
	/// every request with OAuth 1.0a; getUnsignedCopy gives one that sends requests unsigned.
	/// </summary>
	public class Config
	{
		internal readonly string apiKey, apiSecret;
		internal string token, tokenSecret, userAgent;
		internal APIVersion version = APIVersion.V2;
		internal bool useHttps = true, signed = true;
		internal CalvoLioApi.AccessLevel accessLevel;
		internal CalvoLioApi.Permissions permissions;
		private CalvoLioApi api;
		private readonly bool frozen;

		public Config(string apiKey, string apiSecret)
		{
			this.apiKey = apiKey;
			this.apiSecret = apiSecret;
		}

		private Config(Config other, bool frozen) : this(other.apiKey, other.apiSecret)
		{
			(token, tokenSecret, userAgent, version, useHttps, signed) = (other.token, other.tokenSecret, other.userAgent, other.version, other.useHttps, other.signed);
			(accessLevel, permissions, api, this.frozen) = (other.accessLevel, other.permissions, other.api, frozen);
		}

		private Config Set(Action change)
		{
			if (frozen) throw new InvalidOperationException("This config cannot be changed");
			change();
			return this;
		}

		public void setOAuthAccessToken(string token, string tokenSecret) => Set(() => (this.token, this.tokenSecret) = (token, tokenSecret));
		public Config setAPIVersion(APIVersion version) => Set(() => this.version = version);
		public Config setUseHttps(bool useHttps) => Set(() => this.useHttps = useHttps);
		public Config setUserAgent(string userAgent) => Set(() => this.userAgent = userAgent);
		public Config setAccessLevel(CalvoLioApi.AccessLevel accessLevel) => Set(() => this.accessLevel = accessLevel);
		public Config setPermissions(CalvoLioApi.Permissions permissions) => Set(() => this.permissions = permissions);
		public Config setCalvoLioApiInstance(CalvoLioApi api) => Set(() => this.api = api);

		/// <summary>The API set on this config, or else a default one built from its version, access level and permissions.</summary>
		public CalvoLioApi getCalvoLioApiInstance() => api ?? new CalvoLioApi(version, accessLevel, permissions);

		public UnmodifiableConfig getUnmodifiableCopy() => new UnmodifiableConfig(this);
		public Config getUnsignedCopy() => new Config(this, false) { signed = false };

		/// <summary>The OAuth service for api with this config's consumer key and secret.</summary>
		public OAuthService getService(CalvoLioApi api) => new OAuth10aServiceImpl(api, apiKey, apiSecret, Wire.Http);

		/// <summary>A copy whose setters throw.</summary>
		public class UnmodifiableConfig : Config
		{
			internal UnmodifiableConfig(Config other) : base(other, true) { }
		}
	}
}

namespace org.scribe.builder.api
{
	/// <summary>
	/// The OAuth endpoints of the web API, all on the configured base URL (CALVOLIO_API_BASE).
	/// The authorization URL's relative form has three %s: the request token, "&amp;Access=..." and
	/// "&amp;Permissions=..." (empty when the level or permissions is null).
	/// </summary>
	public class CalvoLioApi : DefaultApi10a
	{
		public static readonly APIVersion DEFAULT_VERSION = APIVersion.V2;

		public class AccessLevel
		{
			public static readonly AccessLevel FULL = new AccessLevel("Full");
			private readonly string name;
			private AccessLevel(string name) { this.name = name; }
			public override string ToString() => name;
		}

		public class Permissions
		{
			public static readonly Permissions MODIFY = new Permissions("Modify");
			private readonly string name;
			private Permissions(string name) { this.name = name; }
			public override string ToString() => name;
		}

		private readonly AccessLevel accessLevel;
		private readonly Permissions permissions;

		/// <summary>version is kept in the path by APIUri ("/api/v2"); the OAuth endpoints do not depend on it.</summary>
		public CalvoLioApi(APIVersion version, AccessLevel accessLevel, Permissions permissions)
		{
			this.accessLevel = accessLevel;
			this.permissions = permissions;
		}

		public virtual string getBaseUri() => Wire.Base();
		public virtual string getSecureBaseUri() => Wire.Base();
		public virtual string getRequestTokenRelativeUrl() => "/services/oauth/1.0a/getRequestToken";
		public virtual string getAccessTokenRelativeUrl() => "/services/oauth/1.0a/getAccessToken";
		public virtual string getAuthorizationRelativeUrl() => "/services/oauth/1.0a/authorizeWithPassword?oauth_token=%s%s%s";

		public override string getRequestTokenEndpoint() => getSecureBaseUri() + getRequestTokenRelativeUrl();
		public override string getAccessTokenEndpoint() => getSecureBaseUri() + getAccessTokenRelativeUrl();

		public override string getAuthorizationUrl(Token requestToken)
		{
			string[] parts = getAuthorizationRelativeUrl().Split("%s");
			string[] args = {
				org.scribe.services.HMACSha1Signer.Encode(requestToken.getToken()),
				accessLevel == null ? "" : "&Access=" + accessLevel,
				permissions == null ? "" : "&Permissions=" + permissions,
			};
			var url = new StringBuilder(getSecureBaseUri()).Append(parts[0]);
			for (int i = 1; i < parts.Length; i++)
				url.Append(i <= args.Length ? args[i - 1] : "").Append(parts[i]);
			return url.ToString();
		}
	}

	/// <summary>The development server's API; here it is the configured base URL as well.</summary>
	public class CalvoLioDevServerApi : CalvoLioApi
	{
		public CalvoLioDevServerApi(APIVersion version, AccessLevel accessLevel, Permissions permissions) : base(version, accessLevel, permissions) { }
	}
}
