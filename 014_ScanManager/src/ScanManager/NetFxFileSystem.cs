/*
 * Implements IFileSystem directly with the static Directory and File methods; FileNameGenerator
 * uses it unless another file system is assigned.
 */
using System.IO;

namespace ScanManager
{
    internal sealed class NetFxFileSystem : IFileSystem
    {
        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public bool ExistsDirectory(string path)
        {
            return Directory.Exists(path);
        }

        public bool ExistsFile(string path)
        {
            return File.Exists(path);
        }
    }
}
