/*
 * Runs the login flow for a user by email and password. The constructor prepares an unsigned
 * Config and OAuth service with full access and modify permissions. Login fetches a request token,
 * posts the credentials and an optional one-time code to the authorization URL, and classifies the
 * reply through AuthorizationResult. On success it trades the verifier for an access token. The
 * token and secret are written back into the ApiAuthentication given to the constructor, so anyone
 * holding that object sees the new credentials.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using com.calvolio.api;


using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;


namespace CalvoLio.Library.Api.Java
{
	public class Authenticator
	{
		private com.calvolio.api.Config Config { get; set; }
		/// <summary>
		/// Set at the start of each Login and read again in the same call for the access-token
		/// exchange.
		/// </summary>
		private org.scribe.model.Token RequestToken { get; set; }
		private org.scribe.oauth.OAuthService AuthService { get; set; }

		private ApiAuthentication RequestData { get; set; }

		public Authenticator(ApiAuthentication requestData)
		{

			org.scribe.builder.api.CalvoLioApi api = new CalvoLioApiInternal(org.scribe.builder.api.CalvoLioApi.DEFAULT_VERSION, org.scribe.builder.api.CalvoLioApi.AccessLevel.FULL,
			                                                               org.scribe.builder.api.CalvoLioApi.Permissions.MODIFY);

			RequestData = requestData;
			Config = new com.calvolio.api.Config(requestData.APIKey, requestData.APISecret).getUnsignedCopy();
			Config.setCalvoLioApiInstance(api);
			AuthService = Config.getService(api);

		}

		/// <summary>
		/// Runs on the thread pool. Any exception, including a non-JSON body making the JSONObject
		/// constructor throw, is logged and yields BAD_RESPONSE instead of a faulted task.
		/// </summary>
		public Task<AuthorizationResult> Login(string email, string password, string otpcode)
		{

			return Task.Run(() =>
			          {
				try
				{
					RequestToken = AuthService.getRequestToken();
					if (null == RequestToken)
					{
						SmugLog.GetLogger().LogError("Login failed due to request token being null");
						return new AuthorizationResult(AuthorizationResult.STATUS.BAD_RESPONSE);
					}

					com.calvolio.api.APIRequest.Builder builder = new com.calvolio.api.APIRequest.BuilderWithUri(AuthService.getAuthorizationUrl(RequestToken), true);
					builder.setMethod(com.calvolio.api.APIRequest.APIRequestMethod.POST)
					     .addParameter(new com.calvolio.api.APIRequestParam("Email", email))
					     .addParameter(new com.calvolio.api.APIRequestParam("Password", password))
					     .addParameter(com.calvolio.api.APIRequestParam.ACCEPT_JSON)
					     .addHeader("Content-Type", "application/x-www-form-urlencoded")
					     .setConfig(Config);
					// OTPCode is sent only when a code was supplied, e.g. on a retry after a
					// PROBLEM_NEED_OTP result.
					if (otpcode != null)
						builder.addParameter(new APIRequestParam("OTPCode", otpcode));
					APIRequest loginRequest = builder.build();

					com.calvolio.api.APIResponse response = loginRequest.execute();
					AuthorizationResult result = AuthorizationResult.resultForResponse(response.getStatus(), new org.json.JSONObject(response.getBodyString()));
					if (AuthorizationResult.STATUS.SUCCESS == result.ResponseStatus)
					{
						org.scribe.model.Token access = AuthService.getAccessToken(RequestToken, result.Verifier);
						// Get the Token and Secret from the result
						result.Access = ParseTokens(access.getRawResponse());

						// Get the logged in user
						RequestData.Token = result.Access.Token;
						// Token and secret must be stored before GetAuthenticatedUser, because
						// that call builds its request config from RequestData.
						RequestData.Secret = result.Access.Secret;
						result.Access.User = CalvoLio.Library.Api.Java.UserApi.GetAuthenticatedUser(RequestData);
					}
					else
					{
						SmugLog.GetLogger().LogError("Login failed, response: " +  response.getBodyString());
					}
					return result;
				}
				catch (Exception exc)
				{
					SmugLog.GetLogger().LogError(exc);
				}
				return new AuthorizationResult(AuthorizationResult.STATUS.BAD_RESPONSE);
			               }
			);
		}

		/// <summary>
		/// Expects exactly two '&amp;'-separated pairs:
		/// "oauth_token=abc&amp;oauth_token_secret=xyz" gives Token "abc" and Secret "xyz". Any
		/// other pair count, or a pair that does not split into exactly two parts on '=', leaves
		/// that field null.
		/// </summary>
		private static AuthorizationResult.AccessToken ParseTokens (string response)
		{
			AuthorizationResult.AccessToken toReturn = new AuthorizationResult.AccessToken();
			string[] kvps = response.Split('&');
			if (kvps.Length == 2)
			{
				foreach (string kvp in kvps)
				{
					string[] parts = kvp.Split('=');
					if (parts.Length == 2)
					{
						if (parts [0] == "oauth_token")
							toReturn.Token = parts [1];
						else if (parts [0] == "oauth_token_secret")
							toReturn.Secret = parts [1];
					}
				}
			}
			return toReturn;
		}
	}
}
