using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Amib.Threading;

using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;

namespace CalvoLio.Library.Api.Java
{
	public class AlbumApi : Api
	{
		/** Expansions to include with each album search. */
		private static java.util.Map GetAlbumExpansions()
		{
			var expansions = new java.util.HashMap();

			var highlightParams = new java.util.ArrayList();
			highlightParams.add(new com.calvolio.api.APIRequestParam("_filter", ""));
			highlightParams.add(new com.calvolio.api.APIRequestParam("_filteruri", "ImageSizeDetails"));
			expansions.put(com.calvolio.api.endpoints.EndpointNames.HighlightImage.name(), highlightParams);

			var sizeParams = new java.util.ArrayList();
			sizeParams.add(new com.calvolio.api.APIRequestParam("_filter", "ImageSizeSmall"));
			sizeParams.add(new com.calvolio.api.APIRequestParam("_filteruri", ""));
			expansions.put(com.calvolio.api.endpoints.EndpointNames.HighlightImage.name() + ".ImageSizeDetails", sizeParams);

			return expansions;
		}

		/** Perform a v2 API call for a page of albums. */
		private static SmugAlbum[] GetAlbums(ApiAuthentication requestData, string uri, int start, int count)
		{
			var list = new java.util.ArrayList();
			list.add(new com.calvolio.api.APIRequestParam("start", start.ToString()));
			list.add(new com.calvolio.api.APIRequestParam("count", count.ToString()));
			list.add(new com.calvolio.api.APIRequestParam("_filter", ALBUM_FILTER_STRING));
			list.add(new com.calvolio.api.APIRequestParam("_filteruri", ALBUM_URI_FILTER_STRING));
			list.add(new com.calvolio.api.APIRequestParam("_expand", GetAlbumExpansions()));

			SmugLog.GetLogger().Log("GetAlbums thread running for " + uri + " start: " + start);

			com.calvolio.api.resource.Resource[] v2Resources = Api.MakeResourcesAPIRequest(Api.BuildAPIRequest(requestData, uri, list));

			var albums = new SmugAlbum[v2Resources.Length];
			for (int i = 0; i < v2Resources.Length; i++)
			{
				albums[i] = FromResource(v2Resources[i]);
			}

			return albums;
		}

		/**
		 * Get all albums beneath root for a user
		 * @param requestData the request data
		 * @return array of album objects
		 */
		public static SmugAlbum[] GetAlbums(ApiAuthentication requestData)
		{
			string nickname = requestData.Nickname;
			// A TestNickname, when set, overrides the real nickname.
			if (requestData.TestNickname != null)
			{
				nickname = requestData.TestNickname;
			}
			return GetAlbums(requestData, new com.calvolio.api.APIUri.Builder(Api.GetConfig(requestData)).setTypeWithKey(FolderApi.API_FOLDER_TYPE, nickname).build().uriString());
		}

