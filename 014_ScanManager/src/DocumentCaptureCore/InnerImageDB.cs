using Mivolix.DocumentCaptureCore.ImagingCore;
using ScanManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DocumentCaptureCore
{
    /// <summary>
    /// InnerImageDB holds image file data as bitmap format in order to transfer image data to the next processs.
    /// Because of avoiding memory allocation overflow, this class manage only 1 bitmap files in Memory.
    /// </summary>
    public sealed class InnerImageDB : IDisposable, IImageDatabase
    {

        private IBitmapImage bmp;
        private ImageProperty[] _imageProperties;
        private List<String> _files;
        private bool _shouldDeleteFile;
        /// <summary>
        /// Load file in local.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private static IBitmapImage CreateBitmap(String file)
        {
            return Mivolix.DocumentCaptureCore.ImagingCore.DcBitmapFactory.CreateBitmap(file);
        }

        /// <summary>
        /// Keyword properties per image index, kept apart from the cached size and format data;
        /// ClearAllImageProperties empties only this map.
        /// </summary>
        Dictionary<Int32, Dictionary<String, Object>> propertiesDict = new Dictionary<int, Dictionary<string, object>>();
        int lastRequestedImageIndex = -1;

        #region Each Image Property

        private class ImageProperty
        {
            public DcSize ImageSize { get; set; }
            public float ImageResolution { get; set; }
            public DcPixelFormats PixelFormat { get; set; }
            public float ResolutionX { get; set; }
            public float ResolutionY { get; set; }
        }

        /// <summary>
        /// A lazy handle to one image; the bitmap is only loaded from the database when GetBitmap
        /// is called, and it shares the single cached bitmap.
        /// </summary>
        internal class InternalFile : Mivolix.Imaging.IO.IImageFile
        {
            private InnerImageDB db;
            private int index;
                
            public InternalFile(int i, InnerImageDB db)
            {
                this.index = i;
                this.db = db;
            }
            public string FileName
            {
                get;
                set;
            }

            #region IImageFile メンバ

            public IBitmapImage GetBitmap()
            {
                return db.GetBitmap(index);
            }
            public object GetProperty(string keyword)
            {
                return db.GetImageProperty(this.index, keyword);
            }

            #endregion
        }

        #endregion


        #region Constructors

        /// <summary>
        /// constructor.
        /// 
        /// </summary>
        /// <param name="files">file paths</param>
        public InnerImageDB(List<String> files)
        {
            // The list is kept, not copied, and the property array is sized from its count now, so
            // items added later have no cache slot.
            _files = files;
            _imageProperties = new ImageProperty[files.Count];
            _shouldDeleteFile = true;
        }

        /// <summary>
        /// constructor.
        /// 
        /// </summary>
        /// <param name="files">file paths</param>
        public InnerImageDB(List<String> files, bool shouldDeleteFile)
        {
            _files = files;
            _imageProperties = new ImageProperty[files.Count];
            _shouldDeleteFile = shouldDeleteFile;
        }

        /// <summary>
        /// constructor.
        /// 
        /// </summary>
        /// <param name="scanImages">scanned image files and their properties</param>
        public InnerImageDB(ScanImageResult scanImages)
        {
            // Every keyword property from the scan result is copied in by index before any bitmap
            // is loaded.
            _files = scanImages.Files.ToList();
            _imageProperties = new ImageProperty[_files.Count];
            _shouldDeleteFile = true;

            for (int i = 0; i < _files.Count; i++)
            {
                foreach (string keyword in scanImages.GetPropertyKeys(i))
                {
                    this.SetImageProperty(i, keyword, scanImages.GetProperty(i, keyword));
                }
            }
        }

        #endregion


        #region IDisposable メンバ

        /// <summary>
        /// Besides freeing the bitmap, this deletes every listed file when deletion is enabled,
        /// which is the default for the single-list and scan-result constructors; delete errors are
        /// ignored file by file.
        /// </summary>
        public void Dispose()
        {
            if (bmp != null) bmp.Dispose();
            bmp = null;
            if (_shouldDeleteFile)
            {
                foreach (string file in _files)
                {
                    try
                    {
                        if (File.Exists(file)) File.Delete(file);
                    }
                    catch { }
                }
            }
        }







        /// <summary>
        /// Get image object.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public IBitmapImage GetBitmap(int i)
        {
            // Any load failure is swallowed and reported as null, the same as an out-of-range
            // index.
            try
            {
                if (0 <= i && i < _files.Count)
                {
                    // Only one bitmap is held at a time: asking for a different index disposes the
                    // current one before loading the next, so callers must not keep a bitmap past
                    // the next GetBitmap call on another index.
                    if (i != lastRequestedImageIndex || bmp == null)
                    {
                        lastRequestedImageIndex = i;
                        if (bmp != null)
                        {
                            bmp.Dispose();
                            bmp = null;
                        }

                        bmp = CreateBitmap(_files[i]);
                    }
                    // Size, resolution and pixel format are cached the first time an image is
                    // loaded, so later size or format queries skip reloading the file.
                    if (_imageProperties[i] == null && bmp != null)
                    {
                        _imageProperties[i] = new ImageProperty()
                        {
                            ImageSize = bmp.Size,
                            ResolutionX = bmp.HorizontalResolution,
                            ResolutionY = bmp.VerticalResolution,
                            PixelFormat = bmp.PixelFormat,
                        };
                    }
                    return bmp;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// gets image file.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Mivolix.Imaging.IO.IImageFile GetImageFile(int i)
        {
            if (0 <= i && i < _files.Count)
            {
                InternalFile f = new InternalFile(i, this);
                try
                {
                    f.FileName = _files[i];
                }
                catch { }
                return f;
            }
            return null;
        }



        /// <summary>
        /// gets an object for the attribute
        /// </summary>
        /// <param name="index">an index of the image</param>
        /// <param name="keyword">key of the image</param>
        /// <returns>an object for the attribute</returns>
        public object GetImageProperty(int index, string keyword)
        {
            // Unknown indexes and keywords both give null, so a stored null cannot be told apart
            // from a missing one.
            if (propertiesDict.ContainsKey(index))
            {
                if (propertiesDict[index].ContainsKey(keyword))
                {
                    return propertiesDict[index][keyword];
                }
                else return null;
            }
            else return null;
        }

        /// <summary>
        /// sets an image property
        /// </summary>
        /// <param name="index">an index of the image</param>
        /// <param name="keyword">key of the image</param>
        /// <param name="value">an object of the attribute</param>
        public void SetImageProperty(int index, string keyword, object value)
        {
            Dictionary<string, object> d;
            if (!propertiesDict.ContainsKey(index))
            {
                d = new Dictionary<string, object>();
                propertiesDict[index] = d;
            }
            else d = propertiesDict[index];
            // Setting a keyword again overwrites the earlier value.
            d[keyword] = value;
        }

        /// <summary>
        /// clears all of the image properties
        /// </summary>
        public void ClearAllImageProperties()
        {
            propertiesDict.Clear();
        }

        /// <summary>
        /// number of image items.
        /// </summary>
        public int ItemCount
        {
            get
            {
                return _files.Count;
            }
        }

        /// <summary>
        /// gets the image data
        /// </summary>
        /// <param name="imageIndex">an index of image</param>
        /// <returns>the image data</returns>
        public IBitmapImage GetImage(int imageIndex)
        {
            return GetBitmap(imageIndex);
        }

        /// <summary>
        /// gets size of image.
        /// </summary>
        /// <param name="imageIndex">an index of image</param>
        /// <returns>a DcSize object</returns>
        public DcSize GetImageSize(int imageIndex)
        {
            // Uses the cached value when present; otherwise it loads the image, which replaces
            // whatever bitmap is currently held.
            if (_imageProperties.Length > imageIndex && imageIndex >= 0 && _imageProperties[imageIndex] != null)
            {
                return _imageProperties[imageIndex].ImageSize;
            }
            else
            {
                IBitmapImage bm = GetImage(imageIndex);
                if (bm != null) return bm.Size;
                // Empty size means the index is out of range or the image could not be loaded.
                return DcSize.Empty;
            }
        }

        /// <summary>
        /// gets pixel type of image.
        /// </summary>
        /// <param name="imageIndex">an index of image</param>
        /// <returns>a DcPixelFormats object</returns>
        public DcPixelFormats GetPixelFormat(int imageIndex)
        {
            if (_imageProperties.Length > imageIndex && imageIndex >= 0 && _imageProperties[imageIndex] != null)
            {
                return _imageProperties[imageIndex].PixelFormat;
            }
            else
            {
                IBitmapImage bm = GetImage(imageIndex);
                if (bm != null) return bm.PixelFormat;
                // Unloadable or out-of-range images report 24 bpp instead of failing.
                return DcPixelFormats.Normal24bpp;
            }
        }

        /// <summary>
        /// gets horizontal resolution of image.
        /// </summary>
        /// <param name="imageIndex">an index of image</param>
        /// <returns>a float value</returns>
        public float GetResolutionX(int imageIndex)
        {
            if (_imageProperties.Length > imageIndex && imageIndex >= 0 && _imageProperties[imageIndex] != null)
            {
                return _imageProperties[imageIndex].ResolutionX;
            }
            else
            {
                IBitmapImage bm = GetImage(imageIndex);
                if (bm != null) return bm.HorizontalResolution;
                // Zero resolution means the image could not be read.
                return 0;
            }
        }

        /// <summary>
        /// gets vertical resolution of image.
        /// </summary>
        /// <param name="imageIndex">an index of image</param>
        /// <returns>a float value</returns>
        public float GetResolutionY(int imageIndex)
        {
            if (_imageProperties.Length > imageIndex && imageIndex >= 0 && _imageProperties[imageIndex] != null)
            {
                return _imageProperties[imageIndex].ResolutionY;
            }
            else
            {
                IBitmapImage bm = GetImage(imageIndex);
                if (bm != null) return bm.VerticalResolution;
                return 0;
            }
        }

        /// <summary>
        /// creates a lock object for the image cache.
        /// </summary>
        /// <returns>The created lock object.</returns>
        public IImageDatabaseLock CreateCacheLock()
        {
            // No real locking is done; the returned lock's methods do nothing.
            return new EmptyLock();
        }

        private class EmptyLock : IImageDatabaseLock, IDisposable
        {

            #region IImageCacheLock メンバ

            public void Lock()
            {
            }

            public void Unlock()
            {
            }

            #endregion

            #region IDisposable メンバ

            public void Dispose()
            {
            }

            #endregion
        }


        #endregion
    }
}
