using System;

namespace Lip
{
    public static class Const
    {
        /// <summary>
        /// Read on every use from the setting LIP_API_SERVER (an environment variable), so a server
        /// started later can be pointed at; the default has the trailing slash that endpoints need.
        /// </summary>
        public static Uri ApiServerUri
        {
            get
            {
                return new Uri(Environment.GetEnvironmentVariable("LIP_API_SERVER") ?? "http://localhost:8080/");
            }
        }

        public static Uri ApiDevicesUri(string identify)
        {
            return new Uri(ApiServerUri, $"devices?Identify={Uri.EscapeDataString(identify ?? string.Empty)}");
        }

        public static Uri ApiContactsUri(string identify)
        {
            return new Uri(ApiServerUri, $"contacts?Identify={Uri.EscapeDataString(identify ?? string.Empty)}");
        }
    }
}
