using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DocumentCaptureCore;
using Microsoft.Win32;
using ScanManager;
using Xunit;

namespace Suite.Tests
{
    public class ScanSmartTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "scansmart-" + Guid.NewGuid().ToString("N"));

        public ScanSmartTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // The receipt hand-off starts the receipt program beside the core with the folder of the
        // first page: a stand-in program there writes its arguments, one a line, to a file.
        [Fact]
        public void ReceiptTransferStartsTheReceiptProgramToImportAndMoveTheFolder()
        {
            var exe = ScanManager.SpecialPath.ReceiptAppPath();
            var kept = exe + ".kept";
            if (File.Exists(exe))
            {
                File.Move(exe, kept);
            }
            try
            {
                var argsFile = Path.Combine(dir, "args.txt");
                File.WriteAllText(exe, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + argsFile + "'\n");
                Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
                var folder = Path.Combine(dir, "Scanned Receipt");
                var action = new TransferReceiptAction();
                action.DoAction();
                Assert.False(File.Exists(argsFile));

                action.AddFile(new TargetFileInfo(Path.Combine(folder, "Image00000.jpg")));
                action.AddFile(new TargetFileInfo(Path.Combine(folder, "Image00000_b.jpg")));
                action.DoAction();

                for (int i = 0; i < 100 && !(File.Exists(argsFile) && File.ReadAllText(argsFile).EndsWith("\n")); i++)
                {
                    Thread.Sleep(50);
                }
                Assert.Equal(new[] { "/import", "move", "/folder", folder }, File.ReadAllLines(argsFile));
            }
            finally
            {
                File.Delete(exe);
                if (File.Exists(kept))
                {
                    File.Move(kept, exe);
                }
            }
        }

        // Without the licence component (License.dll, signed with its helper) the manager has no
        // handle: trial and activation are refused with LICENSE_ERR_NOLICENSE (8), and a licence
        // it verifies keeps the state it had.
        [Fact]
        public void WithoutTheLicenceComponentTrialAndActivationAreRefused()
        {
            var manager = LicenseManager.Instance;
            var license = new ReceiptLicense("MIVOLIX DS-C490", "X5PA001234") { SerialKey = "ABCD1234EFGH5678" };
            var scanner = new LicenseDll.SEPCWScanner { scannerDisplayName = license.ScannerDSName, scannerSerial = license.ScannerSerial };

            Assert.Equal(8, manager.StartTrial(license).Result);
            Assert.Equal(8, manager.Activate(license).Result);
            Assert.Equal(8, manager.DoStartTrial(scanner));
            Assert.Equal(8, manager.DoActivation(scanner, license.SerialKey));

            manager.Verify(license, true).Wait();
            Assert.Equal(LicenseState.Unissued, license.LicenseState);
            Assert.True(license.CanTrialStart);
            Assert.False(license.IsAvailable);
        }

        // A licence as License.dll lists it: its status decides what the receipt function offers.
        [Theory]
        [InlineData(0, 0, 1, 12, LicenseState.InTrial, true, false, true, 12)]
        [InlineData(0, 0, 1, 0, LicenseState.TrialLimited, false, false, true, null)]
        [InlineData(0, 0, 0, 0, LicenseState.Activated, true, false, false, null)]
        [InlineData(0, 1, 0, 0, LicenseState.Invalidated, false, false, true, null)]
        [InlineData(0x08020011, 0, 0, 0, LicenseState.AvailableModel, true, false, false, null)]
        [InlineData(0x00000010, 0, 0, 0, LicenseState.Unissued, false, true, true, null)]
        [InlineData(0x00000100, 0, 0, 0, LicenseState.Unknown, false, false, false, null)]
        public void ListedLicenceStatusGivesTheReceiptLicenceState(int err, int invalidSerial, int trial, int remainDays,
            LicenseState state, bool available, bool canTrialStart, bool canActivate, int? trialDaysLeft)
        {
            var info = new LicenseDll.SEPCWLicenseInfo
            {
                scanner = new LicenseDll.SEPCWScanner { scannerDisplayName = "MIVOLIX DS-C490", scannerSerial = "X5PA001234" },
                status = new LicenseDll.SEPCWLicenseStatus { serialNumber = "ABCD1234EFGH5678", isInvalidSerial = invalidSerial, isTrial = trial, remainDays = remainDays },
                err = err,
            };

            var license = new ReceiptLicense(info);

            Assert.Equal(state, license.LicenseState);
            Assert.Equal(available, license.IsAvailable);
            Assert.Equal(canTrialStart, license.CanTrialStart);
            Assert.Equal(canActivate, license.CanActivate);
            Assert.Equal(trialDaysLeft, license.TrialRemainDays);
            Assert.Equal("MIVOLIX DS-C490", license.ScannerDSName);
        }

        // The online check that cannot reach the licence server leaves an activated licence usable
        // but limited; the same error offline, or for a licence never activated, is unknown.
        [Fact]
        public void AnUnreachableLicenceServerLimitsOnlyAnActivatedLicence()
        {
            var status = new LicenseDll.SEPCWLicenseStatus();
            int gatewayTimeOut = LicenseDll.EPCWL_ERR_ACTIVATE_SERVER_5XX_GATEWAY_TIME_OUT;

            Assert.Equal(LicenseState.ActivateLimited, ReceiptLicense.StateFromStatus(gatewayTimeOut, status, true, LicenseState.Activated));
            Assert.Equal(LicenseState.Unknown, ReceiptLicense.StateFromStatus(gatewayTimeOut, status, false, LicenseState.Activated));
            Assert.Equal(LicenseState.Unknown, ReceiptLicense.StateFromStatus(gatewayTimeOut, status, true, LicenseState.InTrial));
        }

        // The usage survey's answer, given in the settings, decides whether usage is reported:
        // after a refusal nothing is queued for Google Analytics.
        [Fact]
        public void UsageSurveyAnswerDecidesWhetherUsageIsReported()
        {
            var manager = GoogleAnalytics4Manager.GetInstance();
            try
            {
                manager.SetPermissionGA(true);
                Assert.True(manager.GetPermissionGA());

                manager.SetPermissionGA(false);
                Assert.False(manager.GetPermissionGA());
                manager.SendDestination(new AnalyticsDestinationInfo { Model = "MIVOLIX DS-C490", DestinationCount = 2 }, false);
                Assert.Empty(ScanManager.Properties.Settings.Default.GA4_SendData ?? new System.Collections.Specialized.StringCollection());
            }
            finally
            {
                using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\MIVOLIX\CXGA", true))
                {
                    key?.DeleteValue("Accepted", false);
                }
            }
        }
    }
}
