/*
 * Reads, checks and creates folders through the API. Listing a folder's children first asks for
 * one item to learn Pages.Total. It then queues one paged request per 125 folders on a pool of up
 * to 20 threads, waits for all of them, and joins the pages in queue order. Each page uses field
 * filters and nested expansions so every returned resource already holds the highlight image's
 * small-size URL, which FromResource digs out. CreateFolder saves a new folder resource and then,
 * for grant-based access, adds grants through AlbumApi.
 */
using System;
using System.Collections.Generic;

using com.calvolio.api;
using com.calvolio.api.endpoints;
using com.calvolio.api.resource;
using java.util;


using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;

using json = org.json;

namespace CalvoLio.Library.Api.Java
{
	public class FolderApi : Api
	{
		/// <summary>
		/// Page size for each parallel request; also the step between start indexes in the listing
		/// loop.
		/// </summary>
		private const int REQUEST_SIZE = 125;
		/// <summary>
		/// Passed to SmartThreadPool as its maximum worker thread count, so at most this many pages
		/// are fetched at once.
		/// </summary>
		private const int CONCURRENT_REQUESTS = 20;
		private const int IDLE_TIMEOUT = 60000; // milliseconds, i.e. 1 minute.
		// Watch it! Java enumerated values need calling name() when concatenating static strings
		static private readonly string FOLDER_URI_FILTER_STRING = EndpointNames.FolderByID.name() + "," + EndpointNames.HighlightImage.name();

		/// <summary>
		/// Action appended to a folder URI to address its child folders.
		/// </summary>
		private const string ACTION_FOLDERS = "folders";
		public const string API_FOLDER_TYPE = "/folder/user";
		/// <summary>
		/// Only these fields are returned for each folder, matching what FromResource reads plus a
		/// few it ignores.
		/// </summary>
		private const string FOLDER_FILTER_STRING = "Uri,WebUri,NodeID,Name,Description,IsEmpty,Keywords,Privacy,UrlPath,PasswordHint,ResponseLevel,SecurityType,SortDirection,SortMethod";

		/// <summary>
		/// Keys are expansion paths. HighlightImage is expanded but only its ImageSizeDetails link
		/// is kept, and that nested ImageSizeDetails is expanded down to just ImageSizeSmall. This
		/// yields the nesting FromResource walks to find the small image URL.
		/// </summary>
		private static Map GetFolderExpansions()
		{
			HashMap toReturn = new HashMap();

			ArrayList expansions = new ArrayList();
			expansions.add(new com.calvolio.api.APIRequestParam("_filter", ""));
			expansions.add(new com.calvolio.api.APIRequestParam("_filteruri", "ImageSizeDetails"));
			toReturn.put(EndpointNames.HighlightImage.name(), expansions);

			expansions = new ArrayList();
			expansions.add(new com.calvolio.api.APIRequestParam("_filter", "ImageSizeSmall"));
			expansions.add(new com.calvolio.api.APIRequestParam("_filteruri", ""));
			toReturn.put(EndpointNames.HighlightImage.name() + ".ImageSizeDetails", expansions);

			return toReturn;
		}

		/// <summary>
		/// Fetches one page of count folders beginning at the 1-based start index. It runs on pool
		/// threads, so exceptions propagate to the caller through the work item result.
		/// </summary>
		private static SmugFolder[] GetFolders(ApiAuthentication requestData, string uri, int start, int count)
		{
			ArrayList paramList = new ArrayList();
			paramList.add(new com.calvolio.api.APIRequestParam("start", start.ToString()));
			paramList.add(new com.calvolio.api.APIRequestParam("count", count.ToString()));
			paramList.add(new com.calvolio.api.APIRequestParam("_filter", FOLDER_FILTER_STRING));
			paramList.add(new com.calvolio.api.APIRequestParam("_filteruri", FOLDER_URI_FILTER_STRING));
			paramList.add(new com.calvolio.api.APIRequestParam("_expand", GetFolderExpansions()));

			SmugLog.GetLogger().Log("GetFolders thread running for " + uri + " start: " + start);
			Resource[] resources = Api.MakeResourcesAPIRequest(Api.BuildAPIRequest(requestData, uri, paramList));

			// A null resource becomes a null entry, because FromResource returns null for it.
			SmugFolder[] folders = new SmugFolder[resources.Length];
			for (int i = 0; i < resources.Length; i++)
			{
				folders [i] = FromResource(resources [i]);
			}

			return folders;
		}

