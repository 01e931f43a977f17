/*
 * Models a directory node in an in-memory tree of virtual image files. Each node holds child
 * directory nodes, DcpVirtualImageFile entries and a single-page-format flag, which it passes on
 * to the children it creates. GetChildNode resolves a path below this node one element at a time
 * and creates missing nodes through CreateDirectoryNode. CreateDirectoryNode also subscribes to
 * each new child's PropertyChanged, so SelectedNode changes rise to the root. Selection is found
 * from file or page IsSelected flags, and DeleteSelectedPage acts on the file found that way. The
 * node also tracks the temporary files it creates and deletes them, together with its children's,
 * on Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Mivolix.Imaging.IO;
using ScanManager.Properties;
using System.Collections.ObjectModel;



namespace ScanManager.StorageModel
{
    /// <summary>
    /// DirectoryNode impl for DCP image.
    /// </summary>
    public class DcpImageStorageDirectory : IStorageDirectory, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Single page format.
        /// </summary>
        private bool isSinglePageFormat;

        /// <summary>
        /// Directory path.
        /// </summary>
        private string directoryPath;

        /// <summary>
        /// Selected state.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// To detect redundant calls
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Temporary files.
        /// </summary>
        private List<string> tempFiles = new List<string>();
        /// <summary>
        /// Child nodes.
        /// </summary>
        public ObservableCollection<IStorageDirectory> Children
        {
            get;

            // The private setter keeps the collection instance fixed; nodes are added to it
            // through CreateDirectoryNode.
            private set;
        } = new ObservableCollection<IStorageDirectory>();

        /// <summary>
        /// Images.
        /// </summary>
        public ObservableCollection<IStorageFile> Files
        {
            get;
            private set;
        } = new ObservableCollection<IStorageFile>();

        /// <summary>
        /// Initialize instance.
        /// </summary>
        /// <param name="directoryPath">Directory path.</param>
        public DcpImageStorageDirectory(string directoryPath, bool isSinglePageFormat)
        {
            this.directoryPath = directoryPath;
            this.Path = directoryPath;
            // Uses GetFileNameWithoutExtension, so a directory named "scans.old" gets the Name
            // "scans".
            this.Name = System.IO.Path.GetFileNameWithoutExtension(directoryPath);
            this.isSinglePageFormat = isSinglePageFormat;
        }

        /// <summary>
        /// Selected node.
        /// </summary>
        public IStorageDirectory SelectedNode
        {
            get
            {
                // Checks each direct child first, then asks each grandchild for its own
                // SelectedNode, which reaches deeper levels by recursion.
                foreach (var directory in Children)
                {
                    if (directory.IsSelected)
                    {
                        return directory;
                    }
                    foreach (var childDir in directory.Children)
                    {
                        // A node's SelectedNode falls back to the node itself, so this check also
                        // catches a grandchild that is itself selected.
                        if (childDir.SelectedNode != null && childDir.SelectedNode.IsSelected)
                        {
                            return childDir.SelectedNode;
                        }
                    }
                }
                // Never null: when nothing below is selected, this node is the result.
                return this;
            }
        }

        /// <summary>
        /// Delete selected page.
        /// </summary>
        internal void DeleteSelectedPage()
        {
            // In single-page format whole files are selected, so the selected file is removed.
            // With no selection, removing null just returns false.
            if (IsSinglePageFormat)
            {
                var selectedFile = GetSelectedFile();
                Files.Remove(selectedFile);
            }
            else
            {
                var selectedFile = GetSelectedFile();
                // Iterates over a copy because pages are removed from the live collection inside
                // the loop. With no selected file, the loop runs over an empty list. The foreach
                // cast requires every page to be a DcpImagePage.
                foreach (DcpImagePage page in selectedFile?.Pages.ToList() ?? new List<IPage>())
                {
                    if (page.IsSelected)
                    {
                        selectedFile.Pages.Remove(page);
                    }
                }
                if (selectedFile != null)
                {
                    // The file, not this directory, is passed as the sender, because the PageCount
                    // that changed belongs to the file.
                    PropertyChanged?.Invoke(selectedFile, new PropertyChangedEventArgs(nameof(DcpVirtualImageFile.PageCount)));
                    // A file whose last page was removed is dropped from Files.
                    if (selectedFile.Pages.Count == 0)
                    {
                        Files.Remove(selectedFile);
                    }
                }
            }
        }

        /// <summary>
        /// Selected file.
        /// </summary>
        /// <returns>Selected image.</returns>
        public DcpVirtualImageFile GetSelectedFile()
        {
            // Single-page format matches on the file's own IsSelected, searching only this node's
            // Files. Otherwise it looks for a file with any selected page in the node returned by
            // SelectedNode.
            if (IsSinglePageFormat)
            {
                foreach (var image in Files)
                {
                    var selectedImage = image as DcpVirtualImageFile;
                    if (selectedImage?.IsSelected == true)
                    {
                        return selectedImage;
                    }
                }
            }
            else
            {
                // The cast requires SelectedNode to be a DcpImageStorageDirectory; any other
                // IStorageDirectory makes it throw InvalidCastException.
                return GetSelectedFile((DcpImageStorageDirectory)SelectedNode);
            }
            return null;
        }

        /// <summary>
        /// Get selected file.
        /// </summary>
        /// <param name="dir">File node.</param>
        /// <returns>Selected file.</returns>
        private DcpVirtualImageFile GetSelectedFile(DcpImageStorageDirectory dir)
        {
            // Returns the first file that has a selected page; later files are not examined.
            foreach (var image in dir.Files)
            {
                if (IsPagesSelected(image.Pages))
                {
                    return (DcpVirtualImageFile)image;
                }
            }
            return null;
        }

        /// <summary>
        /// Is pages selected.
        /// </summary>
        /// <param name="pages">Target pages.</param>
        /// <returns>True if one of the pages selected.</returns>
        private bool IsPagesSelected(ObservableCollection<IPage> pages)
        {
            foreach (var page in pages)
            {
                // The cast requires every page to be a DcpImagePage.
                if (((DcpImagePage)page).IsSelected)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Has children or not.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return Children.Count > 0;
            }
        }

        /// <summary>
        /// Directory name.
        /// </summary>
        public string Name
        {
            get; private set;
        }

        /// <summary>
        /// Directory path.
        /// </summary>
        public string Path
        {
            get; private set;
        }

        /// <summary>
        /// Single page format or not.
        /// </summary>
        public bool IsSinglePageFormat
        {
            get
            {
                return this.isSinglePageFormat;
            }
        }

        /// <summary>
        /// Selected or not.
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
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                // Also raising SelectedNode is what the parent's Children_PropertyChanged listens
                // for to forward the change upward.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedNode)));
            }
        }

        /// <summary>
        /// Get child directory node.
        /// </summary>
        /// <param name="directoryPath">Directory path.</param>
        /// <returns>Child node.</returns>
        internal IStorageDirectory GetChildNode(string directoryPath)
        {
            // The argument only has to contain this node's path somewhere as a substring;
            // otherwise ArgumentException is thrown.
            if (!directoryPath.Contains(this.directoryPath))
            {
                throw new ArgumentException("directoryPath");
            }
            // Example: this path C:\scans and argument C:\scans\a\b give the elements ["a","b"],
            // which takes the nested branch below.
            string[] pathElement = GetPathElements(directoryPath);
            if (pathElement.Length == 0)
            {
                // Current directory.
                return this;
            }
            else if (pathElement.Length == 1)
            {
                // Search child.
                var dirs = from d in Children where d.Name == pathElement[0] select d;
                // A matching child is found by comparing Name with the single remaining element;
                // otherwise a node is created for the full argument path.
                if (dirs.Count() > 0)
                {
                    // Found.
                    return dirs.First();
                }
                else
                {
                    // Not found. Create directory node.
                    return CreateDirectoryNode(directoryPath);
                }
            }
            else
            {
                // nested child.
                DcpImageStorageDirectory imagePath;
                var dirs = (from d in Children where d.Name == pathElement[0] select d);
                if (dirs.Count() > 0)
                {
                    imagePath = (DcpImageStorageDirectory)dirs.First();
                }
                else
                {
                    // The intermediate node's path is built from this node's Path plus the first
                    // element, e.g. C:\scans\a.
                    imagePath = CreateDirectoryNode(System.IO.Path.Combine(Path, pathElement[0]));
                }
                // The full path is passed, not the remainder, because the child's GetPathElements
                // strips the child's own path, leaving ["b"] in the example above.
                return imagePath.GetChildNode(directoryPath);
            }
        }

        /// <summary>
        /// Create directory node.
        /// </summary>
        /// <param name="directoryPath">Created directory path.</param>
        /// <returns>Created directory node.</returns>
        private DcpImageStorageDirectory CreateDirectoryNode(string directoryPath)
        {
            DcpImageStorageDirectory createPath = new DcpImageStorageDirectory(directoryPath, this.isSinglePageFormat);
            Children.Add(createPath);
            // The subscription lets SelectedNode notifications from anywhere below reach this
            // node's listeners.
            createPath.PropertyChanged += Children_PropertyChanged;
            return createPath;
        }

        /// <summary>
        /// Child property changed event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        private void Children_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedNode))
            {
                // Only SelectedNode is forwarded. It is re-raised with this node as the sender, so
                // each level passes it one step further up.
                PropertyChanged?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Get path elements.
        /// </summary>
        /// <param name="directoryPath">directory path.</param>
        /// <returns>Elements.</returns>
        private string[] GetPathElements(string directoryPath)
        {
            // Removes every occurrence of this node's path and trims separators. For example,
            // C:\scans with C:\scans\a\ gives "\a\" and then "a". An empty result means the
            // argument names this node.
            string elementPath = directoryPath.Replace(this.directoryPath, string.Empty);
            elementPath = elementPath.Trim(System.IO.Path.DirectorySeparatorChar);
            if (string.IsNullOrEmpty(elementPath))
            {
                return new string[0];
            }
            return elementPath.Split(System.IO.Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Create temporary file.
        /// </summary>
        /// <returns>Path.</returns>
        internal string CreateTemporaryFile()
        {
            // GetTempFileName creates a zero-byte file on disk. Its path is recorded so Dispose
            // can delete it.
            tempFiles.Add(System.IO.Path.GetTempFileName());

            // Last file is new created file.
            return tempFiles[tempFiles.Count - 1];
        }

        /// <summary>
        /// Validate file name.
        /// </summary>
        /// <param name="file">Target file.</param>
        /// <param name="value">Target value.</param>
        public void ValidateFileName(IStorageFile file, string value)
        {
            // The foreach cast requires every entry to be a DcpVirtualImageFile. The file being
            // renamed is skipped by reference, and names are compared with ordinal, case-sensitive
            // string equality.
            foreach (DcpVirtualImageFile storageFile in Files)
            {
                if (storageFile != file && storageFile.FileName == value)
                {
                    throw new ArgumentException(Resources.Message_SameNameExist);
                }
            }
        }

        /// <summary>
        /// Dispose resources.
        /// </summary>
        /// <param name="disposing">Is dispose.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Each delete is tried separately and failures are ignored, so one locked file
                    // does not stop the others from being deleted.
                    lock (tempFiles)
                    {
                        foreach (string tmp in tempFiles)
                        {
                            try
                            {
                                if (File.Exists(tmp))
                                {
                                    File.Delete(tmp);
                                }
                            }
                            catch
                            {
                                // Ignore
                            }
                        }
                    }
                    // Children that are not DcpImageStorageDirectory are skipped by the as-cast.
                    foreach (var child in Children)
                    {
                        (child as DcpImageStorageDirectory)?.Dispose();
                    }
                }
                // Set on either path, so any later Dispose call does nothing.
                disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
