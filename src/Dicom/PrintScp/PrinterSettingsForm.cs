/*
 * Edits a DicomPrintConfig in place through a fixed dialog. The constructor copies each config
 * value into its control, and the change handlers write edits back into the config as they happen.
 * OK copies the main fields once more and saves. Each slider is paired with a number box, and the
 * number box's ValueChanged handler stores the value. Gamma is a text box kept in step with a
 * slider holding gamma times 100. The paper list is rebuilt from the printer's paper sources, with
 * "Default" stored as null. A footer group is added in code after the designer layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace Dicom.PrintScp
{
	public partial class PrinterSettingsForm : Form
	{
		/// <summary>
		/// Shared with the caller, not copied. The handlers write into this object as the user
		/// edits, so edits stay in it whichever button closes the form. Only OK also calls
		/// Config.Save.
		/// </summary>
		private DicomPrintConfig _printerConfig = null;

		public PrinterSettingsForm(DicomPrintConfig printerConfig)
		{
			// Must be set before InitializeComponent. The designer assigns "1.20" to textBoxGamma,
			// which fires textBoxGamma_TextChanged, and that handler writes to this field.
			_printerConfig = printerConfig;

			InitializeComponent();
			// Runs after InitializeComponent because it moves buttonOK and buttonCancel. It runs
			// before the assignments below because it creates comboBoxFooterType and
			// textBoxLogoPath, which the last two lines use.
			InitializeFooterControls();

			textBoxAETitle.Text = _printerConfig.AETitle;
			textBoxPrinterName.Text = _printerConfig.PrinterName;
			textBoxProfilePath.Text = _printerConfig.Profile;
			textBoxLogoHeaderPath.Text = _printerConfig.LogoHeader;
			textBoxReportLogoFooterPath.Text = _printerConfig.LogoFooter;

			// HeaderType is used as the report type index. 0 enables the header text, and 1
			// enables the logo picker and its path. Setting it can also fire
			// comboBoxReportType_SelectedIndexChanged, and the next three lines set the same
			// enable state directly.
			comboBoxReportType.SelectedIndex = _printerConfig.HeaderType;
			buttonReportLogo.Enabled = (comboBoxReportType.SelectedIndex == 1);
			textBoxLogoHeaderPath.Enabled = (comboBoxReportType.SelectedIndex == 1);
			textBoxHeader.Enabled = (comboBoxReportType.SelectedIndex == 0);

			// Get a list of all the paper sources for the currently selected printer.
			comboBoxPaperSizes.Items.Clear();
			// Index 0 stands for the printer's default tray and is stored as a null PaperSource.
			// Sources with blank names are skipped, so list indexes need not match PaperSources
			// indexes.
			comboBoxPaperSizes.Items.Add("Default");
			foreach (System.Drawing.Printing.PaperSource source in _printerConfig.PrinterSettings.PaperSources)
			{
				if (!string.IsNullOrEmpty(source.SourceName))
				{
					comboBoxPaperSizes.Items.Add(source.SourceName);
				}
			}

			comboBoxPaperSizes.SelectedItem = _printerConfig.PaperSource;
			// A PaperSource that is null, or that this printer doesn't offer, leaves nothing
			// selected. Falling back to index 0 then stores null. For example, a saved tray name
			// that this printer lacks ends up as Default.
			if (comboBoxPaperSizes.SelectedIndex == -1)
			{
				comboBoxPaperSizes.SelectedIndex = 0;
			}

			checkBoxPreviewOnly.Checked = _printerConfig.PreviewOnly;
			// Contrast and brightness must lie in -10 to 10 and hue in -100 to 100, the designer's
			// limits. A value outside them makes the Value setter throw
			// ArgumentOutOfRangeException.
			numericUpDownContrast.Value = _printerConfig.Contrast;
			numericUpDownBrightness.Value = _printerConfig.Brightness;
			numericUpDownHue.Value = _printerConfig.Hue;
			// Goes through textBoxGamma_TextChanged, which clamps the value, stores it and moves
			// the gamma slider.
			textBoxGamma.Text = _printerConfig.Gamma.ToString();
			numericUpDownSharpness.Value = _printerConfig.Sharpness;
			textBoxHeader.Text = _printerConfig.Header;
			comboBoxColorAuto.SelectedIndex = _printerConfig.ColorAuto;
			comboBoxBorder.SelectedIndex = _printerConfig.Border;
			comboBoxEmpty.SelectedIndex = _printerConfig.Empty;

			// The footer type list holds a single entry, so index 0 is the only choice. Its
			// handler sets DocumentWorkflowMode to 0.
			comboBoxFooterType.SelectedIndex = 0;
			textBoxLogoPath.Text = string.Empty;
		}

		/// <summary>
		/// Builds the footer group in code and places it below the designer layout. It grows the
		/// client height from 403 to 443 and moves OK and Cancel from y 367 to y 405 so they stay
		/// beside the new group, below the designer layout.
		/// </summary>
		private void InitializeFooterControls()
		{
			System.Windows.Forms.GroupBox groupBoxFooter = new System.Windows.Forms.GroupBox();

			System.Windows.Forms.Label labelFooterType = new System.Windows.Forms.Label();
			labelFooterType.AutoSize = true;
			labelFooterType.Location = new System.Drawing.Point(10, 22);
			labelFooterType.Text = ApiClient.Localization.Translate("Footer Type:");

			comboBoxFooterType = new System.Windows.Forms.ComboBox();
			comboBoxFooterType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxFooterType.Items.AddRange(new object[] {
				ApiClient.Localization.Translate("No Footer Text")});
			comboBoxFooterType.Location = new System.Drawing.Point(92, 19);
			comboBoxFooterType.Size = new System.Drawing.Size(160, 21);
			comboBoxFooterType.SelectedIndexChanged += new System.EventHandler(comboBoxFooterType_SelectedIndexChanged);

			System.Windows.Forms.Label labelFooterLogo = new System.Windows.Forms.Label();
			labelFooterLogo.AutoSize = true;
			labelFooterLogo.Location = new System.Drawing.Point(10, 49);
			labelFooterLogo.Text = ApiClient.Localization.Translate("Footer Logo:");
			labelFooterLogo.Enabled = false;

			textBoxLogoPath = new System.Windows.Forms.TextBox();
			textBoxLogoPath.Location = new System.Drawing.Point(92, 46);
			textBoxLogoPath.Size = new System.Drawing.Size(240, 20);
			textBoxLogoPath.Enabled = false;
			textBoxLogoPath.TextChanged += new System.EventHandler(textBoxLogoPath_TextChanged);

			buttonLogoPath = new System.Windows.Forms.Button();
			buttonLogoPath.Location = new System.Drawing.Point(338, 44);
			buttonLogoPath.Size = new System.Drawing.Size(32, 23);
			buttonLogoPath.Text = ". . .";
			buttonLogoPath.Enabled = false;
			buttonLogoPath.Click += new System.EventHandler(buttonLogoPath_Click);

			groupBoxFooter.Text = ApiClient.Localization.Translate("Footer");
			groupBoxFooter.Location = new System.Drawing.Point(12, 357);
			groupBoxFooter.Size = new System.Drawing.Size(390, 74);
			groupBoxFooter.Controls.Add(labelFooterType);
			groupBoxFooter.Controls.Add(comboBoxFooterType);
			groupBoxFooter.Controls.Add(labelFooterLogo);
			groupBoxFooter.Controls.Add(textBoxLogoPath);
			groupBoxFooter.Controls.Add(buttonLogoPath);
			this.Controls.Add(groupBoxFooter);

			ClientSize = new System.Drawing.Size(ClientSize.Width, 443);
			buttonOK.Location = new System.Drawing.Point(buttonOK.Location.X, 405);
			buttonCancel.Location = new System.Drawing.Point(buttonCancel.Location.X, 405);
		}

		public bool IsValidIpAddress(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return false;
			if (text.Split(new char[] { '.' }).Length != 4)
				return false;

			System.Net.IPAddress address = null;
			return System.Net.IPAddress.TryParse(text, out address);
		}

		private void buttonPrinterSettings_Click(object sender, EventArgs e)
		{
			System.Windows.Forms.PrintDialog printDialog = new System.Windows.Forms.PrintDialog();
			printDialog.UseEXDialog = true; // Use the appropriate dialog box

			// Seeds the dialog with the current printer so it opens on that printer.
			if (_printerConfig.PrinterSettings != null)
				printDialog.PrinterSettings = _printerConfig.PrinterSettings;

			// On OK the chosen printer replaces the config's settings. The paper list is rebuilt
			// because each printer offers its own trays.
			if (printDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
			{
				_printerConfig.PrinterSettings = printDialog.PrinterSettings;
				textBoxPrinterName.Text = _printerConfig.PrinterName;

				// Get a list of all the paper sources for the currently selected printer.
				// the control is cleared when the new printer is selected.
				comboBoxPaperSizes.Items.Clear();
				comboBoxPaperSizes.Items.Add("Default");
				foreach (
					System.Drawing.Printing.PaperSource source in
						_printerConfig.PrinterSettings.PaperSources)
				{
					if (!string.IsNullOrEmpty(source.SourceName))
					{
						comboBoxPaperSizes.Items.Add(source.SourceName);
					}
				}

				// Select the default paper source when the new printer is selected.
				comboBoxPaperSizes.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Stores the tray by name rather than by index, since indexes shift when blank-named
		/// sources are skipped or the printer changes.
		/// </summary>
		private void comboBoxPaperSizes_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (comboBoxPaperSizes.SelectedIndex == 0)
				_printerConfig.PaperSource = null;
			else
				_printerConfig.PaperSource = comboBoxPaperSizes.Text;
		}

		private void textBoxAETitle_TextChanged(object sender, EventArgs e)
		{
			_printerConfig.AETitle = textBoxAETitle.Text;
		}

		private void checkBoxPreviewOnly_CheckedChanged(object sender, EventArgs e)
		{
			_printerConfig.PreviewOnly = checkBoxPreviewOnly.Checked;
		}

		/// <summary>
		/// Slider handlers only move the number box. The box's ValueChanged handler moves the
		/// slider back and writes the config, so typed and dragged values take one path. Scroll
		/// fires only on user moves, so setting the slider there does not loop.
		/// </summary>
		private void trackBarContrast_Scroll(object sender, EventArgs e)
		{
			numericUpDownContrast.Value = trackBarContrast.Value;
		}

		private void numericUpDownContrast_ValueChanged(object sender, EventArgs e)
		{
			trackBarContrast.Value = (int)numericUpDownContrast.Value;
			_printerConfig.Contrast = (int)numericUpDownContrast.Value;
		}

		private void trackBarBrightness_Scroll(object sender, EventArgs e)
		{
			numericUpDownBrightness.Value = trackBarBrightness.Value;
		}

		private void numericUpDownBrightness_ValueChanged(object sender, EventArgs e)
		{
			trackBarBrightness.Value = (int)numericUpDownBrightness.Value;
			_printerConfig.Brightness = (int)numericUpDownBrightness.Value;
		}

		/// <summary>
		/// The gamma slider holds gamma times 100, from 0 to 300. For example, 150 gives "1.5" in
		/// the current culture, and textBoxGamma_TextChanged parses that back and stores 1.5.
		/// </summary>
		private void trackBarGamma_Scroll(object sender, EventArgs e)
		{
			textBoxGamma.Text = (trackBarGamma.Value / 100d).ToString();
		}

		/// <summary>
		/// Hue is written here as well as in numericUpDownHue_ValueChanged. Both store the same
		/// value.
		/// </summary>
		private void trackBarHue_Scroll(object sender, EventArgs e)
		{
			_printerConfig.Hue = trackBarHue.Value;
			numericUpDownHue.Value = trackBarHue.Value;
		}

		private void comboBoxEmpty_SelectedIndexChanged(object sender, EventArgs e)
		{
			_printerConfig.Empty = comboBoxEmpty.SelectedIndex;
		}

		private void trackBarSharpness_Scroll(object sender, EventArgs e)
		{
			numericUpDownSharpness.Value = trackBarSharpness.Value;
		}

		private void numericUpDownSharpness_ValueChanged(object sender, EventArgs e)
		{
			_printerConfig.Sharpness = (int)numericUpDownSharpness.Value;
			trackBarSharpness.Value = (int)numericUpDownSharpness.Value;
		}

		private void textBoxHeader_TextChanged(object sender, EventArgs e)
		{
			_printerConfig.Header = textBoxHeader.Text;
		}

		/// <summary>
		/// The button's DialogResult is OK, so the form closes after this handler returns.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			// Pushes the stored sharpness and header back into their controls, so the copies below
			// read the same values.
			numericUpDownSharpness.Value = _printerConfig.Sharpness;
			textBoxHeader.Text = _printerConfig.Header;
			string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			_printerConfig.AETitle = textBoxAETitle.Text;
			_printerConfig.PreviewOnly = checkBoxPreviewOnly.Checked;
			_printerConfig.Contrast = (int)numericUpDownContrast.Value;
			_printerConfig.Brightness = (int)numericUpDownBrightness.Value;
			// textBoxGamma_TextChanged keeps this text parseable, so Parse sees text that handler
			// already accepted. Commas and dots both become the culture's separator, so "1.20"
			// parses as 1.2 under either.
			_printerConfig.Gamma = float.Parse(textBoxGamma.Text.Replace(",", decimalSeparator).Replace(".", decimalSeparator));
			_printerConfig.Sharpness = (int)numericUpDownSharpness.Value;
			_printerConfig.Header = textBoxHeader.Text;
            _printerConfig.Profile = textBoxProfilePath.Text;
            _printerConfig.ColorAuto = comboBoxColorAuto.SelectedIndex;
            // Paper source, hue, border, empty colour, header type and logo paths are not copied
            // here. Only their change handlers write them. The footer fields are reset to fixed
            // values, as the footer handlers do.
            _printerConfig.DocumentWorkflowMode = 0;
			_printerConfig.ReportPdfPath = string.Empty;
			// Runs last so the save sees every field written above.
			Config.Save();

		}

		private void buttonProfile_Click(object sender, EventArgs e)
		{
			System.Windows.Forms.OpenFileDialog open = new OpenFileDialog();

			// Starts in the Windows colour profile folder and allows any file. Assigning the text
			// already fires textBoxProfilePath_TextChanged, so the next line stores the same path
			// again.
			open.InitialDirectory = "C:\\Windows\\system32\\spool\\drivers\\color";
			open.Filter = "All Files(*.*)|*.*";
			open.RestoreDirectory = true;
			open.FilterIndex = 1;
			if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
                textBoxProfilePath.Text = open.FileName;
				_printerConfig.Profile = textBoxProfilePath.Text;
			}
		}

        private void textBoxProfilePath_TextChanged(object sender, EventArgs e)
        {
            _printerConfig.Profile = textBoxProfilePath.Text;
        }

		private void comboBoxColorAuto_SelectedIndexChanged(object sender, EventArgs e)
		{
			_printerConfig.ColorAuto = comboBoxColorAuto.SelectedIndex;
		}

		private void numericUpDownHue_ValueChanged(object sender, EventArgs e)
		{
			trackBarHue.Value = (int)numericUpDownHue.Value;
			_printerConfig.Hue = (int)numericUpDownHue.Value;
		}

		private void comboBoxBorder_SelectedIndexChanged(object sender, EventArgs e)
		{
			_printerConfig.Border = comboBoxBorder.SelectedIndex;
		}

		/// <summary>
		/// Same pattern as buttonProfile_Click, limited to PNG files. It sets the header logo used
		/// when report type 1 is selected.
		/// </summary>
		private void buttonReportLogo_Click(object sender, EventArgs e)
		{
			System.Windows.Forms.OpenFileDialog open = new OpenFileDialog();

			open.InitialDirectory = "C:\\";
			open.Filter = "Png Files(*.png)|*.png";
			open.FilterIndex = 1;
			open.RestoreDirectory = true;
			if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				textBoxLogoHeaderPath.Text = open.FileName;
				_printerConfig.LogoHeader = textBoxLogoHeaderPath.Text;
			}
		}

		private void textBoxLogoHeaderPath_TextChanged(object sender, EventArgs e)
		{
			_printerConfig.LogoHeader = textBoxLogoHeaderPath.Text;
		}

		private void textBoxLogoFooterPath_TextChanged(object sender, EventArgs e)
		{
			_printerConfig.LogoFooter = textBoxReportLogoFooterPath.Text;
		}

		/// <summary>
		/// Any index other than 1, including -1 with nothing selected, takes the header-text
		/// branch.
		/// </summary>
		private void comboBoxReportType_SelectedIndexChanged(object sender, EventArgs e)
		{
			_printerConfig.HeaderType = comboBoxReportType.SelectedIndex;
			if (comboBoxReportType.SelectedIndex == 1)
			{
				buttonReportLogo.Enabled = true;
				textBoxLogoHeaderPath.Enabled = true;
				textBoxHeader.Enabled = false;
			}
			else
			{
				buttonReportLogo.Enabled = false;
				textBoxLogoHeaderPath.Enabled = false;
				textBoxHeader.Enabled = true;
				return;
			}
		}

		/// <summary>
		/// Picks a .txt file and stores its path as LogoFooter through the footer path box.
		/// </summary>
		private void buttonReportHeaderGenerate_Click(object sender, EventArgs e)
		{
			System.Windows.Forms.OpenFileDialog open = new OpenFileDialog();
			open.InitialDirectory = "C:\\";
			open.Filter = "文字Files(*.txt)|*.txt";
			open.RestoreDirectory = true;
			open.FilterIndex = 1;

			if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				textBoxReportLogoFooterPath.Text = open.FileName;
				_printerConfig.LogoFooter = textBoxReportLogoFooterPath.Text;
			}
		}

		/// <summary>
		/// The footer controls only reset config state. A type change sets DocumentWorkflowMode to
		/// 0, and path edits or the button clear ReportPdfPath whatever the box holds.
		/// </summary>
		private void comboBoxFooterType_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_printerConfig != null)
			{
				_printerConfig.DocumentWorkflowMode = 0;
			}
		}

		private void textBoxLogoPath_TextChanged(object sender, EventArgs e)
		{
			if (_printerConfig == null)
				return;
			_printerConfig.ReportPdfPath = string.Empty;
		}

		private void buttonLogoPath_Click(object sender, EventArgs e)
		{
			if (_printerConfig == null)
			{
				textBoxLogoPath.Text = string.Empty;
				return;
			}
			_printerConfig.ReportPdfPath = string.Empty;
		}

		private void textBoxGamma_TextChanged(object sender, EventArgs e)
		{
			// Assigning Text here re-enters this handler. The inner call completes the parse and
			// the store before this one continues. Negative, blank or non-numeric input becomes
			// 1.20.
			string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			float gamma;
			// Commas and dots are both mapped to the current culture's separator, so either is
			// accepted. For example, "2.5" under a comma-separator culture becomes "2,5" and
			// parses as 2.5.
			if (textBoxGamma.Text.StartsWith("-") || !float.TryParse(textBoxGamma.Text.Replace(",", decimalSeparator).Replace(".", decimalSeparator), out gamma))
			{
				textBoxGamma.Text = "1.20";
			}

			// Upper clamp, matching the slider's maximum of 300. For example, "4.5" becomes
			// "3.00".
			if (float.Parse(textBoxGamma.Text.Replace(",", decimalSeparator).Replace(".", decimalSeparator)) > 3d)
			{
				textBoxGamma.Text = "3.00";
			}

			_printerConfig.Gamma = float.Parse(textBoxGamma.Text.Replace(",", decimalSeparator).Replace(".", decimalSeparator));
			// Keeps the slider in step with typed text. For example, 1.2 gives a slider value of
			// 120.
			trackBarGamma.Value = (int)(_printerConfig.Gamma * 100d);
		}

	}
}
