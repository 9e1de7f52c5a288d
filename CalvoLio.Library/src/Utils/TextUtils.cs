/*
 * Text helpers that format byte counts for display and tidy text returned by the API.
 */
using System;

namespace CalvoLio.Library.Utils
{
    public class TextUtils
    {
        /// <summary>
        /// The thresholds are strict, so exactly 1024 prints "1024 bytes" while 1536 prints "1.5
        /// KB"; every unit above bytes shows one decimal place.
        /// </summary>
        public static string GetTextForSize(long size)
        {
            if (size > Constants.GB)
            {
                return (size / (double)Constants.GB).ToString("F1") + " GB";
            }
            else if (size > Constants.MB)
            {
                return (size / (double)Constants.MB).ToString("F1") + " MB";
            }
            else if (size > Constants.KB)
            {
                return ((double)size / Constants.KB).ToString("F1") + " KB";
            }
            else
            {
                return size.ToString() + " bytes";
            }
        }

        /// <summary>
        /// Null passes through as null. Tabs become spaces before trimming, so "\tA\tB " becomes "A
        /// B".
        /// </summary>
        public static string? NormalizeApiText(string? text) { return text?.Replace("\t", " ").Trim(); }
    }
}
