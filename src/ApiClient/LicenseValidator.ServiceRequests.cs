/*
 * Talks to a licensing web service and caches its answers in the current user's registry. PostJson
 * sends each request as JSON, signs it with a timestamp and an HMAC that ComputeSignature builds,
 * reads the reply through ReadResponseBody, and turns empty replies, unreadable replies and web
 * errors into ApiException. FetchRemoteStatus picks one of two endpoints by its activate flag and
 * reduces every failure to a null result. LoadSettings and SaveSettings read and write the cached
 * state under a CurrentUser subkey. SaveStatusLog and IsMatchingSettings build on them and compare
 * the stored serial and machine id with the caller's.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Net;
using System.IO.Ports;
using Newtonsoft.Json;
using System.Windows.Forms;
using NLog;
using NLog.Targets;
using System.Globalization;
using Microsoft.Win32;
using System.Reflection;
using NLog.Config;
using Dicom;

namespace ApiClient
{	
	public sealed partial class LicenseValidator
	{
		/// <summary>
		/// Fills the format text with the code, both remaining counts, the plan name, a status
		/// description, both URLs, the message and the detail, in that positional order. A null
		/// response or status gives 0 and empty text, and the description falls back to fixed text.
		/// </summary>
		private static string BuildRequestArguments(AuthorizeApiResponse response, int code, string detail, string message)
		{
			RemoteStatusSnapshot status = response?.Status;
			return FormatText(GetInvariantCulture(), Module.t<string>(1770539534u), new object[]
			{
				code,
				status?.MonthlyRemaining ?? 0,
				status?.TopupRemaining ?? 0,
				status?.PlanName ?? string.Empty,
				status != null ? DescribeStatus(status) : Module.p<string>(2259181590u),
				status?.UpgradeUrl ?? string.Empty,
				status?.TopupUrl ?? string.Empty,
				message ?? string.Empty,
				detail ?? string.Empty
			});
		}

        /// <summary>
        /// Passes FetchTransferResponse to RunLocked and returns the string that comes back.
        /// </summary>
        public string GetSnapshotText()
		{
			return RunLocked<string>(FetchTransferResponse);
		}

		/// <summary>
		/// Whole seconds since UnixEpoch in UTC, because the long cast truncates: 90.9 seconds
		/// gives 90. This value goes into the signed text, so it must be the same one sent in the
		/// header.
		/// </summary>
		private static long GetUnixTimestamp()
		{
			return (long)(DateTime.UtcNow - LicenseValidator.UnixEpoch).TotalSeconds;
		}

		/// <summary>
		/// ORs Tls12 into the current flags, so protocols that are already enabled stay enabled.
		/// PostJson calls this before every request.
		/// </summary>
		private static void EnableTls12()
		{
			SetSecurityProtocol(GetSecurityProtocol() | SecurityProtocolType.Tls12);
		}

		/// <summary>
		/// The signed text joins the upper-cased method (a default when null), the path, the
		/// timestamp and the lower-case SHA-256 hex of the UTF-8 body, with separators between
		/// them. Any change to case, separator or order yields a different signature.
		/// </summary>
		private static string ComputeSignature(string method, string path, string timestamp, string body)
		{
			string s = ConcatStrings(new string[]
			{
				ToUpperInvariantText(method ?? Module.r<string>(68752484u)),
				Module.r<string>(1204426176u),
				path ?? string.Empty,
				Module.r<string>(1204426176u),
				timestamp ?? string.Empty,
				Module.s<string>(3200491314u),
				ToLowerInvariantText(ComputeSha256Hex(GetBytes(GetUtf8Encoding(), body ?? string.Empty)))
			});
			// The HMAC key is the UTF-8 bytes of AppConfig.ServiceEndpoint; a null endpoint gives
			// an empty key.
			byte[] key = GetBytes(GetUtf8Encoding(), AppConfig.ServiceEndpoint ?? string.Empty);
			byte[] data = GetBytes(GetUtf8Encoding(), s);
			return ToLowerInvariantText(ToHexString(ComputeHmac(key, data)));
		}

		/// <summary>
		/// Returns empty text for a null response or stream, so success and error paths can both
		/// test the result with IsNullOrEmpty.
		/// </summary>
		private static string ReadResponseBody(WebResponse response)
		{
			if (response == null)
			{
				return string.Empty;
			}
			using (Stream stream = GetResponseStream(response))
			{
				if (stream == null)
				{
					return string.Empty;
				}
				using (StreamReader streamReader = CreateStreamReader(stream))
				{
					return ReadToEndText(streamReader);
				}
			}
		}

		/// <summary>
		/// Sends a signed JSON POST and deserializes the reply into T0. Both timeouts are 5000 ms.
		/// </summary>
		private static T0 PostJson<T0>(string path, object payload) where T0 : class
		{
			EnableTls12();
			string serviceUrl = AppConfig.BuildServiceUrl(path);
			Uri uri = new Uri(serviceUrl);
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
			httpWebRequest.Method = Module.q<string>(938428034u);
			httpWebRequest.ContentType = Module.r<string>(3792545002u);
			httpWebRequest.Accept = Module.q<string>(2765754772u);
			httpWebRequest.Timeout = 5000;
			httpWebRequest.ReadWriteTimeout = 5000;
			string body = SerializeToJson(payload);
			long value = LicenseValidator.GetUnixTimestamp();
			string timestamp = value.ToString(GetInvariantCulture());
			// The signature covers uri.AbsolutePath, which excludes any query string, and exactly
			// the body string written below, so the body must not be re-serialized after this
			// point.
			string signature = ComputeSignature(httpWebRequest.Method, uri.AbsolutePath, timestamp, body);
			httpWebRequest.Headers[Module.r<string>(3644173077u)] = timestamp;
			httpWebRequest.Headers[Module.s<string>(2903051854u)] = signature;
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(body);
			// ContentLength has to be set before GetRequestStream opens the stream.
			httpWebRequest.ContentLength = bytes.Length;
			Stream requestStream = httpWebRequest.GetRequestStream();
			try
			{
				requestStream.Write(bytes, 0, bytes.Length);
			}
			finally
			{
				if (requestStream != null)
				{
					requestStream.Dispose();
				}
			}
			try
			{
				// HttpWebRequest throws WebException for error status codes, so only successful
				// replies reach the parsing below.
				HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				try
				{
					string responseText = LicenseValidator.ReadResponseBody(httpWebResponse);
					if (string.IsNullOrEmpty(responseText))
					{
						throw new ApiException(Module.q<string>(963124259u) + path + Module.r<string>(2337814538u));
					}
					// A reply of "null" deserializes to null and is rejected just like an empty
					// body.
					T0 t = Newtonsoft.Json.JsonConvert.DeserializeObject<T0>(responseText);
					if (t == null)
					{
						throw new ApiException(Module.r<string>(4051338872u) + path + Module.r<string>(2337814538u));
					}
					return t;
				}
				finally
				{
					if (httpWebResponse != null)
					{
						httpWebResponse.Dispose();
					}
				}
			}
			catch (WebException ex)
			{
				// ex.Response is null on timeouts and connection failures. ReadResponseBody then
				// returns empty, and the exception message is used instead of a body. The original
				// exception is kept as the inner exception in both cases.
				string responseText = LicenseValidator.ReadResponseBody(ex.Response);
				if (!string.IsNullOrEmpty(responseText))
				{
					throw new ApiException(Module.s<string>(991458612u) + path + Module.r<string>(2315501616u) + responseText, ex);
				}
				throw new ApiException(Module.s<string>(991458612u) + path + Module.s<string>(1834088866u) + ex.Message, ex);
			}
		}

		/// <summary>
		/// Activation also sends the machine name, module name and printer lists, while the other
		/// endpoint gets a shorter payload. A status is returned only when Ok is set. Exceptions
		/// are logged as warnings and become null, so callers cannot tell a failure from a refusal.
		/// </summary>
		private RemoteStatusSnapshot FetchRemoteStatus(string serial, string machineId, bool activate)
		{
			try
			{
				StatusApiResponse response;
				if (activate)
				{
					response = LicenseValidator.PostJson<StatusApiResponse>(Module.q<string>(4166563236u), new Dictionary<string, object>
					{
						{ Module.r<string>(2167129691u), serial },
						{ Module.t<string>(2162008478u), machineId },
						{ Module.p<string>(24477438u), GetMachineName() ?? string.Empty },
						{ Module.t<string>(2559072966u), GetModuleName() },
						{ Module.s<string>(3374832666u), GetPrinterNames() },
						{ Module.s<string>(1915904892u), GetConfiguredPrinterNames() }
					});
				}
				else
				{
					response = LicenseValidator.PostJson<StatusApiResponse>(Module.r<string>(1959637529u), new Dictionary<string, object>
					{
						{ Module.r<string>(2167129691u), serial },
						{ Module.r<string>(1447582988u), machineId },
						{ Module.q<string>(46696998u), GetPrinterNames() },
						{ Module.q<string>(774382544u), GetConfiguredPrinterNames() }
					});
				}
				if (response != null && response.Ok)
				{
					return response.Status;
				}
			}
			catch (Exception ex)
			{
				LogWarning(GetLogger(), AppendText(Module.q<string>(826360083u), GetExceptionMessage(ex)));
			}
			return null;
		}

		/// <summary>
		/// Returns null when the subkey is missing or the marker value does not match exactly.
		/// Otherwise it returns an active state whose graceDays falls back to 0 when the stored
		/// text is not an integer.
		/// </summary>
		private CachedLicenseState LoadSettings()
		{
			CachedLicenseState result;
			using (RegistryKey registryKey = OpenRegistrySubKey(Registry.CurrentUser, Module.q<string>(1398113012u), false))
			{
				if (registryKey == null)
				{
					result = null;
					return result;
				}
				if (!StringEquals(ReadProtectedSetting(registryKey, Module.r<string>(75428348u)), Module.s<string>(579701157u), StringComparison.Ordinal))
				{
					result = null;
					return result;
				}
				result = new CachedLicenseState
				{
					isActive = true,
					serial = ReadProtectedSetting(registryKey, Module.r<string>(4222023719u)),
					machineId = ReadProtectedSetting(registryKey, Module.r<string>(1069405979u)),
					nodeStatus = ReadProtectedSetting(registryKey, Module.p<string>(889836080u)),
					planCode = ReadProtectedSetting(registryKey, Module.q<string>(3107844015u)),
					graceDays = LicenseValidator.ParseIntOrDefault(ReadProtectedSetting(registryKey, Module.p<string>(3114872154u)), 0),
					validUntil = ReadProtectedSetting(registryKey, Module.r<string>(861913817u))
				};
				return result;
			}
		}

		private static int ParseIntOrDefault(string text, int defaultValue)
		{
			int result;
			// Uses the invariant culture with Integer style: "12" gives 12, while "1,000", empty
			// text or null give defaultValue.
			if (!int.TryParse(text, NumberStyles.Integer, GetInvariantCulture(), out result))
			{
				return defaultValue;
			}
			return result;
		}

		/// <summary>
		/// True for dealer-managed snapshots, or when LicenseChannel equals the expected channel
		/// ignoring case.
		/// </summary>
		private static bool IsSnapshotAvailable(RemoteStatusSnapshot snapshot)
		{
			if (snapshot == null)
			{
				return false;
			}
			if (snapshot.DealerManaged)
			{
				return true;
			}
			return StringEquals(snapshot.LicenseChannel, Module.q<string>(3835529561u), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Keeps values from 1 to 365 and caps larger ones: 400 gives 365, and 0 or a negative
		/// value gives 0.
		/// </summary>
		private static int GetOfflineGraceDays(RemoteStatusSnapshot snapshot)
		{
			if (snapshot != null && snapshot.OfflineGraceDays >= 1)
			{
				return MinValue(365, snapshot.OfflineGraceDays);
			}
			return 0;
		}

		private static bool TryParseUtcDate(string text, out DateTime value)
		{
			// Text without an offset is taken as UTC and the result is converted to UTC. Null is
			// parsed as empty text, which fails.
			return DateTime.TryParse(text ?? string.Empty, GetInvariantCulture(), DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value);
		}

		/// <summary>
		/// The serial is compared ignoring case and the machine id exactly. Null counts as equal to
		/// empty text.
		/// </summary>
		private static bool MatchesCredentials(string storedSerial, string storedMachineId, string serial, string machineId)
		{
			return StringEquals(storedSerial ?? string.Empty, serial ?? string.Empty, StringComparison.OrdinalIgnoreCase) && StringEquals(storedMachineId ?? string.Empty, machineId ?? string.Empty, StringComparison.Ordinal);
		}

		private void SaveSettings(CachedLicenseState state)
		{
			// Opens or creates the subkey. A null or inactive state overwrites all seven values
			// with empty text instead of deleting them.
			using (RegistryKey registryKey = CreateRegistrySubKey(Registry.CurrentUser, Module.r<string>(372172198u)))
			{
				if (state == null || !state.isActive)
				{
					StoreProtectedSetting(registryKey, Module.t<string>(4119353198u), string.Empty);
					StoreProtectedSetting(registryKey, Module.r<string>(4222023719u), string.Empty);
					StoreProtectedSetting(registryKey, Module.s<string>(3415740679u), string.Empty);
					StoreProtectedSetting(registryKey, Module.t<string>(3239946960u), string.Empty);
					StoreProtectedSetting(registryKey, Module.r<string>(2301007223u), string.Empty);
					StoreProtectedSetting(registryKey, Module.s<string>(1959490230u), string.Empty);
					StoreProtectedSetting(registryKey, Module.p<string>(2419120481u), string.Empty);
				}
				else
				{
					StoreProtectedSetting(registryKey, Module.s<string>(1997720918u), Module.t<string>(556291843u));
					StoreProtectedSetting(registryKey, Module.p<string>(1202058143u), state.serial ?? string.Empty);
					StoreProtectedSetting(registryKey, Module.p<string>(1706045011u), state.machineId ?? string.Empty);
					StoreProtectedSetting(registryKey, Module.s<string>(2532202412u), state.nodeStatus ?? string.Empty);
					StoreProtectedSetting(registryKey, Module.q<string>(3107844015u), state.planCode ?? string.Empty);
					// A negative graceDays is stored as 0.
					StoreProtectedSetting(registryKey, Module.q<string>(3575641866u), MaxValue(0, state.graceDays).ToString(GetInvariantCulture()));
					StoreProtectedSetting(registryKey, Module.s<string>(541470469u), state.validUntil ?? string.Empty);
				}
			}
		}

		/// <summary>
		/// Keeps the earlier validUntil only when the cached state is active and belongs to the
		/// same serial and machine id. Otherwise the new record stores empty text. It also stores
		/// the current UTC time in nodeStatus and the snapshot JSON in planCode.
		/// </summary>
		private void SaveStatusLog(string serial, string machineId, RemoteStatusSnapshot snapshot)
		{
			string empty = string.Empty;
			CachedLicenseState existing = LoadSettings();
			if (existing != null && existing.isActive && MatchesCredentials(existing.serial, existing.machineId, serial, machineId))
			{
				empty = existing.validUntil;
			}
			CachedLicenseState state = new CachedLicenseState
			{
				isActive = true,
				serial = (serial ?? string.Empty),
				machineId = (machineId ?? string.Empty),
				nodeStatus = DateTime.UtcNow.ToString(Module.q<string>(4253934962u), GetInvariantCulture()),
				planCode = (snapshot != null) ? Newtonsoft.Json.JsonConvert.SerializeObject(snapshot) : string.Empty,
				graceDays = 0,
				validUntil = empty
			};
			SaveSettings(state);
		}

		/// <summary>
		/// True only when an active cached state matches both the serial and the machine id.
		/// </summary>
		private bool IsMatchingSettings(string serial, string machineId)
		{
			CachedLicenseState existing = LoadSettings();
			return existing != null && existing.isActive && MatchesCredentials(existing.serial, existing.machineId, serial, machineId);
		}
	}
}
