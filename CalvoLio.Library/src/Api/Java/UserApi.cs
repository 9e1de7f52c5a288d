using System; 
using System.Linq;
using java.util; 
using com.calvolio.api;
using com.calvolio.api.endpoints;
using CalvoLio.Library.Api.Java; 
using CalvoLio.Library.Utils; 

namespace CalvoLio.Library.Api.Java
{  
    /// <summary>
    /// Static helpers that fetch the signed-in user, the default album template and the upload
    /// limits, turning JSON responses into SmugUser, SmugAlbum and SmugUploadLimits objects.
    /// </summary>
    public class UserApi : Api
    {

        /// <summary>
        /// Limits which child URIs come back on the user record: the bio image, the user profile
        /// and the cover image. FromResource only reads these three from Uris.
        /// </summary>
        private static readonly string USER_URI_FILTER_STRING  
                = EndpointNames.BioImage.name()
                + "," + SmugAttribute.ENDPOINT_USERPROFILE 
                + "," + SmugAttribute.COVERIMAGE; 
        /// <summary>
        /// Fields wanted from the expanded UserProfile; UsableNameFromUserProfile needs exactly
        /// these to build a name.
        /// </summary>
        private static readonly string USER_PROFILE_EXPANSION_FILTER_STRING = SmugAttribute.DISPLAYNAME + ","
                + SmugAttribute.FIRSTNAME + ","
                + SmugAttribute.LASTNAME;
        /// <summary>
        /// Top-level user fields to return. FromResource reads Uri, WebUri, NickName, Plan and
        /// RefTag from these.
        /// </summary>
        private static readonly string USER_FILTER_STRING = SmugAttribute.URI + "," 
                + SmugAttribute.WEBURI + "," 
                + SmugAttribute.NICKNAME + "," 
                + SmugAttribute.NAME + "," 
                + SmugAttribute.PLAN + "," 
                + SmugAttribute.VIEWPASSHINT + "," 
                + SmugAttribute.REFTAG + ","
                + SmugAttribute.RESPONSELEVEL; 


        public const string ACTION_AUTHUSER = "authuser"; 
        public const string ACTION_UPLOADLIMITS = "uploadlimits"; 

        /// <summary>
        /// Builds the _expand map keyed by dotted expansion paths. Each key is a path like
        /// "BioImage.ImageSizeDetails", and its list holds the _filter and _filteruri params for
        /// that level. The parse in FromResource walks these same paths, so a renamed key must
        /// change both sides.
        /// </summary>
        private static Map getUserExpansions() 
        { 
            HashMap expansionParams = new HashMap(); 

            List bioImageParams = new ArrayList(); 
            // An empty _filter at this level leaves only the ImageSizeDetails URI to follow into
            // the next expansion.
            bioImageParams.add(new APIRequestParam("_filter", ""));
            bioImageParams.add(new APIRequestParam(
                    "_filteruri", 
                    SmugAttribute.IMAGESIZEDETAILS)); 

            expansionParams.put(EndpointNames.BioImage.name(), bioImageParams); 

            // Seems as though the ImageSizeDetails needs to also return an ImageSizeSmall
            // for the set in order for the header cover to work (was coming back null before). So we'll
            // ask for both here. 
            bioImageParams = new ArrayList(); 
            bioImageParams.add(new APIRequestParam(
                    "_filter", 
                    "ImageSizeSmall"));  
            bioImageParams.add(new APIRequestParam(
                    "_filteruri", 
                    ""));    

            // The nested key must be exactly the parent key, then ".", then the child URI name, or
            // the second level is not applied.
            expansionParams.put(EndpointNames.BioImage.name() + "." + SmugAttribute.IMAGESIZEDETAILS, bioImageParams); 


            // Bug #43: Addition of CoverImage as a cover for the side tree nav and other places 
            // User.Uris ==> CoverImage.Uris.ImageSizeDetails.ImageSizeDetails.ImageSizeLarge 
            List coverImageParams = new ArrayList(); 
            // Same two-level pattern as the bio image: keep only the ImageSizeDetails URI here,
            // then pick the size below.
            coverImageParams.add(new APIRequestParam("_filter", "")); 
            coverImageParams.add(new APIRequestParam("_filteruri", SmugAttribute.IMAGESIZEDETAILS)); 
            expansionParams.put(SmugAttribute.COVERIMAGE, coverImageParams); 

            // Why User.Uris.CoverImage is not filled in with an ImageSizeSmall I have no clue, but it's
            // no longer being sent. So we're asking for the ImageSizeDetails (this is the stream) then we're asking
            // for the ImageSizeLarge (we could get ImageSizeMedium or another one here to make the whole
            // request smaller, but we want the image, the content type, and the size all within one request plus
            // any URI updates -- this is the right thing to do since smaller requests don't appear that much
            // faster than larger requests). 
            //
            // More stupidity here, it seems that the _filteruri is an "OR" instead of an "AND". It seems that
            // as soon as one of the filter URIs is found, the whole filter gets satisfied. :(
            coverImageParams = new ArrayList(); 
            // FromResource reads ImageSizeLarge from this level for CoverImage; asking for another
            // size here leaves CoverImage unset.
            coverImageParams.add(new APIRequestParam("_filter", "ImageSizeLarge"));
            coverImageParams.add(new APIRequestParam("_filteruri", ""));  
            expansionParams.put(SmugAttribute.COVERIMAGE + "." 
                    + SmugAttribute.IMAGESIZEDETAILS, coverImageParams); 


            List userProfileParams = new ArrayList(); 
            // A nested param, unlike the plain ones above, so the filter applies inside the
            // UserProfile expansion.
            userProfileParams.add(APIRequestParam.newNestedRequestParam("_filter", 
                    USER_PROFILE_EXPANSION_FILTER_STRING));
            expansionParams.put(SmugAttribute.ENDPOINT_USERPROFILE, userProfileParams); 

            return expansionParams; 
        } 

