using System.Collections.Generic;
using System.Linq;

namespace DocumentCaptureCore
{
    /// <summary>
    /// The outcome of one scan: the result code, the scanned image files in page order, and the
    /// properties the driver reported for each page, keyed by page index.
    /// </summary>
    public class ScanImageResult
    {
        public ScanImageResult(ScanResult code, IEnumerable<string> files, Dictionary<int, Dictionary<string, object>> propDict)
        {
            this.Code = code;
            this.Files = files ?? new List<string>();
            this.PropDict = propDict ?? new Dictionary<int, Dictionary<string, object>>();
        }

        public ScanResult Code { get; private set; }

        public IEnumerable<string> Files { get; private set; }

        public Dictionary<int, Dictionary<string, object>> PropDict { get; private set; }

        /// <summary>
        /// A page without properties gives an empty list.
        /// </summary>
        public IEnumerable<string> GetPropertyKeys(int index)
        {
            Dictionary<string, object> properties;
            return this.PropDict.TryGetValue(index, out properties) ? properties.Keys.ToList() : new List<string>();
        }

        /// <summary>
        /// An unknown page or key gives null.
        /// </summary>
        public object GetProperty(int index, string key)
        {
            Dictionary<string, object> properties;
            object value;
            if (this.PropDict.TryGetValue(index, out properties) && properties.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}
