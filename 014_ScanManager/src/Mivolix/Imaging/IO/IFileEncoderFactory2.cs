using System;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Creates the encoder and its settings UI for a MIME type; unknown types give null.
    /// </summary>
    public interface IFileEncoderFactory2
    {
        IFileEncoder CreateEncoder(string mimeType);

        IFileEncoderUI CreateEncoderUI(string mimeType);

        /// <summary>
        /// Checks that the encoder for the MIME type can run here, asking the user through the
        /// owner window where needed.
        /// </summary>
        bool ValidateEncoder(string mimeType, IntPtr owner);
    }
}
