// Stand-in for org.scribe.services: TimestampService and the HMAC-SHA1 signature of OAuth 1.0a
// (RFC 5849). The one signer for the OAuth token requests here and the API requests of com.calvolio.api.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace org.scribe.services
{
	public class TimestampService
	{
		/// <summary>Seconds since 1970-01-01 UTC by the local clock.</summary>
		public string getTimestampInSeconds() => DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
	}

	public static class HMACSha1Signer
	{
		private static readonly TimestampService Clock = new TimestampService();

		/// <summary>RFC 3986 percent-encoding of the UTF-8 bytes: only A-Z a-z 0-9 - . _ ~ stay.</summary>
		public static string Encode(string s) => Uri.EscapeDataString(s ?? "");

		/// <summary>
		/// The value of the Authorization header for a request to url (its query is signed too), with
		/// formParams the application/x-www-form-urlencoded body parameters (or none) and extraOAuth
		/// further oauth_* parameters (oauth_callback, oauth_verifier). token may be null.
		/// </summary>
		public static string AuthorizationHeader(string method, string url, IEnumerable<KeyValuePair<string, string>> formParams,
			string consumerKey, string consumerSecret, string token, string tokenSecret, params KeyValuePair<string, string>[] extraOAuth)
		{
			var oauth = new List<KeyValuePair<string, string>>
			{
				new("oauth_consumer_key", consumerKey),
				new("oauth_nonce", Guid.NewGuid().ToString("N")),
				new("oauth_signature_method", "HMAC-SHA1"),
				new("oauth_timestamp", Clock.getTimestampInSeconds()),
				new("oauth_version", "1.0"),
			};
			if (!string.IsNullOrEmpty(token)) oauth.Add(new("oauth_token", token));
			oauth.AddRange(extraOAuth);

			var uri = new Uri(url);
			var all = oauth.Concat(QueryParams(uri.Query)).Concat(formParams ?? Enumerable.Empty<KeyValuePair<string, string>>())
				.Select(p => (K: Encode(p.Key), V: Encode(p.Value))).OrderBy(p => p.K, StringComparer.Ordinal).ThenBy(p => p.V, StringComparer.Ordinal)
				.Select(p => p.K + "=" + p.V);
			string normalizedUrl = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant() + (uri.IsDefaultPort ? "" : ":" + uri.Port) + uri.AbsolutePath;
			string baseString = method.ToUpperInvariant() + "&" + Encode(normalizedUrl) + "&" + Encode(string.Join("&", all));

			using var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(consumerSecret) + "&" + Encode(tokenSecret)));
			oauth.Add(new("oauth_signature", Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)))));
			return "OAuth " + string.Join(", ", oauth.Select(p => Encode(p.Key) + "=\"" + Encode(p.Value) + "\""));
		}

		/// <summary>Name/value pairs of a query string ("?a=1&amp;b") or form body, decoded.</summary>
		public static IEnumerable<KeyValuePair<string, string>> QueryParams(string query) =>
			query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p =>
			{
				int eq = p.IndexOf('=');
				string name = eq < 0 ? p : p.Substring(0, eq), value = eq < 0 ? "" : p.Substring(eq + 1);
				return new KeyValuePair<string, string>(Decode(name), Decode(value));
			});

		private static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
	}
}
