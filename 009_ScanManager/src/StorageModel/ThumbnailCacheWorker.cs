/*
 * Caches one thumbnail bitmap per image file, shared by every page that holds this worker.
 * GetThumbnail only reads the cache. GetThumbnailAsync fills it on a thread-pool task, using the
 * file's "Thumbnail" property when that is an IBitmapImage and otherwise building a 128 by 128
 * thumbnail from the full bitmap. The dictionary is guarded by locking on itself, and a one-slot
 * semaphore lets only one thumbnail be produced at a time. Dispose sets a flag that stops new
 * loads and disposes the semaphore.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.IO;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ScanManager.StorageModel
{
    /// <summary>
    /// Thumbnail Image cache worker.
    /// </summary>
    public sealed class ThumbnailCacheWorker : IDisposable
    {
        /// <summary>
        /// Cache dictionary of thumbnail Image.
        /// </summary>
        private Dictionary<IImageFile, IBitmapImage> cache = new Dictionary<IImageFile, IBitmapImage>();

        /// <summary>
        /// Worker semaphore.
        /// </summary>
        private Semaphore workSemaphore = new Semaphore(1, 1);

        /// <summary>
        /// Stock dispose requested.
        /// </summary>
        private bool disposeRequested = false;

        /// <summary>
        /// Get thumbnail image.
        /// </summary>
        /// <param name="file">Image file.</param>
        /// <returns>Thumbnail image.</returns>
        internal async Task<IBitmapImage> GetThumbnailAsync(IImageFile file)
        {
            // Fast path: a cached thumbnail is returned without starting a task.
            lock (cache)
            {
                if (cache.ContainsKey(file))
                {
                    return cache[file];
                }
            }
            await Task.Run(() =>
            {
                lock (cache)
                {
                    // Checked again inside the task because another call may have filled the entry
                    // while this one was queued.
                    if (cache.ContainsKey(file))
                    {
                        return;
                    }
                }
                // After Dispose no new thumbnail is produced, and the method ends up returning
                // null.
                if (disposeRequested)
                {
                    return;
                }
                try
                {
                    // Serializes thumbnail production across all callers of this worker.
                    workSemaphore.WaitOne();
                    try
                    {
                        var thumbnail = file.GetProperty("Thumbnail");
                        if (thumbnail != null && thumbnail is IBitmapImage)
                        {
                            lock (cache)
                            {
                                cache[file] = (IBitmapImage)thumbnail;
                            }
                        }
                        if (!cache.ContainsKey(file))
                        {
                            // The 128 by 128 size is passed straight to
                            // ImageDatabase.createThumbnail.
                            IBitmapImage image = ImageDatabase.createThumbnail(file.GetBitmap(), 128, 128);
                            lock (cache)
                            {
                                cache[file] = image;
                            }
                        }
                    }
                    finally
                    {
                        workSemaphore.Release();
                    }
                }
                catch (Exception ex)
                {
                }
            });
            // Any exception inside the task is swallowed, leaving the entry unfilled, so this read
            // returns null.
            lock (cache)
            {
                if (cache.ContainsKey(file))
                {
                    return cache[file];
                }
            }
            return null;
        }

        /// <summary>
        /// Get thumbnail image.(sync)
        /// </summary>
        /// <param name="file">Image file.</param>
        /// <returns>Thumbnail image.</returns>
        internal IBitmapImage GetThumbnail(IImageFile file)
        {
            lock (cache)
            {
                if (cache.ContainsKey(file))
                {
                    return cache[file];
                }
            }
            return null;
        }

        public void Dispose()
        {
            // Loads already running are not waited for.
            disposeRequested = true;
            workSemaphore.Dispose();
        }
    }
}
