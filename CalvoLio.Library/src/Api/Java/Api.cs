/*
 * Base for the endpoint classes. Initialize prepares the class loader, the logger, the default
 * request parameters and the HTTP connection limit. After that, the Build helpers combine a Config
 * made from an ApiAuthentication with a merged parameter list. The Make helpers execute a request
 * and turn a successful response into resources or JSON. On failure they log the URL, status and
 * body, then throw ApiException carrying the HTTP status.
 */
using com.calvolio.api;

namespace CalvoLio.Library.Api.Java
{
	public class Api
	{
		private const string LOGGER_TAG = "Api";
		/// <summary>
		/// Assigned only in Initialize, so the Make helpers need Initialize to have run before a
		/// request fails.
		/// </summary>
		private static CalvoLio.Library.Utils.SmugLog Logger;

		/// <summary>
		/// Filled by Initialize and read by getParamsForRequest for every request; each Initialize
		/// call appends the five defaults to this shared list.
		/// </summary>
		private static readonly java.util.List DEFAULT_PARAMS = new java.util.ArrayList();
		
		public static void Initialize ()
		{
			// Makes later lookups through this thread's context class loader use the loader that
			// loaded APIRequest.
			java.lang.Class apiRequestClass = typeof(APIRequest);
			java.lang.Thread.currentThread().setContextClassLoader(apiRequestClass.getClassLoader());

			Logger = CalvoLio.Library.Utils.SmugLog.GetLogger(LOGGER_TAG);

			// Initialize the Java locale resources package
	    	new sun.util.resources.de.LocaleNames_de();

			// These defaults are added to every request unless a custom parameter with the same
			// name replaces them.
			DEFAULT_PARAMS.add(APIRequestParam.ACCEPT_JSON);
			DEFAULT_PARAMS.add(APIRequestParam.SHORTURIS);
			DEFAULT_PARAMS.add(APIRequestParam.QUIET);
			DEFAULT_PARAMS.add(APIRequestParam.EXPANDMETHOD_INLINE);
			DEFAULT_PARAMS.add(APIRequestParam.PRETTY);

			// Limit request concurrency
			APIRequest.setMaxHttpConnections(Constants.MAX_HTTP_CONNECTIONS);
			// Called last, after the defaults and connection limit are in place.
			APIRequest.enableCookieStore();
		}

		/// <summary>
		/// Build an APIRequest
		/// </summary>
		/// <param name="requestData"></param>
		/// <param name="uri"></param>
		/// <param name="customParams"> List of APIRequestParams</param>
		/// <returns></returns>
		protected static APIRequest BuildAPIRequest(ApiAuthentication requestData, string uri, java.util.List customParams)
		{
			APIRequest.Builder builder = new APIRequest.BuilderWithUri(uri, false);
			builder.setConfig(GetConfig(requestData));
			builder.addParameters(getParamsForRequest(customParams));

			return builder.build();
		}

		/// <summary>
		/// Build an APIRequest to POST data to a URI
		/// </summary>
		/// <param name="requestData"></param>
		/// <param name="uriString"></param>
		/// <param name="method"></param>
		/// <param name="jsonObject"></param>
		/// <returns></returns>
		protected static APIRequest BuildAPIRequest(ApiAuthentication requestData, string uriString, APIRequest.APIRequestMethod method, org.json.JSONObject jsonObject)
		{
			// Sends no custom parameters, so the request gets exactly the default parameter set.
			APIRequest.Builder builder = new APIRequest.BuilderWithUri(uriString, false);
			builder.setMethod(method);
			builder.addParameters(getParamsForRequest(null));
			builder.setPayload(jsonObject);
			builder.setConfig(GetConfig(requestData));

			return builder.build();
		}

		/// <summary>
		/// A fresh Config is built from requestData on every call, so a token or secret changed on
		/// that object applies to the next request built.
		/// </summary>
		protected static com.calvolio.api.Config.UnmodifiableConfig GetConfig (ApiAuthentication requestData)
		{
			com.calvolio.api.Config configObj = new com.calvolio.api.Config(requestData.APIKey, requestData.APISecret);
			configObj.setOAuthAccessToken(requestData.Token, requestData.Secret);
			configObj.setAPIVersion(com.calvolio.api.APIVersion.V2)
				.setUseHttps(true)
				.setUserAgent(requestData.UserAgent)
				.setAccessLevel(org.scribe.builder.api.CalvoLioApi.AccessLevel.FULL)
				.setPermissions(org.scribe.builder.api.CalvoLioApi.Permissions.MODIFY);

			org.scribe.builder.api.CalvoLioApi api = null;
			if (null != api)
			{
				configObj.setCalvoLioApiInstance(api);
			}
			return configObj.getUnmodifiableCopy();
		}

