/*
 * Turns a remote license status snapshot into what a status screen shows: a monthly page quota, an
 * action link and its label, and ViewOptions for the status, retry and connection-error views.
 * CreateStatusOptions brings together DescribeStatus, FormatStatusMessage, GetActionLabel and
 * GetActionUrl. The label and the link check IsLicensed, IsNodeActive and IsOverLimit in nearly
 * the same order of precedence, so changing one usually means changing the other. Every method is
 * static and takes what it needs as parameters.
 */
using System;

namespace ApiClient
{
    public sealed partial class LicenseValidator
    {
        /// <summary>
        /// A positive MonthlyPages value always wins. Otherwise the plan code is matched against
        /// three groups of six values, giving 5000, 300 or 1000 pages. For example, with
        /// MonthlyPages 0 and a plan in the second group, the result is 300.
        /// </summary>
        private static int GetMonthlyPageQuota(LicenseValidator.RemoteStatusSnapshot snapshot, LicenseValidator.ConnectionState report)
        {
            if (snapshot != null && snapshot.MonthlyPages > 0)
            {
                return snapshot.MonthlyPages;
            }
            // A null snapshot gives an empty plan here, so the report's SourcePath is used
            // instead, when a report is given.
            string plan = NormalizeText(snapshot != null ? snapshot.PlanCode : string.Empty);
            if (IsNullOrEmptyText(plan) && report != null)
            {
                plan = NormalizeText(report.SourcePath);
            }
            if (AreEqual(plan, Module.p<string>(680747478u))
                || AreEqual(plan, Module.p<string>(560290220u))
                || AreEqual(plan, Module.r<string>(550675574u))
                || AreEqual(plan, Module.p<string>(3031074849u))
                || AreEqual(plan, Module.t<string>(3518160922u))
                || AreEqual(plan, Module.t<string>(1662880096u)))
            {
                return 5000;
            }
            if (AreEqual(plan, Module.r<string>(3384236542u))
                || AreEqual(plan, Module.t<string>(828910261u))
                || AreEqual(plan, Module.q<string>(1061551553u))
                || AreEqual(plan, Module.s<string>(1686894833u))
                || AreEqual(plan, Module.t<string>(1804784849u))
                || AreEqual(plan, Module.t<string>(1952285146u)))
            {
                return 300;
            }
            if (AreEqual(plan, Module.r<string>(3933098398u))
                || AreEqual(plan, Module.s<string>(2488617074u))
                || AreEqual(plan, Module.r<string>(3361923620u))
                || AreEqual(plan, Module.p<string>(631597767u))
                || AreEqual(plan, Module.s<string>(2919489873u))
                || AreEqual(plan, Module.q<string>(41169214u)))
            {
                return 1000;
            }
            // An unmatched plan returns the remaining count rather than a quota, and returns 0
            // when there is no snapshot.
            return snapshot != null ? snapshot.MonthlyRemaining : 0;
        }

        /// <summary>
        /// Empty input returns a fixed value. Otherwise two substrings are removed before trimming,
        /// so the surrounding whitespace left behind by the removals is also stripped.
        /// </summary>
        private static string CleanText(string text)
        {
            if (IsNullOrEmptyText(text))
            {
                return Module.q<string>(3933956855u);
            }
            return TrimText(ReplaceText(ReplaceText(text, Module.t<string>(3864193463u), string.Empty), Module.t<string>(545100755u), string.Empty));
        }

        /// <summary>
        /// The limit is exceeded when either printer count is above a bound from the status report,
        /// and each check is skipped when its flag is set. For example, with IsRetry false,
        /// RangeStart 2 and three printers, the result is true.
        /// </summary>
        private static bool IsOverLimit(LicenseValidator.RemoteStatusSnapshot snapshot)
        {
            LicenseValidator.ConnectionState report = BuildStatusReport(snapshot);
            string[] printers = GetPrinterNames();
            string[] configured = GetConfiguredPrinterNames();
            if (!report.IsRetry && printers.Length > report.RangeStart)
            {
                return true;
            }
            if (!report.IsEnabled && configured.Length > report.RangeEnd)
            {
                return true;
            }
            return false;
        }

