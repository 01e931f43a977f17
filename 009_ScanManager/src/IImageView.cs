/*
 * Declares how a view receives scanned or original image files and switches its edit mode
 * asynchronously.
 */
using System.Threading.Tasks;


namespace ScanManager
{
    public interface IImageView
    {
        void AddImage(string file, string grayfilepath = null, string rawFilePath = null, ImageEnhancedInfo info = null , bool IsScanning = true, bool IsADF = false);
        void AddOriginalImage(string file, int modelId);
        Task<bool> SetEditMode(EditMode eMode);
        EditMode GetEditMode();
    }
}
