/*
 * Signs in through Authenticator with a new auth object each time, then checks the result status
 * and that the issued token and secret match the server state's AccessTokens. Tests that require a
 * one-time code set State.Otp and clear it in finally, because the fixture is shared. The last
 * theory calls the static resultForResponse directly with a status code and JSON body, with no
 * request made.
 */
using System.Threading.Tasks;
using CalvoLio.Library.Api.Java;
using Xunit;
using STATUS = CalvoLio.Library.Api.Java.AuthorizationResult.STATUS;

namespace CalvoLio.Tests.Library
{
	/// <summary>Sign-in through Authenticator against the stand-in, and the rules of resultForResponse.</summary>
	[Collection("Api")]
	public class LoginTests
	{
		private readonly ApiFixture fx;
		public LoginTests(ApiFixture fx) { this.fx = fx; }

		[Fact]
		public async Task Login_with_right_credentials_returns_tokens_and_user()
		{
			// A new auth object is created for this sign-in, and fx.Auth is not passed.
			var auth = ApiFixture.NewAuth();
			var result = await new Authenticator(auth).Login("jdoe@example.com", "secret", null);

			Assert.Equal(STATUS.SUCCESS, result.ResponseStatus);
			Assert.True(fx.State.AccessTokens.ContainsKey(result.Access.Token));
			// The token is a key in the server's map, and the secret is the value stored under it.
			Assert.Equal(fx.State.AccessTokens[result.Access.Token], result.Access.Secret);
			var user = result.Access.User;
			Assert.Equal(("jdoe", "John Doe", "Pro", "ref-jdoe"), (user.Nickname, user.Name, user.Plan, user.RefTag));
		}

		[Fact]
		public async Task Login_with_wrong_password_is_invalid_password()
		{
			var result = await new Authenticator(ApiFixture.NewAuth()).Login("jdoe@example.com", "wrong", null);

			Assert.Equal(STATUS.PROBLEM_INVALID, result.ResponseStatus);
			Assert.Equal(AuthorizationResult.INVALID.INVALID_PASSWORD, result.Invalid);
		}

		/// <summary>
		/// A null code gives NEED_OTP, a wrong code gives INVALID_OTP, and the matching code
		/// succeeds.
		/// </summary>
		[Theory]
		[InlineData(null, STATUS.PROBLEM_NEED_OTP)]
		[InlineData("000000", STATUS.PROBLEM_INVALID_OTP)]
		[InlineData("123456", STATUS.SUCCESS)]
		public async Task Login_to_account_with_one_time_code(string code, STATUS expected)
		{
			// The reset in finally lets later tests sign in without a code even when an assert
			// fails.
			fx.State.Otp = "123456";
			try
			{
				Assert.Equal(expected, (await new Authenticator(ApiFixture.NewAuth()).Login("jdoe@example.com", "secret", code)).ResponseStatus);
			}
			finally { fx.State.Otp = null; }
		}

		/// <summary>
		/// A 400 with problem "other" uses "extra" to choose a PO_ status. An unknown "extra" or
		/// unknown problem, a 200 body the mapping rejects, and a 500 all give BAD_RESPONSE.
		/// </summary>
		[Theory]
		[InlineData(400, "{\"problem\":\"other\",\"extra\":\"token_not_found\"}", STATUS.PO_TOKEN_NOT_FOUND)]
		[InlineData(400, "{\"problem\":\"other\",\"extra\":\"token_already_authorized\"}", STATUS.PO_TOKEN_ALREADY_AUTHORIZED)]
		[InlineData(400, "{\"problem\":\"other\",\"extra\":\"token_expired\"}", STATUS.PO_TOKEN_EXPIRED)]
		[InlineData(400, "{\"problem\":\"other\",\"extra\":\"consumer_not_whitelisted\"}", STATUS.PO_CONSUMER_NOT_WHITELISTED)]
		[InlineData(400, "{\"problem\":\"other\",\"extra\":\"token_is_not_compliant_with_rfc_5849\"}", STATUS.PO_TOKEN_IS_NOT_COMPLIANT_WITH_RFC_5849)]
		[InlineData(400, "{\"problem\":\"other\",\"extra\":\"something_else\"}", STATUS.BAD_RESPONSE)]
		[InlineData(400, "{\"problem\":\"compromised_password\"}", STATUS.PROBLEM_COMPROMISED_PASSWORD)]
		[InlineData(400, "{\"problem\":\"unheard_of\"}", STATUS.BAD_RESPONSE)]
		[InlineData(200, "{\"ok\":false}", STATUS.BAD_RESPONSE)]
		[InlineData(500, "{\"ok\":true}", STATUS.BAD_RESPONSE)]
		public void ResultForResponse_maps_status_and_problem(int status, string json, STATUS expected)
		{
			// The JSON text is parsed into an org.json.JSONObject before mapping.
			Assert.Equal(expected, AuthorizationResult.resultForResponse(status, new org.json.JSONObject(json)).ResponseStatus);
		}
	}
}
