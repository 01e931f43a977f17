using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Collects the pages and writes them: a multi-page encoder writes all pages to the file
    /// named for page 0, a single-page encoder writes page i to the file named for page i. The
    /// name comes without extension; an empty name means that file is not saved. Each written
    /// file is reported to the name store.
    /// </summary>
    internal abstract class ImageFileEncoder : IFileEncoder
    {
        /// <summary>
        /// Exception.Source values that the save screen turns into their own messages.
        /// </summary>
        protected const string DiskFullError = "Disk Full";
        protected const string FormatError = "Format Error";

        private const int ErrorHandleDiskFull = 0x27;
        private const int ErrorDiskFull = 0x70;

        private readonly List<IImageFile> files = new List<IImageFile>();
        private int pagesDone;

        protected ImageFileEncoder(string mimeType)
        {
            this.Settings = EncoderSettings.Create(mimeType);
        }

        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// The format settings the core hands in, or the defaults.
        /// </summary>
        protected IFileEncoderSettings Settings { get; private set; }

        protected abstract string Extension { get; }

        protected abstract bool IsMultiPage { get; }

        public void AddFile(IImageFile imageFile)
        {
            this.files.Add(imageFile);
        }

        public void Save(IFileNameGenerator nameSource, IFileNameStore nameStore)
        {
            this.pagesDone = 0;
            // A file of skipped pages only is not written and takes no name.
            if (this.files.Count == 0)
            {
                return;
            }

            if (this.IsMultiPage)
            {
                SaveFile(nameSource.CreateFileName(0), this.files, nameStore);
                return;
            }

            for (int i = 0; i < this.files.Count; i++)
            {
                SaveFile(nameSource.CreateFileName(i), new[] { this.files[i] }, nameStore);
            }
        }

        /// <summary>
        /// "FormatSettings" replaces the settings. Other keys, "RegistryBase" among them, are
        /// ignored: every setting arrives in the format settings.
        /// </summary>
        public void SetEncoderProperty(string key, object value)
        {
            if (key == "FormatSettings" && value is IFileEncoderSettings)
            {
                this.Settings = (IFileEncoderSettings)value;
            }
        }

        /// <summary>
        /// Writes the pages to one new file at path, with extension; calls PageDone after each
        /// page.
        /// </summary>
        protected abstract void Write(string path, IList<IImageFile> pages);

        protected void PageDone()
        {
            this.pagesDone++;
            ReportProgress(this.pagesDone * 100 / this.files.Count);
        }

        protected void ReportProgress(int percent)
        {
            this.ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percent, null));
        }

        protected bool GetBool(string key, bool defaultValue)
        {
            object value = this.Settings?.GetValue(key);
            return value is bool ? (bool)value : defaultValue;
        }

        protected int GetInt(string key, int defaultValue)
        {
            object value = this.Settings?.GetValue(key);
            return value is int ? (int)value : defaultValue;
        }

        protected string GetString(string key)
        {
            return this.Settings?.GetValue(key) as string ?? string.Empty;
        }

        /// <summary>
        /// A full disk is marked for the save screen.
        /// </summary>
        private void SaveFile(string path, IList<IImageFile> pages, IFileNameStore nameStore)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            path += this.Extension;
            try
            {
                Write(path, pages);
            }
            catch (IOException ex) when (IsDiskFull(ex))
            {
                ex.Source = DiskFullError;
                throw;
            }

            nameStore.AddFileName(path);
        }

        private static bool IsDiskFull(Exception ex)
        {
            int code = ex.HResult & 0xFFFF;
            return code == ErrorDiskFull || code == ErrorHandleDiskFull;
        }
    }
}