        /// <summary>
        /// Authenticated user's record.... slightly more options open to us. 
        /// </summary>
        /// <returns></returns>
        public static CalvoLio.Library.Data.SmugUser GetAuthenticatedUser(ApiAuthentication requestData)
        { 
            // Step 1, build the request
            Config config = Api.GetConfig(requestData); 
            // The authuser action targets whoever the credentials belong to, so no nickname is
            // needed in the path.
            APIUri.Builder builder = new APIUri.Builder(config)
                    .setAction(ACTION_AUTHUSER); 
            APIUri userUri = builder.build(); 

            // Step 2, build the parameters we're going to output.
            ArrayList requestParams = new ArrayList(); 
            requestParams.add(new APIRequestParam("_filter", USER_FILTER_STRING)); 
            requestParams.add(new APIRequestParam("_filteruri", USER_URI_FILTER_STRING)); 
            // The expansion map goes in as a param value; the filters above decide which URIs it
            // can expand.
            requestParams.add(new APIRequestParam("_expand", getUserExpansions())); 

            // Step 3, get it done.
            return FromResource(MakeResourceAPIRequest(BuildAPIRequest(requestData, userUri.uriString(), requestParams))); 
        } 

        /// <summary>
        /// Maps an API resource to a SmugUser. Returns null only for a null resource. Any missing
        /// part of the Uris tree just leaves that field unset.
        /// </summary>
        private static CalvoLio.Library.Data.SmugUser FromResource(com.calvolio.api.resource.Resource resource) 
        { 
            if (resource == null) 
                return null; 

            org.json.JSONObject userData = ((com.calvolio.api.APIResource)resource).getDataJson();
            CalvoLio.Library.Data.SmugUser userInstance = new CalvoLio.Library.Data.SmugUser();
            userInstance.Uri = userData.optString(SmugAttribute.URI, null); 
            userInstance.WebUri = userData.optString(SmugAttribute.WEBURI, null);  
            userInstance.Nickname = userData.optString(SmugAttribute.NICKNAME, null);
            // With no nickname, falls back to the last path segment of Uri. For example,
            // "/api/v2/user/abc" gives "abc". With no Uri the default "/" gives an empty string,
            // not null.
            if (userInstance.Nickname == null)
            { 
                string val = userData.optString(SmugAttribute.URI, "/");
                userInstance.Nickname = val.Substring(val.LastIndexOf('/') + 1);
            } 
            userInstance.Plan = userData.optString(SmugAttribute.PLAN, null); 
            userInstance.RefTag = userData.optString(SmugAttribute.REFTAG, null);

            // Uris 
            org.json.JSONObject uris = userData.optJSONObject(SmugAttribute.URIS); 
            if (uris != null)
            {    
                // Each expanded URI is an object holding an entry of the same name, so the parse
                // steps through name.name. For the bio image that is
                // BioImage.BioImage.Uris.ImageSizeDetails.ImageSizeDetails.ImageSizeSmall.Url.
                var bioImage = uris.opt(EndpointNames.BioImage.name()); 
                if(bioImage != null && bioImage is org.json.JSONObject) { 
                    org.json.JSONObject bioImageJO = ((org.json.JSONObject)bioImage).optJSONObject(EndpointNames.BioImage.name()); 
                    if (bioImageJO != null)
                    { 
                        org.json.JSONObject bioUriJO = bioImageJO.optJSONObject(SmugAttribute.URIS); 
                        if (bioUriJO != null)
                        { 
                           org.json.JSONObject bioImageDetailsJO = bioUriJO.optJSONObject(SmugAttribute.IMAGESIZEDETAILS); 
                           if (bioImageDetailsJO != null)
                           { 
                                org.json.JSONObject bioImageImageSizeDetailsJO = bioImageDetailsJO.optJSONObject(SmugAttribute.IMAGESIZEDETAILS); 
                                if (bioImageImageSizeDetailsJO != null)
                                { 
                                    org.json.JSONObject bioImageDetailsSmallJO = bioImageImageSizeDetailsJO.optJSONObject("ImageSizeSmall"); 
                                    if (bioImageDetailsSmallJO != null)
                                    { 
                                        userInstance.Highlight = bioImageDetailsSmallJO.optString(SmugAttribute.URL); 
                                    } 
                                } 
                           } 
                        } 
                    }
                } 

                // Bug # 42 / 43 -- Side column needs a large format image for the large Album Header images that 
                // will replace the header on non-site sub-nav pages 
                var coverImage = uris.opt(SmugAttribute.COVERIMAGE);
                if(coverImage != null && coverImage is org.json.JSONObject) { 
                    // The same doubled nesting as the bio image, ending at ImageSizeLarge.Url.
                    org.json.JSONObject coverImageJO = ((org.json.JSONObject)coverImage).optJSONObject(SmugAttribute.COVERIMAGE); 
                    if (coverImageJO != null)
                    {
                        org.json.JSONObject coverImageUrisJO = coverImageJO.optJSONObject(SmugAttribute.URIS); 
                        if (coverImageUrisJO != null) 
                        { 
                            org.json.JSONObject imageDetailsJO = coverImageUrisJO.optJSONObject(SmugAttribute.IMAGESIZEDETAILS); 
                            if (imageDetailsJO != null)
                            {
                                org.json.JSONObject imageImageSizeDetailsJO = imageDetailsJO.optJSONObject(SmugAttribute.IMAGESIZEDETAILS); 
                                if (imageImageSizeDetailsJO != null)
                                { 
                                    org.json.JSONObject  imageDetailsLargeJO = imageImageSizeDetailsJO.optJSONObject("ImageSizeLarge"); 
                                    if (imageDetailsLargeJO != null) 
                                    { 
                                        userInstance.CoverImage = imageDetailsLargeJO.optString(SmugAttribute.URL); 
                                    } 
                                } 
                            }
                        }
                    } 
                } 

                // 1165, prefer display name, FLL name with fallbacks. 
                org.json.JSONObject userProfile = uris.optJSONObject(SmugAttribute.ENDPOINT_USERPROFILE); 
                // Display name wins. Without it, UsableNameFromUserProfile falls back to the
                // profile's own fields, and with nothing usable Name keeps any earlier value.
                if (userProfile != null && userProfile.has(SmugAttribute.ENDPOINT_USERPROFILE))
                {
                    org.json.JSONObject userProfileObject = userProfile.optJSONObject(SmugAttribute.ENDPOINT_USERPROFILE); 
                    if (userProfileObject != null)
                    { 
                        // optString returns "" for a missing key, so a missing display name goes
                        // to the fallback branch, not to a null check.
                        string displayName = userProfileObject.optString(SmugAttribute.DISPLAYNAME);
                        if (displayName.Length > 0) {
                            userInstance.Name = TextUtils.NormalizeApiText(displayName);
                        } else {
                            string usableName = UsableNameFromUserProfile(userProfileObject);
                            if (usableName != null)
                                userInstance.Name = usableName; 
                        }
                    } 
                }
            }

            return userInstance;
        } 

