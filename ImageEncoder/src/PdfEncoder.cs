/*
 * Builds PDF documents with PDFsharp, one page per image, and sizes each page in points from the
 * image's pixels and dpi. Write handles the pages the base class hands in. When CreateAll is on,
 * that is all pages in one call; otherwise it is one page per call, each with its own file name.
 * Merge joins existing PDF and image files into one output. Both paths start from CreateDocument,
 * which applies the password settings. Both then go through AddImage, which adds a page, sets its
 * size and draws the image to fill it. Progress is reported per page in Write and per input file
 * in Merge.
 */
using System.Collections.Generic;
using System.IO;
using Mivolix.DocumentCaptureCore.ImagingCore;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Writes PDF files of the page images, one page per image at the image's size and
    /// resolution: all pages in one file, or with "CreateAll" off each page in its own file. A
    /// page stored as a JPEG file goes in as it is; any other page is encoded, black and white as
    /// a lossless 1-bit image, other pages as JPEG. A non-empty "OpenEncryptPassword" or
    /// "PrivilegesEncryptPassword" encrypts the file.
    /// </summary>
    internal class PdfEncoder : ImageFileEncoder, IPDFEncoder
    {
        /// <summary>
        /// Quality used for pages this class compresses itself; the JPEG format's own "Quality"
        /// setting is not read here.
        /// </summary>
        private const int JpegQuality = EncoderSettings.DefaultQuality;
        /// <summary>
        /// A PDF point is 1/72 inch, so page size in points is pixels * 72 / dpi.
        /// </summary>
        private const double PointsPerInch = 72;

        public PdfEncoder()
            : base(FileEncoderFactory2.MimePdf)
        {
        }

        protected override string Extension
        {
            get { return ".pdf"; }
        }

        protected override bool IsMultiPage
        {
            // With CreateAll off, the base class calls Write once per page, and each call gets
            // that page's own file name.
            get { return GetBool(EncoderSettings.CreateAll, true); }
        }

        /// <summary>
        /// Joins PDF files (all their pages) and image files (TIFF with all its pages) into one
        /// PDF, in the order given.
        /// </summary>
        public void Merge(string[] files, string file)
        {
            // The merged output carries the passwords of the current settings, the same as files
            // written by Write.
            using (PdfDocument document = CreateDocument())
            {
                for (int i = 0; i < files.Length; i++)
                {
                    // TestPdfFile gives the PDF version, above 0, when the file has a PDF header;
                    // any other file is treated as an image.
                    if (PdfReader.TestPdfFile(files[i]) > 0)
                    {
                        ImportPages(document, files[i]);
                    }
                    else if (IsJpegFile(files[i]))
                    {
                        // The JPEG data goes in unchanged, and the page size comes from the file's
                        // own resolution.
                        AddImage(document, XImage.FromFile(files[i]));
                    }
                    else
                    {
                        // Any image the bitmap factory can load, with a multi-page TIFF adding one
                        // page per frame.
                        AddImageFrames(document, files[i]);
                    }

                    // Progress here counts input files, not pages: file 2 of 4 reports 50.
                    ReportProgress((i + 1) * 100 / files.Length);
                }

                document.Save(file);
            }
        }

        protected override void Write(string path, IList<IImageFile> pages)
        {
            using (PdfDocument document = CreateDocument())
            {
                foreach (IImageFile page in pages)
                {
                    // A page stored as a JPEG file is embedded from that file, which avoids a
                    // second lossy encoding.
                    if (IsJpegFile(page.FileName))
                    {
                        AddImage(document, XImage.FromFile(page.FileName));
                    }
                    else
                    {
                        AddBitmap(document, page.GetBitmap());
                    }

                    PageDone();
                }

                // The file is saved once, after every page in this call has been added.
                document.Save(path);
            }
        }

        private PdfDocument CreateDocument()
        {
            var document = new PdfDocument();
            // Empty strings leave both passwords unset, so the file is encrypted only when at
            // least one password is given.
            string openPassword = GetString(EncoderSettings.OpenEncryptPassword);
            string privilegesPassword = GetString(EncoderSettings.PrivilegesEncryptPassword);
            if (openPassword.Length > 0)
            {
                document.SecuritySettings.UserPassword = openPassword;
            }

            if (privilegesPassword.Length > 0)
            {
                document.SecuritySettings.OwnerPassword = privilegesPassword;
            }

            return document;
        }

        private static void ImportPages(PdfDocument document, string file)
        {
            // PDFsharp copies pages into another document only from a source opened in Import
            // mode.
            using (PdfDocument source = PdfReader.Open(file, PdfDocumentOpenMode.Import))
            {
                foreach (PdfPage page in source.Pages)
                {
                    document.AddPage(page);
                }
            }
        }

        private static void AddImageFrames(PdfDocument document, string file)
        {
            // This bitmap is loaded here, so it is disposed here once all of its frames have been
            // added.
            using (IBitmapImage bitmap = DcBitmapFactory.CreateBitmap(file))
            {
                for (int i = 0; i < bitmap.FrameCount; i++)
                {
                    // Each frame becomes one PDF page, read through the active frame.
                    bitmap.SelectActiveFrame(i);
                    AddBitmap(document, bitmap);
                }
            }
        }

        private static void AddBitmap(PdfDocument document, IBitmapImage bitmap)
        {
            var stream = new MemoryStream();
            // Only BlackWhite pages are stored lossless; gray and color pages are encoded as JPEG
            // at JpegQuality.
            if (bitmap.PixelFormat == DcPixelFormats.BlackWhite)
            {
                // PDFsharp reads 1-bit PNG images with a palette.
                using (IBitmapImage indexed = bitmap.Clone(DcPixelFormats.Indexed1BW))
                {
                    DcBitmapEncoder.Save(indexed, stream, ImageFileType.PNG, null);
                }
            }
            else
            {
                DcBitmapEncoder.Save(bitmap, stream, ImageFileType.JPEG,
                    new Dictionary<string, string> { { "Quality", JpegQuality.ToString(System.Globalization.CultureInfo.InvariantCulture) } });
            }

            // Encoding leaves the stream at its end, so it is rewound before PDFsharp reads it.
            stream.Position = 0;
            // The dpi comes from the source bitmap, not from the encoded image, so the page keeps
            // the scan's physical size.
            AddImage(document, XImage.FromStream(stream), bitmap.HorizontalResolution, bitmap.VerticalResolution);
        }

        private static void AddImage(PdfDocument document, XImage image)
        {
            // Uses the resolution recorded in the image data itself.
            AddImage(document, image, image.HorizontalResolution, image.VerticalResolution);
        }

        /// <summary>
        /// A resolution of 0 counts as 72 dpi, so that a pixel is a point.
        /// </summary>
        private static void AddImage(PdfDocument document, XImage image, double dpiX, double dpiY)
        {
            // The image is disposed after drawing, so callers pass ownership of it to this method.
            using (image)
            {
                PdfPage page = document.AddPage();
                // Example: 2550 pixels at 300 dpi gives 2550 * 72 / 300 = 612 points, which is 8.5
                // inches; at 0 dpi the same image would be 2550 points wide.
                page.Width = XUnit.FromPoint(image.PixelWidth * PointsPerInch / (dpiX > 0 ? dpiX : PointsPerInch));
                page.Height = XUnit.FromPoint(image.PixelHeight * PointsPerInch / (dpiY > 0 ? dpiY : PointsPerInch));
                using (XGraphics graphics = XGraphics.FromPdfPage(page))
                {
                    // The image is drawn from the page origin over the full page size, so it fills
                    // the page exactly.
                    graphics.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
                }
            }
        }

        private static bool IsJpegFile(string file)
        {
            // A page with no file name, or with a path that does not exist, counts as not JPEG and
            // takes the bitmap route.
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return false;
            }

            var head = new byte[3];
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Checks the JPEG start-of-image marker FF D8 followed by the FF that starts the
                // next marker; the file extension is not consulted.
                return stream.Read(head, 0, 3) == 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF;
            }
        }
    }
}
