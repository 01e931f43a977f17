/*
 * Represents one page of an image file, with a selection flag, a display name taken from its page
 * number, and a thumbnail bitmap. Thumbnails come from a shared ThumbnailCacheWorker. Image
 * returns a cached bitmap at once. Otherwise it starts a background load and raises
 * PropertyChanged for Image once the load yields a thumbnail, so a bound view reads the property
 * again and this time gets the cached result. Selection and page-number changes are announced
 * through PropertyChanged too.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace ScanManager.StorageModel
{
    /// <summary>
    /// DCP image page impl.
    /// </summary>
    internal class DcpImagePage : IPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Thumbnail worker.
        /// </summary>
        private ThumbnailCacheWorker worker;

        /// <summary>
        /// Image file.
        /// </summary>
        private Mivolix.Imaging.IO.IImageFile file;

        /// <summary>
        /// Page number.
        /// </summary>
        private int pageNumber;

        /// <summary>
        /// Selected.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initialize instance.
        /// </summary>
        /// <param name="file">Image file.</param>
        /// <param name="worker">Thumbnail worker.</param>
        /// <param name="pageNumber">Page number.</param>
        public DcpImagePage(Mivolix.Imaging.IO.IImageFile file, ThumbnailCacheWorker worker, int pageNumber)
        {
            this.worker = worker;
            this.file = file;
            this.pageNumber = pageNumber;
        }

        /// <summary>
        /// Selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.isSelected = value;
                // Raised on every set, even when the value does not change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        /// <summary>
        /// Page name.
        /// </summary>
        public string Name
        {
            get
            {
                // The name is only the page number in the current culture, so page 3 shows as "3".
                return pageNumber.ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Get image file.
        /// </summary>
        public Mivolix.Imaging.IO.IImageFile ImageFile
        {
            get
            {
                return file;
            }
        }

        public BitmapSource Image
        {
            get
            {
                IBitmapImage thumbnail = null;
                try
                {
                    // The synchronous call only reads the cache, so the first request for a file
                    // gets null here and goes on to start the background load.
                    var thumb = worker.GetThumbnail(file);
                    if (thumb != null)
                    {
                        return thumb.Bitmap;
                    }
                    // The task is not awaited, so the getter usually returns before the task
                    // assigns thumbnail. The PropertyChanged raised on completion comes from a
                    // thread-pool thread and makes the binding call the getter again, which then
                    // finds the cache filled.
                    Task.Run(async () =>
                    {
                        try
                        {
                            thumbnail = await worker.GetThumbnailAsync(file);
                            if (thumbnail != null)
                            {
                                // Notify thumbnail change.
                                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Image)));
                            }
                        }
                        catch
                        {
                        }
                    });
                }
                catch (Exception ex)
                {
                }
                // thumbnail is non-null here only if the background task happened to finish before
                // this check; otherwise the caller gets null for now.
                if (thumbnail != null)
                {
                    return thumbnail.Bitmap;
                }
                return null;
            }
        }

        /// <summary>
        /// Thumbnail worker.
        /// </summary>
        public ThumbnailCacheWorker ThumbnailWorker
        {
            get
            {
                return worker;
            }
        }

        /// <summary>
        /// Set page number.
        /// </summary>
        /// <param name="pageNumer">Page number.</param>
        public void SetPageNumber(int pageNumer)
        {
            pageNumber = pageNumer;
            // Raises Name rather than a page-number property because Name is computed from
            // pageNumber.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
        }
    }
}
