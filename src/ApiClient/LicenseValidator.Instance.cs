/*
 * Holds the validator's single shared instance and the mutex that serialises its licence requests.
 * It also has helpers that identify the machine and read the remote licence status. BuildMachineId
 * joins the registry machine id with two hardware ids read through WMI, and GetEncodedMachineId
 * reduces that to a short hash. IsSnapshotValid, IsLicensed and HasRevokedStatus each answer false
 * for a null snapshot, so callers need not test for null first.
 */
using System;
using System.Threading;

namespace ApiClient
{
    public sealed partial class LicenseValidator
    {
        /// <summary>
        /// Every public call waits at most this long for the lock that serialises the licence
        /// requests of this process.
        /// </summary>
        private const int TimeoutMilliseconds = 30000;

        /// <summary>
        /// Returned by Instance. The constructor is private, so this property is how callers reach
        /// the validator.
        /// </summary>
        private static readonly LicenseValidator instance;

        private static readonly byte[] protectionEntropy;

        private static readonly DateTime UnixEpoch;

        private readonly Mutex instanceMutex;

        private LicenseValidator()
        {
            instanceMutex = CreateMutex(false, null);
        }

        public static LicenseValidator Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The registry machine id and the hardware ids joined; when none of them can be read,
        /// the machine name stands in.
        /// </summary>
        internal string BuildMachineId()
        {
            string[] parts = new string[]
            {
                ReadMachineId(),
                QueryWmiProperty("Win32_ComputerSystemProduct", "UUID"),
                QueryWmiProperty("Win32_BaseBoard", "SerialNumber")
            };
            // The parts are concatenated only to test whether all three are blank. A single
            // readable part is enough for the joined form to be used instead of the machine name.
            if (IsBlank(ConcatStrings(parts)))
            {
                return GetMachineName();
            }
            return JoinStrings("-", parts);
        }

        internal static string GetEncodedMachineId(string machineId)
        {
            return ComputeShortHash(machineId);
        }

        internal string GetEncodedMachineId()
        {
            return GetEncodedMachineId(BuildMachineId());
        }

        private static string GetModuleName()
        {
            return ToStringValue(GetVersion(GetAssemblyName(GetAssembly(GetTypeFromHandle(typeof(LicenseValidator).TypeHandle)))));
        }

        private static string NormalizeText(string text)
        {
            return text == null ? string.Empty : TrimText(text);
        }

        private static bool IsSnapshotValid(RemoteStatusSnapshot snapshot)
        {
            // A snapshot is valid only when the service named a licensed node; one without
            // LicensedNodeId is not.
            return snapshot != null && snapshot.LicensedNodeId.HasValue;
        }

        private static bool IsLicensed(RemoteStatusSnapshot snapshot)
        {
            return snapshot != null && snapshot.TransferAvailable;
        }

        private static bool HasRevokedStatus(RemoteStatusSnapshot snapshot)
        {
            // Either the node or the subscription being marked revoked counts, in any letter case.
            return snapshot != null
                && (StringEquals(snapshot.NodeStatus, "revoked", StringComparison.OrdinalIgnoreCase)
                    || StringEquals(snapshot.SubscriptionStatus, "revoked", StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsSnapshotUsable(RemoteStatusSnapshot snapshot)
        {
            // Usable means at least one day of offline grace is left.
            return GetOfflineGraceDays(snapshot) >= 1;
        }

        private static bool IsSnapshotRechargeable(RemoteStatusSnapshot snapshot)
        {
            // Rechargeable when the monthly quota worked out from the snapshot and its status
            // report is positive.
            return GetMonthlyPageQuota(snapshot, BuildStatusReport(snapshot)) > 0;
        }

        private static string DescribeStatus(RemoteStatusSnapshot snapshot)
        {
            return CleanText(snapshot != null ? snapshot.PlanName : null);
        }

        private static string FormatStatusDetails(RemoteStatusSnapshot snapshot, ConnectionState report)
        {
            // Formats with the invariant culture. A null snapshot shows 0 for each remaining
            // count, while the quota still comes from GetMonthlyPageQuota.
            return FormatText(GetInvariantCulture(), "{0} pages a month, {1} left this month, {2} top-up, {3} in all", new object[]
            {
                GetMonthlyPageQuota(snapshot, report),
                snapshot != null ? snapshot.MonthlyRemaining : 0,
                snapshot != null ? snapshot.TopupRemaining : 0,
                snapshot != null ? snapshot.TotalRemaining : 0
            });
        }
    }
}
