using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mivolix.Imaging.IO;

namespace ScanManager.StorageModel
{
    /// <summary>
    /// Virtual encoder impl.
    /// </summary>
    internal class VirtualEncoder : IFileEncoder
    {
        /// <summary>
        /// Thumbnail worker.
        /// </summary>
        private ThumbnailCacheWorker worker;

        /// <summary>
        /// Image directory.
        /// </summary>
        private DcpImageStorageDirectory directory;

        /// <summary>
        /// Save setting.
        /// </summary>
        private SaveSetting setting;

        /// <summary>
        /// Progress changed event.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Image files.
        /// </summary>
        private List<IImageFile> files = new List<IImageFile>();

        /// <summary>
        /// Initialize instance.
        /// </summary>
        /// <param name="setting">Save settings.</param>
        /// <param name="directory">Image directory.</param>
        /// <param name="worker">Thumbnail worker.</param>
        public VirtualEncoder(SaveSetting setting, DcpImageStorageDirectory directory, ThumbnailCacheWorker worker)
        {
            this.directory = directory;
            this.worker = worker;
            this.setting = setting;
        }

        /// <summary>
        /// Multi page format.
        /// </summary>
        private bool IsMultPage
        {
            get
            {
                return ApplicationUtility.IsMultiPage(setting.Format);
            }
        }

        /// <summary>
        /// Add file.
        /// </summary>
        /// <param name="imageFile">Image file.</param>
        public void AddFile(Mivolix.Imaging.IO.IImageFile imageFile)
        {
            // Images are kept in call order, which becomes the page order or the file index order
            // in Save.
            files.Add(imageFile);
        }

        /// <summary>
        /// Cancel.
        /// </summary>
        public void Cancel()
        {
        }

        /// <summary>
        /// Save files.
        /// </summary>
        /// <param name="nameSource">Name source.</param>
        /// <param name="nameStore">Name store.</param>
        public void Save(IFileNameGenerator nameSource, IFileNameStore nameStore)
        {
            // Multi-page formats put all images into one file named from index 0. The exception is
            // PDF with CreateAll false, which gives one file per image as single-page formats do.
            bool isSinFile = IsSinglePageFile();
            if (IsMultPage && !isSinFile)
            {
                // A null name source, or a null or empty name, cancels the save with
                // OperationCanceledException.
                var path = nameSource?.CreateFileName(0) ?? string.Empty;
                if (string.IsNullOrEmpty(path))
                {
                    // Stop save.
                    throw new OperationCanceledException();
                }
                var parent = Path.GetDirectoryName(path);
                var parentDirectory = GetImageDirectory(parent);
                DcpVirtualImageFile image = new DcpVirtualImageFile(files, path, setting.Format, worker, parentDirectory);


                parentDirectory.Files.Add(image);
            }
            else
            {
                // The name index counts from 0, so the third image asks for CreateFileName(2). A
                // cancel partway leaves the earlier files already added to the tree.
                int i = 0;
                foreach (var file in files)
                {
                    var path = nameSource?.CreateFileName(i) ?? string.Empty;
                    if (string.IsNullOrEmpty(path))
                    {
                        // Stop save.
                        throw new OperationCanceledException();
                    }
                    var parent = Path.GetDirectoryName(path);
                    var parentDirectory = GetImageDirectory(parent);
                    DcpVirtualImageFile image = new DcpVirtualImageFile(new List<IImageFile>() { file }, path, setting.Format, worker, parentDirectory);


                    parentDirectory.Files.Add(image);
                    i++;
                }

            }
            // Progress is reported once, at 100, after all entries are added.
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, null));
        }

        /// <summary>
        /// Single page file.
        /// </summary>
        /// <returns></returns>
        private bool IsSinglePageFile()
        {
            bool createAll;
            bool isSinFile = false;
            // A missing CreateAll setting defaults to "true", and a value that does not parse as a
            // boolean also keeps multi-page output.
            if ((setting.Format == SaveFormat.PDF) && (bool.TryParse(setting.FileFormatSettings.GetData(SaveFormat.PDF, "CreateAll", "true"), out createAll)))
            {
                if (!createAll)
                {
                    isSinFile = true;
                }
            }

            return isSinFile;
        }

        /// <summary>
        /// Get image directory.
        /// </summary>
        /// <param name="directoryPath">Target directory.</param>
        /// <returns>Image directory.</returns>
        private DcpImageStorageDirectory GetImageDirectory(string directoryPath)
        {
            // An exact path match gives the root. Otherwise GetChildNode creates any missing nodes
            // and throws ArgumentException for a path that does not contain the root's path.
            if (directory.Path == directoryPath)
            {
                return directory;
            }
            return (DcpImageStorageDirectory)directory.GetChildNode(directoryPath);
        }

        /// <summary>
        /// Set encoder property.
        /// </summary>
        /// <param name="key">Property key.</param>
        /// <param name="value">Property value.</param>
        public void SetEncoderProperty(string key, object value)
        {
        }
    }
}
