/*
 * Lists, downloads, uploads and duplicate-checks images through the CalvoLio API with static
 * methods that share the authentication-derived config from GetConfig. Listing first asks the
 * images endpoint for its total with a one-item request, then spreads fixed-size page requests
 * over a temporary thread pool and joins the pages in order. Upload checks the local file against
 * size limits before saving through ImageResource, and reports failures through out parameters as
 * the public string codes below. The duplicate checks post file signatures to the user's
 * imagesignature endpoint, while CheckForFileName compares names and modification times against an
 * already-fetched image list.
 */
using com.calvolio.api.callbacks;
using org.json;
using IO = java.io;
using CalvoLio.Library.Api.Java;
using CalvoLio.Library.Data;
using com.calvolio.api;
using com.calvolio.api.exceptions;
using com.calvolio.api.resource;
using com.calvolio.api.util;
using Amib.Threading;
using System.Collections.Generic;
using SSystem = global::System;
using System;
using CalvoLio.Library.Utils;

namespace CalvoLio.Library.Api.Java
{
    public class ImageApi : Api
    {
        static SmugLog Logger = SmugLog.GetLogger();

        /// <summary>
        /// Seconds the save may wait for server-side processing when Upload is called with
        /// waitForProcessing; otherwise the wait is zero.
        /// </summary>
        private const int MAX_WAIT_UPLOAD_SECONDS = 15;

        /// <summary>
        /// Error codes returned through Upload's errorMessage; PAUSE_TIMEOUT and CANCEL_UPLOAD are
        /// also compared with the message of an exception thrown during the save, so whatever
        /// throws them must use these exact strings.
        /// </summary>
        public const string MISSING_FILE = "MISSING_FILE";
        public const string UNREADABLE_FILE = "UNREADABLE_FILE";
        public const string FILE_TOO_LARGE = "FILE_TOO_LARGE";
        public const string PHOTO_TOO_LARGE = "PHOTO_TOO_LARGE";
        public const string GALLERY_NOT_FOUND = "GALLERY_NOT_FOUND";
        public const string PAUSE_TIMEOUT = "PAUSE_TIMEOUT";
        public const string CANCEL_UPLOAD = "CANCEL_UPLOAD";

        /// <summary>
        /// Page size for the parallel listing: each work item requests this many images from its
        /// own start offset.
        /// </summary>
        private const int REQUEST_SIZE = 125;
        /// <summary>
        /// Idle timeout in milliseconds and maximum worker count for the SmartThreadPool created on
        /// each listing call.
        /// </summary>
        private const int IDLE_TIMEOUT = 60000;
        private const int CONCURRENT_REQUESTS = 20;

        private const string ACTION_IMAGES = "images";

        /// <summary>
        /// Field filter for page requests, so each resource carries the values GetImages copies
        /// into a SmugImage.
        /// </summary>
        private const string IMAGE_FILTER_STRING = "Uri,LastUpdated,FileName";
        private static readonly string IMAGE_URI_FILTER_STRING = "Image";

        /// <summary>
        /// Fetches one page of images and maps each resource to a SmugImage. Runs on a pool thread
        /// queued by the public overload, so an exception here surfaces when that overload reads
        /// the work item's Result. start is the 1-based offset and count the page size.
        /// </summary>
        private static SmugImage[] GetImages(ApiAuthentication requestData, string uri, int start, int count)
        {
            var parameters = new java.util.ArrayList();
            parameters.add(new APIRequestParam("start", start.ToString()));
            parameters.add(new APIRequestParam("count", count.ToString()));
            parameters.add(new APIRequestParam("_filter", IMAGE_FILTER_STRING));
            parameters.add(new APIRequestParam("_filteruri", IMAGE_URI_FILTER_STRING));
            SmugLog.GetLogger().Log("GetImages thread running for " + uri + " start: " + start.ToString());
            var pageResources = MakeResourcesAPIRequest(BuildAPIRequest(requestData, uri, parameters));
            var photos = new List<SmugImage>();
            foreach (var resource in pageResources)
            {
                var photo = new SmugImage();
                // The Uri is taken from the resource's Image link rather than from a plain field.
                photo.Uri = resource.getUriByName("Image").uriString();
                photo.FileName = resource.get("FileName");
                photo.LastUpdated = resource.get("LastUpdated");
                photos.Add(photo);
            }
            return photos.ToArray();
        }

