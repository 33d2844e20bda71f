/*
 * Nested types for the license validator: JSON shapes for the authorize and mutation replies, a
 * fixed connection record, and small workers. The file-copy worker puts a license file at the
 * configured storage path and then runs offline activation on it. The recharge worker reads an
 * offline recharge file, adds its pages to the cached status snapshot and saves the state. Both
 * workers take the machine identity from their owning validator and throw LicenseException when
 * any check fails. The last two helpers do trimmed, case-insensitive name matching and hold
 * delegate fields for printer configs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Dicom.PrintScp;
using Newtonsoft.Json;

namespace ApiClient
{
	public sealed partial class LicenseValidator
	{
		private sealed partial class AuthorizeApiResponse
		{
			[JsonProperty("reason")]
			public string Reason
			{
				get
				{
					return reason2;
				}
				set
				{
					reason2 = value;
				}
			}

			[JsonProperty("reservation_id")]
			public string ReservationId
			{
				get
				{
					return reason;
				}
				set
				{
					reason = value;
				}
			}

			[JsonProperty("required_pages")]
			public int RequiredPages
			{
				get
				{
					return code;
				}
				set
				{
					code = value;
				}
			}

			/// <summary>
			/// This is the one nested object in the reply; it binds as a full status snapshot
			/// rather than as a string.
			/// </summary>
			[JsonProperty("status")]
			public LicenseValidator.RemoteStatusSnapshot Status
			{
				get
				{
					return status;
				}
				set
				{
					status = value;
				}
			}

			[JsonProperty("error")]
			public string Error
			{
				get
				{
					return error;
				}
				set
				{
					error = value;
				}
			}

			[JsonProperty("message")]
			public string Message
			{
				get
				{
					return message;
				}
				set
				{
					message = value;
				}
			}
		}

		/// <summary>
		/// With OptIn, Newtonsoft binds only members marked JsonProperty, so the private fields are
		/// read and written only through the three keyed properties.
		/// </summary>
		[JsonObject(MemberSerialization.OptIn)]
		private sealed class MutationResult
		{
			private string status;

			private string reservationId;

			private LicenseValidator.RemoteStatusSnapshot snapshot;

			[JsonProperty("status")]
			public string Status
			{
				get
				{
					return status;
				}
				set
				{
					status = value;
				}
			}

			[JsonProperty("reservation_id")]
			public string ReservationId
			{
				get
				{
					return reservationId;
				}
				set
				{
					reservationId = value;
				}
			}

			[JsonProperty("snapshot")]
			public LicenseValidator.RemoteStatusSnapshot Snapshot
			{
				get
				{
					return snapshot;
				}
				set
				{
					snapshot = value;
				}
			}
		}

		/// <summary>
		/// This is the mutation reply envelope: the result key holds a nested MutationResult beside
		/// the ok, error and message keys, and OptIn limits binding to these four.
		/// </summary>
		[JsonObject(MemberSerialization.OptIn)]
		private sealed class MutationApiResponse
		{
			private bool ok2;

			private string error;

			private string message;

			private LicenseValidator.MutationResult result;

			[JsonProperty("ok")]
			public bool Ok
			{
				get
				{
					return ok2;
				}
				set
				{
					ok2 = value;
				}
			}

			[JsonProperty("error")]
			public string Error
			{
				get
				{
					return error;
				}
				set
				{
					error = value;
				}
			}

			[JsonProperty("message")]
			public string Message
			{
				get
				{
					return message;
				}
				set
				{
					message = value;
				}
			}

			[JsonProperty("result")]
			public LicenseValidator.MutationResult Result
			{
				get
				{
					return result;
				}
				set
				{
					result = value;
				}
			}
		}

		/// <summary>
		/// Every setter is private and is called only from the constructor, so an instance cannot
		/// change once built; either range bound may be left null.
		/// </summary>
		private sealed class ConnectionState
		{
			private string sourcePath;

			private string destinationPath;

			private int? rangeStart;

			private int? rangeEnd;

			private bool isRetry;

			private bool isEnabled;

			public string SourcePath
			{
				get
				{
					return sourcePath;
				}
				private set
				{
					sourcePath = value;
				}
			}

			public string DestinationPath
			{
				get
				{
					return destinationPath;
				}
				private set
				{
					destinationPath = value;
				}
			}

			public int? RangeStart
			{
				get
				{
					return rangeStart;
				}
				private set
				{
					rangeStart = value;
				}
			}

			public int? RangeEnd
			{
				get
				{
					return rangeEnd;
				}
				private set
				{
					rangeEnd = value;
				}
			}

			public bool IsRetry
			{
				get
				{
					return isRetry;
				}
				private set
				{
					isRetry = value;
				}
			}

			public bool IsEnabled
			{
				get
				{
					return isEnabled;
				}
				private set
				{
					isEnabled = value;
				}
			}

			public ConnectionState(string source, string destination, int? start, int? end, bool retry, bool enabled)
			{
				SourcePath = source;
				DestinationPath = destination;
				RangeStart = start;
				RangeEnd = end;
				IsRetry = retry;
				IsEnabled = enabled;
			}
		}

		private sealed class FileCopyHelper
		{
			public string FilePath;

			public LicenseValidator Client;

			/// <summary>
			/// Steps run in a fixed order: check the path, ensure the folder, copy the file,
			/// activate. Activation is handed the storage path, so the copy has to happen before
			/// it. A blank configured path throws before anything touches the disk.
			/// </summary>
			internal string CopyToDirectory()
			{
				string storagePath = AppConfig.StoragePath;
				if (IsBlank(storagePath))
				{
					throw new LicenseException(Module.q<string>(943598212u));
				}
				// Path.GetDirectoryName gives "" for a bare name such as "lic.dat" and null for a
				// root, and IsEmpty covers both, so no folder is created in those cases.
				string directory = GetParentDirectory(storagePath);
				if (!IsEmpty(directory) && !DirectoryExists(directory))
				{
					EnsureDirectory(directory);
				}
				// The overwrite flag replaces any file already at the storage path instead of
				// throwing.
				CopyFile(FilePath, storagePath, true);
				string machineId = Client.BuildMachineId();
				string encodedMachineId = LicenseValidator.GetEncodedMachineId(machineId);
				// The encoded and raw machine ids are built from the same value, so activation
				// checks the copied file against both forms.
				if (!Client.TryActivateOffline(storagePath, encodedMachineId, machineId))
				{
					throw new LicenseException(Module.q<string>(1827216375u));
				}
				return Module.p<string>(2413477121u);
			}

			internal static bool IsBlank(string value)
			{
				return string.IsNullOrWhiteSpace(value);
			}

			internal static string GetParentDirectory(string path)
			{
				return Path.GetDirectoryName(path);
			}

			internal static bool IsEmpty(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static bool DirectoryExists(string path)
			{
				return Directory.Exists(path);
			}

			internal static DirectoryInfo EnsureDirectory(string path)
			{
				return Directory.CreateDirectory(path);
			}

			internal static void CopyFile(string source, string destination, bool overwrite)
			{
				File.Copy(source, destination, overwrite);
			}
		}

		private sealed class PrintJobBuilder
		{
			public LicenseValidator Client;

			public string FilePath;

			/// <summary>
			/// The method adds pages from a recharge file only after several gates pass: the cached
			/// state must be active, bound to this machine and hold a snapshot; the payload must
			/// match this machine, carry at least one page and not be past its expiry; its code
			/// must not have been used before; and the snapshot must allow recharging. Any failed
			/// gate throws, and state is saved only after all of them pass.
			/// </summary>
			internal LicenseResult BuildPrintJob()
			{
				string machineId = Client.BuildMachineId();
				string encodedMachineId = LicenseValidator.GetEncodedMachineId(machineId);
				Client.IsLicenseValid(encodedMachineId, machineId);
				CachedLicenseState state = Client.LoadSettings();
				if (state == null || !state.isActive || !LicenseValidator.MatchesCredentials(state.serial, state.machineId, encodedMachineId, machineId) || IsEmpty(state.planCode))
				{
					throw new LicenseException(Module.q<string>(3939127033u));
				}
				OfflineRechargePayload payload = LicenseValidator.DecodeRechargePayload(FilePath);
				if (!LicenseValidator.MatchesCredentials(payload.Serial, payload.MachineId, encodedMachineId, machineId))
				{
					throw new LicenseException(Module.q<string>(3854340396u));
				}
				if (payload.Pages < 1)
				{
					throw new LicenseException(Module.r<string>(2811919099u));
				}
				DateTime expiresAt;
				// An expiry that is blank or fails TryParseUtcDate skips the check, so only a
				// parseable date in the past rejects the payload.
				if (!IsBlank(payload.ExpiresAt) && LicenseValidator.TryParseUtcDate(payload.ExpiresAt, out expiresAt) && DateTime.UtcNow > expiresAt)
				{
					throw new LicenseException(Module.r<string>(230476137u));
				}
				string rechargeCode;
				// A given code is trimmed and upper-cased, so " ab12 " and "AB12" count as the
				// same code. Without a code, the SHA-256 of the file's UTF-8 text stands in for
				// it, so the same file always yields the same code.
				if (!IsBlank(payload.RechargeCode))
				{
					rechargeCode = ToUpperValue(TrimValue(payload.RechargeCode));
				}
				else
				{
					rechargeCode = LicenseValidator.ComputeSha256Hex(GetBytes(GetUtf8Encoding(), ReadAllText(FilePath, GetUtf8Encoding())));
				}
				// The hash joins both machine id forms with the code, so the same code on another
				// machine gives a different hash.
				string rechargeHash = LicenseValidator.ComputeSha256Hex(GetBytes(GetUtf8Encoding(), ConcatValues(new string[5]
				{
					encodedMachineId,
					Module.s<string>(1048804644u),
					machineId,
					Module.t<string>(2887646824u),
					rechargeCode
				})));
				// The lookup runs before the snapshot changes, so a repeated code throws with
				// nothing modified.
				if (LicenseValidator.ContainsLine(state, rechargeHash))
				{
					throw new LicenseException(Module.s<string>(397327830u));
				}
				RemoteStatusSnapshot snapshot = JsonConvert.DeserializeObject<RemoteStatusSnapshot>(state.planCode);
				if (!LicenseValidator.IsSnapshotValid(snapshot) || !LicenseValidator.IsSnapshotAvailable(snapshot) || !snapshot.SubscriptionActive || !LicenseValidator.IsSnapshotRechargeable(snapshot))
				{
					throw new LicenseException(Module.p<string>(3015763411u));
				}
				// Negative balances are raised to zero before adding. For example,
				// MonthlyRemaining -3 with 50 pages becomes 0 + 50 = 50, not 47.
				snapshot.MonthlyRemaining = MaxValue(0, snapshot.MonthlyRemaining) + payload.Pages;
				snapshot.TotalRemaining = MaxValue(0, snapshot.TotalRemaining) + payload.Pages;
				state.planCode = SerializeToJson(snapshot);
				// The hash is recorded together with the new balances and saved in the same
				// SaveSettings call.
				state.validUntil = LicenseValidator.AppendCappedLine(state.validUntil, rechargeHash);
				Client.SaveSettings(state);
				NLog.Logger logger = GetLogger();
				string[] parts = new string[5];
				parts[0] = Module.r<string>(2922341044u);
				// The page count is formatted with the invariant culture, so the log text does not
				// depend on the machine's locale.
				parts[1] = payload.Pages.ToString(GetInvariantCulture());
				parts[2] = Module.s<string>(4078674931u);
				parts[3] = rechargeCode;
				parts[4] = Module.q<string>(2158607656u);
				logger.Info(string.Concat(parts));
				// The returned total is the snapshot's TotalRemaining after the recharge.
				return new LicenseResult(payload.Pages, payload.PaperSize, payload.ClientCode, snapshot.TotalRemaining);
			}

			internal static bool IsEmpty(string value)
			{
				return string.IsNullOrEmpty(value);
			}

			internal static bool IsBlank(string value)
			{
				return string.IsNullOrWhiteSpace(value);
			}

			internal static Encoding GetUtf8Encoding()
			{
				return Encoding.UTF8;
			}

			internal static string ReadAllText(string path, Encoding encoding)
			{
				return File.ReadAllText(path, encoding);
			}

			internal static byte[] GetBytes(Encoding encoding, string value)
			{
				return encoding.GetBytes(value);
			}

			internal static string TrimValue(string value)
			{
				return value.Trim();
			}

			internal static string ToUpperValue(string value)
			{
				return value.ToUpperInvariant();
			}

			internal static string ConcatValues(string[] values)
			{
				return string.Concat(values);
			}

			internal static int MaxValue(int first, int second)
			{
				return Math.Max(first, second);
			}

			internal static string SerializeToJson(object value)
			{
				return JsonConvert.SerializeObject(value);
			}

			internal static NLog.Logger GetLogger()
			{
				return Dicom.Debug.Log;
			}

			internal static CultureInfo GetInvariantCulture()
			{
				return CultureInfo.InvariantCulture;
			}
		}

		private sealed class LineMatcher
		{
			public string ExpectedName;

			/// <summary>
			/// Only the incoming value is trimmed; ExpectedName is compared as stored, so
			/// surrounding spaces on it will stop a match. A null value throws at Trim.
			/// </summary>
			internal bool MatchesName(string value)
			{
				return EqualsIgnoreCase(TrimValue(value), ExpectedName, StringComparison.OrdinalIgnoreCase);
			}

			internal static string TrimValue(string value)
			{
				return value.Trim();
			}

			internal static bool EqualsIgnoreCase(string first, string second, StringComparison comparison)
			{
				return string.Equals(first, second, comparison);
			}
		}

		[Serializable]
		private sealed partial class DelegateCache
		{
			/// <summary>
			/// The static Func fields stay null until something assigns them; Instance is the one
			/// shared object whose methods can be bound to them.
			/// </summary>
			public static readonly DelegateCache Instance = new DelegateCache();

			public static Func<string, string> NormalizeText2;

			public static Func<string, bool> IsValidText;

			public static Func<DicomPrintConfig, string> SelectPrinterName;

			public static Func<string, bool> IsPrinterNameValid;

			public static Func<string, string> FormatText;

			public static Func<DicomPrintConfig, string> SelectPrinterLabel;

			public static Func<string, bool> HasPendingText;

			public static Func<string, string> ResolveText;

			internal string ResolveName(string value)
			{
				return TrimString(value);
			}

			internal bool HasMatches(string value)
			{
				// The result is true only for a length of at least one.
				return GetLength(value) > 0;
			}

			/// <summary>
			/// A null config gives an empty string instead of throwing; otherwise PrinterName is
			/// returned unchanged, null included.
			/// </summary>
			internal string GetPrinterName(DicomPrintConfig printConfig)
			{
				if (printConfig == null)
				{
					return string.Empty;
				}
				return printConfig.PrinterName;
			}

			internal bool HasText(string value)
			{
				return !IsBlank(value);
			}
		}
	}
}
