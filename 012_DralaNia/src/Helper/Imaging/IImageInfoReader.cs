/*
 * Contract for reading image information from a file, reporting whether the read succeeded.
 */
namespace DralaNia.Helper.Imaging
{
    public interface IImageInfoReader
    {
        bool Read(string filename);
    }
}
