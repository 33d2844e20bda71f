/*
 * Drives MainForm's handlers directly and checks that each shows what the matching
 * LicenseValidator, Config, StartupRegistry or update-feed call gives. Expectations are computed
 * by repeating the same call, either through Outcome or Record.Exception, rather than hard-coded.
 * Several tests change shared state, such as the saved printer list, the current user's registry
 * keys and the file at AppConfig.UpdateUrl, and remove it at the end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Dicom.PrintScp;
using Microsoft.Win32;
using Xunit;

namespace ApiClient.Tests
{
    public class MainFormTests
    {
        private static readonly LicenseValidator Licence = LicenseValidator.Instance;

        // What the window must show for a call: its text, or the message of what it throws.
        private static string Outcome(Func<string> call)
        {
            // Catches every exception, so a failing call yields its message as the text the window
            // should show.
            try { return call(); } catch (Exception ex) { return ex.Message; }
        }

        [Fact]
        public void AddAndRemoveSaveThePrintersAndLetTheLicenceCheckThem()
        {
            using (MainForm form = new MainForm())
            {
                // The count before adding is the index the new printer takes.
                int count = Config.Instance.Printers.Count;
                form.AddPrinter();
                // Config.Load reads back from storage, which shows that AddPrinter saved the list.
                Assert.Equal(count + 1, Config.Load().Printers.Count);
                Assert.Equal(Config.Instance.Printers[count].AETitle, form.listPrinters.Items[count].Text);
                // After adding a printer, the message label must hold whatever refreshing the
                // licence against the full printer list gives: an empty string on success,
                // otherwise the exception message.
                Assert.Equal(Outcome(() => { Licence.RefreshPrinterConfigs(Config.Instance.Printers); return ""; }), form.labelMessage.Text);
                form.RemovePrinter(count);
                Assert.Equal(count, Config.Load().Printers.Count);
                Assert.Equal(count, form.listPrinters.Items.Count);
            }
        }

        [Fact]
        public void OpeningShowsTheLicenceStateAndLogsColouredByLevel()
        {
            // Not in a using block, because Close on a shown modeless form also disposes it.
            MainForm form = new MainForm();
            form.Show();
            // The snapshot's five values must match the caption, header, footer, link text and the
            // URL kept in the link's Tag.
            ViewOptions state = Licence.GetStateSnapshot();
            Assert.Equal(new[] { state.Caption, state.Header, state.Footer, state.ActionLabel, state.ActionUrl },
                new[] { form.labelLicenseCaption.Text, form.labelLicenseHeader.Text, form.labelLicenseFooter.Text, form.linkLicenseAction.Text, (string)form.linkLicenseAction.Tag });
            // An error logged through Dicom.Debug.Log must reach the form's log box, and the first
            // four characters of that line are checked for red.
            Dicom.Debug.Log.Error("film failed");
            RichTextBox log = form.richTextBoxLog;
            log.Select(log.Text.IndexOf("film failed"), 4);
            Assert.Equal(Color.Red.ToArgb(), log.SelectionColor.ToArgb());
            form.Close();
        }

        [Fact]
        public void LicenceActionsShowWhatTheyGetBackOrWhyTheyFail()
        {
            // The unsigned file is written to the working directory under a full path, while
            // "missing.lic" is relative and never created.
            string unsigned = Path.GetFullPath("unsigned.lic");
            File.WriteAllText(unsigned, "{\"version\":1,\"algorithm\":\"RS256\",\"payload\":\"e30\",\"signature\":\"bad\"}");
            using (MainForm form = new MainForm())
            {
                foreach (string path in new[] { "missing.lic", unsigned })
                {
                    form.ImportLicenseFile(path);
                    // Record.Exception repeats the same validator call to get the message the form
                    // should be showing.
                    Assert.Equal(Record.Exception(() => Licence.ResolveLicenseKey(path)).Message, form.labelMessage.Text);
                    form.ApplyRechargeFile(path);
                    Assert.Equal(Record.Exception(() => Licence.QueryLicenseStatus(path)).Message, form.labelMessage.Text);
                }
                // RequestLicenseTransfer must show the snapshot text, or the error that fetching
                // it raises.
                form.RequestLicenseTransfer();
                Assert.Equal(Outcome(Licence.GetSnapshotText), form.labelMessage.Text);
            }
            File.Delete(unsigned);
        }

        [Fact]
        public void StartWithWindowsFollowsTheRunKey()
        {
            // Two registry subkey paths, one read and one written, are both deleted first so that
            // the first attempt to enable startup fails.
            string read = Module.q<string>(2363575117u), write = Module.p<string>(4191331757u), name = "ApiClient";
            Registry.CurrentUser.DeleteSubKeyTree(read, false);
            Registry.CurrentUser.DeleteSubKeyTree(write, false);
            using (MainForm form = new MainForm())
            {
                form.checkBoxStartup.Checked = true;
                // With the keys missing, enabling fails, the box is unticked, and the label shows
                // "Start with Windows: " followed by the message that SetStartupEntry throws.
                form.SetStartWithWindows(true);
                Assert.False(form.checkBoxStartup.Checked);
                Assert.Equal("Start with Windows: " + Record.Exception(() => StartupRegistry.SetStartupEntry(name, true)).Message, form.labelMessage.Text);

                // Once both keys exist, the second attempt adds a value named ApiClient under the
                // write key.
                Registry.CurrentUser.CreateSubKey(write).Dispose();
                Registry.CurrentUser.CreateSubKey(read).Dispose();
                form.SetStartWithWindows(true);
                Assert.Contains(name, Registry.CurrentUser.OpenSubKey(write).GetValueNames());
                // ShowStartWithWindows reads the other key, and a value named ApiClient there,
                // even an empty one, ticks the box.
                Registry.CurrentUser.CreateSubKey(read).SetValue(name, "");
                form.ShowStartWithWindows();
                Assert.True(form.checkBoxStartup.Checked);
            }
            // These calls omit the false flag, so they would throw if a key were missing; both
            // keys exist by this point.
            Registry.CurrentUser.DeleteSubKeyTree(read);
            Registry.CurrentUser.DeleteSubKeyTree(write);
        }

        [Fact]
        public void ANewerVersionInTheFeedShowsWithItsDownloadLink()
        {
            // The JSON feed is written to the path AppConfig.UpdateUrl names, so ShowUpdate reads
            // it from there.
            File.WriteAllText(AppConfig.UpdateUrl, "{\"ok\":true,\"latest_version\":\"99.0\",\"download_url\":\"http://127.0.0.1/setup.exe\"}");
            using (MainForm form = new MainForm())
            {
                form.ShowUpdate();
                Assert.Contains("99.0", form.linkUpdate.Text);
                // The link's Tag holds the download URL, and its text contains the newer version.
                Assert.Equal("http://127.0.0.1/setup.exe", form.linkUpdate.Tag);
            }
            File.Delete(AppConfig.UpdateUrl);
        }
    }
}
