// Stand-in for the barcode reader filter (OBRFilter.dll). DocumentCaptureCore creates
// Mivolix.Imaging.Filter.OBRFilter from this file and passes it each page; no recognition engine
// runs here, so the settings are taken and ignored and every page gives no result (PropertyCount
// 0).
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.Filter
{
    public class OBRFilter : IImageFilter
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
