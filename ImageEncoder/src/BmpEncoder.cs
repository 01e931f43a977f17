/*
 * Encodes pages as BMP files through the WPF BmpBitmapEncoder. IsMultiPage is false, so the base
 * class calls Write once for each page, with a one-page list and a path that already ends in .bmp.
 * Each call therefore writes exactly one file.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Writes each page to its own BMP file.
    /// </summary>
    internal class BmpEncoder : ImageFileEncoder
    {
        public BmpEncoder()
            : base(FileEncoderFactory2.MimeBmp)
        {
        }

        protected override string Extension
        {
            get { return ".bmp"; }
        }

        protected override bool IsMultiPage
        {
            get { return false; }
        }

        protected override void Write(string path, IList<IImageFile> pages)
        {
            foreach (IImageFile page in pages)
            {
                var encoder = new BmpBitmapEncoder();
                // The WPF bitmap behind the page becomes the encoder's only frame.
                encoder.Frames.Add(BitmapFrame.Create(page.GetBitmap().Bitmap));
                // FileMode.Create replaces any existing file of that name.
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    encoder.Save(stream);
                }

                // Advances the shared page count, and the base class reports progress as pagesDone
                // * 100 / total; for example, page 2 of 4 reports 50.
                PageDone();
            }
        }
    }
}
