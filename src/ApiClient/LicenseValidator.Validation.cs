/*
 * Checks and imports license data from two sources: a cached state holding snapshot JSON that can
 * be reused offline within a grace window, and a signed offline license file whose Base64Url
 * payload is verified before SaveStatusLog stores it. FetchRemoteStatus loads the cache, checks
 * that it belongs to the given serial and machine, parses the snapshot and gets the remaining
 * window from CalculateGraceDays. ApplyGracePeriod grows a cached counter that FetchRemoteStatus
 * later deducts. The two public entry points check that the given file exists, then pass the work
 * to a helper run through RunLocked.
 */
using System;
using Newtonsoft.Json;

namespace ApiClient
{
    public sealed partial class LicenseValidator
    {
        /// <summary>
        /// Returns the whole days left in an offline window that starts at the date parsed from
        /// state.nodeStatus and lasts GetOfflineGraceDays days. A null input, an unparsable date, a
        /// window under one day or a passed expiry gives 0. Example: with a 7-day window and a
        /// check 2.5 days ago, 4.5 days remain and Ceiling gives 5.
        /// </summary>
        private static int CalculateGraceDays(CachedLicenseState state, RemoteStatusSnapshot licenseStatus)
        {
            if (state == null)
            {
                return 0;
            }

            if (licenseStatus == null)
            {
                return 0;
            }

            DateTime lastCheck;
            if (!TryParseUtcDate(state.nodeStatus, out lastCheck))
            {
                return 0;
            }

            int validDays = GetOfflineGraceDays(licenseStatus);
            if (validDays < 1)
            {
                return 0;
            }

            DateTime expiry = lastCheck.AddDays(validDays);
            if (DateTime.UtcNow > expiry)
            {
                return 0;
            }

            double remaining = (expiry - DateTime.UtcNow).TotalDays;
            // When now equals expiry exactly, the check above lets it through and Ceiling of 0 is
            // 0, so Max raises a still-open window to 1.
            return Math.Max(1, (int)Math.Ceiling(remaining));
        }

        /// <summary>
        /// Returns null if the cache is absent, inactive, for other credentials, empty, unparsable
        /// or fails a snapshot check, or if no grace days remain. The out state is the loaded cache
        /// even when null is returned.
        /// </summary>
        private RemoteStatusSnapshot FetchRemoteStatus(string serial, string machineId, out CachedLicenseState state, out int graceDays)
        {
            state = LoadSettings();
            graceDays = 0;
            if (state == null)
            {
                return null;
            }

            if (!state.isActive)
            {
                return null;
            }

            if (!MatchesCredentials(state.serial, state.machineId, serial, machineId))
            {
                return null;
            }

            if (IsNullOrEmptyText(state.planCode))
            {
                return null;
            }

            RemoteStatusSnapshot licenseStatus;
            try
            {
                licenseStatus = JsonConvert.DeserializeObject<RemoteStatusSnapshot>(state.planCode);
            }
            catch (Exception ex)
            {
                LogWarning(GetLogger(), AppendText("本地授权快照读取失败: ", GetExceptionMessage(ex)));
                return null;
            }

            if (!IsSnapshotValid(licenseStatus) ||
                !IsSnapshotAvailable(licenseStatus) ||
                !licenseStatus.SubscriptionActive ||
                !IsSnapshotUsable(licenseStatus))
            {
                return null;
            }

            graceDays = CalculateGraceDays(state, licenseStatus);
            if (graceDays < 1)
            {
                return null;
            }

            // The counter built up by ApplyGracePeriod comes off both remaining counts, clamped at
            // zero. For example, TotalRemaining 10 with a counter of 3 gives 7, and with 12 gives
            // 0. This adjustment is not saved here.
            int consumedDays = MaxValue(0, state.graceDays);
            licenseStatus.MonthlyRemaining = MaxValue(0, licenseStatus.MonthlyRemaining - consumedDays);
            licenseStatus.TotalRemaining = MaxValue(0, licenseStatus.TotalRemaining - consumedDays);
            return licenseStatus;
        }

        /// <summary>
        /// Writes only for a positive amount and an active cache that matches the serial and
        /// machine. A negative stored counter counts as 0 before amount is added.
        /// </summary>
        private void ApplyGracePeriod(string serial, string machineId, int amount)
        {
            if (amount < 1)
            {
                return;
            }

            CachedLicenseState state = LoadSettings();
            if (state == null)
            {
                return;
            }

            if (!state.isActive)
            {
                return;
            }

            if (!MatchesCredentials(state.serial, state.machineId, serial, machineId))
            {
                return;
            }

            state.graceDays = MaxValue(0, state.graceDays) + amount;
            SaveSettings(state);
        }

