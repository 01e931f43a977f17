using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// One page handed to an encoder or a filter: its file, its bitmap (loaded on request) and
    /// its keyword properties.
    /// </summary>
    public interface IImageFile
    {
        string FileName { get; }

        IBitmapImage GetBitmap();

        /// <summary>
        /// An unknown keyword gives null.
        /// </summary>
        object GetProperty(string keyword);
    }
}
