/*
 * Fetches version metadata as JSON from the configured update URL and decides whether a newer or
 * required build exists. CheckForUpdate is reached through a single shared instance. It returns
 * null when the feature is off, the reply is incomplete, no update applies or anything throws.
 * Otherwise it packs the flags, versions, download URL, hash and notes into a
 * WordColoringRuleData.
 */
using Dicom;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Reflection;
namespace ApiClient
{
    public sealed class UpdateChecker
    {
        private UpdateChecker()
        {
        }
        private static readonly UpdateChecker instance = new UpdateChecker();
        public static UpdateChecker Instance
        {
            get
            {
                return instance;
            }
        }
        
        public WordColoringRuleData CheckForUpdate()
        {
            if (!AppConfig.IsFeatureEnabled) return null;

            try
            {
                // OR-ing adds TLS 1.2 to the protocols already enabled rather than replacing them.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                string json;
                using (var wc = new WebClient())
                {
                    wc.Headers[HttpRequestHeader.Accept] = "application/json";
                    json = wc.DownloadString(AppConfig.UpdateUrl);
                }
                var response = JsonConvert.DeserializeObject<VersionResponse>(json);
                // A reply is usable only with ok set and non-blank latest_version and
                // download_url; minimum_version may be missing, which only turns off the
                // minimum-version check.
                if (response == null || !response.Succeeded || string.IsNullOrWhiteSpace(response.LatestVersion) || string.IsNullOrWhiteSpace(response.DownloadUrl)) return null;

                System.Version currentVer = GetCurrentVersion();
                System.Version servVer = ParseVersion(response.LatestVersion);
                System.Version minVer = ParseVersion(response.MinimumVersion);

                bool hasUpdate = servVer != null && currentVer != null && servVer.CompareTo(currentVer) > 0;
                // A mandatory flag forces the update even when hasUpdate is false, so the result
                // can carry forceUpdate without a newer version.
                bool forceUpdate = response.Mandatory || (currentVer != null && minVer != null && currentVer.CompareTo(minVer) < 0);
                if (!hasUpdate && !forceUpdate) return null;

                return new WordColoringRuleData(hasUpdate, forceUpdate, response.LatestVersion, response.MinimumVersion, response.DownloadUrl, response.Sha256, response.ReleaseNotes);
            }
            catch (Exception ex) { Debug.Log.Warn("Update check failed: " + ex.Message); return null; }
        }
        private static System.Version GetCurrentVersion()
        {
            System.Version v;
            try { v = Assembly.GetExecutingAssembly().GetName().Version; } catch { v = new System.Version(0, 0, 0, 0); }
            return v;
        }
        
        static System.Version ParseVersion(string s)
        {
            System.Version v;
            // Null becomes empty and fails parsing; at least major and minor are required, so "5"
            // also yields null.
            if (!System.Version.TryParse((s ?? string.Empty).Trim(), out v)) return null;
            return v;
        }
        [JsonObject(MemberSerialization.OptIn)]
        private sealed class VersionResponse
        {
            [JsonProperty("ok")] public bool Succeeded { get; set; }
            [JsonProperty("latest_version")] public string LatestVersion { get; set; }
            [JsonProperty("minimum_version")] public string MinimumVersion { get; set; }
            [JsonProperty("download_url")] public string DownloadUrl { get; set; }
            [JsonProperty("sha256")] public string Sha256 { get; set; }
            [JsonProperty("mandatory")] public bool Mandatory { get; set; }
            [JsonProperty("release_notes")] public string ReleaseNotes { get; set; }
        }
    }
}
