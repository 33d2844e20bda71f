/*
 * Holds serializable settings for a DICOM print service: AE titles, the target printer and paper
 * source, report and logo options, and image adjustment values. The constructor first builds the
 * AE title, then copies the default printer's settings from a temporary PrintDocument.
 */
using System.Drawing.Printing;
using System;

namespace Dicom.PrintScp
{
    [Serializable]
    public class DicomPrintConfig
    {
        public string AETitle;
        public PrinterSettings PrinterSettings;
        public string PaperSource;

        public string Profile;
        public int DocumentWorkflowMode = 0;

        public string LogoHeader;
        public string LogoFooter;
        public string ReportPdfPath = "";
        public bool PreviewOnly = false;

        public string Header = "";
        public string Serial = Module.r<string>(3281633126u);
        public string Model;
        public string Key;
        public string PrinterIP;
        public string CallingAE;
        public string CalledAE;
        public string CallingAddress;
        public bool Reverse = false;
        public int Contrast = 0;
        public int Brightness = 0;
        public float Gamma = 1;
        public int Sharpness = 0;
        public int ColorAuto = 0;
        public int Hue = 0;
        public int Border = 0;
        public int Empty = 0;
        public int HeaderType = 0;
        public int FooterType = 0;

        public DicomPrintConfig()
        {
            InitializeDefaults();
            InitializePrinterSettings();
        }

        private void InitializeDefaults()
        {
            // A positive MainForm.InstanceNumber is appended to the title, e.g. 3
            // adds "3"; zero or less adds nothing, and nothing sets it, so it stays 0.
            var instanceSuffix = MainForm.InstanceNumber > 0 ? MainForm.InstanceNumber.ToString() : "";
            AETitle = Module.s<string>(1436092105u) + instanceSuffix;
        }


        private void InitializePrinterSettings()
        {
            // A PrintDocument created without arguments targets the system default printer.
            var printDocument = new PrintDocument();
            try
            {
                // The settings object is kept after the PrintDocument is disposed in the finally
                // block.
                PrinterSettings = printDocument.PrinterSettings;
                try
                {
                    // With no paper sources PaperSource stays null; if reading them throws, a
                    // fallback name from Module is used instead.
                    if (PrinterSettings.PaperSources.Count > 0)
                    {
                        PaperSource = PrinterSettings.PaperSources[0].SourceName;
                    }
                }
                catch (Exception)
                {
                    PaperSource = Module.q<string>(24585862u);
                }
            }
            finally
            {
                printDocument?.Dispose();
            }
        }

        /// <summary>
        /// Returns null when no printer settings were captured.
        /// </summary>
        public string PrinterName => PrinterSettings?.PrinterName;
    }
}
