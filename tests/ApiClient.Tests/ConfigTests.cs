/*
 * Round-trips the printer list through Config.Save and Config.Load on the shared Config.Instance.
 * The test clears that list first, so it replaces any printers saved earlier.
 */
using Dicom.PrintScp;
using Xunit;

namespace ApiClient.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void SavedPrintersLoadAgainWithTheirPrinterChosenByName()
        {
            DicomPrintConfig film = new DicomPrintConfig { AETitle = "FILM", PreviewOnly = true, Gamma = 1.5f };
            // The name is set through PrinterSettings, but the loaded copy is checked through
            // PrinterName, so that property must be restored from what was saved.
            film.PrinterSettings.PrinterName = "PDF";
            Config.Instance.Printers.Clear();
            Config.Instance.Printers.Add(film);
            Config.Instance.Printers.Add(new DicomPrintConfig { AETitle = "PAPER" });

            Config.Save();
            Config loaded = Config.Load();

            // Both printers come back in the order they were added.
            Assert.Equal(new[] { "FILM", "PAPER" }, loaded.Printers.ConvertAll(p => p.AETitle));
            Assert.Equal("PDF", loaded.Printers[0].PrinterName);
            Assert.True(loaded.Printers[0].PreviewOnly);
            Assert.Equal(1.5f, loaded.Printers[0].Gamma);
        }
    }
}
