/*
 * Holds the string names of API fields, endpoints, option values and locally kept metadata keys as
 * compile-time constants. UserApi joins several of them with commas into _filter and _filteruri
 * values, uses others as keys in the _expand map, and passes them to optString and optJSONObject
 * when reading response JSON. Being const, each value is copied into any assembly that uses it at
 * compile time, so changing one needs those assemblies rebuilt. PASSWORD and ACCESS_PASSWORD,
 * GRANTACCESS and ACCESS_GRANTACCESS, IMAGE and ENDPOINT_IMAGE, and HIGHLIGHTIMAGE and
 * ENDPOINT_HIGHLIGHTIMAGE share values, so a string compare cannot tell them apart.
 */
using System;

namespace CalvoLio.Library.Api.Java
{
    /// <summary>
    /// Contains a series of strings that, in the API world, are replaced with variables (like $EMAIL, $THUMBNAIL, $CATEGORY).  
    /// We can search for Smug Attributes and replace them with corresponding local variables if required.  Those variables will need
    /// to have the local class that contains their local keys as the last modification character.
    /// </summary>
    public class SmugAttribute
    {
        public const string ALBUMID = "AlbumId"; 
        public const string ALLOWDOWNLOADS = "AllowDownloads"; 
        public const string ASCENDING = "Ascending"; 
        public const string AUTORENAME = "AutoRename"; 
        public const string AUTOUPLOAD = "AutoUpload"; 
        public const string CAPTION = "Caption"; 
        public const string COLLECTABLE = "Collectable";
        /// <summary>
        /// UserApi uses this three ways: in the _filteruri list, as an _expand key and as the
        /// prefix of "CoverImage.ImageSizeDetails", and twice in a row when reading
        /// Uris.CoverImage.CoverImage before the Large size URL is copied to the user's CoverImage.
        /// </summary>
        public const string COVERIMAGE = "CoverImage"; 
        public const string DATETAKEN = "DateTaken"; 
        public const string DATEQUEUED = "DateQueued"; 
        public const string DATECOMPLETED = "DateCompleted"; 
        public const string DESCENDING = "Descending"; 
        public const string DESCRIPTION = "Description";
        /// <summary>
        /// With FIRSTNAME and LASTNAME it forms the UserProfile filter
        /// "DisplayName,FirstName,LastName"; a non-empty display name wins, otherwise first and
        /// last are joined by one space, so "X" and "Y" give "X Y", only "Y" gives "Y", and both
        /// empty give null.
        /// </summary>
        public const string DISPLAYNAME = "DisplayName"; 
        public const string EMAIL = "Email"; 
        public const string ERRORMESSAGE = "ErrorMessage"; 
        public const string EXPANSIONS = "Expansions"; 
        public const string FILENAME = "FileName"; 
        public const string FILENAMES = "Filenames"; 
        public const string FIRSTNAME = "FirstName"; 
        public const string FOLDERBYID = "FolderByID"; 
        public const string FOLDERID = "FolderId"; 
        public const string FORMAT = "Format";
        public const string GRANT = "Grant"; 
        public const string GRANTACCESS = "GrantAccess"; 
        public const string GRANTED_TO_NICKNAME = "GrantedToNickname"; 
        public const string HASDOWNLOADPASSWORD = "HasDownloadPassword";
        public const string HIDDEN = "Hidden"; 
        public const string IMAGE = "Image"; 
        public const string IMAGECOUNT = "ImageCount";
        public const string IMAGEKEY = "ImageKey";
        public const string IMAGEMETADATA = "ImageMetadata"; 
        public const string IMAGESLASTUPDATED = "ImagesLastUpdated";
        /// <summary>
        /// Appears twice in a row in the path
        /// Uris.BioImage.BioImage.Uris.ImageSizeDetails.ImageSizeDetails, and is joined with a dot
        /// onto BioImage or CoverImage to key the nested _expand entries that ask for
        /// ImageSizeSmall or ImageSizeLarge.
        /// </summary>
        public const string IMAGESIZEDETAILS = "ImageSizeDetails"; 
        public const string IMAGEURLTEMPLATE = "ImageUrlTemplate"; 
        public const string IMAGEURI = "ImageUri"; 
        public const string ISEMPTY = "IsEmpty"; 
        public const string KEYWORDS = "Keywords"; 
        public const string LASTNAME = "LastName"; 
        public const string LASTUPDATED = "LastUpdated"; 
        public const string LATITUDE = "Latitude"; 
        public const string LONGITUDE = "Longitude"; 
        /// <summary>
        /// The field is spelled "Movable" on the wire, unlike this constant's name, so a text
        /// search for the field must use that spelling.
        /// </summary>
        public const string MOVEABLE = "Movable"; 
        public const string NAME = "Name"; 
        /// <summary>
        /// When a user response lacks this field, UserApi takes the text after the last '/' of URI
        /// instead, so "/api/v2/user/xyz" gives "xyz".
        /// </summary>
        public const string NICKNAME = "NickName"; 
        public const string NODEID = "NodeID"; 
        public const string PRIVATE = "Private"; 
        public const string PROCESSING = "Processing"; 
                public const string PROP_ORIGINAL_WIDTH = "OriginalWidth"; 
                public const string PROP_ORIGINAL_HEIGHT = "OriginalHeight"; 
                public const string PROP_ORIGINAL_SIZE = "OriginalSize"; 
        public const string PASSWORD = "Password"; 
        public const string PASSWORDHINT = "PasswordHint"; 
        public const string PLAN = "Plan";
        public const string PROTECTED = "Protected"; 
        public const string PRIVACY = "Privacy"; 
        /// <summary>
        /// Read as a boolean key and also stored as a privacy value: when the default album
        /// template has no Privacy string, true here sets Privacy to "Public", and false or absent
        /// sets it to "Unlisted".
        /// </summary>
        public const string PUBLIC = "Public"; 
        public const string REFTAG = "RefTag"; 
        public const string RETRIES = "Retries"; 
        public const string RESPONSELEVEL = "ResponseLevel"; 
        public const string SECURITYTYPE = "SecurityType"; 
        public const string SORTDIRECTION = "SortDirection"; 
        public const string SORTMETHOD = "SortMethod"; 
        public const string STATUS = "Status"; 
        public const string TITLE = "Title"; 
        public const string UNLISTED = "Unlisted"; 
        public const string UNLOCKURI = "UnlockUri"; 
        public const string UPLOADSIZE = "UploadSize"; 
        public const string URI = "Uri"; 
        /// <summary>
        /// Names the response object that holds expanded endpoints; UserApi looks for BioImage,
        /// CoverImage and UserProfile under it, each nested again under its own name.
        /// </summary>
        public const string URIS = "Uris"; 
        /// <summary>
        /// Read from the ImageSizeSmall and ImageSizeLarge objects to fill the user's Highlight and
        /// CoverImage.
        /// </summary>
        public const string URL = "Url"; 
        public const string URLNAME = "UrlName"; 
        public const string URLPATH = "UrlPath"; 
        public const string USERPROFILE_DISPLAYNAME = "UserProfileDisplayName";
        public const string VIEWPASSHINT = "ViewPassHint"; 
        public const string WEBURI = "WebUri"; 

