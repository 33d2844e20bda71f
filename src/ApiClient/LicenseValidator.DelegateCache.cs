/*
 * Nested helper classes of LicenseValidator that each hold the state one license operation needs
 * and then run it against their Owner. Each operation rebuilds the machine id, encodes it and
 * fetches a remote status snapshot. When the snapshot is invalid, the code falls back to a cached
 * state. SessionRequest reserves a license session through an authorization request,
 * PrinterRefreshState revalidates the print configurations, and CachedFlagLookup reads one feature
 * flag. Callers must set the public fields before calling the worker method, because a null Owner
 * fails at its first call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dicom.PrintScp;
using NLog;

namespace ApiClient;

public sealed partial class LicenseValidator
{
	private sealed partial class DelegateCache
	{
		/// <summary>
		/// Same result as TrimText, since both go through TrimString, so a null value throws
		/// instead of returning empty.
		/// </summary>
		internal string NormalizeText(string value)
		{
			return TrimString(value);
		}

		/// <summary>
		/// A null config yields an empty string, but a config whose AETitle is null still returns
		/// null.
		/// </summary>
		internal string GetAeTitle(DicomPrintConfig config)
		{
			if (config == null)
			{
				return string.Empty;
			}
			return config.AETitle;
		}

		/// <summary>
		/// True only when the value has at least one non-whitespace character, so null, "" and "  "
		/// all give false.
		/// </summary>
		internal bool HasContent(string value)
		{
			return !IsBlank(value);
		}

		internal string TrimText(string value)
		{
			return TrimString(value);
		}

		internal static string TrimString(string value)
		{
			return value.Trim();
		}

		internal static int GetLength(string value)
		{
			return value.Length;
		}

		internal static bool IsBlank(string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}
	}

	private sealed class CachedFlagLookup
	{
		public LicenseValidator Owner;

		public string CacheKey;

		public CachedFlagLookup()
		{
		}

		/// <summary>
		/// Returns true only when the snapshot is valid, Features is non-null and CacheKey maps to
		/// true; any failed step gives false, not an exception. The IsLicenseValid result is
		/// discarded, so only its side effects matter here.
		/// </summary>
		internal bool TryGetCachedFlag()
		{
			string machineId = Owner.BuildMachineId();
			string encodedId = LicenseValidator.GetEncodedMachineId(machineId);
			Owner.IsLicenseValid(encodedId, machineId);
			RemoteStatusSnapshot snapshot = Owner.FetchRemoteStatus(encodedId, machineId, false);
			if (!LicenseValidator.IsSnapshotValid(snapshot) || snapshot.Features == null)
			{
				return false;
			}
			bool value;
			bool found = snapshot.Features.TryGetValue(CacheKey, out value);
			// Non-short-circuit AND is harmless here, because a missing key leaves value at false;
			// for example, an absent key gives false & false, which is false.
			return found & value;
		}
	}

	private sealed class SessionRequest
	{
		public LicenseValidator Owner;

		public string ServiceName;

		public string ResourcePath;

		public string RequestId;

		public int MinimumVersion;

		public string Endpoint;

		public SessionRequest()
		{
		}

		/// <summary>
		/// A valid snapshot leads to an authorization request whose reservation id goes into the
		/// result. An invalid snapshot takes the cached fallback, which returns with an empty
		/// reservation id and the fallback flag set to true. Every failure throws LicenseException.
		/// </summary>
		internal SessionResult FetchStatus()
		{
			string machineId = Owner.BuildMachineId();
			string encodedId = LicenseValidator.GetEncodedMachineId(machineId);
			Owner.IsLicenseValid(encodedId, machineId);
			RemoteStatusSnapshot snapshot = Owner.FetchRemoteStatus(encodedId, machineId, false);
			if (LicenseValidator.IsSnapshotValid(snapshot))
			{
				Owner.SaveStatusLog(encodedId, machineId, snapshot);
				LicenseValidator.ReportPrinterStatus(snapshot, ServiceName, ResourcePath, RequestId);
			}
			else
			{
				// The settings check runs first, so a settings mismatch is reported even when a
				// non-null invalid snapshot also exists.
				if (!Owner.IsMatchingSettings(encodedId, machineId))
				{
					throw new LicenseException(Module.p<string>(3104394755u));
				}
				// The fallback is allowed only when no snapshot came back at all; a snapshot that
				// returned but failed validation is rejected.
				if (snapshot != null)
				{
					throw new LicenseException(Module.r<string>(3471202900u));
				}
				CachedLicenseState cachedState;
				int waitMs;
				RemoteStatusSnapshot current = Owner.FetchRemoteStatus(encodedId, machineId, out cachedState, out waitMs);
				if (current == null)
				{
					throw new LicenseException(Module.q<string>(968294437u));
				}
				LicenseValidator.ReportPrinterStatus(current, ServiceName, ResourcePath, RequestId);
				// With MinimumVersion 3, a TotalRemaining of 2 throws with both numbers in the
				// message, while 3 or more continues to the grace period.
				if (current.TotalRemaining < MinimumVersion)
				{
					throw new LicenseException(FormatMessage(GetInvariantCulture(), Module.s<string>(1984334293u), new object[] { MinimumVersion, current.TotalRemaining }));
				}
				Owner.ApplyGracePeriod(encodedId, machineId, MinimumVersion);
				GetLogger().Warn(Module.r<string>(2544164035u) + MinimumVersion.ToString(GetInvariantCulture()) + Module.s<string>(1346244104u) + waitMs.ToString(CultureInfo.InvariantCulture));
				return new SessionResult(string.Empty, MinimumVersion, Endpoint, ServiceName, true, string.Empty);
			}
			// Reached only through the valid-snapshot branch, because the fallback branch either
			// returns or throws.
			AuthorizeApiResponse response = Owner.RequestAuthorization(encodedId, machineId, MinimumVersion, Endpoint, ServiceName, ResourcePath, RequestId);
			if (response == null || !response.IsOk)
			{
				throw new LicenseException(Module.t<string>(3059545450u));
			}
			if (response.IsAllowed)
			{
				// An allowed response without a reservation id counts as a failure, since the
				// returned SessionResult depends on that id.
				if (IsEmptyText(response.ReservationId))
				{
					throw new LicenseException(Module.s<string>(299073785u));
				}
				// The status from the response takes priority; the earlier snapshot is saved only
				// when the response has no status.
				Owner.SaveStatusLog(encodedId, machineId, response.Status ?? snapshot);
				return new SessionResult(response.ReservationId, MinimumVersion, Endpoint, ServiceName, false, string.Empty);
			}
			// Each reason is tested against a fixed value in turn and the first match picks the
			// exception. A reason matching none of them reaches the generic exception at the end.
			if (IsEqualIgnoreCase(response.Reason, Module.r<string>(2477225269u), StringComparison.OrdinalIgnoreCase))
			{
				throw new LicenseException(Module.p<string>(874524642u));
			}
			if (IsEqualIgnoreCase(response.Reason, Module.r<string>(1312562791u), StringComparison.OrdinalIgnoreCase))
			{
				throw new LicenseException(LicenseValidator.BuildRequestArguments(response, MinimumVersion, Endpoint, ServiceName));
			}
			if (IsEqualIgnoreCase(response.Reason, Module.q<string>(2475643068u), StringComparison.OrdinalIgnoreCase))
			{
				throw new LicenseException(LicenseValidator.BuildErrorMessage(response.Status ?? snapshot, ServiceName, ResourcePath, RequestId));
			}
			if (IsEqualIgnoreCase(response.Reason, Module.q<string>(2787508302u), StringComparison.OrdinalIgnoreCase))
			{
				throw new LicenseException(Module.s<string>(2557046475u));
			}
			if (IsEqualIgnoreCase(response.Reason, Module.p<string>(1931648089u), StringComparison.OrdinalIgnoreCase))
			{
				throw new LicenseException(ConcatThree(Module.s<string>(1365359448u), LicenseValidator.DescribeStatus(response.Status ?? snapshot), Module.q<string>(1975036119u)));
			}
			throw new LicenseException(Module.s<string>(4015974249u));
		}

		/// <summary>
		/// The comparison rule comes from the caller; every call in this class passes
		/// OrdinalIgnoreCase.
		/// </summary>
		internal static bool IsEqualIgnoreCase(string left, string right, StringComparison comparison)
		{
			return string.Equals(left, right, comparison);
		}

		internal static string ConcatThree(string first, string second, string third)
		{
			return first + second + third;
		}

		internal static bool IsEmptyText(string value)
		{
			return string.IsNullOrEmpty(value);
		}

		internal static CultureInfo GetInvariantCulture()
		{
			return CultureInfo.InvariantCulture;
		}

		internal static string FormatMessage(IFormatProvider provider, string format, object[] args)
		{
			return string.Format(provider, format, args);
		}

		internal static Logger GetLogger()
		{
			return Dicom.Debug.Log;
		}
	}

	private sealed class PrinterRefreshState
	{
		public LicenseValidator Owner;

		public IEnumerable<DicomPrintConfig> PrintConfigs;

		public PrinterRefreshState()
		{
		}

		/// <summary>
		/// Tries the snapshot fetch with false and then with true, and saves only a valid result
		/// before checking the printers. The cached fallback is used only when no snapshot came
		/// back and the settings match. Otherwise it only logs a warning, so this method itself
		/// never throws for license failures.
		/// </summary>
		internal void RefreshStatus()
		{
			string machineId = Owner.BuildMachineId();
			string encodedId = LicenseValidator.GetEncodedMachineId(machineId);
			RemoteStatusSnapshot snapshot = Owner.FetchRemoteStatus(encodedId, machineId, false);
			if (!LicenseValidator.IsSnapshotValid(snapshot))
			{
				snapshot = Owner.FetchRemoteStatus(encodedId, machineId, true);
			}
			if (LicenseValidator.IsSnapshotValid(snapshot))
			{
				Owner.SaveStatusLog(encodedId, machineId, snapshot);
				LicenseValidator.ValidatePrinterStatus(snapshot, PrintConfigs, string.Empty, string.Empty, string.Empty);
				return;
			}
			// A non-null but invalid snapshot skips the cached fallback and goes straight to the
			// warning.
			if (snapshot == null && Owner.IsMatchingSettings(encodedId, machineId))
			{
				CachedLicenseState cachedState;
				int waitMs;
				RemoteStatusSnapshot current = Owner.FetchRemoteStatus(encodedId, machineId, out cachedState, out waitMs);
				if (current != null)
				{
					LicenseValidator.ValidatePrinterStatus(current, PrintConfigs, string.Empty, string.Empty, string.Empty);
					GetLogger().Warn(Module.s<string>(3113320638u) + waitMs.ToString(GetInvariantCulture()));
					return;
				}
			}
			Dicom.Debug.Log.Warn(Module.r<string>(1727547115u));
		}

		internal static Logger GetLogger()
		{
			return Dicom.Debug.Log;
		}

		internal static CultureInfo GetInvariantCulture()
		{
			return CultureInfo.InvariantCulture;
		}
	}

	private sealed class ActionHolder
	{
		public Action Callback;

		public ActionHolder()
		{
		}

		/// <summary>
		/// Always returns true once Callback finishes. A null Callback throws, and exceptions
		/// raised inside the callback propagate to the caller.
		/// </summary>
		internal bool InvokeCallback()
		{
			Callback();
			return true;
		}
	}
}
