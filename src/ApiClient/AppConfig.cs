/*
 * Reads named values from the application's appSettings and falls back to a fixed default when a
 * key is missing, blank or unreadable, trimming any value that is present. Each property keeps no
 * value of its own and calls GetConfigOrDefault on every access. GetConfigOrDefaultBool adds a
 * text-to-boolean mapping on top, and the URL builders join an endpoint setting either with
 * escaped query values or with a path.
 */
using System;
using System.Configuration;
using System.Text;

namespace ApiClient
{
    internal static class AppConfig
    {
        public static string PrimaryEndpoint
        {
            get
            {
                return GetConfigOrDefault("PrimaryEndpoint", "http://localhost/primary");
            }
        }

        public static string SecondaryEndpoint
        {
            get
            {
                return GetConfigOrDefault("SecondaryEndpoint", "http://localhost/secondary");
            }
        }

        public static string DefaultEndpoint
        {
            get
            {
                return GetConfigOrDefault("DefaultEndpoint", string.Empty);
            }
        }

        public static string BaseUrl
        {
            get
            {
                return GetConfigOrDefault("BaseUrl", "http://localhost");
            }
        }

        public static string ServiceEndpoint
        {
            get
            {
                return GetConfigOrDefault("ServiceEndpoint", "http://localhost/service");
            }
        }

        public static bool IsFeatureEnabled
        {
            get
            {
                return GetConfigOrDefaultBool("FeatureEnabled", true);
            }
        }

        public static string LogPath
        {
            get
            {
                return GetConfigOrDefault("LogPath", "activity.log");
            }
        }

        public static string UpdateUrl
        {
            get
            {
                return GetConfigOrDefault("UpdateUrl", string.Empty);
            }
        }

        public static string StoragePath
        {
            get
            {
                return GetConfigOrDefault("StoragePath", "storage");
            }
        }

        /// <summary>
        /// The setting is read as Base64 text and its bytes are decoded as UTF-8. A blank setting
        /// or text that is not valid Base64 returns an empty string instead of throwing.
        /// </summary>
        public static string DecodedSetting
        {
            get
            {
                string encryptedSecret = GetConfigOrDefault("secret25", string.Empty);
                if (string.IsNullOrWhiteSpace(encryptedSecret))
                {
                    return string.Empty;
                }

                try
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(encryptedSecret));
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Whitespace-only values count as absent, and any exception raised while reading
        /// configuration also yields the default.
        /// </summary>
        internal static string GetConfigOrDefault(string key, string defaultValue)
        {
            try
            {
                string value = ConfigurationManager.AppSettings[key];
                if (string.IsNullOrWhiteSpace(value))
                {
                    return defaultValue;
                }
                return value.Trim();
            }
            catch
            {
                return defaultValue;
            }
        }

        internal static bool GetConfigOrDefaultBool(string key, bool defaultValue)
        {
            // The default is passed in as its own text, so an absent key reaches one of the two
            // matching branches below and returns that same default.
            string value = GetConfigOrDefault(key, defaultValue ? "true" : "false");
            if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, "1", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(value, "0", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, "false", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, "no", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // Any other text, such as "on" or "y", falls back to the default instead of raising an
            // error.
            return defaultValue;
        }

        public static string BuildPrimaryUrl(string first, string second)
        {
            return BuildUrl(PrimaryEndpoint, first, second);
        }

        public static string BuildSecondaryUrl(string first, string second)
        {
            return BuildUrl(SecondaryEndpoint, first, second);
        }

        public static string BuildServiceUrl(string path)
        {
            string baseUrl = string.IsNullOrWhiteSpace(BaseUrl) ? "http://localhost" : BaseUrl.Trim().TrimEnd('/');
            return baseUrl + "/" + (path ?? string.Empty).TrimStart('/');
        }

        private static string BuildUrl(string endpoint, string first, string second)
        {
            string baseUrl = string.IsNullOrWhiteSpace(endpoint) ? "http://localhost" : endpoint.Trim();
            string separator = baseUrl.Contains("?") ? "&" : "?";
            return string.Concat(baseUrl, separator, "user=", Uri.EscapeDataString(first ?? string.Empty), "&key=", Uri.EscapeDataString(second ?? string.Empty));
        }
    }
}
