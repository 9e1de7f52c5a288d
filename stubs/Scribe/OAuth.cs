// Stand-in for org.scribe.builder.api.DefaultApi10a and org.scribe.oauth (OAuthService and its
// OAuth 1.0a implementation): request token, authorization URL, access token, over HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using org.scribe.model;
using org.scribe.services;

namespace org.scribe.builder.api
{
	public abstract class DefaultApi10a
	{
		public abstract string getRequestTokenEndpoint();
		public abstract string getAccessTokenEndpoint();
		public abstract string getAuthorizationUrl(Token requestToken);
		public virtual Verb getRequestTokenVerb() => Verb.POST;
		public virtual Verb getAccessTokenVerb() => Verb.POST;
		public TimestampService getTimestampService() => new TimestampService();
	}
}

namespace org.scribe.oauth
{
	using org.scribe.builder.api;

	public interface OAuthService
	{
		Token getRequestToken();
		string getAuthorizationUrl(Token requestToken);
		Token getAccessToken(Token requestToken, Verifier verifier);
	}

	public class OAuth10aServiceImpl : OAuthService
	{
		private readonly DefaultApi10a api;
		private readonly string apiKey, apiSecret;
		private readonly HttpClient http;

		public OAuth10aServiceImpl(DefaultApi10a api, string apiKey, string apiSecret, HttpClient http)
		{
			this.api = api;
			this.apiKey = apiKey;
			this.apiSecret = apiSecret;
			this.http = http;
		}

		/// <summary>
		/// The callback is always oob here, whereas Scribe takes it from the service's
		/// configuration, where oob is only the default.
		/// </summary>
		public Token getRequestToken() =>
			TokenRequest(api.getRequestTokenVerb(), api.getRequestTokenEndpoint(), null, new KeyValuePair<string, string>("oauth_callback", "oob"));

		public string getAuthorizationUrl(Token requestToken) => api.getAuthorizationUrl(requestToken);

		public Token getAccessToken(Token requestToken, Verifier verifier) =>
			TokenRequest(api.getAccessTokenVerb(), api.getAccessTokenEndpoint(), requestToken, new KeyValuePair<string, string>("oauth_verifier", verifier.getValue()));

		/// <summary>Signed request to a token endpoint; the answer is form-encoded oauth_token and oauth_token_secret.</summary>
		private Token TokenRequest(Verb verb, string url, Token token, KeyValuePair<string, string> extra)
		{
			var method = new HttpMethod(verb.ToString());
			using var request = new HttpRequestMessage(method, url);
			request.Headers.TryAddWithoutValidation("Authorization",
				HMACSha1Signer.AuthorizationHeader(method.Method, url, null, apiKey, apiSecret, token?.getToken(), token?.getSecret(), extra));
			using HttpResponseMessage response = http.Send(request);
			string body = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
			var values = HMACSha1Signer.QueryParams(body).GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.First().Value);
			// A non-success status also fails here, and the error is a plain RuntimeException,
			// whereas Scribe reads the token from the body whatever the status and throws its own
			// OAuthException.
			if (!response.IsSuccessStatusCode || !values.TryGetValue("oauth_token", out string t) || !values.TryGetValue("oauth_token_secret", out string s))
				throw new java.lang.RuntimeException("Can't extract token and secret from " + url + " (" + (int)response.StatusCode + "): " + body);
			return new Token(t, s, body);
		}
	}
}
