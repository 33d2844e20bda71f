using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Dicom.PrintScp
{
    /// <summary>
    /// The program's main window.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// A positive number is appended to the default AE title of a new printer; nothing sets
        /// it, so it stays 0.
        /// </summary>
        public static int InstanceNumber;

        private readonly Label labelLicenseCaption = new Label();
        private readonly Label labelLicenseHeader = new Label();
        private readonly Label labelLicenseFooter = new Label();
        private readonly LinkLabel linkLicenseAction = new LinkLabel();

        public MainForm()
        {
            Text = "DICOM Print Server";
            ClientSize = new Size(640, 480);

            FlowLayoutPanel licensePanel = new FlowLayoutPanel { Dock = DockStyle.Top, FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
            foreach (Label label in new Label[] { labelLicenseCaption, labelLicenseHeader, labelLicenseFooter, linkLicenseAction })
            {
                label.AutoSize = true;
                licensePanel.Controls.Add(label);
            }
            labelLicenseCaption.Font = new Font(Font, FontStyle.Bold);
            linkLicenseAction.LinkClicked += (sender, e) => Process.Start((string)linkLicenseAction.Tag);
            Controls.Add(licensePanel);
        }

        /// <summary>
        /// Shows the licence state; isVisible marks a licence in order, and the link's text is
        /// prefix and its target suffix.
        /// </summary>
        public void ShowLicenseStatus(string caption, bool isVisible, string header, string footer, string prefix, string suffix)
        {
            labelLicenseCaption.Text = caption;
            labelLicenseCaption.ForeColor = isVisible ? Color.DarkGreen : Color.DarkRed;
            labelLicenseHeader.Text = header;
            labelLicenseFooter.Text = footer;
            linkLicenseAction.Text = prefix;
            linkLicenseAction.Tag = suffix;
            linkLicenseAction.Visible = !string.IsNullOrEmpty(suffix);
        }
    }
}
