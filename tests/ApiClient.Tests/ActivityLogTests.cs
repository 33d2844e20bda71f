/*
 * Checks the activity log in two ways: the summary built from a set of films and a copy count, and
 * the tab-separated file that entries are appended to. The file tests use a fresh GUID-named path
 * in the temp folder, so the header check always starts with a file that did not exist before. The
 * test that writes deletes its file in a finally block.
 */
using System;
using System.IO;
using Dicom.Data;
using Xunit;

namespace ApiClient.Tests
{
    public class ActivityLogTests
    {
        [Fact]
        public void SummaryCountsSheetsAndBasesTimesCopies()
        {
            // Three films that differ only in their configuration information, one of them empty,
            // each built with one grayscale image box.
            PrintDefaults[] films = Array.ConvertAll(new[] { "backdrop", "APEIRON", "" }, info =>
            {
                DcmDataset dataset = new DcmDataset();
                dataset.AddElementWithValue(DicomTags.ConfigurationInformation, info);
                return new PrintDefaults(DicomUID.Generate(), dataset, ImageBox.GrayscaleImageBoxClass);
            });

            // The expected partial count of 6 is the three films times the copy count of 2, and
            // the 4 successes plus 2 errors add up to the same 6.
            ActivityLog.LogEntry entry = ActivityLog.CreateSummary("PDF", "CT1", "127.0.0.1:104", films, 2, true);

            Assert.Equal(new[] { 4, 2, 0, 6 }, new[] { entry.SuccessCount, entry.ErrorCount, entry.FullCount, entry.PartialCount });
            Assert.Equal("127.0.0.1", entry.Host);
        }

        [Fact]
        public void AppendEntryWritesTheHeaderOnlyIntoANewFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            ActivityLog.LogEntry entry = new ActivityLog.LogEntry { Category = "PDF", User = "CT1", Host = "h", ErrorCount = 1, SuccessCount = 2, FullCount = 3 };
            try
            {
                // Two appends to the same new path must give one header line followed by two
                // identical rows.
                ActivityLog.AppendEntry(path, entry);
                ActivityLog.AppendEntry(path, entry);
                // Date and Time come out empty for this entry. Processed shows 3, which equals
                // Errors plus Success (1 + 2) and also Full plus Partial (3 + 0), so this row
                // cannot tell those two sums apart.
                Assert.Equal(new[] { "Category\tDate\tTime\tUser\tHost\tProcessed\tErrors\tSuccess\tFull\tPartial", "PDF\t\t\tCT1\th\t3\t1\t2\t3\t0", "PDF\t\t\tCT1\th\t3\t1\t2\t3\t0" }, File.ReadAllLines(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AppendEntryWritesNothingForAnEmptyEntry()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            // An entry that carries only a category counts as empty, so nothing is written, not
            // even the header, and the file is never created.
            ActivityLog.AppendEntry(path, new ActivityLog.LogEntry { Category = "PDF" });
            Assert.False(File.Exists(path));
        }
    }
}
