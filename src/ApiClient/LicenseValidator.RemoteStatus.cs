/*
 * Asks a remote licensing service about this machine and turns its answer into either a message
 * string or a set of view options, backed by a group of static helpers that pass straight through
 * to framework calls. FetchTransferResponse and LoadRemoteStatus both start by building a machine
 * id and its encoded form, and every lookup that follows gets both values. LoadRemoteStatus tries
 * its sources in a fixed order: a live licensed snapshot, a live valid snapshot (logged first), a
 * cached snapshot when the service gave nothing, local settings, and finally a generic view.
 * RemoteStatusSnapshot maps the service's snake_case JSON onto properties.
 */
namespace ApiClient
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Management;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using Dicom;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using NLog;

    public sealed partial class LicenseValidator
    {
        /// <summary>
        /// Builds a user-facing message for a transfer request. A missing response throws; every
        /// other outcome returns text and never throws from here.
        /// </summary>
        private string FetchTransferResponse()
        {
            string machineId = BuildMachineId();
            // The encoded id is computed from the raw id, so BuildMachineId must run first, and
            // both values travel in the request.
            string encodedMachineId = GetEncodedMachineId(machineId);
            // The body is a six-entry dictionary: the encoded and raw machine id, the machine name
            // (sent as an empty string when null, so the entry is never missing), the module name,
            // the printer names and the configured printer names.
            TransferRequestApiResponse response = PostJson<TransferRequestApiResponse>(
                Module.q<string>(1638474660u),
                new Dictionary<string, object>
                {
                    { Module.t<string>(1038633593u), encodedMachineId },
                    { Module.r<string>(1447582988u), machineId },
                    { Module.q<string>(599281486u), GetMachineName() ?? string.Empty },
                    { Module.s<string>(1073274638u), GetModuleName() },
                    { Module.s<string>(3374832666u), GetPrinterNames() },
                    { Module.p<string>(3431928256u), GetConfiguredPrinterNames() }
                });

            // A null result from PostJson is the only case treated as a hard failure; the
            // ApiException carries a fixed message.
            if (response == null)
            {
                throw new ApiException(Module.t<string>(664623332u));
            }

            // Ok is checked before Error, so a response that is Ok and also carries an error code
            // still counts as success.
            if (response.Ok)
            {
                // An empty or null Message falls back to a fixed success text, so callers never
                // get an empty string on this path.
                if (IsNullOrEmptyText(response.Message))
                {
                    return Module.q<string>(1657643101u);
                }

                return response.Message;
            }

            // Error codes are compared OrdinalIgnoreCase, so a difference in letter case alone
            // still matches; a null Error matches neither code and drops to the generic branch.
            if (StringEquals(response.Error, Module.r<string>(2871039336u), StringComparison.OrdinalIgnoreCase))
            {
                if (IsNullOrEmptyText(response.Message))
                {
                    return Module.q<string>(2489283725u);
                }

                return response.Message;
            }

            // For this error code the server's Message is ignored and a fixed text is always
            // returned, unlike the other branches.
            if (StringEquals(response.Error, Module.r<string>(2997098339u), StringComparison.OrdinalIgnoreCase))
            {
                return Module.r<string>(3419901192u);
            }

            // Any other failure shows the server's Message when present, otherwise a fixed
            // fallback.
            if (IsNullOrEmptyText(response.Message))
            {
                return Module.s<string>(3026149962u);
            }

            return response.Message;
        }

        /// <summary>
        /// Works out what the status view should show. It returns from the first source that gives
        /// an answer, so reordering these checks changes which state wins.
        /// </summary>
        private ViewOptions LoadRemoteStatus()
        {
            string machineId = BuildMachineId();
            string encodedMachineId = GetEncodedMachineId(machineId);

            // Called before the live fetch; its result is not read here, so any effect it has is
            // through its own side effects.
            IsLicenseValid(encodedMachineId, machineId);
            // The third argument selects this overload; the four-argument overload below reads the
            // cached copy instead.
            RemoteStatusSnapshot snapshot = FetchRemoteStatus(encodedMachineId, machineId, true);
            // A licensed snapshot returns at once and skips SaveStatusLog; only a snapshot that is
            // valid but not licensed is logged.
            if (IsLicensed(snapshot))
            {
                return CreateStatusOptions(snapshot);
            }

            if (IsSnapshotValid(snapshot))
            {
                SaveStatusLog(encodedMachineId, machineId, snapshot);
                return CreateStatusOptions(snapshot);
            }

            // The cache is consulted only when the service returned nothing. A snapshot that came
            // back but was neither licensed nor valid skips the cache and goes straight to the
            // settings check.
            if (snapshot == null)
            {
                CachedLicenseState cachedState;
                int cacheAge;
                // Besides the snapshot, the out parameters give the cached state and the cache
                // age; only the age reaches the retry view.
                RemoteStatusSnapshot cachedSnapshot = FetchRemoteStatus(encodedMachineId, machineId, out cachedState, out cacheAge);
                if (cachedSnapshot != null)
                {
                    return CreateRetryOptions(cachedSnapshot, cacheAge);
                }
            }

            // Local settings are the last fallback. The flag tells CreateConnectionErrorOptions whether
            // the service answered at all, so an offline machine and a rejected one can be shown
            // differently.
            if (IsMatchingSettings(encodedMachineId, machineId))
            {
                return CreateConnectionErrorOptions(encodedMachineId, machineId, snapshot != null);
            }

            // Reached when no snapshot, cache or matching settings applied. The false flag and the
            // URL built from both machine ids make up the generic view.
            return new ViewOptions(
                Module.p<string>(587282095u),
                false,
                Module.q<string>(1920473491u),
                Module.q<string>(1099530829u),
                Module.s<string>(2777650490u),
                AppConfig.BuildPrimaryUrl(encodedMachineId, machineId));
        }

        /// <summary>
        /// Plain holder filled through an out parameter by the cache lookup; its fields are public
        /// and have no checks, so any field can be null or zero.
        /// </summary>
        private sealed class CachedLicenseState
        {
            public bool isActive;
            public string serial;
            public string machineId;
            public string nodeStatus;
            public string planCode;
            public int graceDays;
            public string validUntil;
        }

        [JsonObject(MemberSerialization.OptIn)]
        private sealed partial class RemoteStatusSnapshot
        {
            /// <summary>
            /// Under MemberSerialization.OptIn, Json.NET reads and writes only members marked with
            /// JsonProperty. The private fields take part in JSON only through an attributed
            /// property, never on their own.
            /// </summary>
            private int? licensedNodeId;
            private string serial;
            private string machineId;
            private string nodeStatus;
            private string planCode;
            private string planName;
            private string subscriptionStatus;
            private bool subscriptionActive;
            private string licenseChannel;
            private string licenseType;
            private string commercialOfferName;
            private string commercialReference;
            private string consumablesReference;
            private string validUntil;
            private string supportOwner;
            private bool dealerManaged;
            private int offlineGraceDays;
            private long? currentPeriodEnd;
            private int monthlyPages;
            private int monthlyRemaining;
            private int pagesLimit;
            private int pagesRemaining;
            private string deviceLabel;
            private string deviceName;
            private string contactEmail;
            private string contactPhone;
            private int? maxPrinters;
            private int? endYear;
            private bool isTrial;
            private bool isOffline;
            private Dictionary<string, bool> featureFlags;
            private int documentRetentionDays;
            private int includedStoredPdfsMonthly;
            private int documentOveragePriceCents;
            private bool isCached;
            private string lastError;

            /// <summary>
            /// Nullable, so a JSON null is held as no value; when the key is absent, every property
            /// simply keeps its default (null, 0 or false).
            /// </summary>
            [JsonProperty("licensed_node_id")]
            public int? LicensedNodeId
            {
                get { return licensedNodeId; }
                set { licensedNodeId = value; }
            }

            [JsonProperty("serial")]
            public string Serial
            {
                get { return serial; }
                set { serial = value; }
            }

            [JsonProperty("machine_id")]
            public string MachineId
            {
                get { return machineId; }
                set { machineId = value; }
            }

            [JsonProperty("node_status")]
            public string NodeStatus
            {
                get { return nodeStatus; }
                set { nodeStatus = value; }
            }

            [JsonProperty("plan_code")]
            public string PlanCode
            {
                get { return planCode; }
                set { planCode = value; }
            }

            [JsonProperty("plan_name")]
            public string PlanName
            {
                get { return planName; }
                set { planName = value; }
            }

            [JsonProperty("subscription_status")]
            public string SubscriptionStatus
            {
                get { return subscriptionStatus; }
                set { subscriptionStatus = value; }
            }

            [JsonProperty("subscription_active")]
            public bool SubscriptionActive
            {
                get { return subscriptionActive; }
                set { subscriptionActive = value; }
            }

            [JsonProperty("license_channel")]
            public string LicenseChannel
            {
                get { return licenseChannel; }
                set { licenseChannel = value; }
            }

            [JsonProperty("license_type")]
            public string LicenseType
            {
                get { return licenseType; }
                set { licenseType = value; }
            }

            [JsonProperty("commercial_offer_name")]
            public string CommercialOfferName
            {
                get { return commercialOfferName; }
                set { commercialOfferName = value; }
            }

            [JsonProperty("commercial_reference")]
            public string CommercialReference
            {
                get { return commercialReference; }
                set { commercialReference = value; }
            }

            [JsonProperty("consumables_reference")]
            public string ConsumablesReference
            {
                get { return consumablesReference; }
                set { consumablesReference = value; }
            }

            /// <summary>
            /// Kept as raw text; no date parsing happens at this level, so any format the service
            /// sends is accepted.
            /// </summary>
            [JsonProperty("valid_until")]
            public string ValidUntil
            {
                get { return validUntil; }
                set { validUntil = value; }
            }

            [JsonProperty("support_owner")]
            public string SupportOwner
            {
                get { return supportOwner; }
                set { supportOwner = value; }
            }

            [JsonProperty("dealer_managed")]
            public bool DealerManaged
            {
                get { return dealerManaged; }
                set { dealerManaged = value; }
            }

            /// <summary>
            /// A plain int, so an absent key reads as 0 days rather than as unknown.
            /// </summary>
            [JsonProperty("offline_grace_days")]
            public int OfflineGraceDays
            {
                get { return offlineGraceDays; }
                set { offlineGraceDays = value; }
            }

            /// <summary>
            /// Nullable long, so an absent or null period end can be told apart from 0.
            /// </summary>
            [JsonProperty("current_period_end")]
            public long? CurrentPeriodEnd
            {
                get { return currentPeriodEnd; }
                set { currentPeriodEnd = value; }
            }

            [JsonProperty("monthly_pages")]
            public int MonthlyPages
            {
                get { return monthlyPages; }
                set { monthlyPages = value; }
            }
        }

        /// <summary>
        /// Wraps the named-mutex constructor. With initiallyOwned true, the calling thread gets
        /// ownership only if this call created the mutex; when the name already exists it is opened
        /// unowned, and this overload gives no way to tell the two cases apart.
        /// </summary>
        internal static Mutex CreateMutex(bool initiallyOwned, string name)
        {
            return new Mutex(initiallyOwned, name);
        }

        /// <summary>
        /// Returns the NetBIOS name of the local computer; FetchTransferResponse still guards the
        /// result with an empty-string fallback.
        /// </summary>
        internal static string GetMachineName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// A null array throws ArgumentNullException, while null elements inside it are joined as
        /// empty strings.
        /// </summary>
        internal static string JoinStrings(string separator, string[] values)
        {
            return string.Join(separator, values);
        }

        /// <summary>
        /// A null text throws NullReferenceException, and an empty oldValue throws
        /// ArgumentException.
        /// </summary>
        internal static string ReplaceText(string text, string oldValue, string newValue)
        {
            return text.Replace(oldValue, newValue);
        }

        /// <summary>
        /// Unlike IsNullOrEmptyText below, this also treats whitespace-only text such as "  " as
        /// blank.
        /// </summary>
        internal static bool IsBlank(string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// Encoding.UTF8 has a byte-order-mark preamble, but GetBytes never includes it, so hashes
        /// and signatures over these bytes do not depend on it.
        /// </summary>
        internal static Encoding GetUtf8Encoding()
        {
            return Encoding.UTF8;
        }

        internal static string ToUpperInvariantText(string text)
        {
            return text.ToUpperInvariant();
        }

        internal static byte[] GetBytes(Encoding encoding, string text)
        {
            return encoding.GetBytes(text);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when startIndex plus length runs past the end; for
        /// example, "abc" with start 2 and length 2 fails.
        /// </summary>
        internal static string Substring(string text, int startIndex, int length)
        {
            return text.Substring(startIndex, length);
        }

        /// <summary>
        /// String + treats null as empty, so ConcatThree(null, "a", null) gives "a".
        /// </summary>
        internal static string ConcatThree(string first, string second, string third)
        {
            return first + second + third;
        }

        internal static Type GetTypeFromHandle(RuntimeTypeHandle handle)
        {
            return Type.GetTypeFromHandle(handle);
        }

        internal static System.Reflection.Assembly GetAssembly(Type type)
        {
            return type.Assembly;
        }

        internal static System.Reflection.AssemblyName GetAssemblyName(System.Reflection.Assembly assembly)
        {
            return assembly.GetName();
        }

        internal static Version GetVersion(System.Reflection.AssemblyName assemblyName)
        {
            return assemblyName.Version;
        }

        /// <summary>
        /// A null value throws here; ConvertToString further down turns null into an empty string
        /// instead.
        /// </summary>
        internal static string ToStringValue(object value)
        {
            return value.ToString();
        }

        internal static bool IsNullOrEmptyText(string text)
        {
            return string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Two nulls compare equal, while null against any non-null string is false.
        /// </summary>
        internal static bool StringEquals(string first, string second, StringComparison comparison)
        {
            return string.Equals(first, second, comparison);
        }

        internal static System.Globalization.CultureInfo GetInvariantCulture()
        {
            return System.Globalization.CultureInfo.InvariantCulture;
        }

        internal static string FormatText(IFormatProvider provider, string format, object[] args)
        {
            return string.Format(provider, format, args);
        }

        internal static string TrimText(string text)
        {
            return text.Trim();
        }

        internal static string ToLowerInvariantText(string text)
        {
            return text.ToLowerInvariant();
        }

        /// <summary>
        /// Ordinal and case-sensitive; use StringEquals when case should be ignored.
        /// </summary>
        internal static bool AreEqual(string first, string second)
        {
            return first == second;
        }

        internal static int MaxValue(int first, int second)
        {
            return Math.Max(first, second);
        }

        internal static SecurityProtocolType GetSecurityProtocol()
        {
            return ServicePointManager.SecurityProtocol;
        }

        /// <summary>
        /// ServicePointManager.SecurityProtocol is process-wide, so a change here affects every
        /// later connection made through the framework's web stack, not just this class's requests.
        /// </summary>
        internal static void SetSecurityProtocol(SecurityProtocolType protocol)
        {
            ServicePointManager.SecurityProtocol = protocol;
        }

        internal static string ConcatStrings(string[] values)
        {
            return string.Concat(values);
        }

        internal static Stream GetResponseStream(WebResponse response)
        {
            return response.GetResponseStream();
        }

        /// <summary>
        /// The reader uses UTF-8 by default and switches encoding only if the stream starts with a
        /// byte-order mark.
        /// </summary>
        internal static StreamReader CreateStreamReader(Stream stream)
        {
            return new StreamReader(stream);
        }

        internal static string ReadToEndText(TextReader reader)
        {
            return reader.ReadToEnd();
        }

        internal static void DisposeObject(IDisposable disposable)
        {
            disposable.Dispose();
        }

        /// <summary>
        /// A null value serializes to the text "null", not to an empty string.
        /// </summary>
        internal static string SerializeToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        internal static Logger GetLogger()
        {
            return Dicom.Debug.Log;
        }

        internal static string GetExceptionMessage(Exception exception)
        {
            return exception.Message;
        }

        internal static string AppendText(string first, string second)
        {
            return first + second;
        }

        internal static void LogWarning(Logger logger, string message)
        {
            logger.Warn(message);
        }

        /// <summary>
        /// Returns null when the subkey does not exist, so callers must check before reading
        /// values.
        /// </summary>
        internal static RegistryKey OpenRegistrySubKey(RegistryKey key, string name, bool writable)
        {
            return key.OpenSubKey(name, writable);
        }

        /// <summary>
        /// Opens the subkey if it already exists, otherwise creates it; either way the key comes
        /// back writable.
        /// </summary>
        internal static RegistryKey CreateRegistrySubKey(RegistryKey key, string name)
        {
            return key.CreateSubKey(name);
        }

        internal static int MinValue(int first, int second)
        {
            return Math.Min(first, second);
        }

        internal static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        internal static string ReadFileText(string path, Encoding encoding)
        {
            return File.ReadAllText(path, encoding);
        }

        /// <summary>
        /// With Encoding.UTF8, invalid byte sequences become U+FFFD instead of throwing.
        /// </summary>
        internal static string DecodeBytes(Encoding encoding, byte[] bytes)
        {
            return encoding.GetString(bytes);
        }

        internal static void LogInfo(Logger logger, string message)
        {
            logger.Info(message);
        }

        internal static string[] SplitText(string text, char[] separators, StringSplitOptions options)
        {
            return text.Split(separators, options);
        }

        internal static RSACryptoServiceProvider CreateRsaProvider()
        {
            return new RSACryptoServiceProvider();
        }

        internal static void LoadRsaXml(System.Security.Cryptography.AsymmetricAlgorithm algorithm, string xml)
        {
            algorithm.FromXmlString(xml);
        }

        /// <summary>
        /// Returns null for a name the framework does not recognise.
        /// </summary>
        internal static string MapCryptoName(string name)
        {
            return CryptoConfig.MapNameToOID(name);
        }

        /// <summary>
        /// The hashAlgorithm argument may be a name string, a Type or a HashAlgorithm instance; a
        /// mismatched signature returns false rather than throwing.
        /// </summary>
        internal static bool VerifyRsaSignature(RSACryptoServiceProvider provider, byte[] data, object hashAlgorithm, byte[] signature)
        {
            return provider.VerifyData(data, hashAlgorithm, signature);
        }

        internal static string ReplaceChars(string text, char oldChar, char newChar)
        {
            return text.Replace(oldChar, newChar);
        }

        internal static int GetLength(string text)
        {
            return text.Length;
        }

        /// <summary>
        /// Throws FormatException on text that is not valid Base64, including a length that is not
        /// a multiple of four.
        /// </summary>
        internal static byte[] FromBase64(string text)
        {
            return Convert.FromBase64String(text);
        }

        internal static System.StringComparer GetOrdinalIgnoreCaseComparer()
        {
            return StringComparer.OrdinalIgnoreCase;
        }

        internal static string[] GetRegistryValueNames(RegistryKey key)
        {
            return key.GetValueNames();
        }

        /// <summary>
        /// With throwOnMissingValue false, deleting a missing value is silently ignored.
        /// </summary>
        internal static void DeleteRegistryValue(RegistryKey key, string name, bool throwOnMissingValue)
        {
            key.DeleteValue(name, throwOnMissingValue);
        }

        /// <summary>
        /// Uses Windows DPAPI. Unprotecting needs the same entropy and the same scope, and for
        /// CurrentUser it must run as the same user account.
        /// </summary>
        internal static byte[] ProtectData(byte[] data, byte[] entropy, DataProtectionScope scope)
        {
            return ProtectedData.Protect(data, entropy, scope);
        }

        internal static string ToBase64(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        internal static void SetRegistryValue(RegistryKey key, string name, object value, RegistryValueKind kind)
        {
            key.SetValue(name, value, kind);
        }

        /// <summary>
        /// Returns null when the value name does not exist.
        /// </summary>
        internal static object GetRegistryValue(RegistryKey key, string name)
        {
            return key.GetValue(name);
        }

        /// <summary>
        /// Throws CryptographicException when the entropy, scope or account does not match the one
        /// used to protect the data.
        /// </summary>
        internal static byte[] UnprotectData(byte[] data, byte[] entropy, DataProtectionScope scope)
        {
            return ProtectedData.Unprotect(data, entropy, scope);
        }

        internal static RegistryKey OpenRegistrySubKeyReadOnly(RegistryKey key, string name)
        {
            return key.OpenSubKey(name);
        }

        /// <summary>
        /// Unlike ToStringValue, a null value yields an empty string.
        /// </summary>
        internal static string ConvertToString(object value, IFormatProvider provider)
        {
            return Convert.ToString(value, provider);
        }

        internal static string ConcatFour(string first, string second, string third, string fourth)
        {
            return first + second + third + fourth;
        }

        internal static ManagementObjectSearcher CreateManagementSearcher(string query)
        {
            return new ManagementObjectSearcher(query);
        }

        internal static ManagementObjectCollection GetManagementObjects(ManagementObjectSearcher searcher)
        {
            return searcher.Get();
        }

        internal static ManagementObjectCollection.ManagementObjectEnumerator GetObjectEnumerator(ManagementObjectCollection collection)
        {
            return collection.GetEnumerator();
        }

        internal static ManagementBaseObject GetCurrentObject(ManagementObjectCollection.ManagementObjectEnumerator enumerator)
        {
            return enumerator.Current;
        }

        /// <summary>
        /// Throws ManagementException when the object has no property of that name; a property that
        /// exists but is unset comes back as null.
        /// </summary>
        internal static object GetManagementProperty(ManagementBaseObject managementObject, string propertyName)
        {
            return managementObject[propertyName];
        }

        internal static bool MoveNextObject(ManagementObjectCollection.ManagementObjectEnumerator enumerator)
        {
            return enumerator.MoveNext();
        }

        /// <summary>
        /// Any key length works; HMACSHA256 hashes keys longer than 64 bytes down before use.
        /// </summary>
        internal static HMACSHA256 CreateHmacSha256(byte[] key)
        {
            return new HMACSHA256(key);
        }

        internal static byte[] ComputeHash(HashAlgorithm algorithm, byte[] data)
        {
            return algorithm.ComputeHash(data);
        }

        internal static SHA256Managed CreateSha256()
        {
            return new SHA256Managed();
        }

        /// <summary>
        /// The capacity is only the initial size; the builder grows past it as needed.
        /// </summary>
        internal static StringBuilder CreateStringBuilder(int capacity)
        {
            return new StringBuilder(capacity);
        }

        /// <summary>
        /// Returns false on timeout. For a mutex, a true result means this thread now owns it and
        /// must call ReleaseMutex, and a mutex left by a thread that exited without releasing it
        /// raises AbandonedMutexException.
        /// </summary>
        internal static bool WaitOne(WaitHandle handle, int millisecondsTimeout, bool exitContext)
        {
            return handle.WaitOne(millisecondsTimeout, exitContext);
        }

        /// <summary>
        /// Throws ApplicationException when the calling thread does not own the mutex, so it must
        /// follow a successful WaitOne on the same thread.
        /// </summary>
        internal static void ReleaseMutex(Mutex mutex)
        {
            mutex.ReleaseMutex();
        }
    }
}
