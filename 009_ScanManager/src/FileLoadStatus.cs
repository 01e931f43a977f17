/*
 * Holds the result of loading files: an encryption flag, an error flag and the names of files that
 * failed.
 */
using System.Collections.Generic;

namespace ScanManager
{
    internal class FileLoadStatus
    {
        public bool IsEncrypted { get; set; }

        public bool HasError { get; internal set; }

        public List<string> ErrorFiles
        {
            get;
        } = new List<string>();
    }
}