        private static string GetActionUrl(LicenseValidator.RemoteStatusSnapshot snapshot)
        {
            if (snapshot == null)
            {
                return string.Empty;
            }
            // For a licensed snapshot only the transfer link matters, and a fixed fallback is used
            // when that link is empty.
            if (IsLicensed(snapshot))
            {
                return IsNullOrEmptyText(snapshot.TransferRequestUrl) ? Module.r<string>(4223166384u) : snapshot.TransferRequestUrl;
            }
            if (IsSnapshotAvailable(snapshot))
            {
                // The order here is subscribe, then top-up, then portal. If all three are empty,
                // control falls through to the node checks below instead of returning.
                if (!IsNullOrEmptyText(snapshot.SubscribeUrl))
                {
                    return snapshot.SubscribeUrl;
                }
                if (!IsNullOrEmptyText(snapshot.TopupUrl))
                {
                    return snapshot.TopupUrl;
                }
                if (!IsNullOrEmptyText(snapshot.PortalUrl))
                {
                    return snapshot.PortalUrl;
                }
            }
            // An inactive node sends the user to the portal first. A null SubscribeUrl becomes an
            // empty string, so callers never receive null.
            if (!IsNodeActive(snapshot))
            {
                if (!IsNullOrEmptyText(snapshot.PortalUrl))
                {
                    return snapshot.PortalUrl;
                }
                return snapshot.SubscribeUrl ?? string.Empty;
            }
            // The upgrade link is offered before the portal when the printer limit is exceeded,
            // and again later when no total remains.
            if (IsOverLimit(snapshot) && !IsNullOrEmptyText(snapshot.UpgradeUrl))
            {
                return snapshot.UpgradeUrl;
            }
            if (snapshot.SubscriptionActive && !IsNullOrEmptyText(snapshot.PortalUrl))
            {
                return snapshot.PortalUrl;
            }
            if (snapshot.TotalRemaining <= 0 && !IsNullOrEmptyText(snapshot.UpgradeUrl))
            {
                return snapshot.UpgradeUrl;
            }
            if (!IsNullOrEmptyText(snapshot.SubscribeUrl))
            {
                return snapshot.SubscribeUrl;
            }
            if (!IsNullOrEmptyText(snapshot.TopupUrl))
            {
                return snapshot.TopupUrl;
            }
            return string.Empty;
        }

        /// <summary>
        /// This keeps GetActionUrl's precedence so the label matches the link: no snapshot, an
        /// inactive node and the default case share one label. The over-limit label is the same
        /// value used in the retry and connection-error views.
        /// </summary>
        private static string GetActionLabel(LicenseValidator.RemoteStatusSnapshot snapshot)
        {
            if (snapshot == null)
            {
                return Module.t<string>(2349349634u);
            }
            if (IsLicensed(snapshot))
            {
                return Module.r<string>(743673343u);
            }
            if (!IsNodeActive(snapshot))
            {
                return Module.t<string>(2349349634u);
            }
            if (!snapshot.SubscriptionActive)
            {
                return Module.s<string>(2777650490u);
            }
            if (IsOverLimit(snapshot))
            {
                return Module.r<string>(2034394824u);
            }
            return Module.t<string>(2349349634u);
        }

        private static bool IsNodeActive(LicenseValidator.RemoteStatusSnapshot snapshot)
        {
            // A revoked status outranks any NodeStatus value. A missing status counts as active.
            if (HasRevokedStatus(snapshot))
            {
                return false;
            }
            if (snapshot == null || IsNullOrEmptyText(snapshot.NodeStatus))
            {
                return true;
            }
            // This is a case-insensitive ordinal match against a single accepted status.
            return StringEquals(snapshot.NodeStatus, Module.t<string>(4204630460u), StringComparison.OrdinalIgnoreCase);
        }

        private static ViewOptions CreateConnectionErrorOptions(string host, string path, bool isRetry)
        {
            // The message depends on whether this is a retry, and the link is built from the host
            // and path that failed.
            return new ViewOptions(Module.t<string>(1281930189u), false, isRetry ? Module.p<string>(3107216435u) : Module.t<string>(1225974749u), Module.p<string>(3962906999u), Module.r<string>(2034394824u), AppConfig.BuildPrimaryUrl(host, path));
        }

        private static ViewOptions CreateStatusOptions(LicenseValidator.RemoteStatusSnapshot snapshot)
        {
            return new ViewOptions(DescribeStatus(snapshot), false, FormatStatusMessage(snapshot, BuildStatusReport(snapshot)), Module.r<string>(1018104271u), GetActionLabel(snapshot), GetActionUrl(snapshot));
        }

        private static ViewOptions CreateRetryOptions(LicenseValidator.RemoteStatusSnapshot snapshot, int seconds)
        {
            // The wait in seconds is passed through MaxValue with 0 and formatted with the
            // invariant culture, so the text does not depend on the user's locale settings.
            string message = FormatText(GetInvariantCulture(), Module.p<string>(867678244u), new object[]
            {
                MaxValue(0, seconds)
            });
            return new ViewOptions(DescribeStatus(snapshot), false, message, Module.s<string>(3271223971u), Module.r<string>(2034394824u), GetActionUrl(snapshot));
        }
    }
}
