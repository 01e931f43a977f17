/*
 * Creates and removes a per-run cache folder under the user's temp directory. The singleton's
 * CacheDirPath makes a uniquely named subfolder on first access and returns the same path
 * afterwards. DeleteCacheDir removes that folder recursively and clears the path, so the next
 * access makes a fresh one. Failures give a null path rather than an exception.
 */
using System;

namespace EPPlus.Util
{
    class CacheManager
    {
        #region フィールド
        private static CacheManager _instance = null;
        private string _cacheDirPath = null;

        private static readonly string CACHE_DIR_BASE = "Mivolix.PhotoPlus";
        private static readonly string CACHE_DIR_PREFIX = "";

        #endregion

        public static CacheManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CacheManager();
            }
            return _instance;
        }

        #region プロパティ

        public string CacheDirPath
        {
            get
            {
                // Cached after the first success. A failed attempt stores null, so the next access
                // tries again.
                if (_cacheDirPath != null)
                {
                    return _cacheDirPath;
                }

                string baseDirPath = GetBaseDirPath();
                string cacheDirPath;
                try
                {
                    while (true)
                    {
                        // The name is the prefix, a local timestamp to the second followed by an
                        // underscore, and then a new GUID. If that folder somehow exists, the loop
                        // builds another name.
                        string cacheDirName = CACHE_DIR_PREFIX
                            + DateTime.Now.ToString(@"yyyyMMddHHmmss_",
                                                System.Globalization.CultureInfo.InvariantCulture)
                            + Guid.NewGuid().ToString();
                        cacheDirPath = System.IO.Path.Combine(baseDirPath, cacheDirName);

                        if (System.IO.Directory.Exists(cacheDirPath))
                        {
                            continue;
                        }
                        break;
                    }

                    // CreateDirectory also creates the shared base folder when it is missing.
                    System.IO.Directory.CreateDirectory(cacheDirPath);
                }
                catch (Exception)
                {
                    // Any IO or permission error makes the property return null; callers must
                    // check for null before combining paths with it.
                    cacheDirPath = null;
                }
                _cacheDirPath = cacheDirPath;

                return _cacheDirPath;
            }
        }
        #endregion

        #region コンストラクタ

        public CacheManager()
        {
        }

        #endregion

        #region メソッド

        /// <summary>
        /// Base folder shared by all runs; each run's own folder sits beneath it.
        /// </summary>
        public string GetBaseDirPath()
        {
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), CACHE_DIR_BASE);
        }

        /// <summary>
        /// Removes only the folder this instance created, leaving the shared base and other runs'
        /// folders in place.
        /// </summary>
        public void DeleteCacheDir()
        {
            string cacheDirPath = _cacheDirPath;
            if (cacheDirPath == null)
            {
                return;
            }

            try
            {
                // Deletes recursively. Errors such as files still in use are swallowed, so the
                // folder may partly remain.
                System.IO.Directory.Delete(cacheDirPath, true);
            }
            catch (Exception)
            {
            }

            // Cleared even when deletion failed, so the next CacheDirPath access creates a new
            // folder instead of reusing this one.
            _cacheDirPath = null;
        }
        #endregion
    }
}
