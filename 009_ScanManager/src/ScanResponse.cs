using System.Collections.Generic;
using DocumentCaptureCore;

namespace ScanManager
{
    /// <summary>
    /// The outcome of one scan: its result code, the page files in scan order and the properties
    /// the driver reported for each page (by page index).
    /// </summary>
    public class ScanResponse
    {
        public ScanResponse(ScanResult code, List<string> fileNames, Dictionary<int, Dictionary<string, object>> properties)
        {
            Code = code;
            FileNames = fileNames ?? new List<string>();
            Properties = properties ?? new Dictionary<int, Dictionary<string, object>>();
        }

        public ScanResult Code { get; }

        public List<string> FileNames { get; }

        public Dictionary<int, Dictionary<string, object>> Properties { get; }
    }
}
