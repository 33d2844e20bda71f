/*
 * Verifies signed offline license and recharge files, and sends authorization, mutation, status
 * and printer-refresh requests. ValidateLicenseFields checks a payload against its signature. It
 * chooses by algorithm name between an RSA check against a configured public key and an HMAC
 * comparison, and a payload is decoded from base64url only after it passes. The public entry
 * points fill a small state object and hand one of its methods to RunLocked, which runs it under
 * the lock. Authorization requests carry printer names read from the print service configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
namespace ApiClient
{
    public sealed partial class LicenseValidator
    {
        /// <summary>
        /// Reads the file as UTF-8 JSON and throws ApiException instead of returning null. A null
        /// file, a version other than 1, or a blank payload or signature all raise one error. A
        /// failed signature raises a different one.
        /// </summary>
        private static OfflineRechargePayload DecodeRechargePayload(string path)
        {
            var offlineFile = JsonConvert.DeserializeObject<OfflineRechargeFile>(ReadFileText(path, GetUtf8Encoding()));
            if (offlineFile == null || offlineFile.Version != 1)
                throw new ApiException(Module.s<string>(827826560u));
            if (IsBlank(offlineFile.Payload) || IsBlank(offlineFile.Signature))
                throw new ApiException(Module.s<string>(827826560u));
            if (!ValidateLicenseFields(offlineFile.Algorithm, offlineFile.Payload, offlineFile.Signature))
                throw new ApiException(Module.s<string>(1054159294u));
            // The signature covers the encoded payload text, so checking it first means only
            // signed content is ever deserialized.
            var payload = JsonConvert.DeserializeObject<OfflineRechargePayload>(DecodeBytes(GetUtf8Encoding(), DecodeBase64Url(offlineFile.Payload)));
            if (payload == null)
            {
                throw new ApiException(Module.p<string>(3141864029u));
            }

            return payload;
        }

        /// <summary>
        /// Treats state.validUntil as newline-separated entries and looks for an exact,
        /// case-sensitive match without trimming, so an entry "abc\r" does not match "abc". Returns
        /// false for a null state, empty text or an empty name.
        /// </summary>
        private static bool ContainsLine(CachedLicenseState state, string name)
        {
            if (state == null || IsNullOrEmptyText(state.validUntil)) return false;
            if (IsNullOrEmptyText(name)) return false;
            return SplitText(state.validUntil, new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Any(x => x == name);
        }

        /// <summary>
        /// Trims the existing entries and drops blank ones, but appends line as given. Only the
        /// newest 200 entries are kept: with 200 existing entries the new one makes 201, and
        /// Skip(1) drops the oldest. Duplicates are kept.
        /// </summary>
        private static string AppendCappedLine(string existing, string line)
        {
            List<string> lines = new List<string>();
            if (!IsNullOrEmptyText(existing))
            {
                lines.AddRange(SplitText(existing, new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)));
            }
            lines.Add(line);
            if (lines.Count > 200)
            {
                lines = lines.Skip(lines.Count - 200).ToList();
            }
            return JoinStrings(Module.t<string>(2377327354u), lines.ToArray());
        }

        /// <summary>
        /// Returns false instead of throwing when the file is null or a field is blank, so callers
        /// can treat a missing or damaged file as unlicensed.
        /// </summary>
        private static bool VerifyLicenseFile(OfflineLicenseFile licenseFile)
        {
            if (licenseFile == null) return false;
            if (IsBlank(licenseFile.Payload)) return false;
            if (IsBlank(licenseFile.Signature)) return false;

            return ValidateLicenseFields(licenseFile.Algorithm, licenseFile.Payload, licenseFile.Signature);
        }

        /// <summary>
        /// A blank algorithm falls back to a default name, and any other name is trimmed and
        /// compared case-insensitively. Names matching neither branch are logged and rejected
        /// rather than accepted.
        /// </summary>
        private static bool ValidateLicenseFields(string algorithm, string payload, string signature)
        {
            if (IsBlank(payload)) return false;
            if (IsBlank(signature)) return false;
            var algorithmName = IsBlank(algorithm) ? Module.t<string>(4165461652u) : TrimText(algorithm);
            if (StringEquals(algorithmName, Module.p<string>(1415171463u), StringComparison.OrdinalIgnoreCase))
            {
                return VerifyRsaSignature(payload, signature);
            }
            if (StringEquals(algorithmName, Module.r<string>(3301660718u), StringComparison.OrdinalIgnoreCase))
            {
                return CompareHashedValues(payload, signature);
            }
            LogWarning(GetLogger(), ConcatThree(Module.p<string>(719419790u), algorithmName, Module.t<string>(113790952u)));
            return false;
        }

        /// <summary>
        /// The public key XML comes from AppConfig.DecodedSetting, and a blank key is logged and
        /// rejected. The bytes checked are the UTF-8 bytes of the payload string as it stands,
        /// still base64url text. The signature is base64url-decoded first. Bad base64, a malformed
        /// key or any other exception is logged and yields false.
        /// </summary>
        private static bool VerifyRsaSignature(string payload, string signature)
        {
            var verified = false;
            var publicKeyXml = AppConfig.DecodedSetting;
            if (IsBlank(publicKeyXml))
            {
                LogWarning(GetLogger(), Module.t<string>(846368944u));
                return false;
            }
            try
            {
                var signatureBytes = DecodeBase64Url(signature);
                var payloadBytes = GetBytes(GetUtf8Encoding(), payload ?? string.Empty);
                using (RSACryptoServiceProvider rsa = CreateRsaProvider())
                {
                    LoadRsaXml(rsa, publicKeyXml);
                    verified = VerifyRsaSignature(rsa, payloadBytes, MapCryptoName(Module.r<string>(1417451537u)), signatureBytes);
                }
            }
            catch (Exception ex)
            {
                LogWarning(GetLogger(), AppendText(Module.p<string>(1847850784u), GetExceptionMessage(ex)));
                verified = false;
            }
            return verified;
        }

        /// <summary>
        /// Computes an HMAC from the UTF-8 bytes of AppConfig.ServiceEndpoint and of the payload,
        /// then compares its lowercase hex with the trimmed, lowercased signature, so hex letter
        /// case in the signature does not matter.
        /// </summary>
        private static bool CompareHashedValues(string payload, string signature) => StringEquals(ToLowerInvariantText(ToHexString(ComputeHmac(GetBytes(GetUtf8Encoding(), AppConfig.ServiceEndpoint ?? string.Empty), GetBytes(GetUtf8Encoding(), payload ?? string.Empty)))), ToLowerInvariantText(TrimText(signature ?? string.Empty)), StringComparison.Ordinal);

        /// <summary>
        /// Maps the URL-safe '-' and '_' back to '+' and '/'. It then pads by the length modulo 4,
        /// for example a 6-character value (remainder 2) gets two characters appended and a
        /// 7-character value gets one.
        /// </summary>
        private static byte[] DecodeBase64Url(string value)
        {
            var base64 = ReplaceChars(ReplaceChars(value ?? string.Empty, '-', '+'), '_', '/');
            int remainder = GetLength(base64) % 4;
            if (remainder == 2)
            {
                base64 = AppendText(base64, Module.t<string>(551368350u));
            }
            if (remainder == 3)
            {
                base64 = AppendText(base64, Module.r<string>(4124953502u));
            }
            return FromBase64(base64);
        }

        /// <summary>
        /// Posts the code, client id, quantity and four optional strings, with null turned into
        /// empty. It also sends two printer name lists and their counts, both read from
        /// Config.Instance.Printers through different helpers.
        /// </summary>
        private AuthorizeApiResponse RequestAuthorization(string code, string clientId, int quantity, string extra1, string extra2, string extra3, string extra4)
        {
            var printerNames = GetPrinterNames();
            var configuredPrinterNames = GetConfiguredPrinterNames();
            var parameters = new Dictionary<string, object>
            {
                { Module.r<string>(2167129691u), code },
                { Module.q<string>(807191642u), clientId },
                { Module.s<string>(1379120142u), quantity },
                { Module.t<string>(2168276073u), extra1 ?? string.Empty },
                { Module.q<string>(2015958090u), extra2 ?? string.Empty },
                { Module.q<string>(1808047934u), extra3 ?? string.Empty },
                { Module.t<string>(556963894u), extra4 ?? string.Empty },
                { Module.p<string>(3048398646u), printerNames },
                { Module.r<string>(3250359010u), configuredPrinterNames },
                { Module.p<string>(3217196294u), printerNames.Length },
                { Module.s<string>(1030063369u), configuredPrinterNames.Length }
            };
            return PostJson<AuthorizeApiResponse>(Module.p<string>(3863798256u), parameters);
        }

        /// <summary>
        /// Posts a single id field and returns the parsed response.
        /// </summary>
        private MutationApiResponse SendMutationById(string id)
        {
            var parameters = new Dictionary<string, object> { { Module.p<string>(2833666684u), id } };
            return PostJson<MutationApiResponse>(Module.t<string>(409463597u), parameters);
        }

        /// <summary>
        /// Same request shape as SendMutationById, but keyed by token and sent to its own endpoint.
        /// </summary>
        private MutationApiResponse SendMutationByToken(string token)
        {
            var parameters = new Dictionary<string, object> { { Module.t<string>(653432244u), token } };
            return PostJson<MutationApiResponse>(Module.r<string>(1462077381u), parameters);
        }

        /// <summary>
        /// Returns 1 when the locked snapshot is not visible and 0 otherwise.
        /// </summary>
        public int CheckStatusCode()
        {
            if (!GetStateSnapshot().IsVisible)
            {
                return 1;
            }
            return 0;
        }

        public ViewOptions GetStateSnapshot() => RunLocked<ViewOptions>(LoadRemoteStatus);

        /// <summary>
        /// A blank key returns false without taking the lock. Otherwise the cached-flag lookup runs
        /// under RunLocked.
        /// </summary>
        public bool ExecuteGuarded(string key)
        {
            var lookup = new CachedFlagLookup();
            lookup.Owner = this;
            lookup.CacheKey = key;
            if (IsBlank(lookup.CacheKey))
            {
                return false;
            }
            return RunLocked<bool>(lookup.TryGetCachedFlag);
        }

        /// <summary>
        /// A minimumVersion below 1 returns ConfigEntry.Empty at once, without locking or making a
        /// request.
        /// </summary>
        public ConfigEntry SubmitSession(int minimumVersion, string endpoint, string serviceName, string resourcePath, string requestId)
        {
            var request = new SessionRequest();
            request.Owner = this;
            request.ServiceName = serviceName;
            request.MinimumVersion = minimumVersion;
            request.Endpoint = endpoint;
            request.ResourcePath = resourcePath;
            request.RequestId = requestId;
            if (request.MinimumVersion < 1)
            {
                return ConfigEntry.Empty;
            }
            return RunLocked<ConfigEntry>(request.FetchStatus);
        }

        /// <summary>
        /// The configs are passed to a state object, and its refresh runs under the same lock as
        /// the other entry points.
        /// </summary>
        public void RefreshPrinterConfigs(IEnumerable<Dicom.PrintScp.DicomPrintConfig> printConfigs)
        {
            var state = new PrinterRefreshState();
            state.Owner = this;
            state.PrintConfigs = printConfigs;
            RunLocked(new Action(state.RefreshStatus));
        }

        private static string[] GetPrinterNames()
        {
            // A missing config or printer list yields an empty array, so request payloads always
            // carry a list.
            var config = Dicom.PrintScp.Config.Instance;
            if (config?.Printers == null)
            {
                return new string[0];
            }
            return GetPrinterNames(config.Printers);
        }

        /// <summary>
        /// Drops blank names, trims the rest and removes case-insensitive duplicates, keeping the
        /// first one's casing. For example, " Lab1" and "LAB1 " give just "Lab1".
        /// </summary>
        private static string[] GetPrinterNames(IEnumerable<Dicom.PrintScp.DicomPrintConfig> printConfigs)
        {
            if (printConfigs == null)
            {
                return new string[0];
            }
            return printConfigs
                    .Select(x => x.PrinterName)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => x.Trim())
                    .Distinct(GetOrdinalIgnoreCaseComparer())
                    .ToArray();
        }

        /// <summary>
        /// Has the same null guard as GetPrinterNames but builds its list through
        /// GetDistinctPrinterNames.
        /// </summary>
        private static string[] GetConfiguredPrinterNames()
        {
            var config = Dicom.PrintScp.Config.Instance;
            if (config?.Printers == null)
            {
                return new string[0];
            }
            return GetDistinctPrinterNames(config.Printers);
        }
    }
}
