/*
 * Implements IBitmapImage over an array of WPF BitmapSource frames. A selected active frame is
 * what every size, format, resolution and pixel member reads. Clone and ResizeImage build a new
 * single-frame DcBitmap from the active frame, with its pixels computed once and frozen.
 * WritePixels swaps the active frame for a writable copy the first time it runs. After that, reads
 * through Bitmap see the written pixels. Format conversion goes through PixelFormatMap both ways.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mivolix.DocumentCaptureCore.ImagingCore.Advanced;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// IBitmapImage over WPF bitmaps, one per frame. Decoded frames are frozen so that they can
    /// be shown on the UI thread after being loaded on a worker thread.
    /// </summary>
    internal sealed class DcBitmap : IBitmapImage
    {
        /// <summary>
        /// The array is kept as passed in, and WritePixels replaces entries in it.
        /// </summary>
        private BitmapSource[] frames;
        /// <summary>
        /// Starts at 0, the first frame, until SelectActiveFrame changes it.
        /// </summary>
        private int activeFrame;

        public DcBitmap(params BitmapSource[] frames)
        {
            this.frames = frames;
        }

        public BitmapSource Bitmap
        {
            get { return frames[activeFrame]; }
        }

        public int PixelWidth
        {
            get { return Bitmap.PixelWidth; }
        }

        public int PixelHeight
        {
            get { return Bitmap.PixelHeight; }
        }

        public int BackBufferStride
        {
            // Rows are padded to a 4-byte boundary: 100 pixels at 1 bit per pixel gives (100 + 31)
            // / 32 * 4 = 16 bytes.
            get { return (PixelWidth * Bitmap.Format.BitsPerPixel + 31) / 32 * 4; }
        }

        public float HorizontalResolution
        {
            get { return (float)Bitmap.DpiX; }
        }

        public float VerticalResolution
        {
            get { return (float)Bitmap.DpiY; }
        }

        public DcPixelFormats PixelFormat
        {
            // A WPF format that PixelFormatMap does not list reports Undefined.
            get { return PixelFormatMap.FromWpf(Bitmap.Format); }
        }

        public DcSize Size
        {
            get { return new DcSize(PixelWidth, PixelHeight); }
        }

        public int FrameCount
        {
            get { return frames.Length; }
        }

        public int SelectActiveFrame(int index)
        {
            if (index < 0 || index >= frames.Length)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            activeFrame = index;
            // Returns 0 for every valid index; a bad index throws instead.
            return 0;
        }

        public IBitmapImage Clone(DcPixelFormats pixelFormat)
        {
            // The clone holds one frame, made only from the active frame.
            return new DcBitmap(Cache(Convert(Bitmap, pixelFormat)));
        }

        public IBitmapImage ResizeImage(int width, int height, DcBitmapScalingMode scalingMode)
        {
            // TransformedBitmap resamples through WIC; Linear is the only mode there is.
            var scale = new ScaleTransform((double)width / PixelWidth, (double)height / PixelHeight);
            // Each axis scales on its own, so 1000 pixels to 500 gives 0.5 and the aspect ratio
            // can change.
            return new DcBitmap(Cache(new TransformedBitmap(Bitmap, scale)));
        }

        public void CopyPixels(DcRectangle rect, byte[] buffer, int stride, int offset, DcPixelFormats pixelFormat)
        {
            // The whole frame is converted before the rectangle is copied; when the format already
            // matches, the frame is used as it is.
            Convert(Bitmap, pixelFormat).CopyPixels(ToInt32Rect(rect), buffer, stride, offset);
        }

        public void WritePixels(DcRectangle rect, byte[] buffer, int stride)
        {
            // A frozen frame cannot change, so the first write makes a writable copy of it.
            var writeable = frames[activeFrame] as WriteableBitmap;
            if (writeable == null || writeable.IsFrozen)
            {
                // WriteableBitmap copies the source pixels, and storing it in the array makes
                // later reads through Bitmap see the writes.
                writeable = new WriteableBitmap(frames[activeFrame]);
                frames[activeFrame] = writeable;
            }
            writeable.WritePixels(ToInt32Rect(rect), buffer, stride, 0);
        }

        public void Dispose()
        {
            // Only drops the frame references; the bitmap cannot be used afterwards.
            frames = null;
        }

        private static BitmapSource Convert(BitmapSource source, DcPixelFormats pixelFormat)
        {
            PixelFormat format = PixelFormatMap.ToWpf(pixelFormat);
            if (source.Format == format)
            {
                return source;
            }
            // Indexed targets need the palette from GetPalette; the alpha threshold is 0.
            return new FormatConvertedBitmap(source, format, PixelFormatMap.GetPalette(pixelFormat), 0);
        }

        /// <summary>
        /// Computes the pixels of a converted or scaled bitmap once and freezes the result.
        /// </summary>
        private static BitmapSource Cache(BitmapSource source)
        {
            // OnLoad makes the cached bitmap compute and keep its pixels now, instead of each time
            // they are read.
            var cached = new CachedBitmap(source, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            // Freezing makes the bitmap unchangeable, so it can be used from a thread other than
            // the one that created it.
            cached.Freeze();
            return cached;
        }

        private static Int32Rect ToInt32Rect(DcRectangle rect)
        {
            return new Int32Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }
    }
}