        /// <summary>
        /// Returns DisplayName, else "First Last" joined by one space only when both exist, else
        /// null. For example, first "" and last "Lee" gives "Lee".
        /// </summary>
        protected static string UsableNameFromUserProfile(org.json.JSONObject userProfileObject)
        { 
            string usableName = null;
            string displayName = TextUtils.NormalizeApiText(userProfileObject.optString(SmugAttribute.DISPLAYNAME));
            if (displayName.Length > 0)
            { 
                usableName = displayName;
            } 
            else
            { 
                string firstName = TextUtils.NormalizeApiText(userProfileObject.optString(SmugAttribute.FIRSTNAME));
                string lastName = TextUtils.NormalizeApiText(userProfileObject.optString(SmugAttribute.LASTNAME)); 
                System.Text.StringBuilder nameBuilder = new System.Text.StringBuilder(firstName);
                if (lastName.Length > 0) 
                { 
                    if (nameBuilder.Length > 0) 
                        nameBuilder.Append(" ");
                    nameBuilder.Append(lastName);
                } 
                if (nameBuilder.Length > 0)
                { 
                    usableName = nameBuilder.ToString();
                } 
            } 

            return usableName; 
        } 

        public static CalvoLio.Library.Data.SmugAlbum GetDefaultAlbumTemplate(ApiAuthentication requestData, CalvoLio.Library.Data.SmugUser user)
        { 
            try { 
                ArrayList urlParams = new ArrayList(); 
                string urlToUse = "/api/v2/albumtemplate!userdefault"; 
                org.json.JSONObject responseJson = MakeJSONAPIRequest(BuildAPIRequest(requestData, urlToUse, urlParams));                     
                // A null response makes jsonAlbumTemplateholder null. The optString call below
                // then throws, and the catch returns null.
                var jsonAlbumTemplateholder = responseJson?.getJSONObject("AlbumTemplateUserDefault");
                CalvoLio.Library.Data.SmugAlbum albumTemplate = new CalvoLio.Library.Data.SmugAlbum(); 

                albumTemplate.Privacy = jsonAlbumTemplateholder.optString(SmugAttribute.PRIVACY, null);
                // The unlisted option is no longer available at the UI.
                // But it still there, so i would only take it into count if there is no privacy value.
                if (albumTemplate.Privacy == null) {
                    if (jsonAlbumTemplateholder.optBoolean(SmugAttribute.PUBLIC, false)) {
                        albumTemplate.Privacy = SmugAttribute.PUBLIC;
                    } else {
                        albumTemplate.Privacy = SmugAttribute.UNLISTED;
                    }
                }

                return albumTemplate; 
            } 
            catch (Exception ex) 
            { 
                SmugLog.GetLogger().LogError(ex); 
            } 

            return null; 
        } 

