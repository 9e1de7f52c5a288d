using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using Connectivity = Windows.Networking.Connectivity;

namespace CalvoLio.Utils
{
    public static class NetworkUtils
    {
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        public static bool HasInternetConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// True when the API base (CALVOLIO_API_BASE, default https://api.calvolio.com) answers at all.
        /// </summary>
        public static bool HasUploadConnection()
        {
            try
            {
                string apiBase = Environment.GetEnvironmentVariable("CALVOLIO_API_BASE") ?? "https://api.calvolio.com";
                using (var response = _client.Send(new HttpRequestMessage(HttpMethod.Head, apiBase)))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True on a mobile (WWAN) or metered connection; false when that cannot be told.
        /// </summary>
        public static bool OnMobileConnection()
        {
            try
            {
                var profile = Connectivity.NetworkInformation.GetInternetConnectionProfile();
                if (profile == null)
                {
                    return false;
                }
                var costType = profile.GetConnectionCost().NetworkCostType;
                return profile.IsWwanConnectionProfile || costType == Connectivity.NetworkCostType.Fixed
                    || costType == Connectivity.NetworkCostType.Variable;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
