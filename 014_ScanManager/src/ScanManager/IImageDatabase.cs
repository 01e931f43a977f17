using Mivolix.Imaging.IO;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace ScanManager 
{
    // Logical image database access interface. 
    // Image data is stored physical image access interface : IImageFile.
    // At the same time, it acts as a phisical image file storage.
    public interface IImageDatabase 
    {
        void SetImageProperty(int index, string keyword, object value);
        object GetImageProperty(int index, string keyword);
        void ClearAllImageProperties();
    
        int ItemCount { get; }
        IBitmapImage GetImage(int imageIndex);	// not dispose
        DcSize GetImageSize(int imageIndex);
        float GetResolutionX(int imageIndex);
        float GetResolutionY(int imageIndex);
        DcPixelFormats GetPixelFormat(int imageIndex);
        
        IImageDatabaseLock CreateCacheLock();

        IImageFile GetImageFile(int i);
    }
}
