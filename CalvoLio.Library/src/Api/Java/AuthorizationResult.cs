using System;
using com.calvolio.api;
using org.json;


using CalvoLio.Library.Utils;

namespace CalvoLio.Library.Api.Java
{
	/// <summary>
	/// Turns the login response into a STATUS, an optional INVALID reason, and the verifier needed
	/// for the token exchange.
	/// </summary>
	public class AuthorizationResult
	{
		/// <summary>
		/// Set only when problem_detail names an invalid user or password; otherwise it keeps the
		/// default, INVALID_USER.
		/// </summary>
		public enum INVALID
		{
			INVALID_USER,
			INVALID_PASSWORD
		}
		
		public enum STATUS
		{
			NO_RESPONSE,
			BAD_RESPONSE,
			PROBLEM_INVALID,// This means the wrong username or password
			PROBLEM_VALIDATION,

			// when status == OAUTH_PROBLEM
			PO_TOKEN_NOT_FOUND,
			PO_TOKEN_ALREADY_AUTHORIZED,
			PO_TOKEN_EXPIRED,
			PO_CONSUMER_NOT_WHITELISTED,
			PO_TOKEN_IS_NOT_COMPLIANT_WITH_RFC_5849,

			// Cases that we can handle and produce action to get through
			PROBLEM_NEED_OTP,
			PROBLEM_INVALID_OTP,              // used when the user provides an invalid OTP Code
			PROBLEM_COMPROMISED_PASSWORD,     // used when the user logs in with a known bad password

			SUCCESS // The parsed result can get the verifier from this authorization response
		}

		public STATUS ResponseStatus { get; set; }
		public INVALID Invalid { get; set; }

		private JSONObject ResponseJson { get; set; }

		public org.scribe.model.Verifier Verifier { get; set; }

		public class AccessToken
		{
			public CalvoLio.Library.Data.SmugUser User { get; set; }
			public string Token { get; set; }
			public string Secret { get; set; }
		}

		public AccessToken Access { get; set; }

		public AuthorizationResult(STATUS status)
		{
			ResponseStatus = status;
		}

		/// <summary>
		/// Only a 200 with "ok" true counts as success; 400 and 401 are mapped from "problem" and
		/// "extra", and every other code is BAD_RESPONSE.
		/// </summary>
		static public AuthorizationResult resultForResponse (int status, JSONObject responseJson)
		{
			SmugLog logger = SmugLog.GetLogger();
			AuthorizationResult toReturn = new AuthorizationResult(STATUS.NO_RESPONSE);

			bool hasResponse = (null != responseJson);
			bool isOk = null != responseJson && responseJson.optBoolean("ok", false);
			string problem = null;
			string extra = null;

			string verifier = null;

			if (hasResponse)
			{
				// Upper-cased so that, with a prefix added, it can be compared with enum names;
				// for example "need_otp" gives "PROBLEM_NEED_OTP".
				problem = responseJson.optString("problem", "").ToUpperInvariant();
				extra = responseJson.optString("extra", "").ToUpperInvariant();

				string problemDetail = null;

				try
				{
					// Check for error details and map them to our reason codes
					problemDetail = responseJson.optString("problem_detail");
					if (problemDetail == "invalid_user")
						toReturn.Invalid = INVALID.INVALID_USER;
					else if (problemDetail == "invalid_password")
						toReturn.Invalid = INVALID.INVALID_PASSWORD;
				}
				catch (java.lang.Throwable exc)
				{
					logger.LogError(exc);
				}

			}

			logger.Log("Authentication status " + status + " problem: " + problem + " extra: " + extra);

			switch (status)
			{
				case 200:
					// OK response with json object, which may contain problem codes such as PROBLEM_NEED_OTP
					if (isOk)
					{
						toReturn.ResponseStatus = STATUS.SUCCESS;
						verifier = responseJson.optString("verifier", null);
					}
					else
						toReturn.ResponseStatus = STATUS.BAD_RESPONSE;
					break;
				case 400:
				case 401:
					// This can be a 400 (use PROBLEM_NEED_OTP, PO_TOKEN_ALREADY_AUTHORIZED, PO_TOKEN_IS_NOT_COMPLIANT_WITH_RFC_5849, PROBLEM_VALIDATION, PROBLEM_COMPROMISED_PASSWORD)
					// or 401 (it is a PROBLEM_INVALID i.e. wrong username or password)
					if (null != problem)
					{
						// This compares references with the "OTHER" literal, not contents, since
						// problem comes from ToUpperInvariant.
						if ("OTHER" == problem)
						{
							// For example extra "token_expired" gives "PO_TOKEN_EXPIRED", which
							// maps to the matching status; unknown reasons become BAD_RESPONSE.
							string poReason = "PO_" + extra;
							if (poReason == System.Enum.GetName(typeof(STATUS), STATUS.PO_TOKEN_NOT_FOUND))
								toReturn.ResponseStatus = STATUS.PO_TOKEN_NOT_FOUND;
							else if (poReason == System.Enum.GetName(typeof(STATUS), STATUS.PO_TOKEN_ALREADY_AUTHORIZED))
								toReturn.ResponseStatus = STATUS.PO_TOKEN_ALREADY_AUTHORIZED;
							else if (poReason == System.Enum.GetName(typeof(STATUS), STATUS.PO_TOKEN_EXPIRED))
								toReturn.ResponseStatus = STATUS.PO_TOKEN_EXPIRED;
							else if (poReason == System.Enum.GetName(typeof(STATUS), STATUS.PO_CONSUMER_NOT_WHITELISTED))
								toReturn.ResponseStatus = STATUS.PO_CONSUMER_NOT_WHITELISTED;
							else if (poReason == System.Enum.GetName(typeof(STATUS), STATUS.PO_TOKEN_IS_NOT_COMPLIANT_WITH_RFC_5849))
								toReturn.ResponseStatus = STATUS.PO_TOKEN_IS_NOT_COMPLIANT_WITH_RFC_5849;
							else
								toReturn.ResponseStatus = STATUS.BAD_RESPONSE;
						}
						else
						{
							string problemCompound = "PROBLEM_" + problem;
							if (problemCompound == System.Enum.GetName(typeof(STATUS), STATUS.PROBLEM_NEED_OTP))
								toReturn.ResponseStatus = STATUS.PROBLEM_NEED_OTP;
							else if (problemCompound == System.Enum.GetName(typeof(STATUS), STATUS.PROBLEM_INVALID_OTP))
								toReturn.ResponseStatus = STATUS.PROBLEM_INVALID_OTP;
							else if (problemCompound == System.Enum.GetName(typeof(STATUS), STATUS.PROBLEM_COMPROMISED_PASSWORD))
								toReturn.ResponseStatus = STATUS.PROBLEM_COMPROMISED_PASSWORD;
							else if (problemCompound == "PROBLEM_INVALID")
								toReturn.ResponseStatus = STATUS.PROBLEM_INVALID;
							else
								toReturn.ResponseStatus = STATUS.BAD_RESPONSE;
						}

					}
					else
						toReturn.ResponseStatus = STATUS.BAD_RESPONSE;
					break;
				case 500: // STATUS.PROBLEM_INVALID missing or invalid oauth parameters
				default:
					toReturn.ResponseStatus = STATUS.BAD_RESPONSE;
					break;
			}

			toReturn.ResponseJson = responseJson;
			// No verifier is set unless the status is SUCCESS and the response included one.
			if (null != verifier)
				toReturn.Verifier = new org.scribe.model.Verifier(verifier);

			return toReturn;
		}


	}
}