        /// <summary>
        /// Imports the file at AppConfig.StoragePath and returns true only if it was imported. It
        /// returns false before reading when the path is blank or missing, or when an active
        /// matching cache already has a snapshot.
        /// </summary>
        private bool IsLicenseValid(string serial, string machineId)
        {
            string secretPath = AppConfig.StoragePath;
            if (IsBlank(secretPath))
            {
                return false;
            }

            if (!FileExists(secretPath))
            {
                return false;
            }

            CachedLicenseState state = LoadSettings();
            if (state != null &&
                state.isActive &&
                MatchesCredentials(state.serial, state.machineId, serial, machineId) &&
                !IsNullOrEmptyText(state.planCode))
            {
                return false;
            }

            try
            {
                // The envelope must be version 1 with a non-blank payload and signature, and the
                // payload is decoded only after the signature is verified.
                OfflineLicenseFile envelope = JsonConvert.DeserializeObject<OfflineLicenseFile>(
                    ReadFileText(secretPath, GetUtf8Encoding()));
                if (envelope == null ||
                    envelope.Version != 1 ||
                    IsBlank(envelope.Payload) ||
                    IsBlank(envelope.Signature))
                {
                    return false;
                }

                if (!VerifyLicenseFile(envelope))
                {
                    LogWarning(GetLogger(), "离线授权文件签名校验失败。");
                    return false;
                }

                RemoteStatusSnapshot status = JsonConvert.DeserializeObject<RemoteStatusSnapshot>(
                    DecodeBytes(GetUtf8Encoding(), DecodeBase64Url(envelope.Payload)));
                if (!IsSnapshotValid(status) ||
                    !IsSnapshotAvailable(status) ||
                    !status.SubscriptionActive ||
                    !IsSnapshotUsable(status))
                {
                    return false;
                }

                // A correctly signed file that names another serial or machine is still rejected.
                if (!MatchesCredentials(status.Serial, status.MachineId, serial, machineId))
                {
                    LogWarning(GetLogger(), "离线授权文件与当前设备不匹配。");
                    return false;
                }

                SaveStatusLog(serial, machineId, status);
                LogInfo(GetLogger(), ConcatThree("已导入离线授权文件: ", secretPath, "。"));
                return true;
            }
            catch (Exception ex)
            {
                LogWarning(GetLogger(), AppendText("读取离线授权文件失败: ", GetExceptionMessage(ex)));
                return false;
            }
        }

        /// <summary>
        /// Throws LicenseException for a blank or missing path; the existence check runs before
        /// RunLocked.
        /// </summary>
        public string ResolveLicenseKey(string path)
        {
            FileCopyHelper helper = new FileCopyHelper();
            helper.FilePath = path;
            helper.Client = this;
            if (IsBlank(helper.FilePath) || !FileExists(helper.FilePath))
            {
                throw new LicenseException("授权文件不存在。");
            }

            return RunLocked<string>(new Func<string>(helper.CopyToDirectory));
        }

        /// <summary>
        /// Runs the same checks as the import in IsLicenseValid, but on a path the caller supplies
        /// and without first looking at the cached state.
        /// </summary>
        private bool TryActivateOffline(string path, string serial, string machineId)
        {
            try
            {
                OfflineLicenseFile envelope = JsonConvert.DeserializeObject<OfflineLicenseFile>(
                    ReadFileText(path, GetUtf8Encoding()));
                if (envelope == null ||
                    envelope.Version != 1 ||
                    IsBlank(envelope.Payload) ||
                    IsBlank(envelope.Signature))
                {
                    return false;
                }

                if (!VerifyLicenseFile(envelope))
                {
                    LogWarning(GetLogger(), "离线授权文件签名校验失败。");
                    return false;
                }

                RemoteStatusSnapshot status = JsonConvert.DeserializeObject<RemoteStatusSnapshot>(
                    DecodeBytes(GetUtf8Encoding(), DecodeBase64Url(envelope.Payload)));
                if (!IsSnapshotValid(status) ||
                    !IsSnapshotAvailable(status) ||
                    !status.SubscriptionActive ||
                    !IsSnapshotUsable(status))
                {
                    return false;
                }

                if (!MatchesCredentials(status.Serial, status.MachineId, serial, machineId))
                {
                    LogWarning(GetLogger(), "离线激活文件与当前设备不匹配。");
                    return false;
                }

                SaveStatusLog(serial, machineId, status);
                LogInfo(GetLogger(), ConcatThree("离线激活成功: ", path, "。"));
                return true;
            }
            catch (Exception ex)
            {
                LogWarning(GetLogger(), AppendText("离线激活失败: ", GetExceptionMessage(ex)));
                return false;
            }
        }

        /// <summary>
        /// Follows the same pattern as ResolveLicenseKey, returning the result of
        /// PrintJobBuilder.BuildPrintJob run through RunLocked.
        /// </summary>
        public LicenseResult QueryLicenseStatus(string path)
        {
            PrintJobBuilder builder = new PrintJobBuilder();
            builder.Client = this;
            builder.FilePath = path;
            if (IsBlank(builder.FilePath) || !FileExists(builder.FilePath))
            {
                throw new LicenseException("授权状态文件不存在。");
            }

            return RunLocked<LicenseResult>(new Func<LicenseResult>(builder.BuildPrintJob));
        }
    }
}
