using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Writes each page to its own JPEG file at the "Quality" setting.
    /// </summary>
    internal class JpegEncoder : ImageFileEncoder
    {
        /// <summary>
        /// JPEG stores the width and height in 16 bits each.
        /// </summary>
        private const int MaxSide = 65535;

        public JpegEncoder()
            : base(FileEncoderFactory2.MimeJpeg)
        {
        }

        protected override string Extension
        {
            get { return ".jpg"; }
        }

        protected override bool IsMultiPage
        {
            get { return false; }
        }

        protected override void Write(string path, IList<IImageFile> pages)
        {
            int quality = Math.Max(1, Math.Min(100, GetInt(EncoderSettings.Quality, EncoderSettings.DefaultQuality)));
            var options = new Dictionary<string, string> { { "Quality", quality.ToString(CultureInfo.InvariantCulture) } };
            foreach (IImageFile page in pages)
            {
                // The bitmap belongs to the image database, so it is not disposed here.
                IBitmapImage bitmap = page.GetBitmap();
                if (bitmap.PixelWidth > MaxSide || bitmap.PixelHeight > MaxSide)
                {
                    throw new IOException("The page is too large for a JPEG file.") { Source = FormatError };
                }

                DcBitmapEncoder.Save(bitmap, path, ImageFileType.JPEG, options);
                PageDone();
            }
        }
    }
}
