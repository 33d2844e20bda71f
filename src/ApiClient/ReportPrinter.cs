/*
 * Prints a single page through System.Drawing printing on the Windows printer named by the
 * ProfileName setting. The page lists the patient's id and name, the birth date, and the upload
 * result's sort key, download URL, user name and password, one per line.
 */
using System.Drawing;
using System.Drawing.Printing;

namespace ApiClient
{
    /// <summary>
    /// Prints one page for the patient with where the uploaded document can be fetched.
    /// </summary>
    internal sealed class ReportPrinter
    {
        private readonly AppConfig2 _config;

        public ReportPrinter(AppConfig2 config)
        {
            _config = config;
        }

        public void PrintReport(UploadResult result, TaggedRecord record)
        {
            string text = string.Join("\n", new string[]
            {
                record.PatientId + " (" + record.PatientName + ")",
                record.BirthDate,
                result.SortKey,
                result.DownloadUrl,
                result.Username,
                result.Password
            });
            using (PrintDocument document = new PrintDocument())
            using (Font font = new Font(FontFamily.GenericSansSerif, 12f))
            {
                document.PrintController = new StandardPrintController();
                document.PrinterSettings.PrinterName = _config.ProfileName;
                // The whole text is drawn into the margin bounds on one page. DrawString wraps
                // lines wider than the margins, and text below the bottom margin is cut off.
                document.PrintPage += (sender, e) => e.Graphics.DrawString(text, font, Brushes.Black, e.MarginBounds);
                document.Print();
            }
        }
    }
}