		/// <summary>
		/// Gets the folders of the user, using the uri "/folder/user/{nickname}".
		/// </summary>
		/// <returns>The folders.</returns>
		/// <param name="requestData">Request data.</param>
		public static SmugFolder[] GetFolders(ApiAuthentication requestData)
		{
			// TestNickname, when set, wins over the real nickname for this lookup only;
			// requestData itself is not changed.
			string nickname = requestData.Nickname;
			// Use the test nickname when set
			if (null != requestData.TestNickname)
				nickname = requestData.TestNickname;
			
			return GetFolders(requestData, new APIUri.Builder(Api.GetConfig(requestData)).setTypeWithKey(API_FOLDER_TYPE, nickname).build().uriString());

		}

		/// <summary>
		/// Lists the child folders of the folder at uri. Returns an empty array when there are none
		/// and throws ApiException on any failure.
		/// </summary>
		public static SmugFolder[] GetFolders(ApiAuthentication requestData, string uri)
		{
			SmugLog Logger = SmugLog.GetLogger();
			// Created per call and shut down in finally, so no pool outlives the request.
			Amib.Threading.SmartThreadPool threadPool = new Amib.Threading.SmartThreadPool(IDLE_TIMEOUT, CONCURRENT_REQUESTS);
			try
			{
				string foldersUri = new APIUri.Builder(Api.GetConfig(requestData)).fromUriWithAction(APIUri.fromString(uri), ACTION_FOLDERS).build().uriString();
				// First get the page info so we can set page parameters
				ArrayList paramList = new ArrayList();
				// A one-item, field-free request is enough to read the paging totals before
				// splitting the work.
				paramList.add(new com.calvolio.api.APIRequestParam("start", "1"));
				paramList.add(new com.calvolio.api.APIRequestParam("count", "1"));
				paramList.add(new com.calvolio.api.APIRequestParam("_filter", ""));
				paramList.add(new com.calvolio.api.APIRequestParam("_verbosity", "1"));

				int totalCount = 0;
				json.JSONObject responseJson = Api.MakeJSONAPIRequest(BuildAPIRequest(requestData, foldersUri, paramList));
				// Without Pages.Total the page count is unknown, so the plain Exception thrown
				// here is turned into ApiException by the catch below.
				if (responseJson.has("Pages") && responseJson.getJSONObject("Pages").has("Total"))
					totalCount = responseJson.getJSONObject("Pages").getInt("Total");
				else
					throw new Exception("No pages structure on json: " + responseJson.toString(3));

				Logger.Log("GetFolders for " + foldersUri + " children: " + totalCount);

				// Don't bother threading if there aren't any folders
				if (totalCount == 0)
				{
					return new SmugFolder[0];
				}

				// Now make the actual requests for the folders
				List<Amib.Threading.IWorkItemResult<SmugFolder[]>> results = new List<Amib.Threading.IWorkItemResult<SmugFolder[]>>();
				// Start indexes step by REQUEST_SIZE: with 300 folders the starts are 1, 126 and
				// 251, giving three requests, the last returning up to 50 folders.
				for (int i = 1; i <= totalCount; i += REQUEST_SIZE)
				{
					results.Add(threadPool.QueueWorkItem(GetFolders, requestData, foldersUri, i, REQUEST_SIZE));
				}
				// All pages must finish before Result is read below; a page that threw surfaces on
				// its Result as WorkItemResultException.
				threadPool.WaitForIdle();

				List<SmugFolder> folders = new List<SmugFolder>();
				// Pages are joined in the order they were queued, so the final array follows page
				// order whatever order the threads finished in.
				foreach (Amib.Threading.IWorkItemResult<SmugFolder[]> result in results)
				{
					folders.AddRange(result.Result);
				}
				Logger.Log("Returning " + folders.Count + " folders for " + foldersUri);
				return folders.ToArray();
			}
			catch (Exception exc)
			{
				// Peels wrappers so an ApiException raised inside a page request reaches the
				// caller with its own HTTP code.
				if (exc is Amib.Threading.WorkItemResultException)
				{
					Logger.LogError("WorkItemResultException on getAlbums thread, parameters =" + ((Amib.Threading.WorkItemResultException)exc).Data);
					exc = ((Amib.Threading.WorkItemResultException)exc).InnerException;
				}
				Logger.LogError(exc);

				if (exc is AggregateException)
					exc = ((AggregateException)exc).InnerException;
				if (exc is ApiException)
					throw exc;
				// Any other failure is reported as a plain ApiException.
				throw new ApiException();
			}
			finally
			{
				threadPool.Shutdown();
			}
		}

