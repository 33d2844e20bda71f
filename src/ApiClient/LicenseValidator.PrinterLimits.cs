/*
 * Enforces printer and AE title count caps taken from a remote status snapshot, sends mutation
 * requests for config entries, keeps settings encrypted per Windows user in the registry, reads
 * machine values from the registry and WMI, and runs instance work under a mutex.
 * BuildStatusReport turns a snapshot into a ConnectionState: its IsRetry and IsEnabled flags
 * switch each cap check off, and RangeStart and RangeEnd give the caps. The same state shapes the
 * error text. Protected settings can only be read back while protectionEntropy, set once in the
 * static constructor, matches the bytes used when they were written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Dicom.PrintScp;
using Microsoft.Win32;

namespace ApiClient
{
public sealed partial class LicenseValidator
{
 static string[] GetDistinctPrinterNames(IEnumerable<DicomPrintConfig> printers)
 {
  // A null sequence gives an empty array, so callers can take Length without a null check.
  if (printers == null)
  {
   return new string[0];
  }
  // Each config's AE title is filtered by HasContent and trimmed before de-duplication, so " PRN1"
  // and "prn1" count as one entry under the case-insensitive comparer.
  return printers
   .Select(new Func<DicomPrintConfig, string>(DelegateCache.Instance.GetAeTitle))
   .Where(new Func<string, bool>(DelegateCache.Instance.HasContent))
   .Select(new Func<string, string>(DelegateCache.Instance.TrimText))
   .Distinct(GetOrdinalIgnoreCaseComparer())
   .ToArray();
 }

 static void ReportPrinterStatus(RemoteStatusSnapshot snapshot, string context, string operation, string detail)
 {
  var config = Config.Instance;
  // A missing Config.Instance passes null printers, so both counts come out as zero.
  ValidatePrinterStatus(snapshot, config?.Printers, context, operation, detail);
 }

 static void ValidatePrinterStatus(RemoteStatusSnapshot snapshot, IEnumerable<DicomPrintConfig> printers, string context, string operation, string detail)
 {
  ConnectionState limits = BuildStatusReport(snapshot);
  string[] printerNames = GetPrinterNames(printers);
  string[] aeTitles = GetDistinctPrinterNames(printers);
  // A true IsRetry skips the printer cap. When RangeStart is null there is no cap either. Example:
  // RangeStart 2 with 3 printer names throws.
  if (!limits.IsRetry)
  {
   int? maxPrinters = limits.RangeStart;
   if (maxPrinters.HasValue && printerNames.Length > maxPrinters.Value)
   {
    throw new ApiException(BuildErrorMessageDetails(snapshot, printerNames.Length, aeTitles.Length, context, operation, detail));
   }
  }
  // The AE title cap works the same way, gated by IsEnabled and RangeEnd, and counts only
  // distinct, non-empty titles. Both failures build the same message with both counts.
  if (!limits.IsEnabled)
  {
   int? maxAeTitles = limits.RangeEnd;
   if (maxAeTitles.HasValue && aeTitles.Length > maxAeTitles.Value)
   {
    throw new ApiException(BuildErrorMessageDetails(snapshot, printerNames.Length, aeTitles.Length, context, operation, detail));
   }
  }
 }

 static string BuildErrorMessage(RemoteStatusSnapshot snapshot, string context, string operation, string detail)
 {
  // Counts come from the parameterless name lookups, not from a caller-supplied printer list.
  return BuildErrorMessageDetails(snapshot, GetPrinterNames().Length, GetConfiguredPrinterNames().Length, context, operation, detail);
 }

 static string BuildErrorMessageDetails(RemoteStatusSnapshot snapshot, int printerCount, int aeTitleCount, string context, string operation, string detail)
 {
  ConnectionState limits = BuildStatusReport(snapshot);
  string printerLimit;
  string aeTitleLimit;
  // With IsRetry set, a fixed text replaces the number. Otherwise a null RangeStart prints as 0.
  if (limits.IsRetry)
  {
   printerLimit = Module.r<string>(22983975u);
  }
  else
  {
   printerLimit = limits.RangeStart.GetValueOrDefault().ToString(GetInvariantCulture());
  }
  if (limits.IsEnabled)
  {
   aeTitleLimit = Module.t<string>(17994653u);
  }
  else
  {
   aeTitleLimit = limits.RangeEnd.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
  }
  // The plan label is SourcePath when it is non-empty, else the snapshot's PlanCode, else empty.
  // Null context, operation and detail become empty strings so the format call gets no nulls.
  return string.Format(CultureInfo.InvariantCulture, Module.p<string>(4153862483u),
   string.IsNullOrEmpty(limits.SourcePath) ? (snapshot != null ? snapshot.PlanCode : string.Empty) : limits.SourcePath,
   printerLimit,
   printerCount,
   aeTitleLimit,
   aeTitleCount,
   context ?? string.Empty,
   operation ?? string.Empty,
   detail ?? string.Empty);
 }

 public void ProcessMutationRequest(ConfigEntry entry)
 {
  if (entry == null)
  {
   return;
  }
  // Entries that are null or have IsEnabled set are left alone with no request sent.
  if (entry.IsEnabled)
  {
   return;
  }
  if (IsNullOrEmptyText(entry.Title))
  {
   throw new ApiException(Module.p<string>(2708375387u));
  }
  MutationApiResponse response = SendMutationById(entry.Title);
  // A reply with Ok set but no Result still counts as failure here, unlike ExecuteMutation.
  if (response == null || !response.Ok || response.Result == null)
  {
   throw new ApiException(ConcatThree(Module.q<string>(2790093391u), entry.Title, Module.p<string>(2687026872u)));
  }
 }

 public void ExecuteMutation(ConfigEntry entry)
 {
  if (entry == null)
  {
   return;
  }
  if (entry.IsEnabled)
  {
   return;
  }
  if (IsNullOrEmptyText(entry.Title))
  {
   throw new ApiException(Module.q<string>(4004745229u));
  }
  try
  {
   MutationApiResponse response = SendMutationByToken(entry.Title);
   if (response == null || !response.Ok)
   {
    throw new ApiException(ConcatThree(Module.p<string>(1125107236u), entry.Title, Module.q<string>(2158607656u)));
   }
  }
  catch (Exception ex)
  {
   // ApiExceptions, including the one thrown just above, pass through unchanged. Any other failure
   // is wrapped with the title and the original as inner exception.
   ApiException apiException = ex as ApiException;
   if (apiException != null)
   {
    throw apiException;
   }
   throw new ApiException(ConcatThree(Module.q<string>(3985576788u), entry.Title, Module.q<string>(2158607656u)), ex);
  }
 }

 static void StoreProtectedSetting(RegistryKey key, string name, string value)
 {
  // An empty value removes the stored value if it exists and writes nothing, so a later read
  // returns empty.
  if (IsNullOrEmptyText(value))
  {
   if (Array.IndexOf(GetRegistryValueNames(key), name) >= 0)
   {
    DeleteRegistryValue(key, name, false);
   }
   return;
  }
  // DPAPI with CurrentUser scope ties the ciphertext to this Windows user and to
  // protectionEntropy. The result is stored as a Base64 string value.
  byte[] protectedData = ProtectData(GetBytes(GetUtf8Encoding(), value), protectionEntropy, DataProtectionScope.CurrentUser);
  SetRegistryValue(key, name, ToBase64(protectedData), RegistryValueKind.String);
 }

 static string ReadProtectedSetting(RegistryKey key, string name)
 {
  object rawValue = GetRegistryValue(key, name);
  if (rawValue == null)
  {
   return string.Empty;
  }
  string storedText = rawValue as string;
  if (IsNullOrEmptyText(storedText))
  {
   return string.Empty;
  }
  string result;
  try
  {
   // Corrupt Base64, another user's data or changed entropy all end here and surface as
   // ApiException.
   byte[] plainData = UnprotectData(FromBase64(storedText), protectionEntropy, DataProtectionScope.CurrentUser);
   result = DecodeBytes(GetUtf8Encoding(), plainData);
  }
  catch (Exception ex)
  {
   throw new ApiException(Module.t<string>(2712840858u), ex);
  }
  return result;
 }

 static string ComputeShortHash(string value)
 {
  if (IsBlank(value))
  {
   return string.Empty;
  }
  // The input is upper-cased before hashing, so "abc" and "ABC" give the same 10 upper-case hex
  // characters of the SHA-256 of prefix plus value.
  return ToUpperInvariantText(Substring(ComputeSha256Hex(GetBytes(GetUtf8Encoding(), AppendText(Module.p<string>(2373995488u), ToUpperInvariantText(value)))), 0, 10));
 }

 static string ReadMachineId()
 {
  try
  {
   RegistryKey key = OpenRegistrySubKeyReadOnly(Registry.LocalMachine, Module.p<string>(2182230683u));
   try
   {
    // A missing subkey or value yields an empty string. The key is disposed in the finally block
    // whether or not the read succeeds.
    return ConvertToString(key != null ? GetRegistryValue(key, Module.s<string>(517374544u)) : null, GetInvariantCulture()) ?? string.Empty;
   }
   finally
   {
    if (key != null)
    {
     DisposeObject(key);
    }
   }
  }
  catch (Exception ex)
  {
   // Any registry failure is logged as a warning and turned into an empty result instead of being
   // thrown.
   LogWarning(GetLogger(), AppendText(Module.t<string>(466091088u), GetExceptionMessage(ex)));
   return string.Empty;
  }
 }

 static string QueryWmiProperty(string className, string propertyName)
 {
  try
  {
   using (ManagementObjectSearcher searcher = CreateManagementSearcher(ConcatFour(Module.q<string>(2781980518u), propertyName, Module.r<string>(964517233u), className)))
   using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = GetObjectEnumerator(GetManagementObjects(searcher)))
   {
    // Returns the first instance whose property is non-blank, trimmed. No match or any WMI error
    // gives an empty string.
    while (MoveNextObject(enumerator))
    {
     // Each enumerated object is disposed even when the loop returns early.
     using (ManagementObject item = (ManagementObject)GetCurrentObject(enumerator))
     {
      string value = ConvertToString(GetManagementProperty(item, propertyName), GetInvariantCulture());
      if (!IsBlank(value))
      {
       return TrimText(value);
      }
     }
    }
   }
  }
  catch (Exception ex)
  {
   LogWarning(GetLogger(), ConcatStrings(new string[] { Module.q<string>(3509666064u), className, Module.q<string>(2158607656u), propertyName, Module.t<string>(3529352010u), GetExceptionMessage(ex) }));
  }
  return string.Empty;
 }

 static byte[] ComputeHmac(byte[] key, byte[] data)
 {
  using (HMACSHA256 hmac = CreateHmacSha256(key))
  {
   return ComputeHash(hmac, data);
  }
 }

 static string ComputeSha256Hex(byte[] data)
 {
  using (SHA256Managed sha = CreateSha256())
  {
   return ToHexString(ComputeHash(sha, data));
  }
 }

 static string ToHexString(byte[] data)
 {
  // Capacity of two characters per byte avoids regrowth for the hex output.
  StringBuilder builder = CreateStringBuilder(data.Length * 2);
  for (int index = 0; index < data.Length; index++)
  {
   builder.Append(data[index].ToString(Module.s<string>(3047942631u), GetInvariantCulture()));
  }
  return builder.ToString();
 }

 T RunLocked<T>(Func<T> action)
 {
  T result = default(T);
  bool acquired = false;
  try
  {
   // A timed-out wait throws without marking the mutex as acquired, so the finally block never
   // releases a mutex this thread does not own.
   if (!WaitOne(instanceMutex, TimeoutMilliseconds, false))
   {
    throw new ApiException(Module.s<string>(4198721645u));
   }
   acquired = true;
   // Exceptions from the action propagate after the mutex is released.
   result = action();
  }
  finally
  {
   if (acquired)
   {
    ReleaseMutex(instanceMutex);
   }
  }
  return result;
 }

 void RunLocked(Action action)
 {
  ActionHolder holder = new ActionHolder();
  holder.Callback = action;
  // The void overload reuses the generic lock path by wrapping the action in ActionHolder.
  RunLocked<bool>(new Func<bool>(holder.InvokeCallback));
 }

 static LicenseValidator()
 {
  instance = new LicenseValidator();
  // These bytes must stay identical to those used when settings were stored, or
  // ReadProtectedSetting fails.
  protectionEntropy = GetBytes(GetUtf8Encoding(), Module.q<string>(1066721731u));
  UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
 }
}
}
