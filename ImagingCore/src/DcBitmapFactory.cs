using System.IO;
using System.Windows.Media.Imaging;
using Mivolix.DocumentCaptureCore.ImagingCore.Advanced;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// Creates bitmaps from image files (BMP, PNG, JPEG, TIFF with all its pages, ...) and empty
    /// bitmaps to draw into.
    /// </summary>
    public static class DcBitmapFactory
    {
        public static IBitmapImage CreateBitmap(string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return CreateBitmap(stream);
            }
        }

        /// <summary>
        /// Decodes every frame at once in its stored pixel format; the stream can be closed
        /// afterwards.
        /// </summary>
        public static IBitmapImage CreateBitmap(Stream stream)
        {
            BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            var frames = new BitmapSource[decoder.Frames.Count];
            for (int i = 0; i < frames.Length; i++)
            {
                frames[i] = decoder.Frames[i];
                frames[i].Freeze();
            }
            return new DcBitmap(frames);
        }

        /// <summary>
        /// Decodes the first frame straight to the given size, which is quicker than decoding the
        /// full image for a preview.
        /// </summary>
        public static IBitmapImage CreateBitmap(string fileName, int width, int height)
        {
            var image = new BitmapImage();
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.DecodePixelWidth = width;
                image.DecodePixelHeight = height;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return new DcBitmap(image);
        }

        /// <summary>
        /// Creates a blank bitmap (all zero pixels) that can be written to.
        /// </summary>
        public static IBitmapImage CreateBitmap(int width, int height, float dpiX, float dpiY, DcPixelFormats pixelFormat)
        {
            return new DcBitmap(new WriteableBitmap(width, height, dpiX, dpiY,
                PixelFormatMap.ToWpf(pixelFormat), PixelFormatMap.GetPalette(pixelFormat)));
        }
    }
}
