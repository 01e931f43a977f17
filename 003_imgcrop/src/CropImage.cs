using System.Windows.Media;

namespace imgcrop
{
    /// <summary>
    /// The picture an ImageCropper crops: what is shown, and its size in pixels, in which the
    /// crop rectangle is given.
    /// </summary>
    public class CropImage
    {
        public ImageSource Source { get; set; }
        public double PixelWidth { get; set; }
        public double PixelHeight { get; set; }
    }
}