		/// <summary>
		/// Custom parameters come first and defaults are appended only when no custom one shares
		/// their name. For example, a custom parameter named like PRETTY suppresses the PRETTY
		/// default while the other four are still added. A null list yields just the defaults, and
		/// the caller's list is copied, never modified.
		/// </summary>
		protected static java.util.List getParamsForRequest(java.util.List customParams)
		{
			java.util.List listToReturn;
			if (customParams == null)
			{
				listToReturn = new java.util.ArrayList();
			}
			else
			{
				listToReturn = new java.util.ArrayList(customParams);
			}

			// Build a list of the names of all the custom parameters
			java.util.List nameList = new java.util.ArrayList();
			for (int i = 0; i < listToReturn.size(); i++)
			{
				APIRequestParam param = (APIRequestParam)listToReturn.get(i);
				nameList.add(param.getName());
			}

			// Iterator through the default parameters and add them to list as long as they aren't overridden
			// by the custom parameters.
			for (int j = 0; j < DEFAULT_PARAMS.size(); j++)
			{
				APIRequestParam param = (APIRequestParam)DEFAULT_PARAMS.get(j);
				if (!nameList.contains(param.getName()))
				{
					listToReturn.add(param);
				}
			}
			return listToReturn;
		}

		/// <summary>
		/// Executes synchronously; a non-success status is logged with the full URL and response
		/// body, then raised as ApiException with that status.
		/// </summary>
		protected static com.calvolio.api.resource.Resource MakeResourceAPIRequest(com.calvolio.api.APIRequest request)
		{
			APIResponse response = request.execute();
			if (response.succeeded())
				return APIResource.Factory.resourceFromResponse(response);
			else
			{
				string error = "Error: API request " + request.getCompleteUrl() + " failed with " + response.getStatus();
				Logger.LogError(error);
				Logger.LogError(response.getBodyString());
				throw new ApiException(response.getStatus());
			}
		}

		/// <summary>
		/// Same flow as MakeResourceAPIRequest, but a successful response becomes an array of
		/// resources, as used for paged listings.
		/// </summary>
		protected static com.calvolio.api.resource.Resource[] MakeResourcesAPIRequest(com.calvolio.api.APIRequest request)
		{
			APIResponse response = request.execute();
			if (response.succeeded())
			{
				return APIResource.Factory.resourcesFromResponse(response);
			}
			else
			{
				string error = "Error: API request " + request.getCompleteUrl() + " failed with " + response.getStatus();
				Logger.LogError(error);
				Logger.LogError(response.getBodyString());
				throw new ApiException(response.getStatus());
			}
		}

		/// <summary>
		/// Returns the raw response JSON for callers that read fields such as Pages directly
		/// instead of building resources.
		/// </summary>
		protected static org.json.JSONObject MakeJSONAPIRequest(APIRequest request)
		{
			APIResponse response = request.execute();
			if (response.succeeded())
				return response.getResponseJSON();
			else
			{
				string error = "Error: API request " + request.getCompleteUrl() + " failed with " + response.getStatus();
				Logger.LogError(error);
				Logger.LogError(response.getBodyString());
				throw new ApiException(response.getStatus());
			}
		}

		/// <summary>
		/// Bridges java.util.logging records to the given logger: SEVERE records go to LogError and
		/// every other level to Log.
		/// </summary>
		private class AndroidLogHandler : java.util.logging.Handler
		{
			private CalvoLio.Library.Utils.SmugLog Logger { get; set; }
			public AndroidLogHandler(CalvoLio.Library.Utils.SmugLog logger)
			{
				Logger = logger;
			}

			public override void close()
			{
				
			}

			public override void flush()
			{

			}

			public override void publish(java.util.logging.LogRecord record)
			{
				if (record.getLevel() == java.util.logging.Level.SEVERE)
				{
					Logger.LogError(record.getMessage());
				}
				else
				{
					Logger.Log(record.getMessage());
				}
			}
		}

	}
}