		/** Get all albums beneath the supplied node. */
		public static SmugAlbum[] GetAlbums(ApiAuthentication requestData, string uri)
		{
			var log = SmugLog.GetLogger();

			/** Thread pool for v2 API calls. */
			var requestPool = new SmartThreadPool(IDLE_TIMEOUT, CONCURRENT_REQUESTS);

			try
			{
				var config = Api.GetConfig(requestData);
				var albumsUri = new com.calvolio.api.APIUri.Builder(config).fromUriWithAction(com.calvolio.api.APIUri.fromString(uri), ACTION_ALBUMS).build().uriString();

				var sizeParams = new java.util.ArrayList();
				// A one-item request is made only to read Pages.Total.
				sizeParams.add(new com.calvolio.api.APIRequestParam("start", "1"));
				sizeParams.add(new com.calvolio.api.APIRequestParam("count", "1"));
				sizeParams.add(new com.calvolio.api.APIRequestParam("_filter", ""));
				sizeParams.add(new com.calvolio.api.APIRequestParam("_verbosity", "1"));

				// An initial request finds the number of albums
				var size = 0;

				log.Log("GetAlbums getting size for " + albumsUri);

				var sizeJsonObject = Api.MakeJSONAPIRequest(Api.BuildAPIRequest(requestData, albumsUri, sizeParams));

				if (sizeJsonObject.has("Pages") && sizeJsonObject.getJSONObject("Pages").has("Total"))
				{
					size = sizeJsonObject.getJSONObject("Pages").getInt("Total");
				}
				else
				{
					throw new Exception("No pages structure on json: " + sizeJsonObject.toString(3));
				}

				log.Log("GetAlbums for " + albumsUri + " children: " + size);

				if (size == 0)
				{
					return new SmugAlbum[0];
				}

				// Compare the API clock with our local clock, so API times can be compared without
				// offsets for time zone or DST
				long apiTimeMs = java.lang.Long.valueOf(config.getCalvoLioApiInstance().getTimestampService().getTimestampInSeconds()).longValue() * 1000L;
				DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				long nowTimeMs = (DateTime.Now.ToUniversalTime() - unixEpoch).Ticks / TimeSpan.TicksPerMillisecond;
				TIME_OFFSET_MS = nowTimeMs - apiTimeMs;
				log.Log("Api time offset: " + TIME_OFFSET_MS + " api: " + apiTimeMs + " now: " + nowTimeMs);

				var results = new List<IWorkItemResult<SmugAlbum[]>>();
				// Requests for all albums of the requested node.
				for (var start = 1; start <= size; start = start + REQUEST_SIZE)
				{
					results.Add(requestPool.QueueWorkItem(
						new Amib.Threading.Func<ApiAuthentication, string, int, int, SmugAlbum[]>(GetAlbums), requestData, albumsUri, start, REQUEST_SIZE));
				}
				// All work items must be finished before their results are read. Results are
				// collected in queue order, so album order is preserved.
				requestPool.WaitForIdle(); //Wait for all requests to complete.

				var albums = new List<SmugAlbum>();
				foreach (var result in results)
				{
					albums.AddRange(result.Result);
				}
				log.Log("Returning " + albums.Count + " albums for " + albumsUri);
				return albums.ToArray();
			}
			catch (Exception e)
			{
				// Failures are unwrapped from the thread-pool and aggregate wrappers. Anything
				// that is not an ApiException becomes an ApiException with no HTTP code.
				if (e is WorkItemResultException)
				{
					log.LogError("WorkItemResultException on getAlbums thread, parameters =" + e.Data);
					e = e.InnerException;
				}
				log.LogError(e);

				if (e is AggregateException)
				{
					e = e.InnerException;
				}

				if (e is ApiException)
				{
					throw e;
				}
				else
				{
					throw new ApiException();
				}
			}
			finally
			{
				// ensure thread pool is destroyed
				requestPool.Shutdown();
			}
		}

		/**
		 * Determines if an album exists
		 */
		public static bool CheckExistence(ApiAuthentication requestData, SmugAlbum album)
		{
			return CheckExistence(requestData, album.Uri);
		}

		/// <summary>
		/// Only a 404 counts as missing; errors and other statuses return true.
		/// </summary>
		public static bool CheckExistence(ApiAuthentication requestData, string uri)
		{
			try
			{
				var list = new java.util.ArrayList();
				list.add(new com.calvolio.api.APIRequestParam("_filter", ""));
				list.add(new com.calvolio.api.APIRequestParam("_filteruri", ""));

				var status = Api.BuildAPIRequest(requestData, uri, list).execute().getStatus();
				if (status == 404)
				{
					return false;
				}
			}
			catch (Exception exception)
			{
				SmugLog.GetLogger().LogError(exception);
			}

			// NOTE: uncertainty causes a true return, because this is only about finding ones we should skip
			return true;
		}

