using System.Collections.Generic;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// The settings of one encoder in a fixed order, each with a caption for the settings dialog
    /// and a value of the type of its default (int, bool or string). The core copies them to and
    /// from the saved format settings by key, and hands them to the encoder as "FormatSettings".
    /// </summary>
    internal class EncoderSettings : IFileEncoderSettings
    {
        internal const string Quality = "Quality";
        internal const string Compression = "Compression";
        internal const string CreateAll = "CreateAll";
        internal const string OpenEncryptPassword = "OpenEncryptPassword";
        internal const string PrivilegesEncryptPassword = "PrivilegesEncryptPassword";

        internal const int DefaultQuality = 85;

        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, string> captions = new Dictionary<string, string>();

        /// <summary>
        /// The default settings of the encoder for a MIME type; null for a type without settings.
        /// Single and multi-page TIFF share theirs, as the TIFF settings dialog applies to both.
        /// </summary>
        public static EncoderSettings Create(string mimeType)
        {
            var settings = new EncoderSettings();
            switch (mimeType)
            {
                case FileEncoderFactory2.MimeJpeg:
                    settings.Add(Quality, "Quality (1 to 100)", DefaultQuality);
                    return settings;
                case FileEncoderFactory2.MimeTiff:
                case FileEncoderFactory2.MimeMultiTiff:
                    settings.Add(Compression, "Compress (CCITT G4 for black and white, LZW otherwise)", true);
                    return settings;
                case FileEncoderFactory2.MimePdf:
                case FileEncoderFactory2.MimeSearchablePdf:
                    settings.Add(CreateAll, "Save all pages in one file", true);
                    settings.Add(OpenEncryptPassword, "Password to open the file", string.Empty);
                    settings.Add(PrivilegesEncryptPassword, "Password to change permissions", string.Empty);
                    return settings;
                default:
                    return null;
            }
        }

        public int Count
        {
            get { return this.keys.Count; }
        }

        public string GetKey(int index)
        {
            return this.keys[index];
        }

        /// <summary>
        /// An unknown key gives null.
        /// </summary>
        public object GetValue(string key)
        {
            object value;
            this.values.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// A key the encoder does not have is ignored.
        /// </summary>
        public void SetValue(string key, object value)
        {
            if (this.values.ContainsKey(key))
            {
                this.values[key] = value;
            }
        }

        public string GetCaption(string key)
        {
            return this.captions[key];
        }

        private void Add(string key, string caption, object defaultValue)
        {
            this.keys.Add(key);
            this.captions[key] = caption;
            this.values[key] = defaultValue;
        }
    }
}
