using System.Collections.Generic;
using Mivolix.Action;

namespace DocumentCaptureCore
{
    /// <summary>
    /// A saved file handed to a transfer action, with text properties such as the folder it was
    /// saved in relative to the save folder.
    /// </summary>
    public class TargetFileInfo : IFileInfo
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public TargetFileInfo(string fileName)
        {
            this.FileName = fileName;
        }

        public string FileName { get; private set; }

        public void SetProperty(string key, string value)
        {
            this.properties[key] = value;
        }

        /// <summary>
        /// An unknown key gives null.
        /// </summary>
        public object GetProperty(string key)
        {
            string value;
            return this.properties.TryGetValue(key, out value) ? value : null;
        }
    }
}
