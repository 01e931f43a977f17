/*
 * Represents a saved file in the virtual storage tree. It holds a list of pages, each wrapping one
 * IImageFile and sharing a thumbnail worker, along with its save format, full path and parent
 * directory. A rename goes through FileName. The setter first asks the parent directory to reject
 * a name used by a sibling, then checks the disk for a file with that name plus the format's
 * extension, and only then stores the name and rebuilds FullPath. Selection and rename-mode flags
 * raise PropertyChanged for binding, and FileTypeIcon maps the format to a packaged icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mivolix.Imaging.IO;
using System.Collections.ObjectModel;
using ScanManager.Properties;
using Mivolix.Imaging;

namespace ScanManager.StorageModel
{
    /// <summary>
    /// Virtual image file impl for DCP.
    /// </summary>
    public class DcpVirtualImageFile : IStorageFile, INotifyPropertyChanged
    {
        /// <summary>
        /// File name.
        /// </summary>
        private string fileName;

        /// <summary>
        /// Editable or not.
        /// </summary>
        private bool isRenameMode;

        /// <summary>
        /// Selected or not.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Edit mode.
        /// </summary>
        public bool RenameMode
        {
            get
            {
                return this.isRenameMode;
            }
            set
            {
                this.isRenameMode = value;
                // Raised on every set, even when the value does not change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RenameMode)));
            }
        }

        /// <summary>
        /// Selected state.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                this.isSelected = value;
                // Raised on every set, even when the value does not change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        /// <summary>
        /// Property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initial instance.
        /// </summary>
        /// <param name="files">Image files.</param>
        /// <param name="filePath">File path.</param>
        /// <param name="format">File format.</param>
        /// <param name="worker">Worker.</param>
        /// <param name="parent">Parent directory.</param>
        public DcpVirtualImageFile(IEnumerable<IImageFile> files, string filePath, SaveFormat format, ThumbnailCacheWorker worker, IStorageDirectory parent)
        {
            if (files == null)
            {
                // A null list yields a file with no pages.
                files = new List<IImageFile>();
            }
            // Parent is set before FileName so the name validation below can reach the sibling
            // check.
            Parent = parent;
            Pages = new ObservableCollection<IPage>();
            int num = 0;
            foreach (var image in files)
            {
                // Pages are numbered from 1 in enumeration order, so three images become pages 1,
                // 2 and 3.
                Pages.Add(new DcpImagePage(image, worker, num + 1));
                num++;
            }
            Format = format;
            // FullPath must be set before FileName, because the FileName setter reads its
            // directory to validate and rebuild it.
            FullPath = filePath;
            // Assigning through the property runs both name checks, so construction throws
            // ArgumentException if a sibling or a file on disk already has this name.
            FileName = System.IO.Path.GetFileName(filePath);
        }

        /// <summary>
        /// File name.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                // Validation runs before any state changes, so a rejected name leaves both
                // FileName and FullPath as they were.
                ValidateFileName(value);
                this.fileName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileName)));
                // GetFileName strips any directory part of the new value, so the file stays in its
                // directory. For example, C:\scans\a.pdf renamed to "b" gets the FullPath
                // C:\scans\b.
                FullPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FullPath), System.IO.Path.GetFileName(this.fileName));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FullPath)));
            }
        }

        /// <summary>
        /// Parent directory.
        /// </summary>
        public IStorageDirectory Parent
        {
            get;
            set;
        }

        /// <summary>
        /// File type icon.
        /// </summary>
        public System.Windows.Media.ImageSource FileTypeIcon
        {
            get
            {
                // Builds a new BitmapImage on each call. EndInit needs a source, so a format not
                // listed below makes it throw.
                var image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                switch (Format)
                {
                    case SaveFormat.BMP:
                        image.UriSource = new Uri("pack://application:,,,/Resources/BMP.png");
                        break;
                    case SaveFormat.DOCX:
                        image.UriSource = new Uri("pack://application:,,,/Resources/DOCX.png");
                        break;
                    case SaveFormat.JPEG:
                        image.UriSource = new Uri("pack://application:,,,/Resources/JPEG.png");
                        break;
                    case SaveFormat.MultiTiff:
                        image.UriSource = new Uri("pack://application:,,,/Resources/MultiTIFF.png");
                        break;
                    case SaveFormat.PDF:
                        image.UriSource = new Uri("pack://application:,,,/Resources/PDF.png");
                        break;
                    case SaveFormat.PNG:
                        image.UriSource = new Uri("pack://application:,,,/Resources/PNG.png");
                        break;
                    case SaveFormat.PPTX:
                        image.UriSource = new Uri("pack://application:,,,/Resources/PPTX.png");
                        break;
                    case SaveFormat.TIFF:
                        image.UriSource = new Uri("pack://application:,,,/Resources/TIFF.png");
                        break;
                    case SaveFormat.XLSX:
                        image.UriSource = new Uri("pack://application:,,,/Resources/XLSX.png");
                        break;
                }
                image.EndInit();
                // Freezing makes the image read-only and usable from other threads.
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// File save format.
        /// </summary>
        public SaveFormat Format
        {
            get;
            private set;
        }

        /// <summary>
        /// Image path.
        /// </summary>
        public string FullPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Multi page format or not.
        /// </summary>
        public bool IsMultiPageFormat
        {
            get
            {
                return ApplicationUtility.IsMultiPage(Format);
            }
        }

        /// <summary>
        /// Page count.
        /// </summary>
        public int PageCount
        {
            get
            {
                // No change event is raised here; DcpImageStorageDirectory.DeleteSelectedPage
                // raises PageCount after removing pages.
                return Pages.Count;
            }
        }

        /// <summary>
        /// Page collection.
        /// </summary>
        public ObservableCollection<IPage> Pages { get; private set; }

        /// <summary>
        /// Validate file name.
        /// </summary>
        /// <param name="value">Target value.</param>
        private void ValidateFileName(string value)
        {
            // With no parent, the sibling check is skipped. The disk check then looks for the
            // directory of FullPath combined with the name plus the extension from
            // SaveSetting.GetFileExtension.
            Parent?.ValidateFileName(this, value);

            // If same target exists occured Exception.
            if (File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FullPath), value) + SaveSetting.GetFileExtension(Format)))
            {
                // Uses the same message as the sibling clash.
                throw new ArgumentException(Resources.Message_SameNameExist);
            }
        }
    }
}