		/** Convert a v2 resource to a SmugAlbum. */
		private static SmugAlbum FromResource(com.calvolio.api.resource.Resource resource)
		{
			// A null resource produces a null album.
			if (resource == null)
			{
				return null;
			}
			var log = SmugLog.GetLogger();

			var album = new SmugAlbum();

			var data = ((com.calvolio.api.APIResource)resource).getDataJson();
			album.Uri = data.optString("Uri", null);
			album.WebUri = data.optString("WebUri", null);
			album.NodeId = data.optString("NodeID", null);
			album.Name = TextUtils.NormalizeApiText(data.optString("Title", null));
			album.Description = TextUtils.NormalizeApiText(data.optString("Description", null));
			album.ImageCount = data.optInt("ImageCount", 0);
			album.Privacy = data.optString("Privacy", null);
			album.SecurityType = data.optString("SecurityType", null);

			// Extract the album cover (or highlight) image URI.
			try
			{
				var uris = data.getJSONObject("Uris");
				if (uris != null)
				{
					var coverImage = uris.opt("HighlightImage");
					if (coverImage != null)
					{
						if (coverImage is org.json.JSONObject)
						{
							var image = ((org.json.JSONObject)coverImage).optJSONObject("Image");
							if (image != null)
							{
								var imageUris = image.optJSONObject("Uris");
								if (imageUris != null)
								{
									var imageSizeDetails = imageUris.optJSONObject("ImageSizeDetails");
									if (imageSizeDetails != null)
									{
										var imageSizeDetailsDeep = imageSizeDetails.optJSONObject("ImageSizeDetails");
										if (imageSizeDetailsDeep != null)
										{
											var imageSizeSmall = imageSizeDetailsDeep.optJSONObject("ImageSizeSmall");
											if (imageSizeSmall != null)
											{
												album.Highlight = imageSizeSmall.optString("Url");
											}
										}
									}
								}
							}
						}
						else
						{
							// When the highlight is not expanded, it is kept as its raw value,
							// usually a URI string.
							album.Highlight = coverImage.ToString();
						}
					}
				}
			}
			catch (org.json.JSONException e)
			{
				log.LogError(e);
			}

			return album;
		}

		/** Build a URL-friendly name from an album title. */
		public static string GenerateNiceName(string title)
		{
			string niceName = new Regex("[^\\p{L}\\p{Nd}-]").Replace(title.Replace(' ', '-'), "");
			if (niceName.Length > 60)
			{
				niceName = niceName.Substring(0, 60);
			}

			if (niceName.Length > 1)
			{
				niceName = niceName[0].ToString().ToUpper() + niceName.Substring(1);
			}
			else
			{
				niceName = niceName.ToUpperInvariant();
			}
			return niceName;
		}

		/**
		 * Create an album in the given folder
		 * @return the new album, or null when creation failed
		 */
		public static SmugAlbum CreateAlbum(ApiAuthentication requestData, string folderPath, string name, string description, string keywords, string visibility, string access, string password, string passwordHint, string grants)
		{
			var log = SmugLog.GetLogger();
			try
			{
				// Names longer than 255 characters are truncated; a null name throws and the
				// method returns null.
				if (name.Length > 255)
				{
					name = name.Substring(0, 255);
				}

				var keys = new java.util.HashMap();
				keys.put("_userNickName", requestData.Nickname);
				keys.put("_folderPath", folderPath);

				com.calvolio.api.resource.Resource resource = com.calvolio.api.APIResource.Factory.newResourceOfType("Album", Api.GetConfig(requestData), keys);
				resource.set("AutoRename", "true");
				resource.set("Name", name);
				resource.set("Description", description);
				resource.set("Keywords", keywords);
				resource.set("Privacy", visibility);
				resource.set("SecurityType", access);
				// A password is sent only for the "Password" access type.
				if (access == "Password")
				{
					resource.set("Password", password);
					resource.set("PasswordHint", passwordHint);
				}

				log.Log("Generated nicename for " + name + " is " + GenerateNiceName(name));
				resource.set("UrlName", GenerateNiceName(name));

				var headers = new java.util.HashMap();
				headers.put("Content-Type", "application/json");
				if (!resource.save(headers, null))
				{
					log.LogError("Error create album failed: " + folderPath);
					return null;
				}

				var album = FromResource(resource);
				// Grants are added only after the album exists. On failure the album stays created
				// and is reachable through AddGrantException.
				if (access == "GrantAccess" && grants?.Length > 0)
				{
					AddGrants(requestData, album, resource.getUri().uriString(), grants);
				}
				return album;
			}
			catch (Exception e)
			{
				log.LogError(e);
				// AddGrantException is the only error that propagates; every other failure returns
				// null.
				if (e is AddGrantException)
				{
					throw;
				}
			}
			return null;
		}

