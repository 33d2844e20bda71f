/*
 * Reads the print service's and the document upload's settings into an object whose properties
 * only Load sets. Each value comes from AppConfig.GetConfigOrDefault or GetConfigOrDefaultBool
 * with its own default. Each call to Load reads the settings afresh.
 */
using System.Globalization;

namespace ApiClient
{
    /// <summary>
    /// The settings of the print service and of the document upload, read from App.config the
    /// way AppConfig reads its settings.
    /// </summary>
    internal sealed class AppConfig2
    {
        public string StoragePath { get; private set; }

        public long MaxFileSizeBytes { get; private set; }

        public string ProfileName { get; private set; }

        public string FormatterCommand { get; private set; }

        public bool EnableCache { get; private set; }

        public bool EnableLogging { get; private set; }

        public int Port { get; private set; }

        public static AppConfig2 Load()
        {
            long maxFileSize;
            int port;
            // MaxFileSizeBytes and Port are read as strings and parsed with the invariant culture.
            // A missing key gives the empty string, which fails to parse, so the default applies;
            // so does any non-numeric value. The defaults are 20971520 bytes (20 × 1024 × 1024)
            // and port 104, the registered DICOM port.
            return new AppConfig2
            {
                StoragePath = AppConfig.GetConfigOrDefault("DocumentStoragePath", "documents"),
                MaxFileSizeBytes = long.TryParse(AppConfig.GetConfigOrDefault("MaxFileSizeBytes", string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out maxFileSize) ? maxFileSize : 20971520L,
                ProfileName = AppConfig.GetConfigOrDefault("ProfileName", string.Empty),
                FormatterCommand = AppConfig.GetConfigOrDefault("FormatterCommand", string.Empty),
                EnableCache = AppConfig.GetConfigOrDefaultBool("EnableCache", false),
                EnableLogging = AppConfig.GetConfigOrDefaultBool("EnableLogging", false),
                Port = int.TryParse(AppConfig.GetConfigOrDefault("Port", string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out port) ? port : 104
            };
        }
    }
}
