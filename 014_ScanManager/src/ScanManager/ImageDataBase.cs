/*
 * Keeps an ordered list of page entries, each naming an image file and a frame within it along
 * with its size, resolution, pixel format and free-form properties, and serves bitmaps, thumbnails
 * and metadata by list index or by Guid. Adding a file decodes it only long enough to record one
 * entry per frame. Pixel data is decoded later on demand through CacheManager, which holds only a
 * few decoded files and is purged whenever memory runs out. Thumbnails are either built on the
 * calling thread or queued to a background ThumbnailCacheWorker, which fills ThumbnailCacheManager
 * and raises ThumbnailCreated. Transforms and replacements write or take a new file and rewrite
 * the entry in place. Files of entries flagged temporary are deleted on removal or Clear, and
 * files still in use are queued in disposedImages for a later attempt.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using System.Threading;

using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.IO.Imaging;
using Mivolix.Imaging.IO;

namespace ScanManager
{
    /// <summary>
    /// a database for holding scanned images and thumbnails.
    /// </summary>
#pragma warning disable 1591
    public sealed class ImageDatabase : IImageDatabase , IDisposable
#pragma warning restore 1591
    {
        /// <summary>
        /// key string to be used to access to gray image.
        /// </summary>
        public static string KEY_GRAY_IMAGE = "GrayImagePath";
        /// <summary>
        /// key string to be used to get enhance information.
        /// </summary>
        public static string KEY_ENHANCE_INFO = "EnhanceInfo";
        /// <summary>
        /// key string to be used to access to raw image.
        /// </summary>
        public static string KEY_RAW_IMAGE = "RawImagePth";
        /// <summary>
        /// key string to be used to access OCR result data.
        /// </summary>
        public static string KEY_OCR_DATA = "OCRData";
        /// <summary>
        /// key string to be used to get source model id.
        /// </summary>
        public static string KEY_MODEL_ID = "ModelId";
        /// <summary>
        /// key string to be used to rotation angle.
        /// </summary>
        public static string KEY_ROTATION_ANGLE = "Angle";
        /// <summary>
        /// key string to be used to access to unit type of adf.
        /// </summary>
        public static string KEY_UNITTYPE_ADF = "UnitTypeAdf";
        /// <summary>
        /// Threshold of 33,554,432 bytes (32 MiB) used by DoImageTransform. A result whose
        /// estimated raw size is below it supplies its own metadata; a larger result has its
        /// metadata read by decoding the saved file again.
        /// </summary>
        private const long BigImageSize = 32 * 1024 * 1024;

        /// <summary>
        /// the size of thumbnail image.
        /// </summary>
        public int ThumbnailSize
        {
            // Edge length in pixels of the square box that thumbnails are fitted into, keeping
            // aspect. At the default of 168, a 3000×2000 image becomes 168×112.
            get;
            set;
        } = 168;

        /// <summary>
        /// Thumbnails keyed by item Guid. GetCachedThumbnail and the background worker fill it, and
        /// an entry is dropped whenever its item's file changes so that the next request rebuilds
        /// it.
        /// </summary>
        private ThumbnailCacheManager thumbanailCache = new ThumbnailCacheManager();
        /// <summary>
        /// list of image data base items
        /// </summary>
        public List<ImageDbItem> images = new List<ImageDbItem>();
        /// <summary>
        /// Decoded images keyed by file name; every full-bitmap read goes through it. A purge
        /// disposes the IDbImage wrappers it holds, and a DbImage wrapper disposes the bitmap that
        /// GetImage handed out.
        /// </summary>
        private CacheManager cacheMgr = new CacheManager();
        /// <summary>
        /// Paths whose deletion failed with an IOException, typically because the file was in use.
        /// DeletePendingCache makes one more attempt at the end of Clear.
        /// </summary>
        private List<string> disposedImages = new List<string>();
        /// <summary>
        /// Get image information of given image.
        /// </summary>
        /// <param name="file">file to evaluate.</param>
        /// <returns>generated image info</returns>
        public static ImageInfo GetImageInfo(String file)
        {
            // Probes the file content as JPEG first, then as PNG. The first reader whose Read
            // succeeds supplies the pixel size and resolution; any other format yields null.
            JpegInfoReader jpegInfo = new JpegInfoReader();
            if (jpegInfo.Read(file))
            {
                return new ImageInfo(new DcSize(jpegInfo.Width, jpegInfo.Height),
                    (float)jpegInfo.HorizontalResolution, (float)jpegInfo.VerticalResolution);
            }
            PngInfoReader pngInfo = new PngInfoReader();
            if (pngInfo.Read(file))
            {
                return new ImageInfo(new DcSize(pngInfo.Width, pngInfo.Height),
                    (float)pngInfo.HorizontalResolution, (float)pngInfo.VerticalResolution);
            }
            return null;
        }
        /// <summary>
        /// delete all image in the database.
        /// </summary>
        public void Clear()
        {
            // The worker is stopped first so that no thumbnail job reads items or caches while
            // they are being torn down. Stop joins the thread, so Clear waits for a thumbnail in
            // progress to finish.
            if (thumnailWorker != null)
            {
                thumnailWorker.Stop();
            }
            // Decoded images are purged before any file is deleted below, so the cache no longer
            // refers to those files when the deletes run.
            ClearThumbnailCache();

            // Must run before ClearDbItems because it finds the gray-image paths through the item
            // list by index. A failed delete here is not caught and escapes from Clear, leaving
            // the remaining steps undone.
            ClearGrayImages();

            ClearDbItems();
            // Runs last so that it also covers files ClearDbItems just failed to delete. Paths
            // that still fail are dropped from the list with no further attempt.
            DeletePendingCache();
        }
        private void ClearDbItems()
        {
            // clear all temporary items.
            foreach (ImageDbItem item in images)
            {
                // Only temporary items own their files; files of non-temporary items stay on disk.
                // An IOException defers the path to disposedImages, while a SecurityException
                // leaves the file in place and untracked.
                if (item.IsTemporary)
                {
                    try
                    {
                        if (File.Exists(item.FileName))
                        {
                            File.Delete(item.FileName);
                        }
                        item.Dispose();
                    }
                    catch (IOException)
                    {
                        // this exception happnes when the file is in use, so that it will delete later.
                        this.disposedImages.Add(item.FileName);
                    }
                    catch (System.Security.SecurityException)
                    {
                        // could not delete the file, ignore the error.
                    }
                }
                else
                {
                    item.Dispose();
                }
            }
            // The list is emptied even when some deletions failed, so every entry is gone after
            // Clear.
            images.Clear();
        }
        private void ClearGrayImages()
        {
            for (int i = 0; i < ItemCount; i++)
            {
                // Items without this property give null and are skipped. A value of any type other
                // than string also becomes null through the as cast and is skipped.
                string fileName = GetImageProperty(i, KEY_GRAY_IMAGE) as string;
                if (!String.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
        }
        private void ClearThumbnailCache()
        {
            // clear thumbnail cache
            if (thumbanailCache != null)
            {
                // ThumbnailCacheManager.Dispose only empties its dictionaries, so the same
                // instance keeps working after Clear and can be filled again.
                thumbanailCache.Dispose();
            }
            cacheMgr.PurgeAllCache();
        }
        private void DeletePendingCache()
        {
            // clear all disposed images
            foreach (string file in disposedImages)
            {
                // Each failure is swallowed, because the list is emptied afterwards whatever the
                // outcome.
                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception)
                {
                    // ignore the error
                }
            }
            disposedImages.Clear();
        }
        /// <summary>
        /// Lock images. It could return the reference to the image 
        /// even it is released  from the database.
        /// </summary>
        /// <returns>lock object.</returns>
        public IImageDatabaseLock CreateCacheLock()
        {
            // The lock is created with cache disabling on. While it is held, each cache miss in
            // GetCacheImage purges the whole cache before loading, and PurgeAllCache takes its
            // locked path. Dispose the returned object to release it.
            return cacheMgr.CreateLock(true);
        }
        /// <summary>
        /// get image at specified index.
        /// </summary>
        /// <param name="index">index of the image.</param>
        /// <returns>image at the specified index>/returns>
        public IImageFile GetImageFile(int index)
        {
            // The returned ImageFile stores the index rather than the Guid. After a sort, move or
            // removal it refers to whatever item then sits at that position.
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                return new ImageFile(this, index, item.HasMultiPage);
            }
            return null;
        }
        /// <summary>
        /// get image with specified id.
        /// </summary>
        /// <param name="id">id of image.</param>
        /// <returns>image</returns>
        public IBitmapImage GetImage(Guid id)
        {
            // Linear search by Guid under the list lock. When no item matches, index stays -1 and
            // null is returned.
            int index = -1;
            lock (this.images)
            {
                for (int i = 0; i < this.images.Count; ++i)
                {
                    if (images[i].Id == id)
                    {
                        index = i;
                        break;
                    }
                }
            }
            if (index >= 0)
            {
                return GetImage(index);
            }
            return null;
        }
        private ImageDbItem GetItem(int index)
        {
            try
            {
                // Out-of-range indexes, negative ones included, give null instead of throwing.
                // This is what lets each public accessor return a default such as null, 0,
                // DcSize.Empty or Undefined for a bad index.
                lock (this.images)
                {
                    if (index >= 0 && index < images.Count)
                    {
                        return (ImageDbItem)images[index];
                    }
                }
            }
            catch
            {
                // ignore error.
            }
            return null;
        }
        /// <summary>
        /// Get image at the specified index.
        /// </summary>
        /// <param name="index">index of image.</param>
        /// <returns>image at the index.</returns>
        public IBitmapImage GetImage(int index)
        {
            ImageDbItem item = GetItem(index);
            if (item == null)
            {
                return null;
            }

            // Pixels come from the shared cache keyed by file name, so items that are frames of
            // one file share a single decoded object. The frame is chosen afterwards by
            // GetFrameImage.
            IDbImage img = null;
            try
            {
                img = cacheMgr.GetCacheImage(item.FileName);
            }
            catch (OutOfMemoryException)
            {
                // try to release the images from cachemanager.
                cacheMgr.PurgeAllCache();
                // After an out-of-memory failure, everything cached is purged and a collection
                // forced, at most once per 10 seconds, before the second attempt below.
                ForceGC();
            }
            // GetCacheImage returns null instead of throwing for the load failures it catches, so
            // this check gives every failed load one more attempt. A second null is passed on to
            // the caller as null.
            if (img == null)
            {
                // try again.
                img = cacheMgr.GetCacheImage(item.FileName);
            }
            if (img == null)
            {
                return null;
            }
            // For a multi-page item, the shared decoded object is switched to this item's
            // FrameIndex before its image is returned. Single-page items return the decoded image
            // directly.
            if (item.HasMultiPage && img != null)
            {
                return GetFrameImage(item, img);
            }
            else
            {
                return img.Image;
            }
        }
        private IBitmapImage GetFrameImage(ImageDbItem item, IDbImage image)
        {
            try
            {
                // SelectActiveFrame returns 0 on success, and a nonzero result gives null. When
                // selection succeeds but Image is still null, selection and read are repeated up
                // to 10 more times before giving up.
                if (image.SelectActiveFrame(item.FrameIndex) == 0)
                {
                    IBitmapImage ret = image.Image;
                    // Sometimes SelectActiveFrame is failed because of timing problem, so retry in this case.
                    for (int i = 0; ret == null && i < 10; i++)
                    {
                        if (image.SelectActiveFrame(item.FrameIndex) == 0)
                        {
                            ret = image.Image;
                        }
                    }
                    return ret;
                }
                return null;
            }
            catch (System.OutOfMemoryException)
            {
                // clear cache for freeing memory.
                cacheMgr.PurgeAllCache();
                // After an out-of-memory failure the cache is purged and a collection forced, then
                // one final selection on the same object is attempted, without the retry loop.
                ForceGC();
            }

            if (image.SelectActiveFrame(item.FrameIndex) == 0)
            {
                return image.Image;
            }
            return null;
        }
        /// <summary>
        /// Add the specified image.
        /// </summary>
        /// <param name="index">index to insert.</param>
        /// <param name="file">file to add.</param>
        /// <param name="isTemporary">true iff the image is temporary</param>
        /// <returns>true iff succeed</returns>
        public bool InsertImage(int index, string file, bool isTemporary)
        {
            try
            {
                lock (this.images)
                {
                    // Only the extension chooses the PDF path. Every other file goes through
                    // CreateImage, which accepts JPEG or PNG content and otherwise throws
                    // NotSupportedException. None of the catch clauses below match that exception,
                    // so it reaches the caller.
                    string ext = Path.GetExtension(file);
                    if (ext.ToUpperInvariant() == ".PDF")
                    {
                        // The decoded object is disposed when the using block ends. The new items
                        // keep only metadata and the file name, and their pixels are reloaded
                        // later through the cache.
                        using (DbPDFImage img = new DbPDFImage(file))
                        {
                            if (img != null)
                            {
                                return InsertImage(index, file, isTemporary, img);
                            }
                        }
                    }
                    else
                    {
                        using (IDbImage img = CreateImage(file))
                        {
                            if (img != null)
                            {
                                return InsertImage(index, file, isTemporary, img);
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (Win32Exception)
            {
            }
            catch (System.InvalidOperationException)
            {
            }
            // False after a caught failure. Frames inserted before the failure stay in the list.
            return false;
        }
        /// <summary>
        /// Add the specified image file.
        /// </summary>
        /// <param name="fileName">file to add.</param>
        /// <returns>true iff succeed.</returns>
        public bool AddImage(string fileName)
        {
            // Files added this way are not temporary, so the database never deletes them.
            return AddImage(fileName, false);
        }
        /// <summary>
        /// add image with specified filename, if it is temporary or not.
        /// </summary>
        /// <param name="fileName">name of the image.</param>
        /// <param name="isTemporary">whether it is temporary or not.</param>
        /// <returns>success or not.</returns>
        public bool AddImage(string fileName, bool isTemporary)
        {
            try
            {
                lock (this.images)
                {
                    // Dispatch is by extension, compared case-insensitively through
                    // ToUpperInvariant: PDF, then BMP, and everything else through CreateImage's
                    // JPEG/PNG content probe. DbBMPImage reads only the headers when it can, so
                    // adding a BMP usually does not decode its pixels.
                    string ext = Path.GetExtension(fileName);
                    if (ext.ToUpperInvariant() == ".PDF")
                    {
                        using (DbPDFImage img = new DbPDFImage(fileName))
                        {
                            if (img != null)
                            {
                                return AddImage(fileName, isTemporary, img);
                            }
                        }
                    }
                    else if (ext.ToUpperInvariant() == ".BMP")
                    {
                        using (DbBMPImage img = new DbBMPImage(fileName))
                        {
                            if (img != null)
                            {
                                return AddImage(fileName, isTemporary, img);
                            }
                        }
                    }
                    else
                    {
                        using (IDbImage img = CreateImage(fileName))
                        {
                            if (img != null)
                            {
                                return AddImage(fileName, isTemporary, img);
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (Win32Exception)
            {
            }
            catch (System.InvalidOperationException)
            {
            }
            catch (System.OutOfMemoryException)
            {
                // clear cache for freeing memory.
                PurgeCache();
                // Running out of memory while reading frames purges the cache and forces a
                // collection, then reports false; the add is not retried. Frames appended before
                // the failure stay in the list.
                ForceGC();
            }
            return false;
        }

        /// <summary>
        /// The format is detected from the file content, not the extension, trying JPEG before PNG.
        /// Anything else throws NotSupportedException.
        /// </summary>
        private IDbImage CreateImage(string fileName)
        {
            JpegInfoReader jpeg = new JpegInfoReader();
            if (jpeg.Read(fileName))
            {
                return jpeg.GetImage();
            }
            PngInfoReader png = new PngInfoReader();
            if (png.Read(fileName))
            {
                return png.GetImage();
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// TickCount of the last forced collection, shared by all instances. Because it starts at
        /// 0, no collection is forced until TickCount exceeds 10000.
        /// </summary>
        private static int lastGC = 0;
        /// <summary>
        /// Throttled to one collection per 10,000 ms of TickCount. In C#'s default unchecked
        /// context the subtraction still measures elapsed time correctly when TickCount wraps to
        /// negative values.
        /// </summary>
        private static void ForceGC()
        {
            // don't do GC more than once in 10 seconds.
            if (Environment.TickCount - lastGC > 10000)
            {
                lastGC = Environment.TickCount;
                // The second Collect reclaims objects whose finalizers ran during
                // WaitForPendingFinalizers.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }
        /// <summary>
        /// Decodes the whole file into one DbImage. After an out-of-memory failure it purges the
        /// cache, forces a collection and tries once more, letting a second failure propagate.
        /// DbImage itself throws IOException for pixel formats it rejects.
        /// </summary>
        private IDbImage CreateBitmapImage(string fileName)
        {
            try
            {
                return new DbImage(DcBitmapFactory.CreateBitmap(fileName));
            }
            catch (System.OutOfMemoryException)
            {
                // clear cache for freeing memory.
                PurgeCache();
                ForceGC();
            }
            return new DbImage(DcBitmapFactory.CreateBitmap(fileName));
        }

        /// <summary>
        /// Frame i goes to position insertIndex + i + 1, clamped to the list end, so the frames
        /// follow the item at insertIndex in frame order. For example, insertIndex 2 with three
        /// frames fills positions 3, 4 and 5, and insertIndex -1 inserts at the front. The public
        /// caller holds the list lock.
        /// </summary>
        private bool InsertImage(int insertIndex, string fileName, bool isTemporary, IDbImage img)
        {
            //check multi paged TIFF
            for (int i = 0; i < img.FrameCount; i++)
            {
                img.SelectActiveFrame(i);
                ImageDbItem item = CreateImageDbItem(fileName, isTemporary, img, i);

                images.Insert(Math.Min(images.Count, insertIndex + i + 1), item);
            }
            return true;
        }
        /// <summary>
        /// Moves the image with the specified ID to the position after the position
        /// specified by insertIndex.
        /// </summary>
        /// <param name="insertIndex">The position to insert the image at.</param>
        /// <param name="imageId">The ID of the image to move.</param>
        /// <returns>A value indicating the amount the image was moved, 
        /// a positive value if the image was moved down the list, a negative
        /// value if the image was moved up the list and zero if no movement
        /// was performed.</returns>
        public int MoveImage(int insertIndex, Guid imageId)
        {
            // The item is inserted first and its old position removed afterwards, so the removal
            // index depends on which side the copy landed. In [A,B,C,D], moving D (index 3) with
            // insertIndex 0 inserts at 1, giving [A,D,B,C,D], removes index 4 and returns 1.
            // Moving A (index 0) with insertIndex 2 inserts at 3, giving [A,B,C,A,D], removes
            // index 0 and returns -1. When sourceIndex equals insertIndex, the order ends
            // unchanged and 1 is returned. An unknown Guid returns 0.
            ImageDbItem movedItem = null;
            // Find the image to move.
            int sourceIndex = 0;
            for (int i = 0; i < this.images.Count; i++)
            {
                if (images[i].Id == imageId)
                {
                    movedItem = images[i];
                    sourceIndex = i;
                    break;
                }
            }
            if (movedItem != null)
            {
                this.images.Insert(Math.Min(images.Count, insertIndex + 1), movedItem);
                if (sourceIndex >= insertIndex)
                {
                    this.images.RemoveAt(sourceIndex + 1);
                    return 1;
                }
                else
                {
                    this.images.RemoveAt(sourceIndex);
                    return -1;
                }
            }
            return 0;
        }
        /// <summary>
        /// Reads the metadata of whichever frame the caller selected last, and FrameIndex i is what
        /// GetFrameImage selects later. HasMultiPage is set on every frame of a file with more than
        /// one frame. FileDate stays at the construction time when the file's write time cannot be
        /// read.
        /// </summary>
        private static ImageDbItem CreateImageDbItem(string fileName, bool isTemporary, IDbImage img, int i)
        {
            ImageDbItem item = new ImageDbItem(new ImageInfo(
                img.Size, img.HorizontalResolution, img.VerticalResolution, img.PixelFormat))
            {
                IsTemporary = isTemporary,
                FileName = fileName,
                HasMultiPage = img.FrameCount > 1,
                FrameIndex = i,
                OriginalFileName = fileName
            };
            try
            {
                item.FileDate = new System.IO.FileInfo(fileName).LastWriteTime;
            }
            catch
            {
            }
            return item;
        }

        /// <summary>
        /// Appends one item per frame in frame order; the public caller holds the list lock.
        /// </summary>
        private bool AddImage(string fileName, bool isTemporary, IDbImage img)
        {
            for (int i = 0; i < img.FrameCount; i++)
            {
                img.SelectActiveFrame(i);
                ImageDbItem item = CreateImageDbItem(fileName, isTemporary, img, i);

                this.images.Add(item);
            }
            return true;
        }
        /// <summary>
        /// create thumbnail of specified image with specified size.
        /// </summary>
        /// <param name="image">image to use</param>
        /// <param name="w">width.</param>
        /// <param name="h">height.</param>
        /// <returns>thumbnail.</returns>
        public static IBitmapImage createThumbnail(IBitmapImage image, int w, int h)
        {
            // Scales by the smaller of the two ratios, so the whole image fits inside w×h with its
            // aspect kept. For example, 1000×500 into 168×168 gives scale 0.168 and a 168×84
            // result. Sizes are truncated by the int casts. Any exception, including the one a
            // null image causes, yields null.
            IBitmapImage resultImage = null;
            try
            {
                // calculate fit.
                float scaleX = (float)w / (float)image.PixelWidth;
                float scaleY = (float)h / (float)image.PixelHeight;
                float scale = Math.Min(scaleX, scaleY);
                scaleX = image.PixelWidth * scale;
                scaleY = image.PixelHeight * scale;

                resultImage = image.ResizeImage((int)scaleX, (int)scaleY, DcBitmapScalingMode.Linear);

                return resultImage;
            }
            catch (IOException)
            {
                if (resultImage != null)
                {
                    resultImage.Dispose();
                }
                return null;
            }
            catch (Exception)
            {
                if (resultImage != null)
                {
                    resultImage.Dispose();
                }
                return null;
            }
        }
        /// <summary>
        /// Picks a sampling step from how many times the source edge exceeds the target. More than
        /// 8 times gives 4, more than 16 times gives 8, more than 24 times gives 12, and otherwise
        /// the step is 1. A 5000-pixel edge into 168 exceeds 4032, so the step is 12.
        /// </summary>
        private static int GetStep(int srcSize, int destSize)
        {
            int step = 1;
            if (srcSize > destSize * 8)
            {
                step = 4;
            }

            if (srcSize > destSize * 16)
            {
                step = 8;
            }

            if (srcSize > destSize * 24)
            {
                step = 12;
            }
            return step;
        }

        /// <summary>
        /// Box-averages a large image into an fw×fh thumbnail one source row at a time, so only one
        /// row buffer is held, and writes the result centred on canvas. Four int arrays hold, for
        /// each target pixel, three channel sums and a sample count.
        /// </summary>
        private static void CreateThumbnailForBigImage2(
            IBitmapImage image, int w, int h, IBitmapImage canvas, int fw, int fh)
        {
            IBitmapImage srcBmp = image;

            int[] rb = new int[fw * fh];
            int[] gb = new int[fw * fh];
            int[] bb = new int[fw * fh];
            int[] cb = new int[fw * fh];

            // prepare 4 byte buffers for one line of source image.
            byte[] srcBuf = new byte[srcBmp.PixelWidth * 4 + 1];
            // Each source row is copied as Bgr24 into srcBuf. The buffer is sized at four bytes
            // per source pixel so that ApplyResizeResult can reuse it for 32-bit output rows up to
            // the source width. The steps from GetStep thin the rows and columns read within each
            // window.
            int xstep = GetStep(image.PixelWidth, fw);
            int ystep = GetStep(image.PixelHeight, fh);
            int width = srcBmp.PixelWidth;
            for (int yDest = 0; yDest < fh; yDest++)
            {
                // yWindowTo is the first source row of the band and yWindowFrom is one past its
                // last. With 1000 source rows and fh 100, target row 0 reads rows 0 to 9. When
                // rounding leaves the band empty, it is widened to the single row just before
                // yWindowFrom.
                int yWindowFrom = (int)Math.Min(srcBmp.PixelHeight, Math.Round(((yDest + 1) * srcBmp.PixelHeight) / (float)fh));
                int yWindowTo = (int)Math.Floor((yDest * srcBmp.PixelHeight) / (float)fh);
                if (yWindowFrom <= yWindowTo)
                {
                    yWindowTo = Math.Max(0, yWindowFrom - 1);
                }
                for (int ysrc = yWindowTo; ysrc < yWindowFrom; ysrc += xstep)
                {
                    GetLine(srcBmp, srcBuf, ysrc);

                    for (int xDest = 0; xDest < fw; xDest++)
                    {
                        float xWindowFrom = (xDest * width) / (float)fw;
                        float xWindowTo = ((xDest + 1) * width) / (float)fw;
                        int xt;
                        // Columns start one past the floor of the window start and stop before the
                        // rounded window end. With width 1000 and fw 100, target column 0 reads
                        // columns 1 to 9. A window that gets no sample is counted as one white
                        // sample of 255 in each channel.
                        int mt = (int)Math.Min(width, Math.Round(xWindowTo));

                        int count = 0;
                        for (xt = (int)Math.Floor(xWindowFrom) + 1; xt < mt; xt += ystep)
                        {
                            // The bytes at xt*3, +1 and +2 are the three channels of pixel xt in
                            // the Bgr24 row; they are added to rb, gb and bb in that order.
                            rb[xDest + yDest * fw] += srcBuf[xt * 3];
                            gb[xDest + yDest * fw] += srcBuf[xt * 3 + 1];
                            bb[xDest + yDest * fw] += srcBuf[xt * 3 + 2];
                            cb[xDest + yDest * fw]++;
                            count++;
                        }
                        if (count == 0)
                        {
                            rb[xDest + yDest * fw] += 255;
                            gb[xDest + yDest * fw] += 255;
                            bb[xDest + yDest * fw] += 255;
                            cb[xDest + yDest * fw]++;
                        }
                    }
                }
            }
            ApplyResizeResult(canvas, fw, fh, rb, gb, bb, cb, srcBuf);
        }

        /// <summary>
        /// Divides each sum by its count to get the average channel value, sets alpha to 255, and
        /// writes each 4-byte-per-pixel row into canvas, centred. A 168-wide canvas with fw 120
        /// starts at x 24. srcBuf must hold at least fw*4 bytes, and every count must be nonzero.
        /// </summary>
        private static void ApplyResizeResult(IBitmapImage canvas, int fw, int fh, int[] rb, int[] gb, int[] bb, int[] cb, byte[] srcBuf)
        {
            // set new image
            for (int y = 0; y < fh; y++)
            {
                for (int x = 0; x < fw; x++)
                {
                    srcBuf[x * 4] = (byte)(rb[x + y * fw] / cb[x + y * fw]);
                    srcBuf[x * 4 + 1] = (byte)(gb[x + y * fw] / cb[x + y * fw]);
                    srcBuf[x * 4 + 2] = (byte)(bb[x + y * fw] / cb[x + y * fw]);
                    srcBuf[x * 4 + 3] = 255;
                }
                int dxStart = (canvas.PixelWidth - fw) / 2;
                int dyStart = (canvas.PixelHeight - fh) / 2;
                canvas.WritePixels(new DcRectangle(dxStart, y + dyStart, fw, 1), srcBuf, fw * 4);
            }
        }

        /// <summary>
        /// Copies one full-width row, converted to Bgr24, into the start of srcBuf.
        /// </summary>
        private static void GetLine(IBitmapImage bmp, byte[] srcBuf, int yIndex)
        {
            bmp.CopyPixels(new DcRectangle(0, yIndex, bmp.PixelWidth, 1), srcBuf,
                srcBuf.Length, 0, DcPixelFormats.Bgr24);
        }
        /// <summary>
        /// Get count of images in this object.
        /// </summary>
        public int ItemCount
        {
            get
            {
                return images.Count;
            }
        }
        /// <summary>
        /// Get size of the image at specified index.
        /// </summary>
        /// <param name="index">image index.</param>
        /// <returns>image size</returns>
        public DcSize GetImageSize(int index)
        {
            // Size, resolution and format all come from metadata recorded when the item was added
            // or last updated; no pixel data is decoded.
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                return item.ImageInfo.Size;
            }
            return DcSize.Empty;
        }
        /// <summary>
        /// Get vertical resolution of the image at specified index.
        /// </summary>
        /// <param name="index">index of the image.</param> 
        /// <returns>vertical resolution(count of dots/inch)
        /// of the image at index.
        /// </returns>
        public float GetResolutionY(int index)
        {
            // A result of 0 also signals an invalid index, in both resolution getters.
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                return item.ImageInfo.DpiY;
            }
            return 0;
        }
        /// <summary>
        /// Get horizontal resolution of the image at specified index.
        /// </summary>
        /// <param name="index">index of the image.</param>
        /// <returns>horizontal resolution(count of dots/inch)
        /// of the image at index.
        /// </returns>
        public float GetResolutionX(int index)
        {
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                return item.ImageInfo.DpiX;
            }
            return 0;
        }
        /// <summary>
        /// Get pixel format of the image at specified index.
        /// </summary>
        /// <param name="index">index of the image.</param>
        /// <returns>pixel format of the image at specified index.</returns>
        public DcPixelFormats GetPixelFormat(int index)
        {
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                return item.ImageInfo.PixelFormat;
            }
            return DcPixelFormats.Undefined;
        }
        /// <summary>
        /// Set object data which binds to the image specified by index parameter.
        /// </summary>
        /// <param name="index">index of the image.</param>
        /// <param name="keyword">keyword to identify the object.</param>
        /// <param name="value">target object data.</param>
        public void SetImageProperty(int index, String keyword, Object value)
        {
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                // An invalid index is ignored without error. An existing value under the same
                // keyword is replaced.
                item.SetProperty(keyword, value);
            }
        }
        /// <summary>
        /// Get bitmap from the image specified by index.
        /// </summary>
        /// <param name="index">index of the image.</param>
        /// <param name="desiredWidth">desired image width.</param>
        /// <param name="desiredHeight">desired image height.</param>
        /// <returns>bitmap image.</returns>
        public IBitmapImage GetImage(int index, int desiredWidth, int desiredHeight)
        {
            // Single-page items are decoded straight from the file at the requested size,
            // bypassing the cache, so the bitmap is a fresh object not held by the database.
            // Multi-page items ignore the size and return the shared cached frame from GetImage.
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                if (item.HasMultiPage)
                {
                    return GetImage(index);
                }
                else
                {
                    return DcBitmapFactory.CreateBitmap(item.FileName, desiredWidth, desiredHeight);
                }
            }
            return null;
        }
        /// <summary>
        /// Clear all property objects.
        /// </summary>
        public void ClearAllImageProperties()
        {
            // Drops every item's dictionary, including stored gray-image paths, so ClearGrayImages
            // can no longer find those files afterwards.
            lock (images)
            {
                foreach (ImageDbItem item in images)
                {
                    item.ClearProperty();
                }
            }
        }
        /// <summary>
        /// Get specified property from the image identified by index.
        /// </summary>
        /// <param name="index">index of the image.</param>
        /// <param name="keyword">keyword to identify the object.</param>
        /// <returns>target object.</returns>
        public Object GetImageProperty(int index, string keyword)
        {
            ImageDbItem item = GetItem(index);
            if (item == null)
            {
                return null;
            }
            // "Id" is a reserved keyword answered with the item's Guid, so a property stored under
            // "Id" can never be read back here.
            if (keyword == "Id")
            {
                return item.Id;
            }
            return item.GetProperty(keyword);
        }
        /// <summary>
        /// Approximates uncompressed bytes from the pixel format: 3 per pixel for Bgr24, 4 for the
        /// 32-bit formats, one bit per pixel rounded up to whole bytes per row for BlackWhite, and
        /// one byte per pixel otherwise. A 2481-pixel-wide BlackWhite row counts as 311 bytes, and
        /// a 5000×4000 Bgr24 image as 60,000,000.
        /// </summary>
        private static long GetEstimatedMemorySize(IBitmapImage bmp)
        {
            if (bmp == null)
            {
                return 0;
            }
            DcPixelFormats pixelFormat = bmp.PixelFormat;
            if (pixelFormat == DcPixelFormats.Bgr24)
            {
                return bmp.PixelWidth * 3 * bmp.PixelHeight;
            }
            if (pixelFormat == DcPixelFormats.Bgr32 || pixelFormat == DcPixelFormats.Cmyk32
                    || pixelFormat == DcPixelFormats.Bgra32)
            {
                return bmp.PixelWidth * 4 * bmp.PixelHeight;
            }
            if (pixelFormat == DcPixelFormats.BlackWhite)
            {
                return ((bmp.PixelWidth + 7) / 8) * bmp.PixelHeight;
            }

            return bmp.PixelWidth * bmp.PixelHeight;
        }
        /// <summary>
        /// do image transformation with specified command to image at specified index.
        /// </summary>
        /// <param name="index">index of the image.</param>
        /// <param name="cmd">image transform command to invoke.</param>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public void DoImageTransform(int index, IImageTransform cmd)
        {
            // Runs cmd on the current bitmap, saves the result as PNG to a new temp file and
            // points the item at that file. Only metadata is taken from the result image; the
            // pixels are reloaded from the saved file through the cache on the next read.
            string resultImgFile = string.Empty;
            bool resultMemReloaded = false;
            ImageDbItem item = GetItem(index);
            // An invalid index does nothing and raises nothing.
            if (item != null)
            {
                try
                {
                    string file = item.FileName;
                    item.GetProperty(KEY_RAW_IMAGE);
                    IBitmapImage img = GetImage(index);
                    using (var resultImg = cmd.DoCommand(img))
                    {
                        if (resultImg != null)
                        {
                            resultImgFile = ProjectUtility.GetTempFileName();
                            ProjectUtility.SaveAsPng(resultImg, resultImgFile);
                            // A 5000×4000 Bgr24 result estimates 60,000,000 bytes, which is above
                            // 33,554,432, so its metadata is taken by decoding the saved file
                            // again below.
                            if (GetEstimatedMemorySize(resultImg) < BigImageSize)
                            {
                                // load result image into memory
                                UpdateImageDbItem(index, resultImgFile, resultImg);
                                resultMemReloaded = true;
                            }
                        }
                    }
                    if (!resultMemReloaded)
                    {
                        // Bit map data itself is too big for memory, so reload it from file.
                        using (IBitmapImage resultImg = DcBitmapFactory.CreateBitmap(resultImgFile))
                        {
                            UpdateImageDbItem(index, resultImgFile, resultImg);
                        }
                    }
                    cacheMgr.ClearCacheItem(file);
                }
                catch (System.OutOfMemoryException exc)
                {
                    // clear cache.
                    PurgeCache();
                    ForceGC();
                    // On failure the new temp file is deleted and the error is rethrown wrapped.
                    // OutOfMemoryException stays an OutOfMemoryException, and any other exception
                    // becomes an ExternalException, in both cases with the original as inner
                    // exception.
                    if (File.Exists(resultImgFile))
                    {
                        File.Delete(resultImgFile);
                    }
                    throw new OutOfMemoryException(string.Empty, exc);
                }
                catch(Exception exc)
                {
                    if (File.Exists(resultImgFile))
                    {
                        File.Delete(resultImgFile);
                    }
                    throw new ExternalException(string.Empty, exc);
                }
            }
        }
        /// <summary>
        /// update image using new file.
        /// </summary>
        /// <param name="index">index of the updated image.</param>
        /// <param name="newFile">new image file.</param>
        public void UpdateImage(int index, string newFile)
        {
            // The new file becomes the item's file and is marked temporary, so the database
            // deletes it later. On any failure, including an invalid index, newFile itself is
            // deleted and the error rethrown wrapped, as in DoImageTransform.
            try
            {
                ImageDbItem item = GetItem(index);
                string file = item.FileName;
                using (IBitmapImage img = DcBitmapFactory.CreateBitmap(newFile))
                {
                    UpdateImageDbItem(index, newFile, img);
                }
                cacheMgr.ClearCacheItem(file);
            }
            catch (System.OutOfMemoryException exc)
            {
                // clear cache.
                PurgeCache();
                ForceGC();
                if (File.Exists(newFile))
                {
                    File.Delete(newFile);
                }
                throw new OutOfMemoryException(string.Empty, exc);
            }
            catch (Exception exc)
            {
                if (File.Exists(newFile))
                {
                    File.Delete(newFile);
                }
                throw new ExternalException(string.Empty, exc);
            }
        }
        /// <summary>
        /// Shared tail of DoImageTransform and UpdateImage. It drops the old file's cached decode
        /// and deletes the old file if the item owned it, deferring on IOException. It then records
        /// the new file's metadata and marks the item owned, single-page and without a thumbnail.
        /// FrameIndex keeps its old value.
        /// </summary>
        private void UpdateImageDbItem(int index, string tempImgFile, IBitmapImage resultImg)
        {
            ImageDbItem item = GetItem(index);
            if (item == null)
            {
                return;
            }
            cacheMgr.ClearCacheItem(item.FileName);
            if (item.IsTemporary)
            {
                try
                {
                    File.Delete(item.FileName);
                }
                catch (IOException)
                {
                    // this exception happnes when the file is in use, so that it will delete later.
                    this.disposedImages.Add(item.FileName);
                }
            }
            // Resolutions are rounded to whole dpi with banker's rounding, so 299.5 becomes 300
            // and 200.5 becomes 200.
            item.ImageInfo = new ImageInfo(resultImg.Size,
                            (float)Math.Round(resultImg.HorizontalResolution, 0, MidpointRounding.ToEven),
                            (float)Math.Round(resultImg.VerticalResolution, 0, MidpointRounding.ToEven),
                            resultImg.PixelFormat);
            item.IsTemporary = true;
            item.HasMultiPage = false;
            item.FileName = tempImgFile;
            // Removing the cached thumbnail makes the next request rebuild it from the new file.
            this.thumbanailCache.Delete(item.Id);
        }

        /// <summary>
        /// EventHandler-compatible callback that purges the decoded images and forces a collection,
        /// swallowing any error.
        /// </summary>
        private void cmd_MemoryRequest(object sender, EventArgs e)
        {
            try
            {
                PurgeCache();
                ForceGC();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// sort images by image sort type.
        /// </summary>
        /// <param name="sortType">image sort type.</param>
        /// <param name="ascendingOrder">true iff ascending order</param>
        public void Sort(ImageSortType sortType, bool ascendingOrder)
        {
            // Sort types not listed here leave the order unchanged. List.Sort is not stable, so
            // items that compare equal may change their relative order.
            switch (sortType)
            {
                case ImageSortType.ImageSize:
                    SortBySize(ascendingOrder);
                    break;
                case ImageSortType.String:
                    SortByName(ascendingOrder);
                    break;
                case ImageSortType.ImageType:
                    SortByImageType(ascendingOrder);
                    break;
            }
        }

        private void SortByImageType(bool ascendingOrder)
        {
            // Orders by GetBitDepth first and then by original file name ignoring case. Descending
            // order negates the whole comparison, the name tie-break included.
            images.Sort(delegate (ImageDbItem i0, ImageDbItem i1)
            {
                int i0depth = GetBitDepth(i0);
                int i1depth = GetBitDepth(i1);
                int ret = (i0depth == i1depth) ? string.Compare(i0.OriginalFileName, i1.OriginalFileName, StringComparison.OrdinalIgnoreCase) :
                    ((i0depth < i1depth) ? -1 : 1);

                return ascendingOrder ? ret : -ret;
            }
            );
        }
        private void SortBySize(bool ascendingOrder)
        {
            images.Sort(delegate (ImageDbItem item0, ImageDbItem item1)
            {
                // Compares the longer physical edge in inches. For example, 2480×3508 at 300 dpi
                // gives max(8.27, 11.69) = 11.69.
                float mag0 = Math.Max(item0.ImageInfo.Size.Width / item0.ImageInfo.DpiX, item0.ImageInfo.Size.Height / item0.ImageInfo.DpiY);
                float mag1 = Math.Max(item1.ImageInfo.Size.Width / item1.ImageInfo.DpiX, item1.ImageInfo.Size.Height / item1.ImageInfo.DpiY);
                int ret = (mag0 == mag1) ? 0 : ((mag0 < mag1) ? -1 : 1);

                return ascendingOrder ? ret : -ret;
            }
            );
        }
        private void SortByName(bool ascendingOrder)
        {
            images.Sort(delegate (ImageDbItem i0, ImageDbItem i1)
            {
                // FileDate is the primary key, and ascending order puts older dates first: an
                // earlier i0 makes ret 1, which is negated to -1. Only equal dates fall back to
                // the original file name, ignoring case.
                if (i0.FileDate == i1.FileDate)
                {
                    int retInt = string.Compare(i0.OriginalFileName, i1.OriginalFileName, StringComparison.OrdinalIgnoreCase);
                    return ascendingOrder ? retInt : -retInt;
                }
                else
                {
                    int ret = 0;
                    if (i0.FileDate < i1.FileDate)
                    {
                        ret = 1;
                    }
                    else
                    {
                        ret = -1;
                    }
                    return ascendingOrder ? -ret : ret;
                }

            }
            );
        }

        /// <summary>
        /// Formats not listed, such as Bgr32, count as 24 and so tie with Bgr24, leaving their
        /// order to the name comparison.
        /// </summary>
        private static int GetBitDepth(ImageDbItem i0)
        {
            switch (i0.ImageInfo.PixelFormat)
            {
                case DcPixelFormats.Bgr24:
                    {
                        return 24;
                    }
                case DcPixelFormats.Cmyk32:
                    {
                        return 32;
                    }
                case DcPixelFormats.BlackWhite:
                    {
                        return 1;
                    }
                case DcPixelFormats.Gray16:
                    {
                        return 16;
                    }
                case DcPixelFormats.Gray8:
                    {
                        return 8;
                    }
                default:
                    {
                        return 24;
                    }
            }
        }

        /// <summary>
        /// swap two images.
        /// </summary>
        /// <param name="item1">index of the first image.</param>
        /// <param name="item2">index of the second image.</param>
        public void Swap(int item1, int item2)
        {
            // Out-of-range or equal indexes are ignored without error.
            lock (images)
            {
                if (item1 >= 0 && item1 < images.Count &&
                    item2 >= 0 && item2 < images.Count &&
                    item1 != item2)
                {
                    ImageDbItem i1 = images[item1];
                    images[item1] = images[item2];
                    images[item2] = i1;
                }
            }
        }
        /// <summary>
        /// Only files of temporary items are deleted, and the cached decode for the file is
        /// disposed first. A file still in use is queued in disposedImages. The item leaves the
        /// list even when the deletion failed.
        /// </summary>
        private void RemoveItem(ImageDbItem item)
        {
            if (item.IsTemporary)
            {
                // delete temp file
                try
                {
                    this.cacheMgr.ClearCacheItem(item.FileName);
                    if (File.Exists(item.FileName))
                    {
                        File.Delete(item.FileName);
                    }
                }
                catch (IOException)
                {
                    // this exception happnes when the file is in use, so that it will delete later.
                    disposedImages.Add(item.FileName);
                }
                catch (System.Security.SecurityException)
                {
                    // could not delete the file, ignore.
                }
            }
            this.images.Remove(item);
        }
        /// <summary>
        /// remove image at specified index.
        /// </summary>
        /// <param name="index">index of the image to remove.</param>
        public void RemoveAt(int index)
        {
            // This differs from RemoveImage in that it also deletes the file of a temporary item.
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                RemoveItem(item);
            }
        }
        /// <summary>
        /// Dispose object.
        /// This interface should be called from main thread, that is the thread
        /// which caused ImageDatabase object.
        /// to use another thread, you must make sure other thread resource is not
        /// in use.
        /// </summary>
        /// 
#pragma warning disable 1591
        public void Dispose()
        {
            // Clear stops the worker thread and deletes the temporary files; the worker's wait
            // handles are released afterwards.
            Clear();
            if (this.thumnailWorker != null)
            {
                this.thumnailWorker.Dispose();
            }
        }
#pragma warning restore 1591
        /// <summary>
        /// Created on the first asynchronous thumbnail request. Clear stops its thread but keeps
        /// the object, and the next Add starts a new thread.
        /// </summary>
        private ThumbnailCacheWorker thumnailWorker = null;
        /// <summary>
        /// notifier of thumbnails are created.
        /// </summary>
        public event EventHandler ThumbnailCreated;
        /// <summary>
        /// Get thumbnail from specified index. If the thumbnail is already created, it is returned, but if
        /// the thumbnail is not created tet, no thumbnail is returned.
        /// </summary>
        /// <param name="index">index of the image.</param>
        /// <returns>thumbnail.</returns>
        public IBitmapImage GetCachedThumbnailAsync(int index)
        {
            // creating thumbnail is too slow.
            if (index >= 0 && index < ItemCount)
            {
                // get from cache
                ImageDbItem item = (ImageDbItem)this.images[index];
                // A cache miss returns null at once and queues the Guid for the worker. The worker
                // later stores the thumbnail and raises ThumbnailCreated on its own thread, so
                // callers ask again then. The returned bitmap is the cached instance, which the
                // cache disposes when it is evicted or replaced.
                IBitmapImage thumbnail = thumbanailCache.GetImage(item.Id);
                if (thumbnail == null)
                {
                    // notify to the worker.
                    if (thumnailWorker == null)
                    {
                        thumnailWorker = new ThumbnailCacheWorker(this);
                    }
                    thumnailWorker.Add(item.Id);
                }
                return thumbnail;
            }
            return null;
        }
        /// <summary>
        /// create thumbnail of the image specified with id.
        /// </summary>
        /// <param name="imageId">image id.</param>
        /// <returns>thumbnail image.</returns>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        internal IBitmapImage CreateThumbnail(Guid imageId)
        {
            try
            {
                // Single-page items are decoded straight from the file at the fitted size:
                // 3000×2000 with ThumbnailSize 168 gives scale min(0.056, 0.084) and 168×112.
                // Multi-page items go through the cached frame and createThumbnail instead. Any
                // failure, including an unknown Guid, yields null.
                int index = FindIndex(imageId);
                if (index != -1 && !this.images[index].HasMultiPage)
                {
                    DcSize size = images[index].ImageInfo.Size;
                    float scaleX = (float)ThumbnailSize / (float)size.Width;
                    float scaleY = (float)ThumbnailSize / (float)size.Height;
                    float scale = Math.Min(scaleX, scaleY);
                    scaleX = size.Width * scale;
                    scaleY = size.Height * scale;
                    return DcBitmapFactory.CreateBitmap(images[index].FileName, (int)Math.Round(scaleX),(int)Math.Round(scaleY));
                }
                else
                {
                    return createThumbnail(GetImage(imageId), this.ThumbnailSize, this.ThumbnailSize);
                }
            }
            catch (Exception)
            {
                // ignore
            }
            return null;
        }
        /// <summary>
        /// Get thumbnail of the image at the specified index.
        /// </summary>
        /// <param name="index">index of the image.</param>
        /// <returns>thumbnail image.</returns>
        public IBitmapImage GetCachedThumbnail(int index)
        {
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                // Builds the thumbnail on the calling thread when it is missing and caches it.
                // SetImage does not store null, so an image whose thumbnail fails is rebuilt on
                // every call.
                IBitmapImage thumbnail = thumbanailCache.GetImage(item.Id);
                if (thumbnail == null)
                {
                    thumbnail = CreateThumbnail(index);
                    thumbanailCache.SetImage(item.Id, thumbnail);
                }
                return thumbnail;
            }
            return null;
        }
        /// <summary>
        /// create thumbnail for the image at the specified index.
        /// </summary>
        /// <param name="index">index of the image.</param>
        /// <returns>thumbnail.</returns>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        internal IBitmapImage CreateThumbnail(int index)
        {
            if (index >= 0 && index < ItemCount)
            {
                try
                {
                    // isJpegFile ends up true for PNG content as well, so both formats are decoded
                    // directly at the fitted size. If that decode throws, the full image is fitted
                    // through createThumbnail instead. Other formats always take the
                    // createThumbnail path.
                    bool isJpegFile = (new JpegInfoReader()).Read(images[index].FileName);
                    if (!isJpegFile)
                    {
                        isJpegFile = (new PngInfoReader()).Read(images[index].FileName);
                    }
                    if (isJpegFile)
                    {
                        //JPEG
                        DcSize size = images[index].ImageInfo.Size;
                        float scaleX = (float)ThumbnailSize / (float)size.Width;
                        float scaleY = (float)ThumbnailSize / (float)size.Height;
                        float scale = Math.Min(scaleX, scaleY);
                        scaleX = size.Width * scale;
                        scaleY = size.Height * scale;
                        try
                        {
                            return DcBitmapFactory.CreateBitmap(images[index].FileName, (int)Math.Round(scaleX), (int)Math.Round(scaleY));
                        }
                        catch
                        {
                            return createThumbnail(GetImage(index), this.ThumbnailSize, this.ThumbnailSize);
                        }
                    }
                    else
                    {
                        return createThumbnail(GetImage(index),this.ThumbnailSize,this.ThumbnailSize);
                    }
                }
                catch (Exception)
                {
                    // ignore the error to continue thumbnail creation.
                }
            }
            return null;
        }
        /// <summary>
        /// Get files in the database.
        /// </summary>
        /// <returns>files in the database.</returns>
        public IEnumerable<string> GetFiles()
        {
            // As an iterator, this body runs only when enumeration starts, so the purge happens at
            // the first MoveNext and not at the call.
            this.cacheMgr.PurgeAllCache();
            foreach (ImageDbItem item in images)
            {
               yield return item.FileName;
            }
        }
        /// <summary>
        /// Purge all cache resource.
        /// </summary>
        public void PurgeCache()
        {
            this.cacheMgr.PurgeAllCache();
        }

        /// <summary>
        /// check whether the image with specified id is included or not.
        /// </summary>
        /// <param name="imageId">id of image to test.</param>
        /// <returns>true iff the image exists.</returns>
        public bool ContainsImage(Guid imageId)
        {
            foreach (ImageDbItem item in this.images)
            {
                if (item.Id == imageId)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// replace image with specified id with the new image.
        /// </summary>
        /// <param name="imageId">id of the image to replace.</param>
        /// <param name="fileName">new file to replace with.</param>
        /// <param name="isTemporary">true iff the new file is temporary.</param>
        public void SetImage(Guid imageId, string fileName, Boolean isTemporary)
        {
            // Only a temporary item is changed: its old file is deleted (queued on any failure),
            // the new file is loaded through the cache, and the metadata, ownership flag and
            // thumbnail are reset. For a non-temporary item img stays null and nothing changes. If
            // the new file cannot be loaded, FileName already points at it while the other fields
            // keep their old values.
            int index = FindIndex(imageId);
            if (index >= 0)
            {
                ImageDbItem item = GetItem(index);
                if (item == null)
                {
                    return;
                }
                IBitmapImage img = null;
                if (item.IsTemporary)
                {
                    this.cacheMgr.ClearCacheItem(item.FileName);
                    // delete temp file
                    try
                    {
                        File.Delete(item.FileName);
                    }
                    catch (Exception)
                    {
                        // this exception happnes when the file is in use, so that it will delete later.
                        this.disposedImages.Add(item.FileName);
                    }
                    item.FileName = fileName;
                    img = GetImage(index);
                }
                if (img != null)
                {
                    item.ImageInfo = new ImageInfo(img.Size,
                        img.HorizontalResolution, img.VerticalResolution
                        , img.PixelFormat);
                    item.IsTemporary = isTemporary;
                    item.HasMultiPage = false;
                    item.FileName = fileName;
                    this.thumbanailCache.Delete(item.Id);
                }
            }
        }
        /// <summary>
        /// find index of the image with specified id.
        /// </summary>
        /// <param name="imageId">image id.</param>
        /// <returns>index iff found</returns>
        public int FindIndex(Guid imageId)
        {
            lock (this.images)
            {
                for (int i = 0; i < this.images.Count; i++)
                {
                    if (images[i].Id == imageId)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// make copy of the images.
        /// </summary>
        /// <returns>copied object.</returns>
        public ImageDatabase CloneImages()
        {
            // The copy gets fresh caches and lists but shares the ImageDbItem objects themselves,
            // so Ids, property dictionaries and file names are shared. Clearing or removing from
            // either database deletes temporary files that the other still lists. ThumbnailSize in
            // the copy starts at its default of 168.
            ImageDatabase newObject = new ImageDatabase();
            newObject.thumbanailCache = new ThumbnailCacheManager();
            newObject.cacheMgr = new CacheManager();
            newObject.disposedImages = new List<string>();
            newObject.images = new List<ImageDbItem>();
            foreach (ImageDbItem item in this.images)
            {
                newObject.images.Add(item);
            }
            return newObject;
        }
        /// <summary>
        /// remove specified item from the list.
        /// </summary>
        /// <param name="index">index of the image to remove.</param>
        public void RemoveImage(int index)
        {
            // Only drops the entry: no file is deleted and no cache is cleared, even for temporary
            // items.
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                this.images.Remove(item);
            }
        }

        /// <summary>
        /// Explicit IImageDatabase member that forwards to the public GetImageFile.
        /// </summary>
        IImageFile IImageDatabase.GetImageFile(int i)
        {
            return GetImageFile(i);
        }

        /// <summary>
        /// Metadata record for one frame of one file; it never holds pixels, because FileName plus
        /// FrameIndex locate them. Id is fixed at construction and is the key used by thumbnails,
        /// the worker queue and Guid lookups.
        /// </summary>
        public class ImageDbItem : IDisposable
        {
            /// <summary>
            /// The current backing file, replaced on transform or update. OriginalFileName keeps
            /// the name given at add time and drives name ordering.
            /// </summary>
            public string FileName
            {
                get;
                set;
            }
            public string OriginalFileName
            {
                get;
                set;
            }
            public bool IsTemporary
            {
                get;
                set;
            }
            public ImageInfo ImageInfo
            {
                get;
                set;
            }
            public Guid Id
            {
                get;
                protected set;
            }
            /// <summary>
            /// Stays -1 until CreateImageDbItem sets the frame number.
            /// </summary>
            public int FrameIndex
            {
                get;
                set;
            }
            public bool HasMultiPage
            {
                get;
                set;
            }
            /// <summary>
            /// The file's last write time when added, or the construction time if that could not be
            /// read. SortByName uses it as its primary key.
            /// </summary>
            public System.DateTime FileDate
            {
                get;
                set;
            }
            /// <summary>
            /// Created lazily on the first SetProperty. Null means no properties, and ClearProperty
            /// returns the item to that state. A missing keyword and a stored null both read back
            /// as null.
            /// </summary>
            private Dictionary<string, Object> propertyDictionary;
            public void SetProperty(string keyword, Object value)
            {
                if (propertyDictionary == null)
                {
                    propertyDictionary = new Dictionary<string, Object>();
                }
                propertyDictionary[keyword] = value;
            }

            public Object GetProperty(string keyword)
            {
                if (propertyDictionary == null)
                {
                    return null;
                }
                if (propertyDictionary.ContainsKey(keyword))
                {
                    return propertyDictionary[keyword];
                }
                return null;
            }

            public void ClearProperty()
            {
                propertyDictionary = null;
            }

            public ImageDbItem(ImageInfo imageInfo)
            {
                this.ImageInfo = imageInfo;
                // A new Guid for each instance, so adding the same file twice yields independent
                // items.
                Id = Guid.NewGuid();
                FrameIndex = -1;
                FileDate = DateTime.Now;
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Presents a PDF as a multi-frame image with one frame per page, keeping only the
        /// currently selected page rendered.
        /// </summary>
        private sealed class DbPDFImage : IDbImage
        {
            private PDFDecoder pdfDecoder;
            private IPdfPage page;

            public DbPDFImage(string fileName)
            {
                pdfDecoder = new PDFDecoder();
                pdfDecoder.ReadFile(fileName);
                // A PDF with no pages leaves page null. Size is then empty, both resolutions are
                // 0, the format is BlackWhite and Image is null.
                if (pdfDecoder.PageCount > 0)
                {
                    page = pdfDecoder.GetImage(0);
                }
            }
            public int FrameCount
            {
                get
                {
                    return pdfDecoder.PageCount;
                }
            }

            /// <summary>
            /// Disposes the current page before rendering the requested one, and always reports
            /// success with 0.
            /// </summary>
            public int SelectActiveFrame(int index)
            {
                if (page != null)
                {
                    page.Dispose();
                }
                page = pdfDecoder.GetImage(index);
                return 0;
            }

            public DcSize Size
            {
                get
                {
                    if (page != null)
                    {
                        return new DcSize(page.PixelWidth, page.PixelHeight);
                    }
                    return DcSize.Empty;
                }
            }

            public float HorizontalResolution
            {
                get
                {
                    if (page != null)
                    {
                        return page.HorizontalResolution;
                    }
                    return 0;
                }
            }

            public float VerticalResolution
            {
                get
                {
                    if (page != null)
                    {
                        return page.VerticalResolution;
                    }
                    return 0;
                }
            }

            public DcPixelFormats PixelFormat
            {
                get
                {
                    if (page != null)
                    {
                        return page.PixelFormat;
                    }
                    return DcPixelFormats.BlackWhite;
                }
            }

            public IBitmapImage Image
            {
                get
                {
                    if (page != null)
                    {
                        return page.Bitmap;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Leaves page null, so later property reads return the no-page defaults.
            /// </summary>
            public void Dispose()
            {
                if (page != null)
                {
                    page.Dispose();
                }
                page = null;
            }
        }
        /// <summary>
        /// Wraps one decoded bitmap, all its frames included, and disposes it with itself.
        /// </summary>
        private sealed class DbImage : IDbImage
        {
            private IBitmapImage image;
            public int FrameCount
            {
                get
                {
                    return image.FrameCount;
                }
            }

            /// <summary>
            /// Any exception is swallowed and 0, the success value, is returned.
            /// </summary>
            public int SelectActiveFrame(int index)
            {
                try
                {
                    return image.SelectActiveFrame(index);
                }
                catch (Exception)
                {
                    // ignore the exception and go to next file
                }
                return 0;
            }

            public DcSize Size
            {
                get { return image.Size; }
            }

            public float HorizontalResolution
            {
                get { return image.HorizontalResolution; }
            }

            public float VerticalResolution
            {
                get { return image.VerticalResolution; }
            }

            public DcPixelFormats PixelFormat
            {
                get { return image.PixelFormat; }
            }

            public IBitmapImage Image
            {
                get { return image; }
            }

            public DbImage(IBitmapImage image)
            {
                this.image = image;
                // Indexed and 16-bit gray bitmaps are rejected: the bitmap is disposed and an
                // IOException thrown. The add paths and GetCacheImage catch that exception as an
                // ordinary load failure.
                if (image !=null && image != null)
                {
                    // 7:Indexed1(Not supproted), 8:Indexed1BW(Not supported) 9:Indexed8(Not supported),
                    // 10Gray16(Not supported)
                    DcPixelFormats fmt = image.PixelFormat;
                    if (fmt == DcPixelFormats.Indexed1 ||
                        fmt == DcPixelFormats.Indexed1BW ||
                        fmt == DcPixelFormats.Indexed8 ||
                        fmt == DcPixelFormats.Gray16)
                    {
                        Dispose();
                        throw new IOException();
                    }
                }
            }

            public void Dispose()
            {
                if (image != null)
                {
                    image.Dispose();
                    image = null;
                }
            }
        }
        /// <summary>
        /// Reads the BMP headers without decoding pixels, so adding a bitmap stays cheap; the
        /// pixels are decoded only when Image is first read. If the headers cannot be read, the
        /// file is decoded in full at once and every property comes from that bitmap.
        /// </summary>
        private sealed class DbBMPImage : IDbImage
        {
            /// <summary>
            /// Bitmap information header definition.
            /// </summary>
            public struct BITMAPINFOHEADER
            {
                /// <summary>
                /// header size
                /// </summary>
                public UInt32 biSize;
                /// <summary>
                /// image width
                /// </summary>
                public Int32 biWidth;
                /// <summary>
                /// image height
                /// </summary>
                public Int32 biHeight;
                /// <summary>
                /// information plane number
                /// </summary>
                public UInt16 biPlanes;
                /// <summary>
                /// bit count for information of pixel
                /// </summary>
                public UInt16 biBitCount;
                /// <summary>
                /// compression type
                /// </summary>
                public UInt32 biCompression;
                /// <summary>
                /// image size
                /// </summary>
                public UInt32 biSizeImage;
                /// <summary>
                /// Horizontal pixels count per meter
                /// </summary>
                public Int32 biXPelsPerMeter;
                /// <summary>
                /// Vertical pixels count per meter
                /// </summary>
                public Int32 biYPelsPerMeter;
                /// <summary>
                /// reference color count
                /// </summary>
                public UInt32 biClrUsed;
                /// <summary>
                /// important color count
                /// </summary>
                public UInt32 biClrImportant;

                /// <summary>
                /// call this first, because can't use default constructor
                /// </summary>
                public void Init()
                {
                    // Marshal.SizeOf gives 40 for these eleven fields.
                    this.biSize = (UInt32)Marshal.SizeOf(this);
                }
            }

            /// <summary>
            /// Pack = 1 keeps the 14-byte on-disk layout of 2 + 4 + 2 + 2 + 4 bytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct BITMAPFILEHEADER
            {
                public UInt16 bfType;
                public UInt32 bfSize;
                public UInt16 bfReserved1;
                public UInt16 bfReserved2;
                public UInt32 bfOffBits;
            }

            /// <summary>
            /// infoHeader is meaningful only when img is still null after construction. fileName is
            /// set only on the header path and is the file that Image decodes later.
            /// </summary>
            private BITMAPINFOHEADER infoHeader;
            private IBitmapImage img;
            private string fileName;

            public DbBMPImage(string file)
            {
                try
                {
                    // This FileStream constructor opens with read-write access and FileShare.Read,
                    // so a read-only or locked file fails here and falls back to full decoding
                    // below.
                    using (FileStream fs = new FileStream(file, FileMode.Open))
                    {
                        BITMAPFILEHEADER fileHeader = ReadFileHeader(fs);
                        // A file whose first two bytes don't match the expected signature throws
                        // NotSupportedException, which the catch turns into the full-decode
                        // fallback.
                        if (fileHeader.bfType != 0x4d42)
                        {
                            throw new NotSupportedException();
                        }
                        this.infoHeader = ReadInfoHeader(fs);
                    }
                    this.fileName = file;
                    return;
                }
                catch (Exception)
                {
                    // let imaging library decode the bitmap.
                }
                // Fallback path. Decoding errors here are not caught and reach the caller, where
                // AddImage treats the exception types it lists as a failed add.
                img = DcBitmapFactory.CreateBitmap(file);
            }

            /// <summary>
            /// Reads the fields in on-disk order directly after the 14-byte file header, using
            /// BitConverter's machine byte order. The 4-byte buffer is reused; 2-byte reads leave
            /// stale upper bytes, which ToUInt16 never reads.
            /// </summary>
            private static BITMAPINFOHEADER ReadInfoHeader(FileStream fs)
            {
                byte[] buffer = new byte[4];

                BITMAPINFOHEADER headerInfo = new BITMAPINFOHEADER();

                fs.Read(buffer, 0, 4);
                headerInfo.biSize = BitConverter.ToUInt32(buffer, 0);
                fs.Read(buffer, 0, 4);
                headerInfo.biWidth = BitConverter.ToInt32(buffer, 0);
                fs.Read(buffer, 0, 4);
                headerInfo.biHeight = BitConverter.ToInt32(buffer, 0);
                fs.Read(buffer, 0, 2);
                headerInfo.biPlanes = BitConverter.ToUInt16(buffer, 0);
                fs.Read(buffer, 0, 2);
                headerInfo.biBitCount = BitConverter.ToUInt16(buffer, 0);
                fs.Read(buffer, 0, 4);
                headerInfo.biCompression = BitConverter.ToUInt32(buffer, 0);
                fs.Read(buffer, 0, 4);
                headerInfo.biSizeImage = BitConverter.ToUInt32(buffer, 0);
                fs.Read(buffer, 0, 4);
                headerInfo.biXPelsPerMeter = BitConverter.ToInt32(buffer, 0);
                fs.Read(buffer, 0, 4);
                headerInfo.biYPelsPerMeter = BitConverter.ToInt32(buffer, 0);
                fs.Read(buffer, 0, 4);
                headerInfo.biClrUsed = BitConverter.ToUInt32(buffer, 0);
                fs.Read(buffer, 0, 4);
                headerInfo.biClrImportant = BitConverter.ToUInt32(buffer, 0);

                return headerInfo;
            }

            /// <summary>
            /// Reads the 14-byte file header field by field from the start of the stream, so the
            /// stream must be at position 0.
            /// </summary>
            private static BITMAPFILEHEADER ReadFileHeader(FileStream fs)
            {
                byte[] buffer = new byte[4];

                BITMAPFILEHEADER h = new BITMAPFILEHEADER();

                fs.Read(buffer, 0, 2);
                h.bfType = BitConverter.ToUInt16(buffer, 0);

                fs.Read(buffer, 0, 4);
                h.bfSize = BitConverter.ToUInt32(buffer, 0);

                fs.Read(buffer, 0, 2);
                h.bfReserved1 = BitConverter.ToUInt16(buffer, 0);

                fs.Read(buffer, 0, 2);
                h.bfReserved2 = BitConverter.ToUInt16(buffer, 0);

                fs.Read(buffer, 0, 4);
                h.bfOffBits = BitConverter.ToUInt32(buffer, 0);

                return h;
            }

            /// <summary>
            /// A BMP is treated as a single frame, and selecting it always succeeds.
            /// </summary>
            public int FrameCount
            {
                get { return 1; }
            }

            public int SelectActiveFrame(int index)
            {
                return 0;
            }

            public DcSize Size
            {
                get
                {
                    if (img != null)
                    {
                        return img.Size;
                    }
                    return new DcSize(infoHeader.biWidth, infoHeader.biHeight);
                }
            }

            public float HorizontalResolution
            {
                get
                {
                    if (img != null)
                    {
                        return img.HorizontalResolution;
                    }
                    // Converts pixels per metre to dpi by multiplying by 0.0254 and adding 0.5, so
                    // 11811 gives 299.9994 + 0.5, about 300.5. A zero header value falls back to
                    // 96; the vertical getter works the same way.
                    if (infoHeader.biXPelsPerMeter == 0)
                    {
                        return 96;
                    }
                    return (float)(infoHeader.biXPelsPerMeter * (2.54 / 100.0) + 0.5);

                }
            }

            public float VerticalResolution
            {
                get
                {
                    if (img != null)
                    {
                        return img.VerticalResolution;
                    }
                    if (infoHeader.biYPelsPerMeter == 0)
                    {
                        return 96;
                    }
                    return (float)(infoHeader.biYPelsPerMeter * (2.54 / 100.0) + 0.5);

                }
            }
            public DcPixelFormats PixelFormat
            {
                get
                {
                    if (img != null)
                    {
                        return img.PixelFormat;
                    }
                    // The palette is not read, so 4-bit and 8-bit files are reported as gray
                    // whatever their palette holds. Unlisted bit counts report Bgr24.
                    switch (infoHeader.biBitCount)
                    {
                        case 1:
                            {
                                return DcPixelFormats.BlackWhite;
                            }
                        case 4:
                            {
                                return DcPixelFormats.Gray4;
                            }
                        case 8:
                            {
                                return DcPixelFormats.Gray8;
                            }
                        case 24:
                            {
                                return DcPixelFormats.Bgr24;
                            }
                        case 32:
                            {
                                return DcPixelFormats.Bgr32;
                            }
                        default:
                            {
                                return DcPixelFormats.Bgr24;
                            }
                    }
                }
            }

            /// <summary>
            /// Lazily decodes and keeps the full bitmap. A decode error gives null, and the decode
            /// is tried again on the next read.
            /// </summary>
            public IBitmapImage Image
            {
                get
                {
                    try
                    {
                        if (img == null)
                        {
                            img = DcBitmapFactory.CreateBitmap(fileName);
                        }
                        return img;
                    }
                    catch (Exception)
                    {
                        // ignore error
                    }
                    return null;
                }
            }

            public void Dispose()
            {
                if (img != null)
                {
                    img.Dispose();
                    img = null;
                }
            }
        }

        /// <summary>
        /// management of cache of Thumbnails
        /// </summary>
        internal sealed class ThumbnailCacheManager : System.IDisposable
        {
            /// <summary>
            /// Eviction runs only when the count already exceeds 256, so up to 257 thumbnails are
            /// held. The oldest inserted Guid in mru goes first, and reads do not refresh the
            /// order.
            /// </summary>
            private const int MaxCache = 256;
            private Dictionary<Guid, IBitmapImage> cache = new Dictionary<Guid, IBitmapImage>();

            private List<Guid> mru = new List<Guid>();
            private readonly object cacheLock = new object();
            public ThumbnailCacheManager()
            {
            }
            public void SetImage(Guid id, IBitmapImage image)
            {
                if (image == null)
                {
                    return;
                }
                lock (this.cacheLock)
                {
                    // Replacing disposes the previous bitmap and keeps the Guid's position in mru.
                    if (cache.ContainsKey(id))
                    {
                        // already created, so replace
                        cache[id].Dispose();
                        cache[id] = image;
                        return;
                    }
                    if (cache.Count > MaxCache)
                    {
                        DeleteCache();
                    }

                    cache[id] = image;
                    mru.Add(id);
                }
            }
            public IBitmapImage GetImage(Guid id)
            {
                lock (this.cacheLock)
                {
                    if (cache.ContainsKey(id))
                    {
                        // Returns the cached instance itself; replacement, Delete, eviction and
                        // Clear dispose it.
                        return cache[id];
                    }
                }
                return null;
            }

            /// <summary>
            /// Called from SetImage while cacheLock is held.
            /// </summary>
            private void DeleteCache()
            {
                if (mru.Count > 0)
                {
                    cache[mru[0]].Dispose();
                    cache.Remove(mru[0]);
                    mru.RemoveAt(0);
                }
            }
            internal void Delete(Guid id)
            {
                lock (this.cacheLock)
                {
                    if (cache.ContainsKey(id))
                    {
                        cache[id].Dispose();
                        this.cache.Remove(id);
                        this.mru.Remove(id);
                    }
                }
            }
            public void Dispose()
            {
                Clear();
            }

            private void Clear()
            {
                lock (this.cacheLock)
                {
                    foreach (IBitmapImage bmp in cache.Values)
                    {
                        try
                        {
                            bmp.Dispose();
                        }
                        catch
                        {
                            // ignore errors on dispose.
                        }
                    }
                    this.cache.Clear();
                    this.mru.Clear();
                }
            }
        }

        /// <summary>
        /// define cache specification
        /// </summary>
        private class CacheManager
        {

            /// <summary>
            /// Eviction starts only once more than two files are cached, and RemoveTopCache then
            /// trims the list to two. So at most three decoded files are held after an add.
            /// </summary>
            private const int MaxCache = 2;
            private readonly object lockObject = new object();
            private List<CachedImage> cacheList = new List<CachedImage>();
            /// <summary>
            /// Set while a cache lock that requested it is held; each cache miss then purges
            /// everything before loading.
            /// </summary>
            private bool _disableCache;
            private class CachedImage
            {
                public string FileName
                {
                    get;
                    set;
                }
                public IDbImage Image
                {
                    get;
                    set;
                }
                public int AttachedThreadId
                {
                    get;
                    set;
                }
            }
            /// <summary>
            /// cacheLockCount counts outstanding LockCache calls, and isCacheLocked is true while
            /// that count is above zero.
            /// </summary>
            private bool isCacheLocked;
            private int cacheLockCount;
            /// <summary>
            /// A hit returns the shared object without reloading. Matching is exact string equality
            /// on the path, so two spellings of one file get separate entries. The list lock is
            /// released while the file is being decoded.
            /// </summary>
            public IDbImage GetCacheImage(string file)
            {
                int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                // search in the cache
                lock (this.cacheList)
                {
                    foreach (CachedImage img in cacheList)
                    {
                        if (img.FileName == file)
                        {
                            return img.Image;
                        }
                    }
                    if (_disableCache)
                    {
                        PurgeAllCache();
                    }
                    // Unable to grow cache so that remove top instance.
                    if (cacheList.Count > MaxCache)
                    {
                        RemoveTopCache();
                    }
                }
                // load a image.
                CachedImage newObject = new CachedImage();
                newObject.FileName = file;
                string ext = Path.GetExtension(file);
                try
                {
                    if (ext.ToUpperInvariant() == ".PDF")
                    {
                        newObject.Image = new DbPDFImage(file);
                    }
                    else
                    {
                        newObject.Image = CreateBitmapImage(file);
                    }
                    newObject.AttachedThreadId = threadId;
                    lock (this.cacheList)
                    {
                        cacheList.Add(newObject);
                    }
                }
                catch (IOException)
                {
                    ;
                }
                catch (ArgumentException)
                {
                    ;
                }
                catch (Win32Exception)
                {
                    ;
                }
                catch (InvalidOperationException)
                {
                    ;
                }
                catch (OutOfMemoryException)
                {
                }

                // After a caught load failure the entry is not added and Image is still null, so
                // null is returned.
                return newObject.Image;
            }

            /// <summary>
            /// Matches the .jpg extension only, ignoring case.
            /// </summary>
            private static bool IsJpegFile(string file)
            {
                return String.Compare(Path.GetExtension(file), ".jpg", StringComparison.OrdinalIgnoreCase) == 0;
            }
            /// <summary>
            /// Cmyk32 and Bgr32 bitmaps are cloned to Bgr24 before wrapping. After an out-of-memory
            /// failure, everything is purged, a collection forced and the file decoded once more
            /// without conversion. A second failure propagates to GetCacheImage, which returns null
            /// for it.
            /// </summary>
            private IDbImage CreateBitmapImage(string file)
            {
                try
                {
                    IBitmapImage bmp = CreateBitmap(file);
                    if (bmp.PixelFormat == DcPixelFormats.Cmyk32 || bmp.PixelFormat == DcPixelFormats.Bgr32)
                    {
                        return new DbImage(ConvertBitmapAs24bpp(bmp));
                    }
                    return new DbImage(bmp);
                }
                catch (OutOfMemoryException)
                {
                    // clear cache for freeing memory.
                    PurgeAllCache();
                    ForceGC();
                }
                return new DbImage(CreateBitmap(file));
            }
            private static IBitmapImage CreateBitmap(string file)
            {
                IBitmapImage bmp = null;
                if (bmp == null)
                {
                    bmp = DcBitmapFactory.CreateBitmap(file);
                }
                return bmp;
            }

            /// <summary>
            /// Converts the bitmap to 24bpp.
            /// </summary>
            /// <param name="bmp">Sorce Bitmap</param>
            /// <returns>Converted Bitmap</returns>
            [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
            private static IBitmapImage ConvertBitmapAs24bpp(IBitmapImage bmp)
            {
                return bmp.Clone(DcPixelFormats.Bgr24);
            }

            /// <summary>
            /// Each call counts one more lock. The disableCache argument can only set the flag,
            /// never clear it.
            /// </summary>
            private void LockCache(bool disableCache)
            {
                lock (this.lockObject)
                {
                    isCacheLocked = true;
                    if (disableCache)
                    {
                        this._disableCache = true;
                    }
                    ++this.cacheLockCount;
                }
            }
            /// <summary>
            /// The locked state ends when the count returns to zero, and the count is kept from
            /// going below zero. _disableCache is cleared on every unlock, even while other locks
            /// remain.
            /// </summary>
            private void UnlockCache()
            {
                lock (this.lockObject)
                {
                    --this.cacheLockCount;
                    if (this.cacheLockCount <= 0)
                    {
                        this.isCacheLocked = false;
                        this.cacheLockCount = 0;
                    }
                    this._disableCache = false;
                }
            }

            public IImageDatabaseLock CreateLock(bool disableCache)
            {
                return new CacheLock(this, disableCache);
            }
            /// <summary>
            /// While any lock is held, purging goes through PurgeUnlockedCaheItem instead of the
            /// loop below.
            /// </summary>
            public void PurgeAllCache()
            {
                lock (this.cacheList)
                {
                    if (this.isCacheLocked)
                    {
                        PurgeUnlockedCaheItem();
                        return;
                    }
                    foreach (CachedImage img in cacheList)
                    {
                        img.Image.Dispose();
                    }
                    this.cacheList.Clear();
                }
            }

            private void PurgeUnlockedCaheItem()
            {
                lock (this.cacheList)
                {
                    // The index is never advanced: each pass removes the entry at i, so the loop
                    // disposes and removes entries until the list is empty.
                    for (int i = 0; i < this.cacheList.Count;)
                    {
                        CachedImage item = cacheList[i];
                        {
                            item.Image.Dispose();
                            cacheList.Remove(item);
                        }
                    }
                }
            }
            /// <summary>
            /// After each removal the scan restarts at 0, so every entry with this exact file name
            /// is disposed and removed.
            /// </summary>
            public void ClearCacheItem(string fileName)
            {
                lock (this.cacheList)
                {
                    int i = 0;
                    while (i < this.cacheList.Count)
                    {
                        if (cacheList[i].FileName == fileName)
                        {
                            if (RemoveCacheItem(i))
                            {
                                i = 0;
                                continue;
                            }
                        }
                        ++i;
                    }
                }
            }
            private void RemoveTopCache()
            {
                // j is fixed at the starting count minus 2, and entries are removed from the
                // front. With three entries j is 1, so only index 0, the oldest, is removed, which
                // leaves two.
                for (int i = 0, j = this.cacheList.Count - 2; j > i; ++i)
                {
                    this.RemoveCacheItem(i);
                }
            }

            /// <summary>
            /// An invalid index returns false, which keeps ClearCacheItem from restarting its scan.
            /// </summary>
            private bool RemoveCacheItem(int index)
            {
                if (index < 0 || index >= this.cacheList.Count)
                {
                    return false;
                }
                this.cacheList[index].Image.Dispose();
                cacheList.RemoveAt(index);
                return true;
            }

            /// <summary>
            /// Constructing it takes one lock and Dispose releases one. Lock and Unlock take and
            /// release further ones, so each Lock needs a matching Unlock before Dispose ends the
            /// hold.
            /// </summary>
            private class CacheLock : IImageDatabaseLock
            {
                private CacheManager cache;
                private bool _disableCache;

                public CacheLock(CacheManager cache, bool disableCache)
                {
                    this.cache = cache;
                    this._disableCache = disableCache;
                    this.cache.LockCache(disableCache);
                }

                public void Dispose()
                {
                    cache.UnlockCache();
                }


                public void Lock()
                {
                    this.cache.LockCache(_disableCache);
                }

                public void Unlock()
                {
                    this.cache.UnlockCache();
                }
            }
        }

        /// <summary>
        /// Lightweight view of one list position that resolves everything through the owning
        /// database at call time.
        /// </summary>
        internal sealed class ImageFile : IImageFile
        {
            public bool HasMultiPage
            {
                get;
                private set;
            }
            private ImageDatabase dataBase;
            private int index;
            public ImageFile(ImageDatabase dataBase, int index, bool hasMultiPage)
            {
                this.dataBase = dataBase;
                this.index = index;
                this.HasMultiPage = hasMultiPage;
            }
            public IBitmapImage GetBitmap()
            {
                return this.dataBase.GetImage(index);
            }

            public string FileName
            {
                get
                {
                    // Indexes the list directly, so an index no longer in range throws
                    // ArgumentOutOfRangeException instead of returning null.
                    return this.dataBase.images[index].FileName;
                }
            }

            public object GetProperty(string keyword)
            {
                // HasMultiPage reports the value captured when the view was created. Thumbnail
                // builds the thumbnail on the calling thread if needed, and any other keyword goes
                // to GetImageProperty.
                if (keyword == "HasMultiPage")
                {
                    return HasMultiPage;
                }
                if (keyword == "Thumbnail")
                {
                    return this.dataBase.GetCachedThumbnail(index);
                }
                return this.dataBase.GetImageProperty(index, keyword);
            }
        }

        /// <summary>
        /// A single background thread that builds thumbnails for queued Guids. Add queues a Guid
        /// and wakes the thread, which drains the queue, stores each result in the database's
        /// thumbnail cache and raises ThumbnailCreated.
        /// </summary>
        private class ThumbnailCacheWorker : IDisposable
        {
            private ImageDatabase _imageDatabase;
            /// <summary>
            /// Volatile so the worker thread sees Stop's request without taking a lock.
            /// </summary>
            private volatile bool cancelRequested = false;
            private Thread thumbnailThread;
            /// <summary>
            /// wakeEvent wakes the thread for new work, and closeEvent wakes it for Stop. Being
            /// auto-reset, several Adds before the thread wakes collapse into one wake, and the
            /// drain loop then handles all of them.
            /// </summary>
            private AutoResetEvent wakeEvent = new AutoResetEvent(false);
            private AutoResetEvent closeEvent = new AutoResetEvent(false);
            private ThumbnailTaskQueue taskQueue = new ThumbnailTaskQueue();

            public ThumbnailCacheWorker(ImageDatabase database)
            {
                _imageDatabase = database;
            }

            public void Dispose()
            {
                try
                {
                    this.closeEvent.Dispose();
                    this.wakeEvent.Dispose();
                }
                catch
                {
                }
            }
            private class ThumbnailTaskQueue
            {
                private readonly object thumbnailThreadLock = new object();

                private List<Guid> queuedTaskIds = new List<Guid>();

                /// <summary>
                /// Returns the head without removing it; the worker removes it through
                /// DeleteQueuedItem only after processing. An Add for the same Guid during
                /// processing therefore finds it still queued and does not add a duplicate. An
                /// empty queue returns Guid.Empty.
                /// </summary>
                public Guid PopImageId()
                {
                    Guid imageId = Guid.Empty;
                    lock (thumbnailThreadLock)
                    {
                        if (queuedTaskIds.Count == 0)
                        {
                            return Guid.Empty;
                        }
                        imageId = queuedTaskIds[0];
                    }
                    return imageId;
                }
                public void DeleteQueuedItem(Guid imageId)
                {
                    lock (thumbnailThreadLock)
                    {
                        try
                        {
                            if (queuedTaskIds.Count > 0)
                            {
                                queuedTaskIds.Remove(imageId);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                /// <summary>
                /// A new Guid goes to the back. One already queued at index 2 or later moves to the
                /// front, and one at index 0 or 1 stays where it is.
                /// </summary>
                public void Add(Guid id)
                {
                    lock (thumbnailThreadLock)
                    {
                        int index = queuedTaskIds.FindIndex(delegate (Guid a)
                        {
                            return a == id;
                        }
                        );
                        if (index < 0)
                        {
                            queuedTaskIds.Add(id);
                        }
                        else if (index > 1)
                        {
                            queuedTaskIds.Remove(id);
                            queuedTaskIds.Insert(0, id);
                        }
                    }
                }

                internal void Clear()
                {
                    this.queuedTaskIds.Clear();
                }
            }

            /// <summary>
            /// Waits for either event, then processes queued items until the queue is empty or
            /// cancellation is requested, and waits again.
            /// </summary>
            private void ThumbanailThreadProc()
            {
                while (!cancelRequested)
                {
                    WaitHandle.WaitAny(new WaitHandle[] { wakeEvent, closeEvent });
                    if (cancelRequested)
                    {
                        break;
                    }
                    while (true)
                    {
                        if (cancelRequested)
                        {
                            break;
                        }
                        // get oldest
                        Guid imageId = Guid.Empty;
                        try
                        {
                            imageId = taskQueue.PopImageId();
                            if (imageId == System.Guid.Empty)
                            {
                                break;
                            }
                            IBitmapImage image = null;
                            // The thumbnail is built under a cache lock with cache disabling on,
                            // so each miss during the build purges the decoded-image cache first.
                            using (_imageDatabase.CreateCacheLock())
                            {
                                image = _imageDatabase.CreateThumbnail(imageId);
                            }
                            if (image != null)
                            {
                                // Cache
                                _imageDatabase.thumbanailCache.SetImage(imageId, image);
                                // ThumbnailCreated is raised on this worker thread with the worker
                                // as sender, so handlers run off the thread that requested the
                                // thumbnail.
                                if (_imageDatabase.ThumbnailCreated != null)
                                {
                                    _imageDatabase.ThumbnailCreated(this, EventArgs.Empty);
                                }
                            }
                        }
                        catch
                        {
                            //ignore
                        }
                        // The Guid is removed even when building failed, so a failing image is not
                        // retried until it is requested again.
                        this.taskQueue.DeleteQueuedItem(imageId);
                    }
                }
            }

            internal void Add(Guid imageId)
            {
                if (thumbnailThread == null)
                {
                    StartThread();
                }
                taskQueue.Add(imageId);
                wakeEvent.Set();
            }

            private void StartThread()
            {
                // The thread is a foreground thread by default, so it keeps the process alive
                // until Stop ends it. BelowNormal priority keeps it behind the requesting thread's
                // work.
                thumbnailThread = new Thread(ThumbanailThreadProc);
                thumbnailThread.Priority = ThreadPriority.BelowNormal;
                cancelRequested = false;

                thumbnailThread.Start();
                Thread.Sleep(0);//switch to child thread

                // Waits up to about 100 ms for the new thread to report that it is alive.
                for (int lp = 0; !thumbnailThread.IsAlive && lp < 100; ++lp)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            /// <summary>
            /// Sets the flag, signals closeEvent and joins, so Stop returns only after any
            /// thumbnail in progress finishes. The queue is then emptied and the thread reference
            /// dropped, so the next Add starts a new thread.
            /// </summary>
            internal void Stop()
            {
                if (thumbnailThread != null)
                {
                    if (thumbnailThread.IsAlive)
                    {
                        cancelRequested = true;

                        closeEvent.Set();
                        thumbnailThread.Join();
                    }
                    this.taskQueue.Clear();
                    thumbnailThread = null;
                }
            }
        }

    }
}
