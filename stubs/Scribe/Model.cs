// Stand-in for org.scribe.model: Token, Verifier, Verb.
namespace org.scribe.model
{
	public class Token
	{
		private readonly string token, secret, rawResponse;
		public Token(string token, string secret, string rawResponse)
		{
			this.token = token;
			this.secret = secret;
			this.rawResponse = rawResponse;
		}
		public string getToken() => token;
		public string getSecret() => secret;
		/// <summary>The body of the token endpoint's answer this token was read from.</summary>
		public string getRawResponse() => rawResponse;
	}

	public class Verifier
	{
		private readonly string value;
		public Verifier(string value) { this.value = value; }
		public string getValue() => value;
	}

	public enum Verb { POST }
}