		/// <summary>
		/// Returns true when the folder responds with a Folder object, false when it is missing or
		/// the API answers 404. Other errors are logged and rethrown.
		/// </summary>
		public static bool Exists(ApiAuthentication requestData, string uri)
		{
			SmugLog Logger = SmugLog.GetLogger();
			// Normalizes the given URI through the builder with the current config before querying
			// it.
			string folderUri = new APIUri.Builder(Api.GetConfig(requestData)).fromUri(APIUri.fromString(uri)).build().uriString();

			ArrayList paramList = new ArrayList();
			paramList.add(new com.calvolio.api.APIRequestParam("start", "1"));
			paramList.add(new com.calvolio.api.APIRequestParam("count", "1"));
			paramList.add(new com.calvolio.api.APIRequestParam("_filter", ""));
			paramList.add(new com.calvolio.api.APIRequestParam("_verbosity", "1"));

			try
			{
				json.JSONObject responseJson = Api.MakeJSONAPIRequest(BuildAPIRequest(requestData, folderUri, paramList));
				if (responseJson.has("Folder"))
					return true;
				else
					return false;
			}
			catch (ApiException exc)
			{
				// A 404 is the expected answer for a missing folder, so it is logged as
				// information rather than as an error.
				if (exc.HTTP_CODE == 404)
				{
					Logger.Log("Folder does not exist (404): " + uri);
					return false;
				}
				else
				{
					Logger.LogError("Error checking folder existence for " + uri + ": " + exc.HTTP_CODE, exc);
					throw;
				}
			}
			catch (Exception exc)
			{
				Logger.LogError(exc);
				throw;
			}
		}



		/// <summary>
		/// Maps a folder resource's JSON to a SmugFolder; missing fields become null, or false for
		/// IsEmpty.
		/// </summary>
		private static SmugFolder FromResource(Resource resource)
		{
			if (null == resource)
				return null;

			SmugLog Logger = SmugLog.GetLogger();
			SmugFolder toReturn = new SmugFolder();

			json.JSONObject data = ((APIResource)resource).getDataJson();
			toReturn.Uri = data.optString("Uri", null);
			toReturn.WebUri = data.optString("WebUri", null);
			toReturn.NodeId = data.optString("NodeID", null);
			// Name and description pass through NormalizeApiText; the other strings are stored as
			// returned.
			toReturn.Name = TextUtils.NormalizeApiText(data.optString("Name", null));
			toReturn.Description = TextUtils.NormalizeApiText(data.optString("Description", null));
			toReturn.IsEmpty = data.optBoolean("IsEmpty", false);
			toReturn.Privacy = data.optString("Privacy", null);
			toReturn.SecurityType = data.optString("SecurityType", null);
			toReturn.UrlPath = data.optString("UrlPath", null);

			try
			{
				// getJSONObject throws when Uris is absent; the catch below logs that and still
				// returns the fields already filled.
				json.JSONObject urisObject = data.getJSONObject("Uris");
				if (null != urisObject)
				{
					object highlight = urisObject.opt("HighlightImage");
					if (null != highlight)
					{
						// An expanded highlight is walked Image, Uris, ImageSizeDetails,
						// ImageSizeDetails, ImageSizeSmall, Url, and any missing level leaves
						// Highlight unset. A value that is not an object is stored as its string
						// form.
						if (highlight is json.JSONObject)
						{
							json.JSONObject image = ((json.JSONObject)highlight).optJSONObject("Image");

							if (null != image)
							{
								json.JSONObject imageUris = image.optJSONObject("Uris");
								if (null != imageUris)
								{
									json.JSONObject imageSizeDetailsWrap = imageUris.optJSONObject("ImageSizeDetails");
									if (null != imageSizeDetailsWrap)
									{
										// Watch it, the actual property is ImageSizeDetails not ImageSizeDetailsWrap
										json.JSONObject imageSizeDetails = imageSizeDetailsWrap.optJSONObject("ImageSizeDetails");
										if (null != imageSizeDetails)
										{
											json.JSONObject small = imageSizeDetails.optJSONObject("ImageSizeSmall");
											if (null != small)
											{
												toReturn.Highlight = small.optString("Url");
											}
										}

									}
								}
							}
						}
						else
							toReturn.Highlight = highlight.ToString();
					}
				}
			}
			catch (json.JSONException exc)
			{
				Logger.LogError(exc);
			}

			return toReturn;
		}