		/**
		 * Grant access to a node for each email in the comma or space separated list
		 * @throws AddGrantException listing the emails that could not be granted
		 */
		public static void AddGrants(ApiAuthentication requestData, SmugNode node, string nodeUri, string grants)
		{
			var log = SmugLog.GetLogger();
			string grantsUri = new com.calvolio.api.APIUri.Builder(Api.GetConfig(requestData)).setBaseUrlAndAction(nodeUri, ACTION_GRANTS).build().toString();

			var failed = new List<string>();
			// Splits on commas and spaces, so repeated separators yield no empty tokens.
			var tokenizer = new java.util.StringTokenizer(grants, ", ");
			while (tokenizer.hasMoreElements())
			{
				string email = tokenizer.nextToken();
				// A failed email is recorded and the loop continues, so all emails are attempted.
				try
				{
					var grant = new org.json.JSONObject();
					grant.put("Email", email);
					if (!Api.BuildAPIRequest(requestData, grantsUri, com.calvolio.api.APIRequest.APIRequestMethod.POST, grant).execute().succeeded())
					{
						failed.Add(email);
					}
				}
				catch (Exception e)
				{
					log.LogError(e);
					failed.Add(email);
				}
			}

			if (failed.Count > 0)
			{
				throw new AddGrantException(node, string.Join(" ", failed));
			}
		}

		/** Get the web URI that unlocks a protected album for the session. */
		public static string GetRedirectToken(ApiAuthentication requestData, SmugAlbum album)
		{
			try
			{
				return Api.MakeJSONAPIRequest(Api.BuildAPIRequest(requestData, "https://api.calvolio.com/api/v2/node/" + album.NodeId + "!unlocksessionredirect", com.calvolio.api.APIRequest.APIRequestMethod.POST, new org.json.JSONObject()))?.getJSONObject("RedirectToken")?.getString("WebUri");
			}
			catch (Exception e)
			{
				SmugLog.GetLogger().LogError(e);
			}
			return null;
		}

		/*
		 * Maximum number of albums requested in per API call.
		 */
		private const int REQUEST_SIZE = 125;

		/**
		 * Maximum number of simultaneous requests.
		 */
		private const int CONCURRENT_REQUESTS = 20;

		/// <summary>
		/// Milliseconds, so 60 seconds.
		/// </summary>
		private const int IDLE_TIMEOUT = 60*1000;

		/**
		 * String appended to a node request URL in order to retrieve a list of albums.
		 */
		private const string ACTION_ALBUMS = "albums";

		/**
		 * String appended to a node request URL in order to add access grants.
		 */
		private const string ACTION_GRANTS = "grants";

		/**
		 * Album fields needed to populate the SmugAlbum object.
		 */
		private const string ALBUM_FILTER_STRING = "Uri,WebUri,NodeID,Title,Description,ImageCount,ImagesLastUpdated,Privacy,ResponseLevel,SecurityType";

		private static readonly string ALBUM_URI_FILTER_STRING = com.calvolio.api.endpoints.EndpointNames.HighlightImage.name();

		// offset between our local clock and the API clock, in milliseconds
		public static long TIME_OFFSET_MS = 0;

	}
}
