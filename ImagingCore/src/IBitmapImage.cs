using System;
using System.Windows.Media.Imaging;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// A decoded bitmap with one or more frames (pages); the members act on the active frame.
    /// </summary>
    public interface IBitmapImage : IDisposable
    {
        /// <summary>
        /// Gets the active frame as a WPF bitmap, for display.
        /// </summary>
        BitmapSource Bitmap { get; }

        int PixelWidth { get; }

        int PixelHeight { get; }

        /// <summary>
        /// Gets the bytes of one row in the bitmap's own format, rounded up to 4 bytes.
        /// </summary>
        int BackBufferStride { get; }

        float HorizontalResolution { get; }

        float VerticalResolution { get; }

        DcPixelFormats PixelFormat { get; }

        DcSize Size { get; }

        int FrameCount { get; }

        /// <summary>
        /// Makes the frame at index the active one; returns 0.
        /// </summary>
        int SelectActiveFrame(int index);

        /// <summary>
        /// Returns a copy of the active frame converted to the given format.
        /// </summary>
        IBitmapImage Clone(DcPixelFormats pixelFormat);

        /// <summary>
        /// Returns a copy of the active frame scaled to the given size.
        /// </summary>
        IBitmapImage ResizeImage(int width, int height, DcBitmapScalingMode scalingMode);

        /// <summary>
        /// Copies the pixels of rect, converted to pixelFormat, into buffer at offset.
        /// </summary>
        void CopyPixels(DcRectangle rect, byte[] buffer, int stride, int offset, DcPixelFormats pixelFormat);

        /// <summary>
        /// Writes pixels in the bitmap's own format into rect.
        /// </summary>
        void WritePixels(DcRectangle rect, byte[] buffer, int stride);
    }
}
