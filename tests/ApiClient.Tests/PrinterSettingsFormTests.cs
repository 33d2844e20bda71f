/*
 * Tests the printer settings dialog by reaching its private controls and OK handler through
 * reflection and checking what ends up in a DicomPrintConfig. One test shows that OK stores the
 * control values where Config.Load reads them back. The other shows the gamma box correcting
 * itself each time its text changes.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Dicom.PrintScp;
using Xunit;

namespace ApiClient.Tests
{
    public class PrinterSettingsFormTests
    {
        private static T Control<T>(Form form, string name)
        {
            // The names must match the form's private control fields; after a rename GetField
            // returns null and the call throws.
            return (T)typeof(PrinterSettingsForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void OkSavesTheValuesOfTheControls()
        {
            DicomPrintConfig printer = new DicomPrintConfig();
            Config.Instance.Printers.Clear();
            Config.Instance.Printers.Add(printer);
            using (PrinterSettingsForm form = new PrinterSettingsForm(printer))
            {
                Control<TextBox>(form, "textBoxAETitle").Text = "FILM2";
                Control<CheckBox>(form, "checkBoxPreviewOnly").Checked = true;
                Control<NumericUpDown>(form, "numericUpDownContrast").Value = 5;
                // Written with a comma, yet expected to be saved as 2.5.
                Control<TextBox>(form, "textBoxGamma").Text = "2,5";
                typeof(PrinterSettingsForm).GetMethod("buttonOK_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            }

            // Load rereads the stored configuration, so this checks what was saved rather than the
            // in-memory object.
            DicomPrintConfig saved = Config.Load().Printers[0];
            Assert.Equal("FILM2", saved.AETitle);
            Assert.True(saved.PreviewOnly);
            Assert.Equal(5, saved.Contrast);
            Assert.Equal(2.5f, saved.Gamma);
        }

        [Fact]
        public void GammaIsClampedToThreeAndANegativeOrNonNumericOneBecomesOnePointTwo()
        {
            DicomPrintConfig printer = new DicomPrintConfig();
            using (PrinterSettingsForm form = new PrinterSettingsForm(printer))
            {
                TextBox gamma = Control<TextBox>(form, "textBoxGamma");
                gamma.Text = "4.5";
                // 4.5 is above the upper bound, so the box is rewritten to 3.00 and Gamma becomes
                // 3 at once, without any OK click.
                Assert.Equal(new object[] { "3.00", 3f }, new object[] { gamma.Text, printer.Gamma });
                gamma.Text = "-2";
                Assert.Equal(new object[] { "1.20", 1.2f }, new object[] { gamma.Text, printer.Gamma });
                gamma.Text = "2";
                // Setting a valid 2 first shows that a non-numeric entry falls back to 1.2 instead
                // of keeping the last good value.
                gamma.Text = "2x";
                Assert.Equal(new object[] { "1.20", 1.2f }, new object[] { gamma.Text, printer.Gamma });
            }
        }
    }
}
