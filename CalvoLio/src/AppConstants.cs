using System.Reflection;
using System.Runtime.InteropServices;

namespace CalvoLio
{
    public static class AppConstants
    {
        /// <summary>
        /// Program name, version and OS, e.g. "CalvoLio/1.0.0.0 (Microsoft Windows 10.0.19045)".
        /// </summary>
        public static string GetUserAgent()
        {
            return "CalvoLio/" + Assembly.GetExecutingAssembly().GetName().Version + " (" + RuntimeInformation.OSDescription + ")";
        }
    }
}
