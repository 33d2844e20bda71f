/*
 * Tallies a batch of print records into one summary entry and appends it as a tab-separated row to
 * a log file. CreateSummary sorts each record by its configuration string through
 * IsNanoBackDropOnly, scales the counts by the copy count and stamps the entry with the local date
 * and time. AppendEntry then writes the entry, adding a header row first when the file does not
 * yet exist.
 */
using Dicom;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;

namespace ApiClient
{
    public class ActivityLog
    {
        /// <summary>
        /// Static, so a single lock covers every AppendEntry call in the process and makes the
        /// existence check, header and row one step per thread; it does not coordinate separate
        /// processes.
        /// </summary>
        private static readonly object _logLock = new object();

        public class LogEntry
        {
            public string Category { get; set; }
            public string Date { get; set; }
            public string Time { get; set; }
            public string User { get; set; }
            public string Host { get; set; }
            public int ErrorCount { get; set; }
            public int SuccessCount { get; set; }
            public int FullCount { get; set; }
            public int PartialCount { get; set; }
            /// <summary>
            /// Computed on each read rather than stored, and AppendEntry drops any entry where this
            /// sum is zero.
            /// </summary>
            public int ProcessedCount => ErrorCount + SuccessCount;
        }

        // Build a single summary entry from a list of records
        public static LogEntry CreateSummary(
            string category,
            string user,
            string host,
            IList<PrintDefaults> records,
            int copies,
            bool isPartial)
        {
            int totalSheets = 0;
            int totalBases = 0;

            // A copy count of zero or less is treated as one, so records are never scaled away;
            // for example, 3 records with 2 copies give a total of 6.
            int factor = Math.Max(1, copies);

            foreach (var record in records)
            {
                // Only an exact, case-insensitive match with one of four names counts as a sheet;
                // null, empty or any other configuration counts as a base.
                if (IsNanoBackDropOnly(record.ConfigurationInformation)) { totalSheets++; }
                else { totalBases++; }
            }

            totalSheets *= factor;
            totalBases *= factor;
            int total = totalSheets + totalBases;

            // Host keeps only the text before its first colon, so "server:104" becomes "server".
            // The whole total goes to FullCount or to PartialCount by isPartial, and the other is
            // zero. ErrorCount holds the base count and SuccessCount holds the sheet count.
            var entry = new LogEntry
            {
                Category = category,
                Date = DateTime.Now.ToShortDateString(),
                Time = DateTime.Now.ToShortTimeString(),
                User = user,
                Host = host.Split(':')[0],
                ErrorCount = totalBases,
                SuccessCount = totalSheets,
                FullCount = isPartial ? 0 : total,
                PartialCount = isPartial ? total : 0
            };

            return entry;
        }

        private static bool IsNanoBackDropOnly(string configurationInformation)
        {
            if (string.IsNullOrEmpty(configurationInformation)) return false;

            if (configurationInformation.Equals("NanoDry_Mammo_V1", StringComparison.OrdinalIgnoreCase))
                return true;
            if (configurationInformation.Equals("NanoDry_Mammo_M1", StringComparison.OrdinalIgnoreCase))
                return true;
            if (configurationInformation.Equals("Apeiron", StringComparison.OrdinalIgnoreCase))
                return true;
            return configurationInformation.Equals("BACKDROP", StringComparison.OrdinalIgnoreCase);
        }

        public static void AppendEntry(string path, LogEntry entry)
        {
            if (entry == null || entry.ProcessedCount == 0)
            {
                return;
            }
            try
            {
                lock (_logLock) // protect file writes
                {
                    // The writer opens the log file in append mode.
                    bool exists = File.Exists(path);

                    using (StreamWriter writer = new StreamWriter(path, true))
                    {
                        if (!exists)
                        {
                            writer.WriteLine("Category\tDate\tTime\tUser\tHost\tProcessed\tErrors\tSuccess\tFull\tPartial");
                        }
                        // Field order must match the header, with the derived Processed value
                        // placed before Errors and Success.
                        writer.WriteLine(
                            entry.Category + "\t" +
                            entry.Date + "\t" +
                            entry.Time + "\t" +
                            entry.User + "\t" +
                            entry.Host + "\t" +
                            string.Format("{0}\t{1}\t{2}\t{3}\t{4}",
                                entry.ProcessedCount,
                                entry.ErrorCount,
                                entry.SuccessCount,
                                entry.FullCount,
                                entry.PartialCount));
                    }
                }

                Debug.Log.Info("Activity logged: " + entry.Category +
                    " by " + entry.User +
                    " | " + entry.Host +
                    " | " + string.Format("processed={0}, errors={1}, success={2}", entry.ProcessedCount, entry.ErrorCount, entry.SuccessCount) +
                    string.Format(", full={0}, partial={1}", entry.FullCount, entry.PartialCount));
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller gets no sign that the row was
                // not written.
                Debug.Log.Error("AppendEntry failed: " + ex.Message);
            }
        }
    }
}
