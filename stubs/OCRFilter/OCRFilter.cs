// Stand-in for the OCR engine filter (OCRFilter.dll) that reads text from a page area.
// DocumentCaptureCore creates Mivolix.Imaging.Filter.OCRFilter from this file and passes it each
// page; no recognition engine runs here, so the settings are taken and ignored and every page gives
// no result (PropertyCount 0).
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.Filter
{
    public class OCRFilter : IImageFilter
    {
        public int PropertyCount
        {
            get { return 0; }
        }

        public IImageProperty GetProperty(int index)
        {
            return null;
        }

        public void ProcessImage(IBitmapImage bitmap)
        {
        }

        public void SetFilterProperty(string key, object value)
        {
        }
    }
}