		/// <summary>
		/// Creates the folder.
		/// Passing Sort Method "DateTimeOriginal" will default the Sort Direction to "Ascending"
		/// </summary>
		/// <returns>The folder.</returns>
		/// <param name="requestData">Request data.</param>
		/// <param name="folderPath">Folder path.</param>
		/// <param name="name">Name.</param>
		/// <param name="description">Description.</param>
		/// <param name="keywords">Keywords.</param>
		/// <param name="visibility">Visibility i.e. Private, Unlisted, Public, with grants access could be Friends (old concept now represented by Private folder with friends users on the share allowed).</param>
		/// <param name="access">Access i.e. method of showing contents (changed v2 of api), values seem to be Password, PasswordProtected, Public</param>
		/// <param name="password">Password, will be used if access is set to password.</param>
		/// <param name="passwordHint">Password hint, will be used if access is set to password.</param>
		/// <param name="grants">Grants, will be used if access is GrantAccess. It is a comma seperated list of nicknames (will not create invite if user already has access)</param>
		/// <param name="sortMethod">Sort method (e.g. DateTimeOriginal).</param>
		/// <param name="sortDirection">Sort direction (e.g. Ascending).</param>
		public static SmugFolder CreateFolder(ApiAuthentication requestData, string folderPath, string name, string description, string keywords, string visibility, string access, string password, string passwordHint, string grants, string sortMethod = null, string sortDirection = null)
		{
			// Returns the created folder, or null when saving fails or any error other than
			// AddGrantException occurs; that one is rethrown.
			SmugLog Logger = SmugLog.GetLogger();
			try
			{
				// Names longer than 254 characters are cut to their first 254.
				if (name.Length > 254)
					name = name.Substring(0, 254);
				FolderResource newFolder = new FolderResource(Api.GetConfig(requestData), requestData.Nickname, folderPath, name);
				newFolder.set("AutoRename", "true");
				newFolder.set("Description", description);
				newFolder.set("Keywords", keywords);
				newFolder.set("Privacy", visibility);
				// A null access value is sent as "None".
				newFolder.set("SecurityType", null == access ? "None" : access); // Default to None
				// Password and hint are sent only for the exact value "Password".
				if (access == "Password")
				{
					newFolder.set("Password", password);
					newFolder.set("PasswordHint", passwordHint);
				}
				if (null != sortMethod)
					newFolder.set("SortMethod", sortMethod);
				if (null != sortDirection)
					newFolder.set("SortDirection", sortDirection);
				// The URL name is derived from the possibly truncated name.
				newFolder.set("UrlName", AlbumApi.GenerateNiceName(name));

				java.util.Map headerList = new java.util.HashMap();
				headerList.put("Content-Type", "application/json");

				// A false return from save is logged and reported as null, with no exception.
				if (!newFolder.save(headerList, null))
				{
					Logger.LogError("Error create folder failed: " + folderPath);
					return null;
				}

				SmugFolder toReturn = FromResource(newFolder);

				// Grants are added only after the folder exists, since they need its URI, and only
				// for GrantAccess with a non-empty grants string.
				if (access == "GrantAccess" && grants?.Length > 0)
				{
					AlbumApi.AddGrants(requestData, toReturn, newFolder.getUri().uriString(), grants);
				}

				return toReturn;

			}
			catch (Exception exc)
			{
				Logger.LogError(exc);
				// AddGrantException propagates even though the folder was already created, so
				// callers can tell a grant failure apart from a failed creation.
				if (exc is AddGrantException)
					throw;
			}
			return null;
		}
	}
}
