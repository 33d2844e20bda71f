/*
 * Renders the pages of a DICOM print film session to a Windows printer, to a print-to-file output
 * or to a non-modal preview window, and can upload a printed file as a document. Callers queue
 * pages with AddPage, then PrintFilm or PrintToFile builds a PrintDocument whose QueryPageSettings
 * and PrintPage handlers walk the page list through the shared _currentPage index. Each page is
 * split into cells from its image display format. Each image box's pixels pass through polarity,
 * an optional presentation or density LUT and a palette into a bitmap that is scaled into its
 * cell. DicomPrintConfig settings drive colour mode, borders, header and footer logos, brightness,
 * contrast, gamma, saturation and sharpening, and a watermark can be drawn over printed pages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using AForge.Imaging.Filters;

using Dicom.Data;
using Dicom.PrintScp;

namespace ApiClient
{
    /// <summary>
    /// Print progress lives on the instance in _currentPage and _previewDialog, so two overlapping
    /// print runs on the same renderer would share one page index.
    /// </summary>
    public class PrintPageRenderer
    {
        /// <summary>
        /// Brightness is multiplied by 10 and then divided by ColorScale, so each brightness step
        /// adds 10/255 to every colour channel in the colour matrix.
        /// </summary>
        private const float BrightnessScale = 10f;
        /// <summary>
        /// Contrast above zero is divided by 15 and below zero by 20 before adding 1, so +15
        /// doubles the channels and -20 scales them to zero.
        /// </summary>
        private const float PositiveContrastDivisor = 15f;
        private const float NegativeContrastDivisor = 20f;
        private const float ColorScale = 255f;

        private FilmSessionManager _session;
        private List<PrintDefaults> _pages;
        private Dictionary<string, PresentationLutReader> _presentationLuts;
        /// <summary>
        /// Index into _pages read by both OnQueryPageSettings and OnPrintPage; OnPrintPage advances
        /// it once per page and sets it back to 0 after the last page.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Set only while a preview window is open; the window's FormClosed handler disposes it and
        /// clears the field.
        /// </summary>
        private PrintPreviewDialog _previewDialog;
        private DicomPrintConfig _config;
        /// <summary>
        /// Stays null until SetWatermarkText is called; GetWatermarkText hands it out only when not
        /// in preview-only mode.
        /// </summary>
        private string _watermarkText;

        /// <summary>
        /// Native GDI call used by GetPrintableBounds to read the printer's physical offsets, in
        /// device pixels, from the page's device context.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(IntPtr hdc, DeviceCapability index);

        /// <summary>
        /// Config and session are stored as given and may be null; several print paths below
        /// dereference them without checks.
        /// </summary>
        internal PrintPageRenderer(DicomPrintConfig config, FilmSessionManager session, IDictionary<string, PresentationLutReader> presentationLuts)
        {
            _session = session;
            _config = config;
            _pages = new List<PrintDefaults>();
            // Copies the caller's LUT map with an ordinal key comparer, so later changes to the
            // caller's dictionary do not reach this renderer, and a null map becomes an empty one.
            _presentationLuts = presentationLuts != null
                ? new Dictionary<string, PresentationLutReader>(presentationLuts, StringComparer.Ordinal)
                : new Dictionary<string, PresentationLutReader>(StringComparer.Ordinal);
        }

        /// <summary>
        /// Reports zero pages in preview-only mode or when no page is queued; otherwise it returns
        /// queued pages times copies.
        /// </summary>
        public int GetPageCount()
        {
            if (_config != null && _config.PreviewOnly)
                return 0;

            int pageCount = _pages != null ? _pages.Count : 0;
            if (pageCount < 1)
                return 0;

            // Copies below 1 count as 1: 3 pages with 2 copies give 6, and 3 pages with 0 copies
            // give 3.
            int copies = _session != null ? _session.NumberOfCopies : 1;
            return pageCount * Math.Max(1, copies);
        }

        public string GetPrinterName()
        {
            if (_config == null || _config.PrinterSettings == null)
                return string.Empty;
            return _config.PrinterSettings.PrinterName;
        }

        /// <summary>
        /// Falls back to the config's AETitle when CalledAE is null or empty, and to an empty
        /// string when both are missing.
        /// </summary>
        public string GetCalledAeTitle()
        {
            if (_config == null)
                return string.Empty;
            if (string.IsNullOrEmpty(_config.CalledAE))
                return _config.AETitle ?? string.Empty;
            return _config.CalledAE;
        }

        public string GetCallingAeTitle()
        {
            if (_config == null)
                return string.Empty;
            return _config.CallingAE ?? string.Empty;
        }

        /// <summary>
        /// Builds a new patient entry from the session and the queued pages through
        /// PatientEntryBuilder, whereas FindPatientEntry looks for an existing record through
        /// RecordFinder, which UploadFilm relies on.
        /// </summary>
        public PatientEntry BuildPatientEntry()
        {
            return new PatientEntryBuilder().BuildEntry(_session, _pages);
        }

        public PatientEntry FindPatientEntry()
        {
            return new RecordFinder().FindRecord(_session, _pages);
        }

        /// <summary>
        /// Takes a snapshot of the validator's view state and passes it to the first open MainForm;
        /// with no such form nothing is shown.
        /// </summary>
        public void ShowLicenseStatus()
        {
            try
            {
                ViewOptions options = LicenseValidator.Instance.GetStateSnapshot();
                MainForm form = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                if (form != null)
                    form.ShowLicenseStatus(options.Caption, options.IsVisible, options.Header, options.Footer, options.ActionLabel, options.ActionUrl);
            }
            catch (Exception)
            {
                MainForm form = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                if (form != null)
                    form.ShowLicenseStatus("", true, "", "", "", string.Empty);
            }
        }

        /// <summary>
        /// Pages print in the order they are added; the argument is not checked, and OnPrintPage
        /// reads each page's members directly.
        /// </summary>
        public void AddPage(PrintDefaults page)
        {
            _pages.Add(page);
        }

        /// <summary>
        /// Null is stored as an empty string, which switches the watermark off.
        /// </summary>
        public void SetWatermarkText(string text)
        {
            _watermarkText = text ?? string.Empty;
        }

        /// <summary>
        /// Prints all queued pages to filePath through the printer named by AppConfig2's profile
        /// and returns the same path, or throws if no non-empty file was produced.
        /// </summary>
        public string PrintToFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("", "");

            // Creates a missing target folder; a bare file name has an empty directory part and
            // skips this step.
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            AppConfig2 settings = AppConfig2.Load();

            // The page index is saved here and restored in finally, so a print-to-file run leaves
            // any earlier position of _currentPage as it was.
            int savedPage = _currentPage;
            PrintDocument document = new PrintDocument();
            try
            {
                _currentPage = 0;
                // StandardPrintController prints without the progress dialog that PrintDocument
                // shows by default.
                document.PrintController = new StandardPrintController();
                document.PrinterSettings.PrinterName = settings.ProfileName;
                document.PrinterSettings.PrintToFile = true;
                document.PrinterSettings.PrintFileName = filePath;
                document.PrinterSettings.Collate = true;
                // The copy count is cast to short, and the printer driver produces the copies
                // rather than this code repeating pages.
                document.PrinterSettings.Copies = (short)(_session != null ? _session.NumberOfCopies : 1);
                document.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5);
                // Both handlers are detached in finally before the document is disposed.
                document.QueryPageSettings += OnQueryPageSettings;
                document.PrintPage += OnPrintPage;

                // ColorAuto 0 follows whether the incoming request used colour image boxes, 1
                // forces colour and 2 forces monochrome; other values keep the printer's default.
                switch (_config.ColorAuto)
                {
                    case 0:
                        document.PrinterSettings.DefaultPageSettings.Color = PrintScpService.IsColorImageBoxRequest;
                        break;
                    case 1:
                        document.PrinterSettings.DefaultPageSettings.Color = true;
                        break;
                    case 2:
                        document.PrinterSettings.DefaultPageSettings.Color = false;
                        break;
                }

                document.Print();

                // A missing or zero-length file after Print counts as failure, and the exception
                // text carries the printer profile name.
                if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0L)
                    throw new InvalidOperationException("" + settings.ProfileName);

                return filePath;
            }
            finally
            {
                _currentPage = savedPage;
                document.QueryPageSettings -= OnQueryPageSettings;
                document.PrintPage -= OnPrintPage;
                document.Dispose();
            }
        }

        /// <summary>
        /// Prints the film to a temporary file in the configured storage folder and uploads it for
        /// the matched patient, returning the upload service's result.
        /// </summary>
        public UploadResult UploadFilm(string title, string category)
        {
            string storageDirectory = AppConfig2.Load().StoragePath;
            if (!Directory.Exists(storageDirectory))
                Directory.CreateDirectory(storageDirectory);

            PatientEntry entry = FindPatientEntry();
            // Upload needs an existing record that is complete; a missing or incomplete record
            // throws before anything is printed.
            if (entry == null || !entry.IsComplete)
                throw new InvalidOperationException("");

            // A record that needs review is still uploaded, with only a warning logged.
            if (entry.NeedsReview)
                Dicom.Debug.Log.Warn("" + entry.PatientKey);

            // The temporary file name is built from the current UTC time.
            string tempFile = Path.Combine(storageDirectory, "" + DateTime.UtcNow.ToString("") + "");
            UploadResult result;
            try
            {
                PrintToFile(tempFile);
                result = new DocumentUploadService().UploadDocument(entry.Patient, title, tempFile, category, storageDirectory);
            }
            finally
            {
                // The temporary file is removed whether printing or upload succeeded or threw, and
                // the upload result is returned only after this cleanup.
                DeleteTempFile(tempFile);
            }
            return result;
        }

        /// <summary>
        /// Deletion failures are logged as warnings and swallowed, so cleanup never masks the
        /// outcome of the upload.
        /// </summary>
        private static void DeleteTempFile(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                Dicom.Debug.Log.Warn("" + ex.Message);
            }
        }

        /// <summary>
        /// Sets the document workflow mode to 0 only when it is currently positive; a null config
        /// or a mode of 0 or less leaves it alone, and any exception is logged rather than thrown.
        /// </summary>
        public void DisableWorkflowMode(string reason)
        {
            try
            {
                if (_config == null || _config.DocumentWorkflowMode <= 0)
                    return;

                Dicom.Debug.Log.Warn("");
                _config.DocumentWorkflowMode = 0;
            }
            catch (Exception ex)
            {
                Dicom.Debug.Log.Error("" + ex.Message);
            }
        }

        /// <summary>
        /// Prints the queued pages to the configured printer, or hands the document to a preview
        /// window in preview-only mode, and afterwards appends an activity summary.
        /// </summary>
        public void PrintFilm()
        {
            PrintDocument document = new PrintDocument();
            bool previewShown = false;
            try
            {
                _currentPage = 0;
                // The config's PrinterSettings object is assigned, not copied, so the Collate and
                // Copies values set next are written into the config's own settings.
                document.PrinterSettings = _config.PrinterSettings;
                document.PrinterSettings.Collate = true;
                // _session must be non-null here; a null session throws, and the catch below logs
                // and rethrows the exception.
                document.PrinterSettings.Copies = (short)_session.NumberOfCopies;
                document.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5);
                document.QueryPageSettings += OnQueryPageSettings;
                document.PrintPage += OnPrintPage;

                switch (_config.ColorAuto)
                {
                    case 0:
                        document.PrinterSettings.DefaultPageSettings.Color = PrintScpService.IsColorImageBoxRequest;
                        break;
                    case 1:
                        document.PrinterSettings.DefaultPageSettings.Color = true;
                        break;
                    case 2:
                        document.PrinterSettings.DefaultPageSettings.Color = false;
                        break;
                }

                // Picks the paper tray whose name matches the configured source; if several match,
                // the last one wins, and with no match the printer default stays.
                if (!string.IsNullOrEmpty(_config.PaperSource))
                {
                    foreach (PaperSource source in document.PrinterSettings.PaperSources)
                    {
                        if (source.SourceName == _config.PaperSource)
                            document.DefaultPageSettings.PaperSource = source;
                    }
                }

                // In preview-only mode the document is handed to the UI thread and not printed;
                // with no open form nothing is shown and the document is disposed in finally.
                if (_config.PreviewOnly)
                {
                    if (Application.OpenForms.Count > 0)
                    {
                        previewShown = true;
                        // BeginInvoke runs ShowPreview on the first open form's UI thread, and the
                        // object array delivers the document as ShowPreview's state argument.
                        Application.OpenForms[0].BeginInvoke(new System.Threading.WaitCallback(ShowPreview), new object[] { document });
                    }
                    // previewShown tells finally to keep the document alive, because the preview
                    // window now owns it and disposes it when closed.
                    return;
                }

                document.Print();

                // Mirrors the ColorAuto switch for the log: 1 logs colour, 0 logs the request's
                // colour flag, and every other value logs monochrome.
                bool isColor = _config.ColorAuto == 1
                    ? true
                    : (_config.ColorAuto != 0 ? false : PrintScpService.IsColorImageBoxRequest);

                ActivityLog.LogEntry summary = ActivityLog.CreateSummary(_config.PrinterName, _config.CallingAE, _config.CallingAddress, _pages, _session.NumberOfCopies, isColor);

                string logPath = "";
                if (!Directory.Exists(""))
                    Directory.CreateDirectory("");
                ActivityLog.AppendEntry(logPath, summary);
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown to the caller; finally still detaches the
                // handlers and disposes the document unless a preview took it over.
                Dicom.Debug.Log.Error("" + ex.Message);
                throw;
            }
            finally
            {
                if (!previewShown)
                {
                    document.QueryPageSettings -= OnQueryPageSettings;
                    document.PrintPage -= OnPrintPage;
                    document.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens a maximised, non-modal preview owned by the first open form; the document and
        /// dialog are released when the window closes, or at once if setting it up throws.
        /// </summary>
        private void ShowPreview(object state)
        {
            PrintDocument document = (PrintDocument)state;
            try
            {
                _previewDialog = new PrintPreviewDialog();
                _previewDialog.Text = "";
                _previewDialog.ShowInTaskbar = true;
                _previewDialog.WindowState = FormWindowState.Maximized;
                _previewDialog.Document = document;
                // Closing the preview detaches both handlers and disposes the document and the
                // dialog, so one document serves exactly one preview window.
                _previewDialog.FormClosed += (sender, e) =>
                {
                    document.QueryPageSettings -= OnQueryPageSettings;
                    document.PrintPage -= OnPrintPage;
                    document.Dispose();
                    _previewDialog.Dispose();
                    _previewDialog = null;
                };
                _previewDialog.Show(Application.OpenForms[0]);
                _previewDialog.BringToFront();
                _previewDialog.Focus();
            }
            catch (Exception ex)
            {
                Dicom.Debug.Log.Error("" + ex.Message);
                document.QueryPageSettings -= OnQueryPageSettings;
                document.PrintPage -= OnPrintPage;
                document.Dispose();
                if (_previewDialog != null)
                {
                    _previewDialog.Dispose();
                    _previewDialog = null;
                }
            }
        }

        /// <summary>
        /// Fires before each OnPrintPage call and reads the same _currentPage, so orientation is
        /// chosen from the page about to be drawn.
        /// </summary>
        private void OnQueryPageSettings(object sender, QueryPageSettingsEventArgs e)
        {
            PrintDefaults page = _pages[_currentPage];
            e.PageSettings.Landscape = page.FilmOrientation == "";
        }

        /// <summary>
        /// In preview the margin bounds are used as is; for a real printer they are shifted by the
        /// unprintable physical offset, converted from device pixels to hundredths of an inch.
        /// </summary>
        private static Rectangle GetPrintableBounds(PrintPageEventArgs e, bool preview)
        {
            if (preview)
                return e.MarginBounds;

            int offsetX = 0;
            int offsetY = 0;
            // The device context is released in finally, because Graphics cannot be used while its
            // HDC is held.
            IntPtr hdc = e.Graphics.GetHdc();
            try
            {
                offsetX = GetDeviceCaps(hdc, DeviceCapability.PhysicalOffsetX);
                offsetY = GetDeviceCaps(hdc, DeviceCapability.PhysicalOffsetY);
            }
            finally
            {
                e.Graphics.ReleaseHdc(hdc);
            }

            Rectangle bounds = e.MarginBounds;
            int dpiX = (int)e.Graphics.DpiX;
            int dpiY = (int)e.Graphics.DpiY;
            // Example: an offset of 60 pixels at 600 dpi gives 60 * 100 / 600 = 10, moving the
            // bounds 10 hundredths of an inch left.
            bounds.Offset(-offsetX * 100 / dpiX, -offsetY * 100 / dpiY);
            return bounds;
        }

        /// <summary>
        /// Returns the page rectangle at origin 0,0 in hundredths of an inch; in preview the
        /// event's own page bounds are used instead.
        /// </summary>
        private static Rectangle GetPageBounds(PrintPageEventArgs e, bool preview)
        {
            if (preview)
                return e.PageBounds;

            RectangleF clip = e.Graphics.VisibleClipBounds;
            PointF[] corner = new PointF[] { new PointF(clip.Size.Width, clip.Size.Height) };
            // The clip size is turned into device pixels, and the next lines divide by dpi and
            // multiply by 100 to get hundredths of an inch.
            e.Graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, corner);
            float dpiX = e.Graphics.DpiX;
            float dpiY = e.Graphics.DpiY;
            // Example: a corner at 5100 by 6600 device pixels at 600 dpi gives an 850 by 1100
            // rectangle.
            return new Rectangle(0, 0, (int)(corner[0].X * 100f / dpiX), (int)(corner[0].Y * 100f / dpiY));
        }

        /// <summary>
        /// Draws one film page: background, image grid, header and logos, footer and watermark,
        /// then advances _currentPage and tells the printer whether another page follows.
        /// </summary>
        private void OnPrintPage(object sender, PrintPageEventArgs e)
        {
            PrintDefaults page = _pages[_currentPage];
            PresentationLutReader lut = GetPresentationLut(page);

            // The page's magnification type selects bicubic scaling for one value and bilinear for
            // all others.
            e.Graphics.InterpolationMode = page.MagnificationType == ""
                ? InterpolationMode.HighQualityBicubic
                : InterpolationMode.HighQualityBilinear;

            // Printer resolution is passed down to DrawImageBox for each cell.
            int resolutionX = e.PageSettings.PrinterResolution.X;
            int resolutionY = e.PageSettings.PrinterResolution.Y;

            Rectangle bounds = GetPageBounds(e, _config.PreviewOnly);
            // The left and top edges move by a sixteenth of the hard margin and the size shrinks
            // by an eighth, twice the shift, so the area stays centred: a HardMarginX of 32 gives
            // X + 2 and Width - 4.
            bounds.X += (int)e.PageSettings.HardMarginX / 16;
            bounds.Y += (int)e.PageSettings.HardMarginY / 16;
            bounds.Width -= (int)e.PageSettings.HardMarginX / 8;
            bounds.Height -= (int)e.PageSettings.HardMarginY / 8;

            // The background fill keeps the full area, taken before any header or footer band is
            // reserved below.
            Rectangle background = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);

            // Border 0 lets the page's border density choose between the fixed dark ARGB colour
            // and white, Border 1 forces the dark colour and any other value forces white.
            Color backgroundColor;
            if (_config.Border == 0)
                backgroundColor = page.BorderDensity == "" ? Color.FromArgb(255, 2, 1, 3) : Color.White;
            else if (_config.Border == 1)
                backgroundColor = Color.FromArgb(255, 2, 1, 3);
            else
                backgroundColor = Color.White;

            // A text header reserves a 24-unit band at the top and a logo header a 100-unit band;
            // a footer logo takes 79 units off the bottom; all three are given back before drawing
            // those parts.
            bool textHeader = !string.IsNullOrEmpty(_config.Header) && _config.HeaderType == 0;
            if (textHeader)
            {
                bounds.Y += 24;
                bounds.Height = bounds.Height - 24;
            }

            if (!string.IsNullOrEmpty(_config.LogoHeader) && _config.HeaderType == 1)
            {
                bounds.Y += 100;
                bounds.Height = bounds.Height - 100;
            }

            if (!string.IsNullOrEmpty(_config.LogoFooter))
                bounds.Height = bounds.Height - 79;

            using (SolidBrush brush = new SolidBrush(backgroundColor))
            {
                e.Graphics.FillRectangle(brush, background);
            }

            // A page without a display format gets only the background and returns early, so
            // _currentPage is not advanced on this path.
            string format = page.ImageDisplayFormat;
            if (string.IsNullOrEmpty(format))
                return;

            // The format is split at the backslash into a layout keyword and its parameters; each
            // of the three blocks below checks its own keyword.
            string[] parts = format.Split(new char[] { '\\' });

            // Grid layout: the parameters are columns and rows, and boxes fill the cells row by
            // row, left to right.
            if (parts.Length == 2 && parts[0] == "")
            {
                parts = parts[1].Split(new char[] { ',' });
                if (parts.Length == 2)
                {
                    try
                    {
                        // Example: parameters 3,2 on a 600 by 400 area give three columns of 200
                        // and two rows of 200, each drawn as a 196 by 196 cell.
                        int columns = int.Parse(parts[0]);
                        int rows = int.Parse(parts[1]);
                        int cellHeight = bounds.Height / rows;
                        int cellWidth = bounds.Width / columns;
                        int index = 0;
                        for (int row = 0; row < rows; row++)
                        {
                            for (int column = 0; column < columns; column++)
                            {
                                Point location = new Point();
                                location.Y = bounds.Top + row * cellHeight;
                                location.X = bounds.Left + column * cellWidth;

                                // index counts every cell, so cells past the last image box, or
                                // of a box without pixel data, keep the page background, and
                                // boxes beyond the grid are not drawn.
                                if (index < page.ImageBoxes.Count)
                                {
                                    ImageBox box = page.ImageBoxes[index];
                                    if (!box.ImageSequenceDataset.Contains(DicomTags.PixelData))
                                    {
                                        index++;
                                        continue;
                                    }

                                    // The cell keeps a 4-unit gap to its neighbours and is filled
                                    // dark or white depending on the config's Empty setting before
                                    // the image is drawn over it.
                                    Rectangle cell = new Rectangle(location.X, location.Y, cellWidth - 4, cellHeight - 4);
                                    using (SolidBrush brush = new SolidBrush(_config.Empty < 1 ? Color.FromArgb(255, 2, 1, 3) : Color.White))
                                    {
                                        e.Graphics.FillRectangle(brush, cell);
                                    }
                                    DrawImageBox(page, box, lut, e.Graphics, location, cellWidth - 4, cellHeight - 4, resolutionX, resolutionY);
                                }
                                index++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Dicom.Debug.Log.Error("" + ex.Message);
                    }
                }
            }

            // Row layout: each comma-separated number is the count of columns in that row, and all
            // rows share the same height.
            if (parts[0] == "" && parts.Length == 2)
            {
                try
                {
                    parts = parts[1].Split(new char[] { ',' });
                    // Example: parameters 2,3 give two rows, the first split into two cells and
                    // the second into three, with boxes numbered across the rows.
                    int rowCount = parts.Length;
                    int cellHeight = bounds.Height / rowCount;
                    int index = 0;
                    for (int row = 0; row < rowCount; row++)
                    {
                        int columnsInRow = int.Parse(parts[row]);
                        int cellWidth = bounds.Width / columnsInRow;
                        for (int column = 0; column < columnsInRow; column++)
                        {
                            Point location = new Point();
                            location.Y = bounds.Top + row * cellHeight;
                            location.X = bounds.Left + column * cellWidth;

                            if (index < page.ImageBoxes.Count)
                            {
                                ImageBox box = page.ImageBoxes[index];
                                if (!box.ImageSequenceDataset.Contains(DicomTags.PixelData))
                                {
                                    index++;
                                    continue;
                                }

                                Rectangle cell = new Rectangle(location.X, location.Y, cellWidth - 4, cellHeight - 4);
                                using (SolidBrush brush = new SolidBrush(_config.Empty < 1 ? Color.FromArgb(255, 2, 1, 3) : Color.White))
                                {
                                    e.Graphics.FillRectangle(brush, cell);
                                }
                                DrawImageBox(page, box, lut, e.Graphics, location, cellWidth - 4, cellHeight - 4, resolutionX, resolutionY);
                            }
                            index++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Dicom.Debug.Log.Error("" + ex.Message);
                }
            }

            // Column layout: each number is the count of rows in that column, all columns share
            // one width, and boxes are numbered down each column.
            if (parts[0] == "" && parts.Length == 2)
            {
                try
                {
                    parts = parts[1].Split(new char[] { ',' });
                    int columnCount = parts.Length;
                    int cellWidth = bounds.Width / columnCount;
                    int index = 0;
                    for (int column = 0; column < columnCount; column++)
                    {
                        int rowsInColumn = int.Parse(parts[column]);
                        int cellHeight = bounds.Height / rowsInColumn;
                        for (int row = 0; row < rowsInColumn; row++)
                        {
                            Point location = new Point();
                            location.Y = bounds.Top + row * cellHeight;
                            location.X = bounds.Left + column * cellWidth;

                            if (index < page.ImageBoxes.Count)
                            {
                                ImageBox box = page.ImageBoxes[index];
                                // This block skips a box only when it has no image dataset;
                                // DrawImageBox still returns early when that dataset has no pixel
                                // data.
                                if (box.ImageSequenceDataset == null)
                                {
                                    index++;
                                    continue;
                                }

                                Rectangle cell = new Rectangle(location.X, location.Y, cellWidth - 4, cellHeight - 4);
                                using (SolidBrush brush = new SolidBrush(_config.Empty < 1 ? Color.FromArgb(255, 2, 1, 3) : Color.White))
                                {
                                    e.Graphics.FillRectangle(brush, cell);
                                }
                                DrawImageBox(page, box, lut, e.Graphics, location, cellWidth - 4, cellHeight - 4, resolutionX, resolutionY);
                            }
                            index++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Dicom.Debug.Log.Error("" + ex.Message);
                }
            }

            // The index moves on before the header and footer are drawn; HasMorePages below
            // compares it with the page count.
            _currentPage++;

            if (textHeader)
            {
                // The 24-unit band reserved earlier is given back, and the header text is centred
                // across the page.
                bounds.Height += 24;
                using (Font headerFont = new Font("", 14f, FontStyle.Bold))
                {
                    // The header rectangle starts at 3,3, since bounds.Width - (bounds.Width - 3)
                    // is 3, and spans the page's width and height.
                    Rectangle headerArea = new Rectangle(bounds.Width - (bounds.Width - 3), bounds.Height - (bounds.Height - 3), bounds.Width, bounds.Height);
                    StringFormat headerFormat = new StringFormat();
                    headerFormat.Alignment = StringAlignment.Center;
                    e.Graphics.DrawString(_config.Header, headerFont, Brushes.Black, headerArea, headerFormat);
                }
            }

            // The 100-unit band removed earlier is restored, and the logo is stretched across the
            // page width in that top band.
            if (!string.IsNullOrEmpty(_config.LogoHeader) && _config.HeaderType == 1 && File.Exists(_config.LogoHeader))
            {
                bounds.Height = bounds.Height + 100;
                bounds.Y -= 100;
                using (Image logo = Image.FromFile(_config.LogoHeader))
                {
                    e.Graphics.DrawImage(logo, bounds.X, bounds.Y, bounds.Width, 100);
                }
            }

            PointF footerPoint = new PointF(bounds.Width - 70, bounds.Height - 20);
            using (Font footerFont = new Font("", 4f, FontStyle.Bold))
            {
                e.Graphics.DrawString("", footerFont, Brushes.Gray, footerPoint);
            }

            // The 79-unit footer band is restored, and the logo is drawn only when the file
            // exists, stretched across the bottom 79 units.
            if (!string.IsNullOrEmpty(_config.LogoFooter))
            {
                bounds.Height = bounds.Height + 79;
                if (File.Exists(_config.LogoFooter))
                {
                    using (Image logo = Image.FromFile(_config.LogoFooter))
                    {
                        e.Graphics.DrawImage(logo, bounds.X, bounds.Height - 79, bounds.Width, 79);
                    }
                }
            }

            string watermark = GetWatermarkText();
            if (!string.IsNullOrEmpty(watermark))
                DrawWatermark(e.Graphics, bounds, watermark);

            // After the last page the index goes back to 0 so the next run, or the next copy pass
            // of a preview, starts on the first page.
            e.HasMorePages = _currentPage < _pages.Count;
            if (!e.HasMorePages)
            {
                _currentPage = 0;
                GC.Collect();
            }
        }

        /// <summary>
        /// The watermark is suppressed in preview-only mode, so only real output carries it.
        /// </summary>
        private string GetWatermarkText()
        {
            if (_config != null && _config.PreviewOnly)
                return "";
            return _watermarkText;
        }

        /// <summary>
        /// Draws the text centred on the area and rotated 32 degrees counter-clockwise, in
        /// semi-transparent red; empty text or an empty area draws nothing.
        /// </summary>
        private static void DrawWatermark(Graphics graphics, Rectangle area, string text)
        {
            if (graphics == null || area.Width <= 0 || area.Height <= 0 || string.IsNullOrEmpty(text))
                return;

            // The graphics state is saved and restored in finally, so the translation, rotation
            // and smoothing do not leak into later drawing.
            GraphicsState state = graphics.Save();
            try
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TranslateTransform(area.Left + area.Width / 2f, area.Top + area.Height / 2f);
                graphics.RotateTransform(-32f);
                // Font size is a quarter-and-a-bit of the shorter side, at least 42: 800 by 1000
                // gives 177.8, while 150 by 150 gives 33.3 and is raised to 42.
                float fontSize = Math.Max(42f, Math.Min(area.Width, area.Height) / 4.5f);

                using (Font font = new Font("", fontSize, FontStyle.Bold, GraphicsUnit.Point))
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(72, 200, 0, 0)))
                {
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;
                    graphics.DrawString(text, font, brush, new PointF(0f, 0f), format);
                }
            }
            finally
            {
                graphics.Restore(state);
            }
        }

        /// <summary>
        /// Returns a new bitmap with contrast, brightness and gamma applied through a colour
        /// matrix, and always disposes the source, so the caller must use only the returned bitmap.
        /// </summary>
        public static Bitmap AdjustBitmap(Bitmap source, float brightness, float contrast, float gamma)
        {
            if (source == null)
                throw new ArgumentNullException("");

            Bitmap result = null;
            try
            {
                // Example: brightness 5 becomes 50 and an offset of 50/255 (about 0.196); contrast
                // 15 becomes 2.0 and contrast -10 becomes 0.5.
                brightness *= BrightnessScale;
                contrast = contrast >= 0f
                    ? contrast / PositiveContrastDivisor + 1f
                    : contrast / NegativeContrastDivisor + 1f;
                float offset = brightness / ColorScale;

                result = new Bitmap(source.Width, source.Height);
                result.SetResolution(source.HorizontalResolution, source.VerticalResolution);

                // The diagonal scales red, green and blue by the contrast factor, alpha is
                // unchanged, and the last row adds the brightness offset to each colour channel.
                float[][] matrix = new float[][]
                {
                    new float[] { contrast, 0f, 0f, 0f, 0f },
                    new float[] { 0f, contrast, 0f, 0f, 0f },
                    new float[] { 0f, 0f, contrast, 0f, 0f },
                    new float[] { 0f, 0f, 0f, 1f, 0f },
                    new float[] { offset, offset, offset, 0f, 1f }
                };

                using (ImageAttributes attributes = new ImageAttributes())
                {
                    attributes.SetColorMatrix(new ColorMatrix(matrix), ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                    attributes.SetGamma(gamma, ColorAdjustType.Bitmap);
                    using (Graphics graphics = Graphics.FromImage(result))
                    {
                        // SourceCopy replaces target pixels instead of blending, so the new bitmap
                        // holds exactly the adjusted source.
                        graphics.CompositingMode = CompositingMode.SourceCopy;
                        graphics.CompositingQuality = CompositingQuality.HighSpeed;
                        graphics.InterpolationMode = InterpolationMode.Low;
                        graphics.SmoothingMode = SmoothingMode.HighSpeed;
                        graphics.PixelOffsetMode = PixelOffsetMode.HighSpeed;

                        Rectangle rect = new Rectangle(0, 0, source.Width, source.Height);
                        graphics.DrawImage(source, rect, 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                    }
                }

                return result;
            }
            catch
            {
                // On failure the partly built result is disposed before rethrowing; the source is
                // disposed in finally either way.
                if (result != null)
                    result.Dispose();
                throw;
            }
            finally
            {
                source.Dispose();
            }
        }

        /// <summary>
        /// Applies the same brightness, contrast and gamma transform as AdjustBitmap and likewise
        /// disposes the source in every case.
        /// </summary>
        public static Bitmap AdjustBitmapCopy(Bitmap source, float brightness, float contrast, float gamma)
        {
            if (source == null)
                throw new ArgumentNullException("");

            Bitmap result;
            try
            {
                result = new Bitmap(source.Width, source.Height);
                result.SetResolution(source.HorizontalResolution, source.VerticalResolution);

                brightness *= BrightnessScale;
                float offset = brightness / ColorScale;
                contrast = contrast >= 0f
                    ? contrast / PositiveContrastDivisor + 1f
                    : contrast / NegativeContrastDivisor + 1f;

                using (ImageAttributes attributes = new ImageAttributes())
                {
                    float[][] matrix = new float[][]
                    {
                        new float[] { contrast, 0f, 0f, 0f, 0f },
                        new float[] { 0f, contrast, 0f, 0f, 0f },
                        new float[] { 0f, 0f, contrast, 0f, 0f },
                        new float[] { 0f, 0f, 0f, 1f, 0f },
                        new float[] { offset, offset, offset, 0f, 1f }
                    };
                    attributes.SetColorMatrix(new ColorMatrix(matrix), ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                    attributes.SetGamma(gamma, ColorAdjustType.Bitmap);

                    using (Graphics graphics = Graphics.FromImage(result))
                    {
                        graphics.CompositingMode = CompositingMode.SourceCopy;
                        graphics.CompositingQuality = CompositingQuality.HighSpeed;
                        graphics.InterpolationMode = InterpolationMode.Low;
                        graphics.SmoothingMode = SmoothingMode.HighSpeed;
                        graphics.PixelOffsetMode = PixelOffsetMode.HighSpeed;

                        Rectangle rect = new Rectangle(0, 0, source.Width, source.Height);
                        graphics.DrawImage(source, rect, 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                    }
                }
            }
            finally
            {
                source.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Chooses the page's presentation LUT: a referenced LUT is looked up by instance UID in
        /// the renderer's map, otherwise an inline shape or sequence is read from the page dataset,
        /// otherwise null means no LUT.
        /// </summary>
        private PresentationLutReader GetPresentationLut(PrintDefaults page)
        {
            if (page == null)
                return null;

            DcmItemSequence referenced = page.ReferencedPresentationLutSequence;
            // Only the first referenced item counts; an empty UID or a UID missing from the map
            // logs a warning and gives no LUT, without falling back to the page's own LUT data.
            if (referenced != null && referenced.SequenceItems.Count > 0)
            {
                string uid = referenced.SequenceItems[0].Dataset.GetString(DicomTags.ReferencedSOPInstanceUID, string.Empty);
                if (string.IsNullOrEmpty(uid))
                {
                    Dicom.Debug.Log.Warn("", page.InstanceUid);
                    return null;
                }

                PresentationLutReader lut;
                if (_presentationLuts.TryGetValue(uid, out lut))
                    return lut;

                Dicom.Debug.Log.Warn("", page.InstanceUid, uid);
                return null;
            }

            if (string.IsNullOrEmpty(page.PresentationLutShape)
                && (page.PresentationLutSequence == null || page.PresentationLutSequence.SequenceItems.Count <= 0))
                return null;

            try
            {
                // A failure while reading the page's LUT data is logged and treated as no LUT, so
                // the page still prints with linear scaling.
                return new PresentationLutReader(null, page.Dataset);
            }
            catch (Exception ex)
            {
                Dicom.Debug.Log.Warn("", page.InstanceUid, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A density LUT is built only when a presentation LUT is present and reports an inverse
        /// shape; otherwise pixels go through the presentation LUT or linear scaling.
        /// </summary>
        private static DensityLut CreateDensityLut(PrintDefaults page, ImageBox box, PresentationLutReader lut)
        {
            if (page == null || box == null || lut == null || !lut.HasInverseShape)
                return null;
            return new DensityLut(page, box);
        }

        private static bool IsReversePolarity(string polarity)
        {
            return string.Equals(polarity, "", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gives the largest value for a bit depth: 12 bits give 4095; zero or less falls back to
        /// 255, and 31 or more returns int.MaxValue to avoid overflowing the shift.
        /// </summary>
        private static int GetMaxPixelValue(int bitsStored)
        {
            if (bitsStored <= 0)
                return 255;
            if (bitsStored >= 31)
                return int.MaxValue;
            return (1 << bitsStored) - 1;
        }

        /// <summary>
        /// Clamps the value into 0..maxValue, then mirrors it when reversed: 100 with a maximum of
        /// 255 becomes 155.
        /// </summary>
        private static int ApplyPolarity(int value, int maxValue, bool reverse)
        {
            if (value < 0)
                value = 0;
            if (value > maxValue)
                value = maxValue;
            return reverse ? maxValue - value : value;
        }

        /// <summary>
        /// Linear mapping onto 0..255 with rounding: 2048 out of 4095 gives 127.53 and becomes 128;
        /// a maximum below 1 gives 0.
        /// </summary>
        private static byte ScaleToByte(int value, int maxValue)
        {
            if (maxValue < 1)
                return 0;

            double scaled = value * 255d / maxValue;
            if (scaled <= 0d)
                return 0;
            if (scaled >= 255d)
                return 255;
            return (byte)Math.Round(scaled);
        }

        /// <summary>
        /// The density LUT takes priority over the presentation LUT, and linear scaling is used
        /// only when neither is present.
        /// </summary>
        private byte MapValue(int value, int maxValue, PresentationLutReader lut, DensityLut densityLut)
        {
            if (densityLut != null)
                return densityLut.GetLutValue(value, maxValue);
            if (lut != null)
                return lut.MapValue(value, maxValue);
            return ScaleToByte(value, maxValue);
        }

        /// <summary>
        /// 8-bit samples use a fixed maximum of 255 and map one output byte per input byte; a null
        /// frame yields null.
        /// </summary>
        private byte[] MapPixels(byte[] pixels, PresentationLutReader lut, DensityLut densityLut, bool reverse)
        {
            if (pixels == null)
                return null;

            byte[] result = new byte[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                int value = ApplyPolarity(pixels[i], 255, reverse);
                result[i] = MapValue(value, 255, lut, densityLut);
            }
            return result;
        }

        /// <summary>
        /// 16-bit samples use the maximum implied by BitsStored, so a 12-bit frame maps 0..4095
        /// onto 0..255.
        /// </summary>
        private byte[] MapPixels(ushort[] pixels, int bitsStored, PresentationLutReader lut, DensityLut densityLut, bool reverse)
        {
            if (pixels == null)
                return null;

            int maxValue = GetMaxPixelValue(bitsStored);
            byte[] result = new byte[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                int value = ApplyPolarity(pixels[i], maxValue, reverse);
                result[i] = MapValue(value, maxValue, lut, densityLut);
            }
            return result;
        }

        /// <summary>
        /// Decodes the first frame of one image box, turns it into a bitmap, applies the config's
        /// image adjustments and draws it centred and aspect-preserving inside the given cell.
        /// </summary>
        private void DrawImageBox(PrintDefaults page, ImageBox box, PresentationLutReader lut, Graphics graphics, Point location, int width, int height, int resolutionX, int resolutionY)
        {
            DcmDataset dataset = box.ImageSequenceDataset;
            if (!dataset.Contains(DicomTags.PixelData))
                return;

            DcmPixelData pixelData = new DcmPixelData(dataset);
            long pixelCount = (long)pixelData.ImageWidth * pixelData.ImageHeight;
            Dicom.Utility.PinnedIntArray pinnedPixels = null;
            Bitmap bitmap = null;
            try
            {
                // Three samples per pixel are treated as packed 32-bit RGB; any other sample count
                // goes through the grayscale path.
                if (pixelData.SamplesPerPixel == 3)
                {
                    int[] frame = pixelData.GetFrameDataS32(0);
                    // A frame shorter than width times height, or an empty image, returns without
                    // drawing.
                    if (frame == null || pixelCount <= 0 || frame.LongLength < pixelCount)
                        return;
                    // The int array is pinned because the bitmap reads its memory directly;
                    // finally disposes the bitmap before unpinning for that reason.
                    pinnedPixels = new Dicom.Utility.PinnedIntArray(frame);
                    bitmap = new Bitmap(pixelData.ImageWidth, pixelData.ImageHeight, pixelData.ImageWidth * 4, PixelFormat.Format32bppRgb, pinnedPixels.Pointer);
                }
                else
                {
                    // Grayscale values are reversed for the configured polarity before mapping, so
                    // the LUT sees the value after polarity.
                    bool reverse = IsReversePolarity(box.Polarity);
                    DensityLut densityLut = CreateDensityLut(page, box, lut);
                    byte[] pixels = pixelData.BitsAllocated == 8
                        ? MapPixels(pixelData.GetFrameDataU8(0), lut, densityLut, reverse)
                        : MapPixels(pixelData.GetFrameDataU16(0), pixelData.BitsStored, lut, densityLut, reverse);

                    if (pixels == null || pixelCount <= 0 || pixels.LongLength < pixelCount)
                        return;
                    int copyLength = (int)pixelCount;

                    // An indexed 8-bit bitmap uses its palette to turn the mapped byte values into
                    // grey or LUT colours.
                    bitmap = new Bitmap(pixelData.ImageWidth, pixelData.ImageHeight, PixelFormat.Format8bppIndexed);

                    Color[] palette = null;
                    // A profile whose name ends with the expected suffix is loaded as a colour
                    // table; otherwise the monochrome palette is used.
                    if (!string.IsNullOrEmpty(_config.Profile) && _config.Profile.EndsWith(""))
                        palette = Dicom.Imaging.ColorTable.LoadLUT(_config.Profile);
                    Dicom.Imaging.ColorTable.Apply(bitmap, palette ?? Dicom.Imaging.ColorTable.Monochrome2);

                    BitmapData data = bitmap.LockBits(new Rectangle(0, 0, pixelData.ImageWidth, pixelData.ImageHeight), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
                    try
                    {
                        IntPtr pointer = data.Scan0;
                        int stride = data.Stride;
                        int rowWidth = data.Width;
                        // GDI+ pads bitmap rows, so when stride differs from width each row is
                        // copied on its own: width 510 with stride 512 copies 510 bytes per row
                        // and steps 512 bytes.
                        if (stride == rowWidth)
                        {
                            Marshal.Copy(pixels, 0, pointer, copyLength);
                        }
                        else
                        {
                            for (int offset = 0; offset + rowWidth <= copyLength; offset += rowWidth)
                            {
                                Marshal.Copy(pixels, offset, pointer, rowWidth);
                                pointer = new IntPtr(pointer.ToInt64() + stride);
                            }
                        }
                    }
                    finally
                    {
                        bitmap.UnlockBits(data);
                    }
                }

                // The image is scaled by the smaller of the two cell ratios, then shrunk by 2
                // units on each side and centred: a 512 by 512 image in a 400 by 300 cell is drawn
                // 296 by 296 at offset 52,2.
                int padding = 2;
                double scale = Math.Min((double)height / bitmap.Height, (double)width / bitmap.Width);
                int drawWidth = (int)(bitmap.Width * scale) - padding * 2;
                int drawHeight = (int)(bitmap.Height * scale) - padding * 2;
                int x = location.X + (width - drawWidth) / 2;
                int y = location.Y + (height - drawHeight) / 2;

                // AdjustBitmap disposes the bitmap passed in and returns a new one, so the
                // variable must be reassigned for finally to dispose the right object.
                if (_config.Brightness != 0 || _config.Contrast != 0 || _config.Gamma != 1f)
                    bitmap = AdjustBitmap(bitmap, _config.Brightness, _config.Contrast, _config.Gamma);

                // Saturation correction runs only on colour images, using Hue divided by 100 as
                // the amount.
                if (pixelData.SamplesPerPixel == 3 && _config.Hue != 0)
                    new SaturationCorrection(Convert.ToInt32(_config.Hue) / 100f).ApplyInPlace(bitmap);

                // Sharpening uses a Gaussian sigma of 4 and a kernel size of Sharpness plus 3.
                if (_config.Sharpness != 0)
                    new GaussianSharpen(4d, _config.Sharpness + 3).ApplyInPlace(bitmap);

                graphics.DrawImage(bitmap, x, y, drawWidth, drawHeight);
            }
            finally
            {
                // The bitmap is disposed before the pinned array is released, since a colour
                // bitmap still points into that array.
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
                if (pinnedPixels != null)
                {
                    pinnedPixels.Dispose();
                    pinnedPixels = null;
                }
            }
        }

        /// <summary>
        /// Maps pixel values to output levels through optical density: each value picks a density
        /// between the box's max and min, the density gives a luminance from illumination and
        /// ambient light, and a polynomial turns luminance into an index that is spread linearly
        /// over 0..255.
        /// </summary>
        private sealed class DensityLut
        {
            private const double DefaultMinDensity = 0.2;
            private const double DefaultMaxDensity = 3d;
            private const double DefaultIllumination = 2000d;
            private const double DefaultReflectedAmbientLight = 10d;
            private const double CoefficientA = 71.498068;
            private const double CoefficientB = 94.593053;
            private const double CoefficientC = 41.912053;
            private const double CoefficientD = 9.8247004;
            private const double CoefficientE = 0.28175407;
            private const double CoefficientF = -1.1878455;
            private const double CoefficientG = -0.18014349;
            private const double CoefficientH = 0.14710899;
            private const double CoefficientI = -0.017046845;

            private readonly double _illumination;
            private readonly double _reflectedAmbientLight;
            private readonly double _maxDensity;
            private readonly double _densityRange;
            private readonly double _minJnd;
            private readonly double _jndRange;

            public DensityLut(PrintDefaults page, ImageBox box)
            {
                // Non-positive illumination or ambient light from the page falls back to 2000 and
                // 10.
                _illumination = page != null && page.Illumination > 0 ? page.Illumination : DefaultIllumination;
                _reflectedAmbientLight = page != null && page.ReflectedAmbientLight > 0 ? page.ReflectedAmbientLight : DefaultReflectedAmbientLight;

                // Box densities are stored in hundredths, so 20 becomes 0.2 and 300 becomes 3.0;
                // non-positive values fall back to those defaults.
                double minDensity = box != null && box.MinDensity > 0 ? box.MinDensity / 100d : DefaultMinDensity;
                double maxDensity = box != null && box.MaxDensity > 0 ? box.MaxDensity / 100d : DefaultMaxDensity;

                // Swapped limits are put back in order, and equal limits get a 0.01 gap so the
                // density range is never zero.
                if (maxDensity < minDensity)
                {
                    double swap = maxDensity;
                    maxDensity = minDensity;
                    minDensity = swap;
                }
                if (maxDensity <= minDensity)
                    maxDensity = minDensity + 0.01;

                _maxDensity = maxDensity;
                _densityRange = maxDensity - minDensity;

                // The maximum density gives the darkest luminance and the lowest index, which is
                // used as the zero point of the output scale.
                double darkLuminance = GetLuminance(maxDensity);
                double brightLuminance = GetLuminance(minDensity);
                _minJnd = GetJndIndex(darkLuminance);
                double maxJnd = GetJndIndex(brightLuminance);
                // The index range is kept at least 1e-06 to avoid dividing by zero in GetLutValue.
                _jndRange = Math.Max(maxJnd - _minJnd, 1e-06);
            }

            public byte GetLutValue(int value, int maxValue)
            {
                if (maxValue < 1)
                    return 0;

                double ratio = (double)value / maxValue;
                if (ratio < 0d)
                    ratio = 0d;
                if (ratio > 1d)
                    ratio = 1d;

                // Value 0 maps to the maximum density and output 0, and maxValue maps to the
                // minimum density and output 255; values between follow the index curve rather
                // than a straight line.
                double density = _maxDensity - ratio * _densityRange;
                double level = (GetJndIndex(GetLuminance(density)) - _minJnd) / _jndRange * 255d;
                if (level <= 0d)
                    return 0;
                if (level >= 255d)
                    return 255;
                return (byte)Math.Round(level);
            }

            private double GetLuminance(double density)
            {
                // Luminance is ambient light plus illumination attenuated by ten to the minus
                // density: density 3 with 2000 illumination and 10 ambient gives 12.
                return _reflectedAmbientLight + _illumination * Math.Pow(10d, -density);
            }

            private static double GetJndIndex(double luminance)
            {
                // Luminance is clamped to 0.05..4000 before taking log10, so the polynomial is
                // only evaluated over that range.
                double x = Math.Log10(Math.Max(0.05, Math.Min(4000d, luminance)));
                double x2 = x * x;
                double x3 = x2 * x;
                double x4 = x3 * x;
                return CoefficientA + CoefficientB * x + CoefficientC * x2 + CoefficientD * x3 + CoefficientE * x4
                    + CoefficientF * x4 * x + CoefficientG * x4 * x2 + CoefficientH * x4 * x3 + CoefficientI * x4 * x4;
            }
        }

        /// <summary>
        /// Index values passed to GetDeviceCaps for the printer's physical X and Y offsets.
        /// </summary>
        private enum DeviceCapability : int
        {
            PhysicalOffsetX = 112,
            PhysicalOffsetY = 113,
        }
    }
}
