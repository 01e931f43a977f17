using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Writes TIFF files: each page to its own file, or all pages to one multi-page file. With
    /// "Compression" on, a file of black and white pages only is CCITT G4 compressed, any other
    /// file LZW compressed.
    /// </summary>
    internal class TiffEncoder : ImageFileEncoder
    {
        private readonly bool multiPage;

        public TiffEncoder(bool multiPage)
            : base(multiPage ? FileEncoderFactory2.MimeMultiTiff : FileEncoderFactory2.MimeTiff)
        {
            this.multiPage = multiPage;
        }

        protected override string Extension
        {
            get { return ".tif"; }
        }

        protected override bool IsMultiPage
        {
            get { return this.multiPage; }
        }

        protected override void Write(string path, IList<IImageFile> pages)
        {
            var frames = new List<BitmapSource>();
            foreach (IImageFile page in pages)
            {
                // The frame is taken at once: the next GetBitmap may release this page's bitmap.
                frames.Add(page.GetBitmap().Bitmap);
                PageDone();
            }

            var encoder = new TiffBitmapEncoder { Compression = GetCompression(frames) };
            foreach (BitmapSource frame in frames)
            {
                encoder.Frames.Add(BitmapFrame.Create(frame));
            }

            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                encoder.Save(stream);
            }
        }

        private TiffCompressOption GetCompression(List<BitmapSource> frames)
        {
            if (!GetBool(EncoderSettings.Compression, true))
            {
                return TiffCompressOption.None;
            }

            // CCITT compression holds only black and white pixels.
            return frames.All(frame => frame.Format == PixelFormats.BlackWhite) ? TiffCompressOption.Ccitt4 : TiffCompressOption.Lzw;
        }
    }
}
