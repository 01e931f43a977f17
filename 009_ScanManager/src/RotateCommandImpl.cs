/*
 * Rotates an IBitmapImage by the constructor's angle with a WPF TransformedBitmap. It then encodes
 * the result as PNG in memory and builds a new IBitmapImage from that stream.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace ScanManager
{
    /// <summary>
    /// Turns a page image clockwise by the angle (in degrees, a multiple of 90) before it is saved.
    /// </summary>
    public class RotateCommandImpl : IImageTransform
    {
        private readonly double angle;

        public RotateCommandImpl(double angle)
        {
            this.angle = angle;
        }

        public IBitmapImage DoCommand(IBitmapImage img)
        {
            // For angles such as 0, 360 or -720 the same image object comes back, without
            // re-encoding.
            if (angle % 360 == 0)
            {
                return img;
            }
            var rotated = new TransformedBitmap(img.Bitmap, new RotateTransform(angle));
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rotated));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                // The stream is rewound after encoding so the factory reads the PNG from its
                // start.
                stream.Position = 0;
                return DcBitmapFactory.CreateBitmap(stream);
            }
        }
    }
}
