/*
 * Contract for a step that processes the metadata of one image file.
 */
using Mivolix.Imaging.IO;

namespace ScanManager
{
    public interface IImageMetadataProcessor
    {
        void Process(IImageFile file);
    }
}