        /// <summary>
        /// Lists every image under uri. A pool of up to 20 workers is created per call and shut
        /// down in finally whatever the outcome. Failures are logged and rethrown as ApiException,
        /// with pool and aggregate wrappers removed so an ApiException from a page keeps its own
        /// type.
        /// </summary>
        public static SmugImage[] GetImages(ApiAuthentication requestData, string uri)
        {
            SmugLog logger = SmugLog.GetLogger();

            SmartThreadPool requestThreadPool = new SmartThreadPool(IDLE_TIMEOUT, CONCURRENT_REQUESTS);

            try
            {
                var config = GetConfig(requestData);

                // Appends the images action to the given node or album URI; the page workers reuse
                // the resulting string.
                var imagesUri = new APIUri.Builder(config).fromUriWithAction(APIUri.fromString(uri), ACTION_IMAGES).build();
                var imagesUriString = imagesUri.uriString();

                // A one-item probe with an empty field filter; only Pages.Total is read from its
                // response.
                var parameters = new java.util.ArrayList();
                parameters.add(new APIRequestParam("start", "1"));
                parameters.add(new APIRequestParam("count", "1"));
                parameters.add(new APIRequestParam("_filter", ""));
                parameters.add(new APIRequestParam("_verbosity", "1"));

                int totalCount = 0;
                logger.Log("GetImages getting size for " + imagesUriString);
                var resultsImagesResponse = MakeJSONAPIRequest(BuildAPIRequest(requestData, imagesUriString, parameters));
                if (resultsImagesResponse.has("Pages") && resultsImagesResponse.getJSONObject("Pages").has("Total"))
                {
                    totalCount = resultsImagesResponse.getJSONObject("Pages").getInt("Total");
                }

                logger.Log("GetImages for " + imagesUriString + " children: " + totalCount.ToString());

                // A missing Pages or Total leaves totalCount at zero, so the result is an empty array
                // rather than an error.
                if (totalCount == 0)
                {
                    return new SmugImage[0];
                }

                List<IWorkItemResult<SmugImage[]>> results = new List<IWorkItemResult<SmugImage[]>>();

                int start = 1;

                // Integer division plus one covers any remainder: a totalCount of 300 gives 300 /
                // 125 = 2, plus 1 = 3 pages, starting at 1, 126 and 251.
                var pageCount = (totalCount / REQUEST_SIZE) + 1;

                for (int i = 0; i < pageCount; i++)
                {
                    // Each work item gets its own start offset, so pages may finish in any order
                    // while the results list keeps queue order.
                    results.Add(requestThreadPool.QueueWorkItem(GetImages, requestData, imagesUriString, start, REQUEST_SIZE));
                    start += REQUEST_SIZE;
                }
                // Blocks until every queued page has finished, so reading Result below does not
                // wait.
                requestThreadPool.WaitForIdle();

                var finalImages = new List<SmugImage>();

                foreach (var requestResult in results)
                {
                    // Concatenating in queue order keeps images in page order; a page that threw
                    // raises here and goes to the catch.
                    finalImages.AddRange(requestResult.Result);
                }

                logger.Log("Returning " + finalImages.Count.ToString() + " images for " + imagesUriString);

                return finalImages.ToArray();
            }
            catch (SSystem.Exception exception)
            {
                // Removes a pool wrapper first and then an AggregateException, so the check below
                // sees the exception a page actually threw.
                if (exception is WorkItemResultException)
                {
                    logger.LogError("WorkItemResultException on getAlbums thread, parameters =" + ((WorkItemResultException)exception).Data);
                    exception = exception.InnerException;
                }
                logger.LogError(exception);

                if (exception is SSystem.AggregateException)
                {
                    exception = exception.InnerException;
                }
                if (exception is ApiException)
                {
                    throw exception;
                }
                // Any other failure becomes a plain ApiException, so callers only need to catch
                // that type.
                throw new ApiException();
            }
            finally
            {
                // Runs on success, on the empty result and on failure, releasing the pool's
                // threads.
                requestThreadPool.Shutdown();
            }
        }
        /// <summary>
        /// Fetches the URL with the API key sent as a header and returns the whole body in memory.
        /// Returns null when url is null or the response fails, and a failure logs the status and
        /// the body. After the writes the stream's position is at its end, so a reader must seek to
        /// zero first.
        /// </summary>
        public static SSystem.IO.MemoryStream Download(ApiAuthentication requestData, string url, string savePath)
        {
            if (url != null)
            {
                APIRequest.Builder builder = new APIRequest.BuilderWithUri(url, true);
                builder.setConfig(GetConfig(requestData));
                builder.addHeader("Accept", "image/*");

                builder.apiKeyAsHeader();

                Logger.Log("Before Download: " + url);

                APIResponse response = builder.build().execute();
                if (response.succeeded())
                {
                    IO.InputStream input = response.getBodyInputStream();

                    SSystem.IO.MemoryStream output = new SSystem.IO.MemoryStream();
                    int count;
                    byte[] buf = new byte[8 * 1024];

                    try
                    {
                        // read returns -1 at end of stream and otherwise the number of bytes it
                        // filled, which can be fewer than the buffer holds, so only count bytes
                        // are written.
                        while ((count = input.read(buf)) != -1)
                        {
                            output.Write(buf, 0, count);
                        }
                    }
                    finally
                    {
                        // Closes the response stream even if copying throws; the MemoryStream
                        // itself goes to the caller.
                        input.close();
                    }
                    return output;
                }
                Logger.LogError("Download failed with " + response.getStatus() + " for " + url);
                Logger.Log(response.getBodyString());
            }
            return null;
        }
        /// <summary>
        /// Uploads one file to upload.AlbumUri and returns true only if the save succeeded. All out
        /// values are reset first, and on success the new image's key and URI are read from the
        /// saved resource. On failure errorMessage holds one of the code constants, a server
        /// message or null, and errorRetryable says whether another attempt may help.
        /// </summary>
        public static bool Upload(ApiAuthentication requestData, SmugUploadLimits limits, SmugUpload upload, UploadCallback callback, bool waitForProcessing, out string outImageKey, out string outImageUri, out string errorMessage, out bool errorRetryable)
        {
            errorMessage = null;
            errorRetryable = false;

            outImageKey = null;
            outImageUri = null;

            // Headers sent with the upload: the uploader name always, the auto-upload marker and
            // the URI of an image to replace only when set.
            java.util.Map headerMap = new java.util.HashMap();
            headerMap.put("X-Smug-Uploader", requestData.UserAgent);
            if (upload.AutoUpload)
            {
                headerMap.put("X-Smug-UploadType", "Auto");
            }
            if (upload.ReplaceImageUri != null)
            {
                headerMap.put("X-Smug-ImageUri", upload.ReplaceImageUri);
            }
            IO.File targetFile = new IO.File(upload.Path);
            if (!targetFile.exists())
            {
                errorMessage = ImageApi.MISSING_FILE;
                return false;
            }
            if (!targetFile.canRead())
            {
                errorMessage = ImageApi.UNREADABLE_FILE;
                return false;
            }
            // The video limit is the ceiling and is checked first, so any file over it fails
            // before its type is considered.
            if (targetFile.length() > Constants.GetMaxVideoSize(limits))
            {
                errorMessage = ImageApi.FILE_TOO_LARGE;
                return false;
            }
            // Between the photo and video limits the result depends on the lower-cased extension:
            // a listed photo type fails outright, a listed RAW type fails only above the RAW
            // limit, and any other type goes on to upload. Example: a file above the photo limit
            // that has a RAW extension but is below the RAW limit continues.
            if (targetFile.length() > Constants.GetMaxPhotoSize(limits))
            {
                string extension = SSystem.IO.Path.GetExtension(upload.Path);
                if (extension != null)
                {
                    if (Constants.GetSupportedPhotos(limits).Contains(extension.ToLowerInvariant()))
                    {
                        errorMessage = ImageApi.PHOTO_TOO_LARGE;
                        return false;
                    }
                    if (Constants.GetSupportedRAWs(limits).Contains(extension.ToLowerInvariant()))
                    {
                        if (targetFile.length() > Constants.GetMaxRAWSize(limits))
                        {
                            errorMessage = ImageApi.PHOTO_TOO_LARGE;
                            return false;
                        }
                    }
                }
            }
            var config = GetConfig(requestData);
            var uri = APIUri.fromString(config, upload.AlbumUri);
            var image = new ImageResource(config, uri, targetFile.getName());

            if (upload.Title != null)
                image.set("Title", upload.Title);

            if (upload.Caption != null)
                image.set("Caption", upload.Caption);

            if (upload.Keywords != null)
                image.set("Keywords", upload.Keywords);
            try
            {
                // With waitForProcessing the save may wait up to 15 seconds for processing after
                // the upload; zero returns without waiting.
                if (waitForProcessing)
                {
                    image.setMaxWaitForProcessingSecondsPostUpload(MAX_WAIT_UPLOAD_SECONDS);
                }
                else
                {
                    image.setMaxWaitForProcessingSecondsPostUpload(0);
                }

                // The callback is wrapped for the upload library, and the header map is sent along
                // with the file.
                bool retVal = image.save(targetFile, new AndroidUploadCallback(callback), headerMap, null);
                if (retVal)
                {
                    try
                    {
                        // A failure while reading the returned data is only logged, so the method
                        // still returns true with null out values.
                        JSONObject imageData = image.getDataJson();
                        outImageKey = imageData.optString("ImageKey");
                        outImageUri = imageData.optString("Uri");
                    }
                    catch (SSystem.Exception e)
                    {
                        SmugLog.GetLogger().LogError(e);
                    }
                }
                return retVal;
            }
            catch (SSystem.Exception exception)
            {
                // Both messages must match exactly: a pause timeout is reported as retryable, and
                // a cancel returns false with no message.
                if (exception.Message == PAUSE_TIMEOUT)
                {
                    errorMessage = PAUSE_TIMEOUT;
                    errorRetryable = true;
                    return false;
                }
                if (exception.Message == CANCEL_UPLOAD)
                {
                    return false;
                }
                SmugLog.GetLogger().LogError(exception);
            }
            finally
            {
                // Runs after every return above, including on success. Assignments to out
                // parameters here replace those made in the catch. A recorded save exception sets
                // errorRetryable and, when its cause is specific, errorMessage.
                if (image.hasSaveException())
                {
                    APIResourceSaveException uploadException = image.getLastSaveException();

                    errorRetryable = uploadException.isRetryable();

                    if (!uploadException.isNonspecificCause())
                    {
                        errorMessage = uploadException.getErrorMessage();
                        if (errorMessage != null)
                        {
                            // Two server messages are translated to local codes and marked as not
                            // retryable: a message containing "Too many bytes" becomes
                            // FILE_TOO_LARGE, and error code 5 with "system error" becomes
                            // GALLERY_NOT_FOUND.
                            if (errorMessage.Contains("Too many bytes"))
                            {
                                errorMessage = ImageApi.FILE_TOO_LARGE;
                                errorRetryable = false;
                            }
                            else if (uploadException.getErrorCode() == 5 && errorMessage.Contains("system error"))
                            {
                                errorMessage = ImageApi.GALLERY_NOT_FOUND;
                                errorRetryable = false;
                            }
                        }

                    }
                    else
                    {
                        // A nonspecific cause reports no message, while errorRetryable still comes
                        // from the exception.
                        errorMessage = null;
                    }
                }
            }
            // Reached only when the save threw an exception other than the two handled messages.
            return false;
        }