        /// <summary>
        /// Gets the users upload limits from CalvoLio. 
        /// </summary>
        /// <param name="requestData">requestData - contains nickname, authentication info, etc</param>
        /// <returns>the upload limits returned by CalvoLio, or null</returns>
        public static CalvoLio.Library.Data.SmugUploadLimits GetUploadLimits(ApiAuthentication requestData) { 
            try {                     
                ArrayList urlParams = new ArrayList(); 
                // The nickname goes into the path as given, without URL encoding.
                string urlToUse = "/api/v2/user/" + requestData.Nickname + "!uploadlimits";
                
                // I could use params to narrow down the requests, but it's not a big waste to get all types and 
                // break out.
                
                org.json.JSONObject responseJson = MakeJSONAPIRequest(BuildAPIRequest(requestData, urlToUse, urlParams));                     
                var userUploadLimits = responseJson?.getJSONArray("UserUploadLimits");

                if (userUploadLimits != null) { 
                    CalvoLio.Library.Data.SmugUploadLimits limits = new CalvoLio.Library.Data.SmugUploadLimits(); 
                    for (int i = 0; i < userUploadLimits.length(); i++) { 
                        var userUploadLimit = userUploadLimits.getJSONObject(i); 
                        var type = userUploadLimit.getString("Type");
                        // Type names are compared case-sensitively. MaxSize is read with getLong,
                        // which throws when the key is missing, and then the whole call returns
                        // null.
                        if (type.Equals("Image")) { 
                            limits.ImageMaxSize = userUploadLimit.getLong("MaxSize");
                            if (userUploadLimit.has("AcceptedFileTypes")) { 
                                limits.ImageFileTypes = ProcessFileData(userUploadLimit.getJSONArray("AcceptedFileTypes")); 
                            } else { 
                                // With no list from the server, images fall back to this fixed
                                // filter instead of null.
                                limits.ImageFileTypes = Constants.SUPPORTED_PHOTOS; 
                            } 
                        } else if (type.Equals("RAW")) { 
                            limits.RawMaxSize = userUploadLimit.getLong("MaxSize"); 
                            if (userUploadLimit.has("AcceptedFileTypes")) { 
                                limits.AcceptedRawFileTypes = ProcessFileData(userUploadLimit.getJSONArray("AcceptedFileTypes")); 
                            } else { 
                                limits.AcceptedRawFileTypes = ""; 
                            } 

                            if (userUploadLimit.has("AdditionalKnownFileTypes")) { 
                                limits.AdditionalRawFileTypes = ProcessFileData(userUploadLimit.getJSONArray("AdditionalKnownFileTypes")); 
                            } else { 
                                limits.AdditionalRawFileTypes = ""; 
                            } 
                        } else if (type.Equals("Sidecar")) { 
                            if (userUploadLimit.has("AcceptedFileTypes")) { 
                                limits.AcceptedSidecarFileTypes = ProcessFileData(userUploadLimit.getJSONArray("AcceptedFileTypes")); 
                            } else { 
                                limits.AcceptedSidecarFileTypes = ""; 
                            } 

                            if (userUploadLimit.has("AdditionalKnownFileTypes")) { 
                                limits.AdditionalSidecarFileTypes = ProcessFileData(userUploadLimit.getJSONArray("AdditionalKnownFileTypes")); 
                            } else { 
                                limits.AdditionalSidecarFileTypes = ""; 
                            } 
                        } else if (type.Equals("Video")) { 
                            limits.VideoMaxSize = userUploadLimit.getLong("MaxSize"); 
                            limits.VideoMaxDuration = userUploadLimit.getLong("MaxDuration"); 
                            // Video has no fallback: a missing AcceptedFileTypes throws, and the
                            // whole result becomes null.
                            limits.VideoFileTypes = ProcessFileData(userUploadLimit.getJSONArray("AcceptedFileTypes"));
                        }
                    } 

                    return limits; 
                }
            } catch (Exception ex) { 
                SmugLog.GetLogger().LogError(ex); 
            }

            return null; 
        }

        /// <summary>
        /// Takes a JSONArray of file extension information sent back per the upload limits endpoint and returns
        /// a single string containing the file extensions in a Windows-OS compatible (dialog filters) type. 
        /// I'm pretty sure this works on Linux and OS/X as well, I just haven't tested it. 
        /// </summary>
        /// <param name="fileData">array of file extensions</param>
        /// <returns></returns>
        private static string ProcessFileData(org.json.JSONArray fileData) { 
            string extensions = ""; 
            try {
                for (int i = 0; i < fileData.length(); i++) { 
                    // he they are just JSONObject, not the CalvoLio one, for the Uris entry
                    var fileType = fileData.getJSONObject(i);
                    if (fileType.has("Extension")) { 
                        extensions += "*." + fileType.getString("Extension") + "; ";
                    }
                }
            } catch (Exception ex) { 
                SmugLog.GetLogger().LogError(ex); 
            } 

            // Lowercases the result and trims the trailing space. An empty result returns null, so
            // callers see null rather than "".
            extensions = extensions.ToLowerInvariant().Trim(); 
            if (!extensions.Equals("")) { 
                return extensions;
            } 

            return null; 
        } 
    } 
 }
