/*
 * Keeps one shared, observable list of chosen images, created on first request; each item holds
 * only an image path.
 */
using System.Collections.ObjectModel;

namespace EPPlus.Data
{
    /// <summary>
    /// 写真選択で選ばれた画像(自動レイアウトの対象)
    /// </summary>
    public class SelectedImageItems : ObservableCollection<ImageItem>
    {
        private static SelectedImageItems _instance = null;

        /// <summary>
        /// The first call creates the collection; every later call returns that same instance, so
        /// all callers see the same items.
        /// </summary>
        public static SelectedImageItems GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SelectedImageItems();
            }
            return _instance;
        }
    }

    /// <summary>
    /// 選択された画像1件。ThumbnailPath is the image file itself.
    /// </summary>
    public class ImageItem
    {
        public ImageItem(string path)
        {
            ThumbnailPath = path;
        }

        /// <summary>
        /// Set only in the constructor and read-only afterwards.
        /// </summary>
        public string ThumbnailPath { get; }
    }
}
