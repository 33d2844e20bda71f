/*
 * Runs in the licence service collection, so the fixture has the service listening first. Warnings
 * captures the Warn-level messages of one action, which lets tests check what was logged alongside
 * what was returned or thrown. Expected texts come either from Module string lookups or from
 * literals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dicom.PrintScp;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace ApiClient.Tests
{
    // Every licence job on a machine with no licence, against the stand-in service that refuses.
    [Collection("licence service")]
    public class LicenseValidatorTests
    {
        private static readonly LicenseValidator Licence = LicenseValidator.Instance;

        /// <summary>
        /// Adds a memory target to the current LogManager configuration, or to a new one, for Warn
        /// only and the logger name pattern "Dicom". Assigning Configuration makes the rule take
        /// effect. The finally block removes the target even if the action throws, so later tests
        /// do not collect into it. The captured logs are still read afterwards.
        /// </summary>
        private static IList<string> Warnings(Action action)
        {
            MemoryTarget target = new MemoryTarget { Name = "licence-test", Layout = "${message}" };
            LoggingConfiguration config = LogManager.Configuration ?? new LoggingConfiguration();
            config.AddRule(LogLevel.Warn, LogLevel.Warn, target, "Dicom");
            LogManager.Configuration = config;
            try
            {
                action();
            }
            finally
            {
                config.RemoveTarget(target.Name);
                // Assigning the configuration again applies the target's removal.
                LogManager.Configuration = config;
            }
            return target.Logs;
        }

        private static string TempFile(string text)
        {
            // A temp file holding the given text; the caller is responsible for deleting it.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void UnlicensedMachineIsShownUnlicensed()
        {
            ViewOptions state = null;
            // The state is captured inside the lambda so the call runs while warnings are being
            // collected.
            IList<string> warnings = Warnings(() => state = Licence.GetStateSnapshot());

            Assert.Equal(Module.p<string>(587282095u), state.Caption);
            Assert.False(state.IsVisible);
            // For this unlicensed machine, CheckStatusCode is expected to return 1.
            Assert.Equal(1, Licence.CheckStatusCode());
            // The service answered (a refusal), rather than failing to be reached.
            Assert.DoesNotContain(warnings, w => w.StartsWith(Module.q<string>(826360083u)));
        }

        [Fact]
        public void TransferRequestShowsTheServicesMessage()
        {
            Assert.Equal("This machine holds no licence.", Licence.GetSnapshotText());
        }

        [Fact]
        public void PrintSessionWithPagesIsRefused()
        {
            // A session with one page must be refused with a LicenseException.
            LicenseException refused = Assert.Throws<LicenseException>(() => Licence.SubmitSession(1, "PDF", "FILM", "film", "1"));
            Assert.Equal(Module.p<string>(3104394755u), refused.Message);
        }

        [Fact]
        public void PrintSessionWithoutPagesNeedsNothing()
        {
            // A session with zero pages returns the shared ConfigEntry.Empty itself, which
            // Assert.Same checks by reference.
            Assert.Same(ConfigEntry.Empty, Licence.SubmitSession(0, "PDF", "FILM", "film", "1"));
        }

        [Fact]
        public void FeatureFlagIsOff()
        {
            Assert.False(Licence.ExecuteGuarded(Module.t<string>(730644894u)));
        }

        [Fact]
        public void LicenceFileWhoseSignatureDoesNotVerifyIsRefused()
        {
            // A version-1 licence file whose signature field cannot verify.
            string file = TempFile("{\"version\":1,\"algorithm\":\"" + Module.r<string>(3301660718u) + "\",\"payload\":\"e30\",\"signature\":\"00\"}");
            LicenseException refused = null;
            try
            {
                // The throw is captured inside the warning capture, so both the exception and the
                // warning logged while resolving are checked from one call.
                IList<string> warnings = Warnings(() => refused = Assert.Throws<LicenseException>(() => Licence.ResolveLicenseKey(file)));
                Assert.Equal(Module.q<string>(1827216375u), refused.Message);
                // The literal is Chinese for a failed signature check on the offline licence file.
                Assert.Contains("离线授权文件签名校验失败。", warnings);
            }
            finally
            {
                File.Delete(file);
                // Also deletes whatever sits at AppConfig.StoragePath, so later tests start
                // without it.
                File.Delete(AppConfig.StoragePath);
            }
        }

        [Fact]
        public void MissingLicenceFileIsRefused()
        {
            LicenseException refused = Assert.Throws<LicenseException>(() => Licence.ResolveLicenseKey(Path.Combine(Path.GetTempPath(), "no-such-licence")));
            // The literal is Chinese for "the licence file does not exist".
            Assert.Equal("授权文件不存在。", refused.Message);
        }

        [Fact]
        public void RechargeWithoutActiveLicenceIsRefused()
        {
            // An empty JSON object stands for a licence file with no active licence in it.
            string file = TempFile("{}");
            try
            {
                LicenseException refused = Assert.Throws<LicenseException>(() => Licence.QueryLicenseStatus(file));
                Assert.Equal(Module.q<string>(3939127033u), refused.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CommitAndReleaseOfAReservationAreRefused()
        {
            // Both expected messages embed the reservation id "r1" between two looked-up strings.
            ConfigEntry reservation = new ConfigEntry("r1", false);

            ApiException commit = Assert.Throws<ApiException>(() => Licence.ProcessMutationRequest(reservation));
            ApiException release = Assert.Throws<ApiException>(() => Licence.ExecuteMutation(reservation));

            Assert.Equal(Module.q<string>(2790093391u) + "r1" + Module.p<string>(2687026872u), commit.Message);
            Assert.Equal(Module.p<string>(1125107236u) + "r1" + Module.q<string>(2158607656u), release.Message);
        }

        [Fact]
        public void PrinterRefreshWhileRefusedOnlyWarns()
        {
            // Refreshing printers while refused must not throw; the expected outcome is only a
            // logged warning.
            IList<string> warnings = Warnings(() => Licence.RefreshPrinterConfigs(new[] { new DicomPrintConfig { AETitle = "FILM" } }));
            Assert.Contains(Module.r<string>(1727547115u), warnings);
        }
    }
}
