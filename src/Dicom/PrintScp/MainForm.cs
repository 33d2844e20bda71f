using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ApiClient;
using Dicom.Network;
using LogViewer;
using NLog;
using NLog.Config;

namespace Dicom.PrintScp
{
    /// <summary>
    /// The program's main window: the licence state and its actions, the printers, start with
    /// Windows, the update check and the log.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// A positive number is appended to the default AE title of a new printer; nothing sets
        /// it, so it stays 0.
        /// </summary>
        public static int InstanceNumber;

        internal readonly Label labelLicenseCaption = new Label();
        internal readonly Label labelLicenseHeader = new Label();
        internal readonly Label labelLicenseFooter = new Label();
        internal readonly LinkLabel linkLicenseAction = new LinkLabel();
        internal readonly Label labelMessage = new Label();
        internal readonly LinkLabel linkUpdate = new LinkLabel { Visible = false };
        internal readonly CheckBox checkBoxStartup = new CheckBox { Text = "Start with Windows", AutoSize = true };
        internal readonly ListView listPrinters = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        internal readonly RichTextBox richTextBoxLog = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
        private readonly DicomRichTextBoxTarget logTarget;
        private DcmServer<PrintScpService> server;

        public MainForm()
        {
            Text = "DICOM Print Server";
            ClientSize = new Size(720, 600);

            // Docked controls are laid out from the last added: the log, added first, fills what
            // the printers and the licence panel leave.
            Controls.Add(richTextBoxLog);
            // The default row colours (pale green, orange, grey...) are made for a dark box.
            richTextBoxLog.BackColor = Color.Black;
            logTarget = new DicomRichTextBoxTarget { Name = "MainForm", Editor = richTextBoxLog, UseDefaultRowColoringRules = true };

            GroupBox printersBox = new GroupBox { Text = "Printers", Dock = DockStyle.Top, Height = 150 };
            listPrinters.Columns.Add("AE title", 200);
            listPrinters.Columns.Add("Printer", 300);
            FlowLayoutPanel printerButtons = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.TopDown, AutoSize = true };
            printerButtons.Controls.Add(NewButton("Add", (sender, e) => AddPrinter()));
            printerButtons.Controls.Add(NewButton("Edit...", (sender, e) => { if (listPrinters.SelectedIndices.Count > 0) EditPrinter(listPrinters.SelectedIndices[0]); }));
            printerButtons.Controls.Add(NewButton("Remove", (sender, e) => { if (listPrinters.SelectedIndices.Count > 0) RemovePrinter(listPrinters.SelectedIndices[0]); }));
            printersBox.Controls.Add(listPrinters);
            printersBox.Controls.Add(printerButtons);
            Controls.Add(printersBox);

            FlowLayoutPanel actions = new FlowLayoutPanel();
            actions.Controls.Add(NewButton("Import licence file...", (sender, e) => { string path = PickFile(); if (path != null) ImportLicenseFile(path); }));
            actions.Controls.Add(NewButton("Apply recharge file...", (sender, e) => { string path = PickFile(); if (path != null) ApplyRechargeFile(path); }));
            actions.Controls.Add(NewButton("Request licence transfer", (sender, e) => RequestLicenseTransfer()));
            actions.Controls.Add(checkBoxStartup);
            // Click comes only from the user, after the box has toggled; setting Checked in code
            // raises no Click.
            checkBoxStartup.Click += (sender, e) => SetStartWithWindows(checkBoxStartup.Checked);