        private const string IMAGE_SIGNATURE = "ImageSignature";
        private const string EXCLUDE_NO_MATCHES = "ExcludeNoMatches";
        private const string CHECK = "check";
        private const string MATCHES = "Matches";
        private const string METADATA = "Metadata";
        private const string SEARCH_SCOPE_URI = "SearchScopeURI";

        /// <summary>
        /// Keys read from each upload's entry in the data dictionary given to CheckForDuplicates,
        /// and sent as the JSON field names of its metadata.
        /// </summary>
        public const string BYTE_SIZE = "FileSize";
        public const string DATE_TIME_ORIGINAL = "DateTimeOriginal";
        public const string SUBSEC_TIME_ORIGINAL = "SubSecTimeOriginal";
        public const string FILENAME = "FileName";
        public const string MD5 = "MD5";

        /// <summary>
        /// Posts signature metadata for a batch of uploads to the user's imagesignature endpoint,
        /// limited to targetNodeUri when one is given. Uploads that have no data entry or no
        /// FileName are left out of the request. Returns true whenever a response arrives, and
        /// false when the request fails or throws.
        /// </summary>
        public static bool CheckForDuplicates(ApiAuthentication requestData, string targetNodeUri, List<SmugUpload> uploads, Dictionary<int, Dictionary<string, object>> dataDictionary, out Dictionary<int, string> md5Matches)
        {
            md5Matches = new Dictionary<int, string>();
            try
            {
                // The endpoint is the user node for requestData.Nickname with the imagesignature
                // action, the same one CheckForDuplicate uses.
                string endPoint = new APIUri.Builder(GetConfig(requestData)).fromUriWithAction(APIUri.fromString("/api/v2/user/" + requestData.Nickname), "imagesignature").build().uriString();

                var metaDataJson = new JSONObject();
                foreach (var upload in uploads)
                {
                    Dictionary<string, object> uploadData = null;
                    dataDictionary.TryGetValue(upload.ID, out uploadData);
                    if (uploadData != null && uploadData.Count > 0)
                    {
                        var uploadDataJson = new JSONObject();
                        object fileName = null;
                        uploadData.TryGetValue(ImageApi.FILENAME, out fileName);
                        if (fileName != null)
                        {
                            uploadDataJson.put(ImageApi.FILENAME, fileName.ToString());

                            object fileSize = null;
                            uploadData.TryGetValue(ImageApi.BYTE_SIZE, out fileSize);
                            // FileSize is sent only when it is stored as a boxed long; an int or
                            // string value is dropped.
                            if (fileSize != null && fileSize is long)
                            {
                                uploadDataJson.put(ImageApi.BYTE_SIZE, (long)fileSize);
                            }

                            object md5 = null;
                            uploadData.TryGetValue(ImageApi.MD5, out md5);
                            if (md5 != null)
                            {
                                uploadDataJson.put(ImageApi.MD5, md5.ToString());
                            }
                            object dateTimeOriginal = null;
                            uploadData.TryGetValue(ImageApi.DATE_TIME_ORIGINAL, out dateTimeOriginal);
                            // SubSecTimeOriginal is sent only together with DateTimeOriginal.
                            if (dateTimeOriginal != null)
                            {
                                uploadDataJson.put(ImageApi.DATE_TIME_ORIGINAL, dateTimeOriginal.ToString());
                                object subSecTimeOriginal = null;
                                uploadData.TryGetValue(ImageApi.SUBSEC_TIME_ORIGINAL, out subSecTimeOriginal);
                                if (subSecTimeOriginal != null)
                                {
                                    uploadDataJson.put(ImageApi.SUBSEC_TIME_ORIGINAL, subSecTimeOriginal.ToString());
                                }
                            }
                            // Entries are keyed by the upload ID as a string, the same key looked
                            // up in Matches below.
                            metaDataJson.put(upload.ID.ToString(), uploadDataJson);
                        }
                    }
                }


                JSONObject jsonRequest = new JSONObject();
                jsonRequest.put(ImageApi.EXCLUDE_NO_MATCHES, true);
                jsonRequest.put(ImageApi.METADATA, metaDataJson);
                if (targetNodeUri != null)
                {
                    jsonRequest.put(ImageApi.SEARCH_SCOPE_URI, targetNodeUri);
                }

                var response = MakeJSONAPIRequest(BuildAPIRequest(requestData, endPoint, APIRequest.APIRequestMethod.POST, jsonRequest));
                if (response != null)
                {
                    var matches = response.optJSONObject(ImageApi.IMAGE_SIGNATURE)?.optJSONObject(ImageApi.MATCHES);
                    if (matches != null)
                    {
                        foreach (var upload in uploads)
                        {
                            var uploadMatches = matches.optJSONArray(upload.ID.ToString());
                            if (uploadMatches != null)
                            {
                                uploadMatches.length();
                            }
                        }
                    }
                    return true;
                }
            }
            catch (SSystem.Exception exception)
            {
                Logger.LogError(exception);
            }
            return false;
        }
        /// <summary>
        /// Asks whether an image with this MD5 already exists, within targetNodeUri when one is
        /// given. Returns true when a match is not deleted and its scope, if named, still exists.
        /// outImageUri is then that match's ImageURI, or null if it has none. Errors and empty
        /// results return false.
        /// </summary>
        public static bool CheckForDuplicate(ApiAuthentication requestData, string targetNodeUri, string md5, string filename, long bytes, SSystem.IO.Stream exif, out string outImageUri)
        {
            outImageUri = null;
            try
            {
                string endPoint = new APIUri.Builder(GetConfig(requestData)).fromUriWithAction(APIUri.fromString("/api/v2/user/" + requestData.Nickname), "imagesignature").build().uriString();

                JSONObject check = new JSONObject();
                check.put(ImageApi.MD5, md5);

                JSONObject metaData = new JSONObject();
                // The MD5 is sent under the fixed key "check", so its matches come back in an
                // array under that same key.
                metaData.put(ImageApi.CHECK, check);

                JSONObject jsonRequest = new JSONObject();
                jsonRequest.put(ImageApi.EXCLUDE_NO_MATCHES, true);
                jsonRequest.put(ImageApi.METADATA, metaData);
                if (targetNodeUri != null)
                {
                    jsonRequest.put(ImageApi.SEARCH_SCOPE_URI, targetNodeUri);
                }
                var response = MakeJSONAPIRequest(BuildAPIRequest(requestData, endPoint, APIRequest.APIRequestMethod.POST, jsonRequest));
                if (response != null)
                {
                    var matches = response.optJSONObject(ImageApi.IMAGE_SIGNATURE)?.optJSONObject(ImageApi.MATCHES);
                    if (matches != null)
                    {
                        var checkResponse = matches.optJSONArray(ImageApi.CHECK);
                        if (checkResponse != null && checkResponse.length() > 0)
                        {
                            bool noValidDuplicates = true;
                            for (int i = 0; i < checkResponse.length(); i++)
                            {
                                // Matches flagged Deleted are skipped, and a missing flag counts
                                // as not deleted.
                                if (!checkResponse.getJSONObject(i).optBoolean("Deleted", false))
                                {
                                    // We must check that the source scope has not been deleted
                                    if (checkResponse.getJSONObject(i).has("MatchScopeURI"))
                                    {
                                        // Each scoped match costs one more request to confirm that
                                        // its album or node still exists.
                                        if (!AlbumApi.CheckExistence(requestData, checkResponse.getJSONObject(i).getString("MatchScopeURI")))
                                        {
                                            continue; // album or node does not exist any more, it is no more a valid duplicate
                                        }

                                        // The first surviving match decides the result and ends
                                        // the loop, whether or not it carries an ImageURI.
                                        noValidDuplicates = false;

                                        if (!checkResponse.getJSONObject(i).has("ImageURI"))
                                        {
                                            break;
                                        }
                                        outImageUri = checkResponse.getJSONObject(i).getString("ImageURI");

                                        break;
                                    }
                                    else
                                    {
                                        noValidDuplicates = false;
                                        if (!checkResponse.getJSONObject(i).has("ImageURI"))
                                        {
                                            break;
                                        }
                                        outImageUri = checkResponse.getJSONObject(i).getString("ImageURI");

                                        break;
                                    }
                                }
                            }
                            return !noValidDuplicates;
                        }
                    }
                }
            }
            catch (SSystem.Exception exception)
            {
                Logger.LogError(exception);
            }
            return false;
        }
        /// <summary>
        /// Finds the first image in photos whose FileName equals filename and returns true on a
        /// match. modified is taken as milliseconds on the DateTime scale, counted from 1 January
        /// 0001, and is shifted to the Unix epoch. If the result is later than the image's
        /// LastUpdated, replaceImageUri is set to that image's Uri.
        /// </summary>
        public static bool CheckForFileName(CalvoLio.Library.Data.SmugImage[] photos, string filename, long modified, out string replaceImageUri)
        {
            replaceImageUri = null;
            try
            {
                // Convert Smug Mod date to 1970 relative
                SSystem.DateTime jan1970 = new SSystem.DateTime(1970, 1, 1, 0, 0, 0, SSystem.DateTimeKind.Utc);
                // DateTime(1970, 1, 1) is 621355968000000000 ticks, or 62135596800000 ms, so an
                // input of 62135596800000 + 1000 becomes 1000: one second after the Unix epoch and
                // directly comparable with getTime.
                modified -= (jan1970.Ticks / SSystem.TimeSpan.TicksPerMillisecond);

                for (int i = 0; i < photos.Length; i++)
                {
                    var photo = photos[i];
                    if (filename == photo.FileName)
                    {
                        java.util.Date date = APIUtils.dateFromString(photo.LastUpdated);
                        if (modified > date.getTime())
                        {
                            replaceImageUri = photo.Uri;
                        }
                        // Only the first name match is checked, and the result is true even when
                        // the local file is not newer.
                        return true;
                    }
                }
            }
            catch (SSystem.Exception exception)
            {
                // An error while reading a match's LastUpdated ends up here and makes the result
                // false.
                Logger.LogError(exception);
            }
            return false;
        }
    }
}
