namespace CalvoLio.Library.Api.Java
{
	/// <summary>
	/// Credentials and identity passed to every request; Login fills in Token and Secret after a
	/// successful sign-in.
	/// </summary>
	public class ApiAuthentication
	{
		public string RefTag { get; set; }

		public string Nickname { get; set; }
		public string APIKey { get; set; }
		public string APISecret { get; set; }
		public string Token { get; set; }
		public string Secret { get; set; }
		public string UserAgent { get; set; }

		/// <summary>
		/// When set, used in place of Nickname to look up the user's folders
		/// </summary>
		public string TestNickname { get; set; }

	}
}