        public const string VIDEODURATION = "Duration";
        public const string VIDEOSMIL = "VideoSMIL"; 
        public const string VIDEOURL = "VideoUrl"; 
        public const string VideoSize1920 = "VideoSize1920"; 
        public const string VideoSize1280 = "VideoSize1280"; 
        public const string VideoSize960 = "VideoSize960"; 
        public const string VideoSize640 = "VideoSize640"; 
        public const string VideoSize320 = "VideoSize320"; 

        public const string ACCESS_NONE = "None"; 
        public const string ACCESS_PASSWORD = "Password";
        public const string ACCESS_GRANTACCESS = "GrantAccess"; 
        
        // Endpoints we might care to refer to the sapi with
        public const string ENDPOINT_ALBUM = "Album"; 
        public const string ENDPOINT_ALBUMIMAGE = "AlbumImage"; 
        public const string ENDPOINT_FOLDER = "Folder"; 
        public const string ENDPOINT_FOLDERS = "Folders"; 
        public const string ENDPOINT_HIGHLIGHTIMAGE = "HighlightImage"; 
        public const string ENDPOINT_IMAGE = "Image"; 
        public const string ENDPOINT_IMAGEALBUM = "ImageAlbum"; 
        public const string ENDPOINT_IMAGESIZEORIGINAL = "ImageSizeOriginal"; 
        public const string ENDPOINT_IMAGESIZES = "ImageSizes"; 
        public const string ENDPOINT_LARGESTIMAGE = "LargestImage";
        public const string ENDPOINT_USER = "User"; 
        /// <summary>
        /// UserApi puts this in the _filteruri list and keys both the _expand entry and the lookup
        /// Uris.UserProfile.UserProfile with it; the outer object must contain the inner key before
        /// any name is read.
        /// </summary>
        public const string ENDPOINT_USERPROFILE = "UserProfile";

