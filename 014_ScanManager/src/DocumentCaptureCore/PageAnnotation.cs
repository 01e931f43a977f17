using System.Collections.Generic;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Text properties of one saved page (output file, page numbers, recognised text), written by
    /// the save path and read by the save log.
    /// </summary>
    public class PageAnnotation
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// Names of every property set so far.
        /// </summary>
        public IEnumerable<string> PropertyNames
        {
            get { return this.properties.Keys; }
        }

        /// <summary>
        /// Setting a key again overwrites the earlier value.
        /// </summary>
        public void SetProperty(string key, string value)
        {
            this.properties[key] = value;
        }

        /// <summary>
        /// An unknown key gives null.
        /// </summary>
        public string GetProperty(string key)
        {
            string value;
            return this.properties.TryGetValue(key, out value) ? value : null;
        }
    }
}
