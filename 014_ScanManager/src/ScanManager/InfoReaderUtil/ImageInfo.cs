/*
 * Supplies image metadata without pixel data: size, resolutions and pixel format are fixed at
 * construction, there is a single frame, and the bitmap is a placeholder. The constructor stores
 * the four values in auto properties with private setters, and the other members return constants
 * or the bmp field.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.DocumentCaptureCore.ImagingCore.Advanced;

namespace ScanManager.InfoReaderUtil
{
    sealed class ImageInfo : IDbImage
    {
        public ImageInfo(
            DcSize size,
            float horizontalResoltion, float verticalResolution,
            DcPixelFormats pixelFormat)
        {
            Size = size;
            HorizontalResolution = horizontalResoltion;
            VerticalResolution = verticalResolution;
            PixelFormat = pixelFormat;
        }

        public int FrameCount { get { return 1; } }
        /// <summary>
        /// There is only one frame, so the index is returned as given and no frame is switched.
        /// </summary>
        public int SelectActiveFrame(int index) { return index; }

        public DcSize Size { get; private set; }
        public float HorizontalResolution { get; private set; }
        public float VerticalResolution { get; private set; }
        public DcPixelFormats PixelFormat { get; private set; }
        public IBitmapImage Image
        {
            get
            {
                // While bmp is null, each read creates a new 1x1, 96 dpi, 24-bit bitmap that
                // Dispose does not release, so the caller owns it.
                if (bmp == null)
                {
                    return DcBitmapFactory.CreateBitmap(1, 1, 96, 96, DcPixelFormats.BPP24_R8_G8_B8);
                }
                else
                {
                    return bmp;
                }
            }
        }

        public void Dispose()
        {
            if (bmp!=null)
            {
                // Errors from disposing bmp are swallowed, so Dispose never throws.
                try
                {
                    bmp.Dispose();
                }
                catch { }
            }
        }

        private IBitmapImage bmp;
    }
}