        public const string URL_TEMPLATE = "UrlTemplate"; 
        public const string HIGHLIGHTIMAGE = "HighlightImage"; 
        public const string SEQUENCE_IN_PARENT = "SequenceInParent"; 

        // Extended format types
        public const string FORMAT_JPG = "JPG"; 
        public const string FORMAT_MP4 = "MP4"; 
        public const string FORMAT_ARCHIVE = "ARC"; 

        // Local metadata entries
        public const string LOCAL_FAVORITED = "LocalFavorited"; 
        public const string LOCAL_MAKE_OFFLINE = "LocalMakeOffline"; 
        public const string LOCAL_IS_OFFLINE = "LocalIsOffline"; 
        public const string LOCAL_CACHED_THUMBNAIL = "LocalCachedThumbnail"; 
        /// <summary>
        /// Each LIGHTBOX name stores under a "Gallery" value, here and in LOCAL_OFFLINED_LIGHTBOX
        /// and LOCAL_DOWNLOAD_SIZE_LIGHTBOX, so saved keys read "Gallery".
        /// </summary>
        public const string LOCAL_CACHED_LIGHTBOX = "LocalCachedGallery";
        public const string LOCAL_OFFLINED_THUMBNAIL = "LocalOfflinedThumbnail"; 
        public const string LOCAL_OFFLINED_LIGHTBOX = "LocalOfflinedGallery"; 
        public const string LOCAL_OFFLINED_VIDEO = "LocalOfflinedVideo";

        public const string LOCAL_OFFLINED_SIZE = "LocalOfflinedSize"; 
        public const string LOCAL_CACHED_SIZE = "LocalCachedSize"; 

        public const string LOCAL_DOWNLOAD_SIZE_THUMBNAIL = "LocalThumbnailSize";
        public const string LOCAL_DOWNLOAD_SIZE_LIGHTBOX = "LocalGallerySize";
        public const string LOCAL_DOWNLOAD_SIZE_VIDEO = "LocalVideoSize";
                
        public const string LOCAL_PASSWORD = "LocalPassword"; 
        public const string LOCAL_LAST_ACCESSED = "LocalLastAccessed"; 
        /// <summary>
        /// Unlike the entries above, this value and the next two carry no "Local" prefix, so a
        /// search for that prefix misses them.
        /// </summary>
        public const string LOCAL_SHOULD_REFRESH = "ShouldRefresh";
        public const string LOCAL_SEARCH_RESULT = "SearchResult";
        public const string LOCAL_IS_LOADED = "IsLoaded"; 

        // Advanced upload mode
        public const string NODE_TS = "NodeTimestamp"; 
        public const string NODE_DATA = "NodeData"; 
        public const string NODE_TYPE = "NodeType"; 
        public const string PARENT_ID = "ParentID"; 
        public const string PARENT_URI = "ParentURI"; 
        public const string REMOVE_ID = "RemoveID"; 
        public const string REMOVE_URI = "RemoveURI";

        public const string STATUS_ACCEPTED = "Accepted";
    }
}
