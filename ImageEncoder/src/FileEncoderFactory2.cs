using System;
using System.IO;
using System.Reflection;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Creates the encoder and its settings for a MIME type. The core loads this class by name
    /// from ImageEncoder.dll. The Office formats and the searchable PDF ("application/pdf/2")
    /// need the OCR engine, which is not installed: no encoder is made for an Office format, and
    /// "application/pdf/2" gets the image PDF encoder.
    /// </summary>
    public class FileEncoderFactory2 : IFileEncoderFactory2
    {
        internal const string MimeJpeg = "image/jpeg";
        internal const string MimeBmp = "image/bmp";
        internal const string MimeTiff = "image/tiff";
        internal const string MimeMultiTiff = "application/vnd.dcp.mtiff";
        internal const string MimePdf = "application/pdf";
        internal const string MimeSearchablePdf = "application/pdf/2";

        /// <summary>
        /// The core loads this module by file name, so the program has no binding redirects for
        /// the libraries the module uses, and PDFsharp asks for other versions than the ones
        /// beside it (Microsoft.Extensions.Logging.Abstractions 8.0.0.0 for 8.0.0.3). A library
        /// that fails to bind is taken from this module's folder, whatever its version.
        /// </summary>
        static FileEncoderFactory2()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string file = Path.Combine(Path.GetDirectoryName(typeof(FileEncoderFactory2).Assembly.Location),
                    new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
        }

        public IFileEncoder CreateEncoder(string mimeType)
        {
            switch (mimeType)
            {
                case MimeJpeg:
                    return new JpegEncoder();
                case MimeBmp:
                    return new BmpEncoder();
                case MimeTiff:
                    return new TiffEncoder(false);
                case MimeMultiTiff:
                    return new TiffEncoder(true);
                case MimePdf:
                case MimeSearchablePdf:
                    return new PdfEncoder();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Formats without settings, and unknown types, give null.
        /// </summary>
        public IFileEncoderUI CreateEncoderUI(string mimeType)
        {
            EncoderSettings settings = EncoderSettings.Create(mimeType);
            if (settings == null)
            {
                return null;
            }

            return new EncoderUI(settings);
        }

        /// <summary>
        /// Answers false for the formats that need the OCR engine, which is not installed, and
        /// for unknown types.
        /// </summary>
        public bool ValidateEncoder(string mimeType, IntPtr owner)
        {
            return mimeType != MimeSearchablePdf && CreateEncoder(mimeType) != null;
        }
    }
}
