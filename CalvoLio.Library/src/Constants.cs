/*
 * Holds fixed settings and upload defaults, plus helpers that take each upload limit from a
 * SmugUploadLimits object when it has a usable value and otherwise return a built-in default. The
 * helpers are static and keep no state. A null limits argument is accepted by every helper and
 * yields the defaults, such as the wildcard pattern lists and the size and duration caps declared
 * below.
 */
using System;
using CalvoLio.Library.Data;

namespace CalvoLio.Library
{
    public class Constants
    {
        public const bool API_LOGGING = false;
        public const bool USE_HTTPS = true;
        public const int MAX_HTTP_CONNECTIONS = 40; // ServicePoint.ConnectionLimit

        // NOTE: since we route-all for destination (fetch API), we need to exclude sidecars here.
        public const string SUPPORTED_PHOTOS = "*.jpg; *.jpeg; *.png; *.gif; *.heic;";
        /// <summary>
        /// Same semicolon-separated wildcard pattern format as SUPPORTED_PHOTOS; returned by
        /// GetSupportedVideos when the limits give no video types.
        /// </summary>
        public const string SUPPORTED_VIDEOS = "*.avi; *.wmv; *.mp4; *.mov; *.m4v; *.mkv; *.mpeg; *.mts; *.m2ts; *.3gp; *.webm;";
        private const long MAX_VIDEO_LENGTH_SECONDS = 1320;


        /// <summary>
        /// Default cap for both photos and RAW files when the limits report no positive size.
        /// </summary>
        private const long MAX_PHOTO_SIZE = 157286400; // 150MB
        private const long MAX_VIDEO_SIZE = 3221225472; // 3GB;


        public const bool INSIDE = false;
        public const string SANDBOX_API_BASE_URI = null;
        public const string SANDBOX_API_SECURE_BASE_URI = null;


        public const long KB = 1024;
        public const long MB = 1048576; // 1024 * 1024;
        public const long GB = 1073741824; //1024 * 1024 * 1024;

        /// <summary>
        /// Sort method and direction given to a new folder.
        /// </summary>
        public static class FOLDER_SORT_METHOD
        {
            public const string Name = "Name";
        }

        public static class FOLDER_SORT_DIRECTION
        {
            public const string Ascending = "Ascending";
        }

        public static string? GetSupportedPhotos(SmugUploadLimits limits)
        {
            // An empty ImageFileTypes string counts as missing, so the default pattern list is
            // returned instead of an empty one.
            if (limits != null && limits.ImageFileTypes != null && !limits.ImageFileTypes.Equals(""))
            {
                return limits.ImageFileTypes;
            }
            else
            {
                return SUPPORTED_PHOTOS;
            }
        }

        public static string GetSupportedRAWs(SmugUploadLimits? limits)
        {
            // Unlike the photo and video helpers, only null falls back here; an empty
            // AcceptedRawFileTypes string is returned as is, and the fallback is also an empty
            // string.
            if (limits != null && limits.AcceptedRawFileTypes != null)
            {
                return limits.AcceptedRawFileTypes;
            }
            else
            {
                return "";
            }
        }


        public static string GetSupportedSidecars(SmugUploadLimits? limits)
        {
            if (limits != null && limits.AcceptedSidecarFileTypes != null)
            {
                return limits.AcceptedSidecarFileTypes;
            }
            else
            {
                return "";
            }
        }


        public static string GetAdditionalTypes(SmugUploadLimits? limits)
        {
            // Strip out the RAW, since we handle that in our own code
            // what's left we allow in our route-all
            string types = "";
            // Raw types go first and sidecar types are appended after a comma, so with only
            // sidecar types set the result starts with a comma, and with neither set, or with null
            // limits, it is empty.
            if (limits != null)
            {
                if (limits.AdditionalRawFileTypes != null)
                {
                    types = limits.AdditionalRawFileTypes;
                }

                if (limits.AdditionalSidecarFileTypes != null)
                {
                    types = types + "," + limits.AdditionalSidecarFileTypes;
                }
            }
            return types;
        }

        public static string? GetSupportedVideos(SmugUploadLimits? limits)
        {
            if (limits != null && limits.VideoFileTypes != null && !limits.VideoFileTypes.Equals(""))
            {
                return limits.VideoFileTypes;
            }
            else
            {
                return Constants.SUPPORTED_VIDEOS;
            }
        }

        public static long GetMaxPhotoSize(SmugUploadLimits? limits)
        {
            // Zero or negative sizes are treated as unset, so a reported size of 0 yields
            // MAX_PHOTO_SIZE.
            if (limits != null && limits.ImageMaxSize > 0)
            {
                return limits.ImageMaxSize;
            }
            else
            {
                return MAX_PHOTO_SIZE;
            }
        }

        public static long GetMaxRAWSize(SmugUploadLimits? limits)
        {
            if (limits != null && limits.RawMaxSize > 0)
            {
                return limits.RawMaxSize;
            }
            else
            {
                // RAW files share the photo default cap rather than having one of their own.
                return MAX_PHOTO_SIZE;
            }
        }
        public static long GetMaxVideoSize(SmugUploadLimits? limits)
        {
            if (limits != null && limits.VideoMaxSize > 0)
            {
                return limits.VideoMaxSize;
            }
            else
            {
                return Constants.MAX_VIDEO_SIZE;
            }
        }

        public static long GetMaxVideoDuration(SmugUploadLimits? limits)
        {
            // Zero or negative durations fall back to MAX_VIDEO_LENGTH_SECONDS.
            if (limits != null && limits.VideoMaxDuration > 0)
            {
                return limits.VideoMaxDuration;
            }
            else
            {
                return MAX_VIDEO_LENGTH_SECONDS;
            }
        }

    }
}
