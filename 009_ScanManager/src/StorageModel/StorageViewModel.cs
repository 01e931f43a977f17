/*
 * Interfaces that model stored scans as a tree of directories holding files, with each file
 * listing its pages as bitmaps; observable collections let bound views track changes.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace ScanManager.StorageModel
{
    public interface IPage
    {
        BitmapSource Image { get; }
    }

    public interface IStorageDirectory
    {
        IStorageDirectory SelectedNode { get; }
        bool IsSelected { get; set; }
        string Path { get; }
        string Name { get; }
        ObservableCollection<IStorageFile> Files { get; }
        ObservableCollection<IStorageDirectory> Children { get; }
        /// <summary>
        /// Takes both the file and the proposed name value rather than checking a name on its own.
        /// </summary>
        void ValidateFileName(IStorageFile file, string value);
    }
    public interface IStorageFile
    {
        SaveFormat Format { get; }
        bool IsMultiPageFormat { get; }
        int PageCount { get; }
        string FileName { get; set; }
        ObservableCollection<IPage> Pages { get; }
        string FullPath { get; }
    }
}