            FlowLayoutPanel licensePanel = new FlowLayoutPanel { Dock = DockStyle.Top, FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
            foreach (Control control in new Control[] { labelLicenseCaption, labelLicenseHeader, labelLicenseFooter, linkLicenseAction, actions, labelMessage, linkUpdate })
            {
                control.AutoSize = true;
                control.MaximumSize = new Size(690, 0);
                // Messages and links may hold '&', which is text here, not a mnemonic.
                if (control is Label label)
                    label.UseMnemonic = false;
                licensePanel.Controls.Add(control);
            }
            labelLicenseCaption.Font = new Font(Font, FontStyle.Bold);
            linkLicenseAction.LinkClicked += OpenLink;
            linkUpdate.LinkClicked += OpenLink;
            Controls.Add(licensePanel);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Every logger, Dicom.Debug.Log among them, writes to the log box from here on.
            LoggingConfiguration config = LogManager.Configuration ?? new LoggingConfiguration();
            config.AddRuleForAllLevels(logTarget);
            LogManager.Configuration = config;
            ShowPrinters();
            ShowLicenseState();
            ShowStartWithWindows();
            ShowUpdate();
            // The print service answers modalities while the window is open.
            server = new DcmServer<PrintScpService>(AppConfig2.Load().Port);
            server.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            LogManager.Configuration.RemoveTarget(logTarget.Name);
            LogManager.ReconfigExistingLoggers();
            server.Stop();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Shows the licence state; isVisible marks a licence in order, and the link shows
        /// actionLabel and opens actionUrl.
        /// </summary>
        public void ShowLicenseStatus(string caption, bool isVisible, string header, string footer, string actionLabel, string actionUrl)
        {
            labelLicenseCaption.Text = caption;
            labelLicenseCaption.ForeColor = isVisible ? Color.DarkGreen : Color.DarkRed;
            labelLicenseHeader.Text = header;
            labelLicenseFooter.Text = footer;
            linkLicenseAction.Text = actionLabel;
            linkLicenseAction.Tag = actionUrl;
            linkLicenseAction.Visible = !string.IsNullOrEmpty(actionUrl);
        }

        internal void ShowLicenseState()
        {
            try
            {
                ViewOptions state = LicenseValidator.Instance.GetStateSnapshot();
                ShowLicenseStatus(state.Caption, state.IsVisible, state.Header, state.Footer, state.ActionLabel, state.ActionUrl);
            }
            catch (Exception ex)
            {
                labelMessage.Text = ex.Message;
            }
        }

        internal void ImportLicenseFile(string path)
        {
            ShowResult(() => LicenseValidator.Instance.ResolveLicenseKey(path));
        }

        internal void ApplyRechargeFile(string path)
        {
            ShowResult(() =>
            {
                LicenseValidator.LicenseResult result = LicenseValidator.Instance.QueryLicenseStatus(path);
                return "Pages added: " + result.Version + "; pages remaining: " + result.Pages;
            });
        }

        internal void RequestLicenseTransfer()
        {
            ShowResult(LicenseValidator.Instance.GetSnapshotText);
        }

        internal void ShowPrinters()
        {
            listPrinters.Items.Clear();
            foreach (DicomPrintConfig printer in Config.Instance.Printers)
                listPrinters.Items.Add(new ListViewItem(new string[] { printer.AETitle, printer.PrinterName }));
        }

        internal void AddPrinter()
        {
            Config.Instance.Printers.Add(new DicomPrintConfig());
            SavePrinters();
        }

        internal void EditPrinter(int index)
        {
            // The settings form writes into the printer as the user types, so what it leaves is
            // saved whichever button closed it.
            using (PrinterSettingsForm form = new PrinterSettingsForm(Config.Instance.Printers[index]))
                form.ShowDialog(this);
            SavePrinters();
        }

        internal void RemovePrinter(int index)
        {
            Config.Instance.Printers.RemoveAt(index);
            SavePrinters();
        }

        /// <summary>
        /// Saves the printers and has the licence check them; a plan whose limits refuse them
        /// shows why.
        /// </summary>
        private void SavePrinters()
        {
            Config.Save();
            ShowPrinters();
            ShowResult(() =>
            {
                LicenseValidator.Instance.RefreshPrinterConfigs(Config.Instance.Printers);
                return string.Empty;
            });
        }

        internal void ShowStartWithWindows()
        {
            try
            {
                checkBoxStartup.Checked = StartupRegistry.HasStartupEntry(Application.ProductName);
            }
            catch (Exception ex)
            {
                labelMessage.Text = "Start with Windows: " + ex.Message;
                checkBoxStartup.Checked = false;
            }
        }

        internal void SetStartWithWindows(bool on)
        {
            try
            {
                StartupRegistry.SetStartupEntry(Application.ProductName, on);
            }
            catch (Exception ex)
            {
                labelMessage.Text = "Start with Windows: " + ex.Message;
                checkBoxStartup.Checked = false;
            }
        }

        /// <summary>
        /// Shows a newer version and its download link; nothing when there is none or the check
        /// fails.
        /// </summary>
        internal void ShowUpdate()
        {
            WordColoringRuleData update = UpdateChecker.Instance.CheckForUpdate();
            linkUpdate.Visible = update != null;
            if (update != null)
            {
                linkUpdate.Text = "Version " + update.LatestVersion + " is available: " + update.DownloadUrl;
                linkUpdate.Tag = update.DownloadUrl;
            }
        }

        private void ShowResult(Func<string> action)
        {
            try
            {
                labelMessage.Text = action();
            }
            catch (Exception ex)
            {
                labelMessage.Text = ex.Message;
            }
        }

        /// <summary>
        /// A machine with nothing to open the link with shows why instead of closing the program.
        /// </summary>
        private void OpenLink(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string url = (string)((LinkLabel)sender).Tag;
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                labelMessage.Text = url + ": " + ex.Message;
            }
        }

        private static string PickFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
        }

        private static Button NewButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }
    }
}
