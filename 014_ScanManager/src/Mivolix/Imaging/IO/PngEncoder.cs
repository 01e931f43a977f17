using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Writes every added page to its own PNG file. A page whose name comes back empty is not
    /// written; a page that cannot be encoded ends the save with an IOException whose Source is
    /// "PNG Error" and whose inner exception is the cause.
    /// </summary>
    internal class PngEncoder : IFileEncoder
    {
        private const string Extension = ".png";
        private const string PngEncodeError = "PNG Error";
        private readonly List<IImageFile> files = new List<IImageFile>();

        public event ProgressChangedEventHandler ProgressChanged;

        public void AddFile(IImageFile imageFile)
        {
            this.files.Add(imageFile);
        }

        public void Save(IFileNameGenerator nameSource, IFileNameStore nameStore)
        {
            for (int i = 0; i < this.files.Count; i++)
            {
                string path = nameSource.CreateFileName(i);
                if (!string.IsNullOrEmpty(path))
                {
                    path += Extension;
                    try
                    {
                        // The bitmap belongs to the image database, so it is not disposed here.
                        DcBitmapEncoder.Save(this.files[i].GetBitmap(), path, ImageFileType.PNG, new Dictionary<string, string>());
                    }
                    catch (Exception ex)
                    {
                        throw new IOException(ex.Message, ex) { Source = PngEncodeError };
                    }

                    nameStore.AddFileName(path);
                }

                this.ProgressChanged?.Invoke(this, new ProgressChangedEventArgs((i + 1) * 100 / this.files.Count, null));
            }
        }

        /// <summary>
        /// PNG has no settings, so every property is ignored.
        /// </summary>
        public void SetEncoderProperty(string key, object value)
        {
        }
    }
}
