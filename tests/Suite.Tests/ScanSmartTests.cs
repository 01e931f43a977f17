/*
 * Tests parts of the scanning application in-process: the receipt hand-off, the licence manager
 * and licence states, the usage-reporting permission, and the image processor's crop, stitch and
 * enhancement calls. Each test instance gets its own temporary folder for pictures and output. The
 * image tests first make sure the driver's registry key exists with RegisterDriver.
 * UnregisterDriver deletes the key afterwards only if this test created it, so a key already on
 * the machine is left in place. Picture and PixelOf draw test images and read pixels back with
 * System.Drawing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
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
            // This is the real program path, so any file already there is moved aside and put back
            // in finally.
            var exe = ScanManager.SpecialPath.ReceiptAppPath();
            var kept = exe + ".kept";
            if (File.Exists(exe))
            {
                File.Move(exe, kept);
            }
            try
            {
                var argsFile = Path.Combine(dir, "args.txt");
                // A shell script that writes each argument on its own line; chmod then makes it
                // runnable.
                File.WriteAllText(exe, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + argsFile + "'\n");
                Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
                var folder = Path.Combine(dir, "Scanned Receipt");
                var action = new TransferReceiptAction();
                // With no files added the action starts nothing, so no argument file appears.
                action.DoAction();
                Assert.False(File.Exists(argsFile));

                action.AddFile(new TargetFileInfo(Path.Combine(folder, "Image00000.jpg")));
                action.AddFile(new TargetFileInfo(Path.Combine(folder, "Image00000_b.jpg")));
                action.DoAction();

                // The program runs on its own, so the test polls up to 100 times at 50 ms (about 5
                // s) until the file ends in a newline, when printf has finished.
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
            // A shared instance, so any state it keeps carries over between tests.
            var manager = LicenseManager.Instance;
            var license = new ReceiptLicense("MIVOLIX DS-C490", "X5PA001234") { SerialKey = "ABCD1234EFGH5678" };
            var scanner = new LicenseDll.SEPCWScanner { scannerDisplayName = license.ScannerDSName, scannerSerial = license.ScannerSerial };

            // The asynchronous entry points and the direct calls all answer 8.
            Assert.Equal(8, manager.StartTrial(license).Result);
            Assert.Equal(8, manager.Activate(license).Result);
            Assert.Equal(8, manager.DoStartTrial(scanner));
            Assert.Equal(8, manager.DoActivation(scanner, license.SerialKey));

            // Waits for the asynchronous verify to finish before the state is read.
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
            // Builds a listing entry as the licence library returns it; only err, isInvalidSerial,
            // isTrial and remainDays vary between rows.
            var info = new LicenseDll.SEPCWLicenseInfo
            {
                scanner = new LicenseDll.SEPCWScanner { scannerDisplayName = "MIVOLIX DS-C490", scannerSerial = "X5PA001234" },
                status = new LicenseDll.SEPCWLicenseStatus { serialNumber = "ABCD1234EFGH5678", isInvalidSerial = invalidSerial, isTrial = trial, remainDays = remainDays },
                err = err,
            };

            // The state is derived from the entry. Traced from the rows: with err 0, trial and 12
            // days give InTrial; trial with 0 days gives TrialLimited; neither trial nor invalid
            // gives Activated; an invalid serial gives Invalidated. The three nonzero err values
            // give AvailableModel, Unissued and Unknown.
            var license = new ReceiptLicense(info);

            Assert.Equal(state, license.LicenseState);
            Assert.Equal(available, license.IsAvailable);
            Assert.Equal(canTrialStart, license.CanTrialStart);
            Assert.Equal(canActivate, license.CanActivate);
            // Only the InTrial row expects a day count; all the others expect null.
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

            // Only with the third argument true and a prior Activated state does this error give
            // ActivateLimited; changing either one gives Unknown.
            Assert.Equal(LicenseState.ActivateLimited, ReceiptLicense.StateFromStatus(gatewayTimeOut, status, true, LicenseState.Activated));
            Assert.Equal(LicenseState.Unknown, ReceiptLicense.StateFromStatus(gatewayTimeOut, status, false, LicenseState.Activated));
            Assert.Equal(LicenseState.Unknown, ReceiptLicense.StateFromStatus(gatewayTimeOut, status, true, LicenseState.InTrial));
        }

        // The usage survey's answer, given in the settings, decides whether usage is reported:
        // after a refusal nothing is queued for Google Analytics.
        [Fact]
        public void UsageSurveyAnswerDecidesWhetherUsageIsReported()
        {
            // The manager is shared; finally removes the stored Accepted value so that the answer
            // does not outlive the test.
            var manager = GoogleAnalytics4Manager.GetInstance();
            try
            {
                manager.SetPermissionGA(true);
                Assert.True(manager.GetPermissionGA());

                manager.SetPermissionGA(false);
                Assert.False(manager.GetPermissionGA());
                // With permission refused, sending should queue nothing, so the saved send list
                // stays empty.
                manager.SendDestination(new AnalyticsDestinationInfo { Model = "MIVOLIX DS-C490", DestinationCount = 2 }, false);
                // A list that was never created counts as empty.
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

        // The image processor needs the driver's registry key (its data folder names the model's
        // parameter file), as on a machine where ScanSmart starts.
        static bool RegisterDriver()
        {
            // Returns false when the key already exists, so later only a key this test made is
            // deleted.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MIVOLIX\Mivolix Scan 2"))
            {
                if (key != null)
                {
                    return false;
                }
            }
            // Creates the empty key under HKLM; Dispose only closes the handle.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MIVOLIX\Mivolix Scan 2").Dispose();
            return true;
        }

        static void UnregisterDriver(bool registered)
        {
            if (registered)
            {
                // The false argument avoids an exception if the key has already gone.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\MIVOLIX\Mivolix Scan 2", false);
            }
        }

        /// <summary>
        /// Saves a PNG whose left half is color and right half is right; with an odd width the
        /// right half takes the extra column, for example width 5 gives 2 left and 3 right.
        /// </summary>
        string Picture(string name, int width, int height, Color color, Color right)
        {
            var file = Path.Combine(dir, name);
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(color);
                graphics.FillRectangle(new SolidBrush(right), width / 2, 0, width - width / 2, height);
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            return file;
        }

        /// <summary>
        /// Disposing the bitmap right away releases the file, so the folder can be deleted
        /// afterwards.
        /// </summary>
        static Color PixelOf(string file, int x, int y)
        {
            using (var bitmap = new Bitmap(file))
            {
                return bitmap.GetPixel(x, y);
            }
        }

        // Crop (CropCommand with CropView's area and size): the engine stand-in cuts the area out;
        // an image it cannot read gives the other-error code and no file, which CropCommand turns
        // into an ArgumentException.
        [Fact]
        public void CropCutsTheAreaOutAndAnUnreadableImageFails()
        {
            bool registered = RegisterDriver();
            try
            {
                var processor = new ImageProcessor(0x012B);
                var page = Picture("page.png", 200, 100, Color.Red, Color.Blue);

                // The area is the right half (x 100 to 200) of a 200 by 100 page, scaled to 100 by
                // 60, so its centre pixel must be the right half's blue.
                int result = processor.ProcessCrop(page, new System.Windows.Rect(100, 0, 100, 100), 100, 60, 0, ImageProcessor.IMAGE_TYPE.TYPE_DOCUMENT, out var cropped);

                Assert.True(result < 3 && File.Exists(cropped));
                using (var bitmap = new Bitmap(cropped))
                {
                    Assert.Equal(new Size(100, 60), bitmap.Size);
                    Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(50, 30).ToArgb());
                }
                // The output goes into a folder of its own, which is removed whole.
                Directory.Delete(Path.GetDirectoryName(cropped), true);

                var broken = Path.Combine(dir, "broken.png");
                File.WriteAllText(broken, "not an image");
                Assert.Equal(ImageProcessor.IMAGE_PROCESS_RESULT_OTHER_ERROR,
                    processor.ProcessCrop(broken, new System.Windows.Rect(0, 0, 10, 10), 10, 10, 0, ImageProcessor.IMAGE_TYPE.TYPE_DOCUMENT, out cropped));
                // On failure the out path is an empty string, not null.
                Assert.Equal(string.Empty, cropped);
            }
            finally
            {
                UnregisterDriver(registered);
            }
        }

        // Combine (StichCommand): the second page, turned by its stitch rotation, is joined beside
        // or below the first.
        [Fact]
        public void StitchJoinsTheTurnedPagesSideBySideOrOneAboveTheOther()
        {
            bool registered = RegisterDriver();
            try
            {
                var processor = new ImageProcessor(0x012B);
                // The first picture is 30 by 20 and all red; the second is 10 by 40 and all blue.
                var first = Picture("first.png", 30, 20, Color.Red, Color.Red);
                var second = Picture("second.png", 10, 40, Color.Blue, Color.Blue);

                // Turned by 90, the second page is 40 wide and 10 tall. Beside the first that
                // gives 30 + 40 = 70 by max(20, 10) = 20; below it gives max(30, 40) = 40 by 20 +
                // 10 = 30.
                int result = processor.ProcessStich(first, second, 0, 90, false, ImageProcessor.IMAGE_TYPE.TYPE_AUTO, out var beside);
                Assert.True(result < (int)ImageProcessor.RESULT.EXEC_SUCCESS_WITH_ADJUST && File.Exists(beside));
                result = processor.ProcessStich(first, second, 0, 90, true, ImageProcessor.IMAGE_TYPE.TYPE_AUTO, out var below);
                Assert.True(result < (int)ImageProcessor.RESULT.EXEC_SUCCESS_WITH_ADJUST && File.Exists(below));

                using (var bitmap = new Bitmap(beside))
                {
                    Assert.Equal(new Size(70, 20), bitmap.Size);
                }
                // x 50 lies past the first page's 30 columns, inside the turned blue page.
                Assert.Equal(Color.Blue.ToArgb(), PixelOf(beside, 50, 5).ToArgb());
                using (var bitmap = new Bitmap(below))
                {
                    Assert.Equal(new Size(40, 30), bitmap.Size);
                }
                // The top-left pixel is in the red first page; (35, 25) lies below it and past its
                // 30-pixel width, in the blue page.
                Assert.Equal(Color.Red.ToArgb(), PixelOf(below, 5, 5).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), PixelOf(below, 35, 25).ToArgb());
                Directory.Delete(Path.GetDirectoryName(beside), true);
                Directory.Delete(Path.GetDirectoryName(below), true);
            }
            finally
            {
                UnregisterDriver(registered);
            }
        }

        // Enhancement (ImagesRepresentation.SetEditMode): the engine's own work, so the stand-in
        // hands the page on unchanged as the one processed image.
        [Fact]
        public void EnhancementHandsThePageOnAsTheProcessedImage()
        {
            bool registered = RegisterDriver();
            try
            {
                var page = Picture("photo.png", 40, 30, Color.Green, Color.Yellow);

                // Any result up to IMAGE_PROCESS_RESULT_DOCUMENT is accepted, and the results list
                // must hold exactly one entry.
                int result = new ImageProcessor(0x012B).ProcessImage(page, ImageProcessor.IMAGE_TYPE.TYPE_PHOTO, false, true, false, false, out List<PROCESS_FILE_INFO> infos);

                Assert.True(result <= ImageProcessor.IMAGE_PROCESS_RESULT_DOCUMENT);
                var info = Assert.Single(infos);
                Assert.Equal(0x012B, info.ModelID);
                // The bytes are equal, so the processed image is an unchanged copy of the page.
                Assert.Equal(File.ReadAllBytes(page), File.ReadAllBytes(info.ProcessedImage));
                // As with crop and stitch, the output sits in a folder of its own, which is
                // removed whole.
                Directory.Delete(Path.GetDirectoryName(info.ProcessedImage), true);
            }
            finally
            {
                UnregisterDriver(registered);
            }
        }
    }
}
