using System;
using System.Drawing.Imaging;
using System.IO;
using DocumentCaptureCore;
using Mivolix.Imaging.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using ScanManager;
using Xunit;

namespace Suite.Tests
{
    public class ImageEncoderTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "enc-" + Guid.NewGuid().ToString("N"));

        public ImageEncoderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // A scanned page as the scanner writes it: a JPEG file at 200 dpi.
        string ScanPage(string name, int width, int height)
        {
            string path = Path.Combine(dir, name);
            using (var bitmap = new System.Drawing.Bitmap(width, height))
            {
                bitmap.Save(path, ImageFormat.Jpeg);
            }
            byte[] jpeg = File.ReadAllBytes(path);
            // JFIF header: units 1 (dots per inch), then the x and y density.
            jpeg[13] = 1;
            jpeg[14] = 0; jpeg[15] = 200;
            jpeg[16] = 0; jpeg[17] = 200;
            File.WriteAllBytes(path, jpeg);
            return path;
        }

        // Saves the pages as ScanSmart's save controller does: through FileEncodeManager, which
        // loads the encoder module from beside the core.
        FileEncodeManager SaveAsPdf(SaveSetting setting, params string[] pages)
        {
            var manager = new FileEncodeManager();
            foreach (string page in pages)
            {
                manager.AddSourceFile(new Page(page));
            }
            manager.Save(setting, () => FileNameCreationMode.Cancel);
            return manager;
        }

        SaveSetting PdfSetting(string name)
        {
            var scheme = new FileNamingScheme();
            scheme.Add(new FixedStringCharacterNamingItem(name, false));
            return new SaveSetting { Format = SaveFormat.PDF, TargetFolderIndex = TargetFolderIndex.Custom, TargetFolder = dir, FileNamingScheme = scheme };
        }

        [Fact]
        public void ScannedPagesAreSavedAsOnePdfWithAPagePerScanAtItsResolution()
        {
            var manager = SaveAsPdf(PdfSetting("Scan"), ScanPage("p0.jpg", 400, 200), ScanPage("p1.jpg", 200, 400));

            string pdf = Path.Combine(dir, "Scan.pdf");
            Assert.Equal(new[] { pdf }, manager.ResultFiles);
            using (PdfDocument document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
            {
                Assert.Equal(2, document.PageCount);
                // 400 pixels at 200 dpi are 2 inches, 144 points.
                Assert.Equal(144, document.Pages[0].Width.Point, 1);
                Assert.Equal(72, document.Pages[0].Height.Point, 1);
                Assert.Equal(72, document.Pages[1].Width.Point, 1);
            }
            Assert.Equal("Scan.pdf", manager.Annotations.GetPage(1).GetProperty("FileName"));
        }

        // The PDF settings the user saved reach the encoder: "CreateAll" off gives a file per
        // page, named by the counter, and the open password encrypts each file.
        [Fact]
        public void SavedPdfSettingsGiveAnEncryptedFilePerPage()
        {
            SaveSetting setting = PdfSetting("Scan");
            setting.FileNamingScheme.Add(new CounterCharacterNamingItem(2, 1));
            setting.FileFormatSettings.SetData(SaveFormat.PDF, "CreateAll", "False");
            setting.FileFormatSettings.SetData(SaveFormat.PDF, "OpenEncryptPassword", "secret");

            var manager = SaveAsPdf(setting, ScanPage("p0.jpg", 40, 40), ScanPage("p1.jpg", 40, 40));

            Assert.Equal(new[] { Path.Combine(dir, "Scan_01.pdf"), Path.Combine(dir, "Scan_02.pdf") }, manager.ResultFiles);
            Assert.ThrowsAny<Exception>(() => PdfReader.Open(Path.Combine(dir, "Scan_02.pdf"), PdfDocumentOpenMode.Import).Dispose());
            using (PdfDocument document = PdfReader.Open(Path.Combine(dir, "Scan_02.pdf"), "secret", PdfDocumentOpenMode.Import))
            {
                Assert.Equal(1, document.PageCount);
            }
        }

        // When the user answers a name clash with Cancel, the encoder gets no name and writes
        // nothing.
        [Fact]
        public void AFileTheUserDeclinedIsNotWritten()
        {
            string existing = Path.Combine(dir, "Scan.pdf");
            File.WriteAllText(existing, "earlier scan");

            var manager = SaveAsPdf(PdfSetting("Scan"), ScanPage("p0.jpg", 40, 40));

            Assert.Empty(manager.ResultFiles);
            Assert.Equal("earlier scan", File.ReadAllText(existing));
        }

        [Fact]
        public void PdfAndImageFilesAreMergedIntoOnePdfInTheGivenOrder()
        {
            SaveAsPdf(PdfSetting("TwoPages"), ScanPage("p0.jpg", 400, 200), ScanPage("p1.jpg", 400, 200));
            string image = ScanPage("p2.jpg", 200, 400);
            string merged = Path.Combine(dir, "merged.pdf");

            var pdf = (IPDFEncoder)new FileEncoderFactory2().CreateEncoder("application/pdf");
            pdf.Merge(new[] { image, Path.Combine(dir, "TwoPages.pdf") }, merged);

            using (PdfDocument document = PdfReader.Open(merged, PdfDocumentOpenMode.Import))
            {
                Assert.Equal(3, document.PageCount);
                Assert.Equal(72, document.Pages[0].Width.Point, 1);
                Assert.Equal(144, document.Pages[2].Width.Point, 1);
            }
        }

        // PDF gets the PDF encoder, which can merge; the single-image formats get theirs; the
        // Office formats and the searchable PDF need the OCR engine, which is not installed.
        [Fact]
        public void TheFactoryPicksTheEncoderByMimeTypeAndRefusesWhatNeedsTheOcrEngine()
        {
            var factory = new FileEncoderFactory2();
            Assert.IsAssignableFrom<IPDFEncoder>(factory.CreateEncoder("application/pdf"));
            Assert.IsAssignableFrom<IPDFEncoder>(factory.CreateEncoder("application/pdf/2"));
            foreach (string mime in new[] { "image/jpeg", "image/bmp", "image/tiff", "application/vnd.dcp.mtiff" })
            {
                Assert.False(factory.CreateEncoder(mime) is IPDFEncoder, mime);
                Assert.True(factory.ValidateEncoder(mime, IntPtr.Zero), mime);
            }
            string word = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
            Assert.Null(factory.CreateEncoder(word));
            Assert.False(factory.ValidateEncoder(word, IntPtr.Zero));
            Assert.False(factory.ValidateEncoder("application/pdf/2", IntPtr.Zero));

            // The TIFF settings dialog applies to multi-page TIFF too, so both have the same keys.
            IFileEncoderSettings tiff = new FileEncodeManager().CreateEncoderUI(SaveFormat.TIFF).Settings;
            IFileEncoderSettings multiTiff = new FileEncodeManager().CreateEncoderUI(SaveFormat.MultiTiff).Settings;
            Assert.Equal(tiff.Count, multiTiff.Count);
            Assert.Equal(tiff.GetKey(0), multiTiff.GetKey(0));
        }
    }
}
