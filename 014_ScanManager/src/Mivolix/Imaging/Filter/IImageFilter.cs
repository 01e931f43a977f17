using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// A recognition filter (OCR, barcode, form, blank page...). ProcessImage reads one page;
    /// the properties then describe what was found on it.
    /// </summary>
    public interface IImageFilter
    {
        int PropertyCount { get; }

        IImageProperty GetProperty(int index);

        void ProcessImage(IBitmapImage bitmap);

        void SetFilterProperty(string key, object value);
    }
}
