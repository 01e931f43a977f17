/*
 * Describes an image by pixel size, horizontal and vertical resolution, and pixel format.
 * Resolution is fixed when the object is built. Size and PixelFormat can be reset only by derived
 * types.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace ScanManager
{
    public class ImageInfo
    {
        float dpiX;
        float dpiY;
        public float DpiX
        {
            get { return dpiX; }
        }
        public float DpiY
        {
            get { return dpiY; }
        }

        public DcSize Size
        {
            get;
            protected set;
        }

        public DcPixelFormats PixelFormat
        {
            get;
            protected set;
        }

        /// <summary>
        /// Sets the format to 24-bit RGB when the caller gives none. Use the four-argument
        /// constructor for any other format.
        /// </summary>
        public ImageInfo(DcSize imageSize, float dpiX, float dpiY)
        {
            this.Size = imageSize;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            PixelFormat = DcPixelFormats.Bpp24Rgb;
        }

        public ImageInfo(DcSize imageSize, float dpiX, float dpiY, DcPixelFormats pixelFormat)
        {
            this.Size = imageSize;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            this.PixelFormat = pixelFormat;
        }
    }
}
