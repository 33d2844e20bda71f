/*
 * Defines the JSON shapes that the license validator reads and writes, plus the read-only result
 * it hands to callers. Status and transfer-request responses each carry a RemoteStatusSnapshot,
 * whose properties pass values straight through to its backing fields. Offline license and
 * recharge files share one envelope: version, algorithm, key id, a payload string and a signature
 * string, with the recharge payload's fields described by a separate type. LicenseResult gathers
 * version, paper size, client code and page count into an object whose values cannot be changed
 * from outside once it is built.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using NLog;

namespace ApiClient
{
    public sealed partial class LicenseValidator
    {
        private sealed partial class RemoteStatusSnapshot
        {
            /// <summary>
            /// Every property here only reads and writes the backing field named in its accessors,
            /// so the value stored under a JSON key lives in that field, whatever the field is
            /// called.
            /// </summary>
            [JsonProperty("monthly_remaining")]
            public int MonthlyRemaining { get { return monthlyRemaining; } set { monthlyRemaining = value; } }

            /// <summary>
            /// topup_remaining is kept in pagesLimit and total_remaining in pagesRemaining, so code
            /// reading those two fields sees these JSON values.
            /// </summary>
            [JsonProperty("topup_remaining")]
            public int TopupRemaining { get { return pagesLimit; } set { pagesLimit = value; } }

            [JsonProperty("total_remaining")]
            public int TotalRemaining { get { return pagesRemaining; } set { pagesRemaining = value; } }

            /// <summary>
            /// The four URL keys are kept in deviceLabel, deviceName, contactEmail and
            /// contactPhone, in the order written here.
            /// </summary>
            [JsonProperty("subscribe_url")]
            public string SubscribeUrl { get { return deviceLabel; } set { deviceLabel = value; } }

            [JsonProperty("upgrade_url")]
            public string UpgradeUrl { get { return deviceName; } set { deviceName = value; } }

            [JsonProperty("topup_url")]
            public string TopupUrl { get { return contactEmail; } set { contactEmail = value; } }

            [JsonProperty("portal_url")]
            public string PortalUrl { get { return contactPhone; } set { contactPhone = value; } }

            /// <summary>
            /// Nullable, so a JSON null stays distinct from a limit of zero; max_aets is kept in
            /// endYear.
            /// </summary>
            [JsonProperty("max_printers")]
            public int? MaxPrinters { get { return maxPrinters; } set { maxPrinters = value; } }

            [JsonProperty("max_aets")]
            public int? MaxAets { get { return endYear; } set { endYear = value; } }

            /// <summary>
            /// unlimited_printers is kept in isTrial and unlimited_aets in isOffline.
            /// </summary>
            [JsonProperty("unlimited_printers")]
            public bool UnlimitedPrinters { get { return isTrial; } set { isTrial = value; } }

            [JsonProperty("unlimited_aets")]
            public bool UnlimitedAets { get { return isOffline; } set { isOffline = value; } }

            /// <summary>
            /// A JSON null sets featureFlags to null, so look-ups on this dictionary need a null
            /// check first.
            /// </summary>
            [JsonProperty("features")]
            public System.Collections.Generic.Dictionary<string, bool> Features { get { return featureFlags; } set { featureFlags = value; } }

            [JsonProperty("document_retention_days")]
            public int DocumentRetentionDays { get { return documentRetentionDays; } set { documentRetentionDays = value; } }

            [JsonProperty("included_stored_pdfs_monthly")]
            public int IncludedStoredPdfsMonthly { get { return includedStoredPdfsMonthly; } set { includedStoredPdfsMonthly = value; } }

            /// <summary>
            /// The price is a whole number of cents, for example 150 for 1.50.
            /// </summary>
            [JsonProperty("document_overage_price_cents")]
            public int DocumentOveragePriceCents { get { return documentOveragePriceCents; } set { documentOveragePriceCents = value; } }

            /// <summary>
            /// transfer_available is kept in isCached and transfer_request_url in lastError.
            /// </summary>
            [JsonProperty("transfer_available")]
            public bool TransferAvailable { get { return isCached; } set { isCached = value; } }

            [JsonProperty("transfer_request_url")]
            public string TransferRequestUrl { get { return lastError; } set { lastError = value; } }
        }

        /// <summary>
        /// With OptIn, Newtonsoft maps only the members marked JsonProperty. The payload and
        /// signature are held as plain strings, and this class does no checking of them itself.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        private sealed class OfflineLicenseFile
        {
            [JsonProperty("version")]
            public int Version { get; set; }

            [JsonProperty("algorithm")]
            public string Algorithm { get; set; }

            [JsonProperty("key_id")]
            public string KeyId { get; set; }

            [JsonProperty("payload")]
            public string Payload { get; set; }

            [JsonProperty("signature")]
            public string Signature { get; set; }
        }

        /// <summary>
        /// Same five keys as OfflineLicenseFile, but kept as its own type so the two kinds of file
        /// are deserialized separately.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        private sealed class OfflineRechargeFile
        {
            [JsonProperty("version")]
            public int Version { get; set; }

            [JsonProperty("algorithm")]
            public string Algorithm { get; set; }

            [JsonProperty("key_id")]
            public string KeyId { get; set; }

            [JsonProperty("payload")]
            public string Payload { get; set; }

            [JsonProperty("signature")]
            public string Signature { get; set; }
        }

        /// <summary>
        /// Fields carried inside a recharge file's payload. The issued and expiry times stay
        /// strings, so their format is only checked by whatever code parses them.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        private sealed class OfflineRechargePayload
        {
            [JsonProperty("serial")]
            public string Serial { get; set; }

            [JsonProperty("machine_id")]
            public string MachineId { get; set; }

            [JsonProperty("client_code")]
            public string ClientCode { get; set; }

            [JsonProperty("paper_size")]
            public string PaperSize { get; set; }

            /// <summary>
            /// A missing pages key leaves the default of 0.
            /// </summary>
            [JsonProperty("pages")]
            public int Pages { get; set; }

            [JsonProperty("recharge_code")]
            public string RechargeCode { get; set; }

            [JsonProperty("issued_at")]
            public string IssuedAt { get; set; }

            [JsonProperty("expires_at")]
            public string ExpiresAt { get; set; }
        }

        public sealed class LicenseResult
        {
            /// <summary>
            /// Null paper size or client code becomes an empty string, so readers of a
            /// LicenseResult never get null for those two.
            /// </summary>
            internal LicenseResult(int version, string paperSize, string clientCode, int pages)
            {
                Version = version;
                PaperSize = paperSize ?? string.Empty;
                ClientCode = clientCode ?? string.Empty;
                Pages = pages;
            }

            /// <summary>
            /// Private setters mean the values are fixed once the internal constructor has run.
            /// </summary>
            public int Version { get; private set; }
            public string PaperSize { get; private set; }
            public string ClientCode { get; private set; }
            public int Pages { get; private set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        private sealed class StatusApiResponse
        {
            [JsonProperty("ok")]
            public bool Ok { get; set; }

            [JsonProperty("error")]
            public string Error { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }

            /// <summary>
            /// Null when the response has no status key, so it must be checked before use, for
            /// example after an error reply.
            /// </summary>
            [JsonProperty("status")]
            public RemoteStatusSnapshot Status { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        private sealed class TransferRequestApiResponse
        {
            [JsonProperty("ok")]
            public bool Ok { get; set; }

            [JsonProperty("error")]
            public string Error { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }

            /// <summary>
            /// Nullable, so an absent request_id gives null rather than 0.
            /// </summary>
            [JsonProperty("request_id")]
            public int? RequestId { get; set; }

            [JsonProperty("status")]
            public RemoteStatusSnapshot Status { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        private sealed partial class AuthorizeApiResponse
        {
            /// <summary>
            /// Because the class is OptIn and these fields are unmarked, JSON reaches Ok and
            /// Allowed only through the IsOk and IsAllowed properties below.
            /// </summary>
            private bool Ok;
            private bool Allowed;
            private string reason2;
            private string reason;
            private int code;
            private RemoteStatusSnapshot status;
            private string error;
            private string message;

            [JsonProperty("ok")]
            public bool IsOk { get { return Ok; } set { Ok = value; } }

            [JsonProperty("allowed")]
            public bool IsAllowed { get { return Allowed; } set { Allowed = value; } }
        }
    }
}
