/*
 * Loads stamp category definitions and merges them into one list keyed by category ID, then turns
 * them into bindable items with thumbnails for the UI. Categories come first from the built-in
 * install directory, then from each extra directory that UpdateInfoManager lists.
 * StampCategoryManager is a lazily created single instance whose constructor runs Initialize.
 * StampCategoryCollection reads and deserializes "_info.json" under the stamps subfolder each time
 * its BaseDir is set. The manager records, for each category ID, the first directory that supplied
 * it, and thumbnail lookups rely on that record. A later source with a known ID only adds new
 * sub-IDs or new stamp files to the existing category.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;

using EPPlus.Util;

namespace EPPlus.Data
{
    /// <summary>
    /// スタンプカテゴリ情報取得/管理
    /// </summary>
    class StampCategoryManager
    {
        /// <summary>
        /// Holds the shared instance; GetInstance creates it on the first call, and that call is
        /// the one that runs Initialize.
        /// </summary>
        private static StampCategoryManager _instance = null;
        
        /// <summary>
        /// Subfolder under the stamps directory that holds one thumbnail folder per category ID;
        /// GetCategoryThumbnailImage puts it between the stamps folder and the category ID.
        /// </summary>
        private static string THUMBNAILS_SAVED_DIR_NAME = "infofiles";

        /// <summary>
        /// データ元ディレクトリとファイルなしモデルのカテゴリIDのペア
        /// </summary>
        private Dictionary<string, string> _categoryIdSavedPathDictionary = new Dictionary<string, string>();

        /// <summary>
        /// スタンプカテゴリ一覧
        /// </summary>
        private StampCategoryCollection _stampCategories = new StampCategoryCollection();
        
        /// <summary>
        /// Private, so the only way to get an instance is GetInstance; all category data is loaded
        /// here, once per instance.
        /// </summary>
        private StampCategoryManager()
        {
            Initialize();
        }

        /// <summary>
        /// First call builds the instance and loads every category source; later calls return the
        /// same object with its already merged data.
        /// </summary>
        public static StampCategoryManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new StampCategoryManager();
            }

            return _instance;
        }

        /// <summary>
        /// Returns the field itself rather than a copy, so changes made through it are seen by
        /// every later call on this manager.
        /// </summary>
        internal StampCategoryCollection StampCategories
        {
            get
            {
                return _stampCategories;
            }
        }

        /// <summary>
        /// Order matters: built-in categories are registered first, so for any ID they already
        /// define, their directory stays the saved path and extra directories can only merge into
        /// them.
        /// </summary>
        internal void Initialize()
        {
            string dataDir = AppConfig.GetBuiltinTemplateInstallDirPath();
            // Passing a path sets BaseDir, which parses the JSON at once; a missing or unreadable
            // file yields an empty collection instead of an exception.
            StampCategoryCollection builtin = new StampCategoryCollection(dataDir);
            foreach (TemplateCategory tc in builtin)
            {
                // If the built-in file repeats an ID, only its first occurrence registers a path,
                // but AddRange below still adds every built-in category, duplicates included.
                if (!_categoryIdSavedPathDictionary.ContainsKey(tc.id))
                {
                    _categoryIdSavedPathDictionary.Add(tc.id, dataDir);
                }
            }
            // Appends to the shared list without clearing it first, so the result depends on what
            // the list already holds.
            _stampCategories.AddRange(builtin);

            // EdgeUpdaterで取得したカテゴリ情報を読み込む
            IDictionary<string, bool> extTemplateDirPathInfo = UpdateInfoManager.GetInstance().GetExtTemplateDirPathInfo();
            // A null or empty dictionary leaves only the built-in categories; the keys are
            // directory paths and the bool values are not read for stamps.
            if (extTemplateDirPathInfo != null && extTemplateDirPathInfo.Count > 0)
            {
                foreach (KeyValuePair<string, bool> kvp in extTemplateDirPathInfo)
                {
                    // Each extra directory is parsed the same way as the built-in one, so a
                    // directory without a valid info file adds nothing.
                    StampCategoryCollection alt = new StampCategoryCollection(kvp.Key);
                    foreach (TemplateCategory tc in alt)
                    {
                        // First time this ID is seen: this directory becomes its saved path, used
                        // later for thumbnails, and the category is added unchanged.
                        if (!_categoryIdSavedPathDictionary.ContainsKey(tc.id))
                        {
                            _categoryIdSavedPathDictionary.Add(tc.id, kvp.Key);
                            _stampCategories.Add(tc);
                        }
                        else
                        {
                            // Linear search for the first category already in the list with the
                            // same ID; with duplicate IDs, only that first one receives merged
                            // data.
                            TemplateCategory existingStampCategory = null;
                            foreach (TemplateCategory stampCategory in _stampCategories)
                            {
                                if (stampCategory.id == tc.id)
                                {
                                    existingStampCategory = stampCategory;
                                    break;
                                }
                            }
                            // Merging happens only when both sides agree on HasSubCategory;
                            // otherwise the incoming category is dropped. Example: an existing
                            // leaf "c1" and an incoming "c1" with sub-IDs leaves "c1" unchanged.
                            if (existingStampCategory != null
                                && existingStampCategory.HasSubCategory == tc.HasSubCategory)
                            {
                                // サブカテゴリを持つカテゴリ
                                if (existingStampCategory.HasSubCategory)
                                {
                                    // New sub-IDs go on the end; ones already present are skipped.
                                    // Example: existing [a, b] plus incoming [b, c] gives [a, b,
                                    // c].
                                    foreach (string newsubid in tc.subids)
                                    {
                                        if (!existingStampCategory.subids.Contains(newsubid))
                                        {
                                            existingStampCategory.subids.Add(newsubid);
                                        }
                                    }
                                }
                                // サブカテゴリを持たないカテゴリ
                                else
                                {
                                    // Stamps are matched by fileName only. An added stamp keeps
                                    // the DirPath its own collection gave it, so its file resolves
                                    // in the extra directory, while the category thumbnail still
                                    // comes from the first directory.
                                    foreach (TemplateContentInfo stamp in tc.objects)
                                    {
                                        if (existingStampCategory.objects.Exists(s => s.fileName == stamp.fileName) == false)
                                        {
                                            existingStampCategory.objects.Add(stamp);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every call builds new data objects and reads each root's thumbnail from disk again; the
        /// order follows the merged list.
        /// </summary>
        internal ObservableCollection<StampCategoryData> GetRootCategories()
        {
            ObservableCollection<StampCategoryData> retval = new ObservableCollection<StampCategoryData>();
            foreach (TemplateCategory category in _stampCategories)
            {
                if (category.root)
                {
                    // The stamp file collection starts empty; only ID, name, sub-category flag and
                    // thumbnail are filled in here.
                    retval.Add(new StampCategoryData(category.id, category.Name, new StampFileCollection(), category.HasSubCategory, GetCategoryThumbnailImage(category.thumbnail, category.id)));
                }
            }
            return retval;
        }

        internal ObservableCollection<StampCategoryData> GetSubCategories(string parentId)
        {
            ObservableCollection<StampCategoryData> retval = new ObservableCollection<StampCategoryData>();
            // A null or empty parent ID means the caller gets the root categories instead.
            if (parentId == null || parentId == "")
            {
                return GetRootCategories();
            }

            foreach (TemplateCategory parent in _stampCategories)
            {
                // Only the first category with a matching ID is used. Sub-IDs with no matching
                // category are skipped, and the results follow the order of subids.
                if (parent.id == parentId) // subids には存在しないカテゴリIDが含まれるので、マッチするオブジェクトで更に検索               
                {
                    foreach (string subid in parent.subids)
                    {
                        foreach (TemplateCategory child in _stampCategories)
                        {
                            if (subid == child.id)
                            {
                                retval.Add(new StampCategoryData(child.id, child.Name, new StampFileCollection(), child.HasSubCategory, GetCategoryThumbnailImage(child.thumbnail, child.id)));
                                break;
                            }
                        }
                    }
                    break;
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns the Name of the first category with this ID, or null if none matches.
        /// </summary>
        internal string GetCategoryName(string categoryId)
        {
            foreach (TemplateCategory stampCategory in _stampCategories)
            {
                if (stampCategory.id == categoryId)
                {
                    return stampCategory.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// カテゴリIDから保存先パスを取得する
        /// </summary>
        internal string GetCategorySavedPath(string categoryId)
        {
            // Unknown IDs give null. A null categoryId makes Dictionary.ContainsKey throw
            // ArgumentNullException.
            if (_categoryIdSavedPathDictionary.ContainsKey(categoryId))
            {
                return _categoryIdSavedPathDictionary[categoryId];
            }

            return null;
        }

        /// <summary>
        /// カテゴリのサムネイルを取得する
        /// </summary>
        /// <param name="thumbnailPath"></param>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        private ImageSource GetCategoryThumbnailImage(string thumbnailPath, string categoryId)
        {
            // Every missing piece (path, ID, saved directory, folder, file) ends in null rather
            // than an exception, so callers get categories without images.
            if (string.IsNullOrEmpty(thumbnailPath) || string.IsNullOrEmpty(categoryId))
            {
                return null;
            }

            string savePath = GetCategorySavedPath(categoryId);
            if (string.IsNullOrEmpty(savePath))
            {
                return null;
            }

            string templateThumbnailSaveDir = Path.Combine(savePath, AppConfig.StampsDirName);
            // Example: saved path "D:\data", category "c01" and thumbnail "t.png" give
            // D:\data\<stamps folder>\infofiles\c01\t.png.
            templateThumbnailSaveDir = Path.Combine(templateThumbnailSaveDir, THUMBNAILS_SAVED_DIR_NAME, categoryId);

            if (!Directory.Exists(templateThumbnailSaveDir))
            {
                return null;
            }

            string templateThumbnailPath = Path.Combine(templateThumbnailSaveDir, thumbnailPath);
            if (!File.Exists(templateThumbnailPath))
            {
                return null;
            }

            // With the OnLoad cache option, EndInit decodes the whole image, so the stream can be
            // closed right after and the file is not kept open.
            var image = new System.Windows.Media.Imaging.BitmapImage();
            FileStream fs = System.IO.File.OpenRead(templateThumbnailPath);
            image.BeginInit();
            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            image.StreamSource = fs;
            image.EndInit();
            fs.Close();

            return image;
        }
    }

    /// <summary>
    /// One directory's stamp categories, read from its info JSON; the no-argument constructor gives
    /// an empty list that the manager uses to hold merged results.
    /// </summary>
    class StampCategoryCollection : ObservableCollection<TemplateCategory>
    {
        /// <summary>
        /// File name looked for directly inside the stamps subfolder of BaseDir.
        /// </summary>
        private static readonly string INFO_JSON_FILENAME = "_info.json";

        private DirectoryInfo _baseDir;

        public DirectoryInfo BaseDir
        {
            get { return _baseDir; }
            // Setting BaseDir always reloads, replacing whatever the collection held before.
            set
            {
                _baseDir = value;
                Update();
            }
        }

        /// <summary>
        /// Needs BaseDir to be set; with no base directory this throws, and Update catches that and
        /// leaves the collection empty.
        /// </summary>
        private string StampsDirPath
        {
            get
            {
                return Path.Combine(new string[] { _baseDir.FullName, AppConfig.StampsDirName });
            }
        }

        /// <summary>
        /// Gives null instead of an empty array when there are no categories.
        /// </summary>
        public string[] CategoryIds
        {
            get
            {
                var ids = new List<string>();
                foreach (TemplateCategory category in this)
                {
                    ids.Add(category.id);
                }

                if (ids.Count <= 0)
                {
                    return null;
                }

                return ids.ToArray();
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StampCategoryCollection()
        {
            
        }

        /// <summary>
        /// DirectoryInfo throws on a null or empty path, and this happens before Update's try
        /// block, so the constructor throws.
        /// </summary>
        public StampCategoryCollection(string baseDirPath) : this(new DirectoryInfo(baseDirPath))
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="baseDir">説明ファイルが存在するディレクトリ</param>
        public StampCategoryCollection(DirectoryInfo baseDir)
        {
            // Assigns through the property rather than the field so that Update runs and fills the
            // collection.
            BaseDir = baseDir;
        }

        /// <summary>
        /// Any failure (missing file, bad JSON, wrong version) goes to the catch, and the second
        /// Clear removes categories already added, so the result is all or nothing.
        /// </summary>
        private void Update()
        {
            Clear();
            try
            {
                string jsonpath = Path.Combine(StampsDirPath, INFO_JSON_FILENAME);
                if (!File.Exists(jsonpath))
                {
                    throw new FileNotFoundException();
                }

                // The text is read as UTF-8.
                StreamReader sr = new StreamReader(jsonpath, System.Text.Encoding.GetEncoding(System.Text.Encoding.UTF8.BodyName));
                string jsonStr = sr.ReadToEnd();
                sr.Close();

                TemplateCategoryRoot json = Newtonsoft.Json.JsonConvert.DeserializeObject<TemplateCategoryRoot>(jsonStr);
                // Only a file whose version equals CurrentVersion exactly is accepted; older and
                // newer files both end up as an empty collection.
                if (json.version < TemplateCategoryRoot.CurrentVersion || json.version > TemplateCategoryRoot.CurrentVersion)
                {
                    throw new Exception();
                }
                if (json != null && json.categories != null)
                {
                    // データ元ディレクトリをカテゴリに保持しておく
                    foreach (TemplateCategory category in json.categories)
                    {
                        // Each stamp records the directory it came from, so it keeps its origin
                        // after being merged into a category from another source.
                        if (category.objects != null)
                        {
                            foreach (TemplateContentInfo stamp in category.objects)
                            {
                                stamp.DirPath = this.BaseDir.FullName;
                            }
                        }
                        Add(category);
                    }
                }
            }
            catch
            {
                Clear();
            }
        }

        /// <summary>
        /// 指定されたカテゴリのスタンプのパラメータ情報配列を返します。
        /// </summary>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        public TemplateContentInfo[] GetTemplatesContentInfo(string categoryId)
        {
            // The first category with this ID is used; null is returned both for an unknown ID and
            // for a category without an objects list.
            TemplateCategory rCategory = this.FirstOrDefault(c => c.id == categoryId);

            if (rCategory == null)
            {
                return null;
            }

            return rCategory.objects?.ToArray();
        }
    }

    /// <summary>
    /// スタンプカテゴリの新規作成など(UI上でのID払い出しなど)では使用しないこと
    /// スタンプカテゴリ情報 (データバインディング用)
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
    class StampCategoryData : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Fields behind the bindable properties; each setter raises PropertyChanged with the
        /// property's name.
        /// </summary>
        private string _categoryId;

        private string _categoryName;

        private StampFileCollection _stampFiles;

        private bool _hasSubCategories;

        private ImageSource _imageSource;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to no local before calling it; it passes the name exactly as given,
        /// so the strings must match the property names for bindings to update.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public string CategoryId
        {
            get
            {
                return _categoryId;
            }
            set
            {
                _categoryId = value;
                NotifyPropertyChanged("CategoryId");
            }
        }

        public string CategoryName
        {
            get
            {
                return _categoryName;
            }
            set
            {
                _categoryName = value;
                NotifyPropertyChanged("CategoryName");
            }
        }

        public StampFileCollection StampFiles
        {
            get
            {
                return _stampFiles;
            }
            set
            {
                _stampFiles = value;
                NotifyPropertyChanged("StampFiles");
            }
        }

        public bool HasSubCategories
        {
            get
            {
                return _hasSubCategories;
            }
            set
            {
                _hasSubCategories = value;
                NotifyPropertyChanged("HasSubCategories");
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                _imageSource = value;
                NotifyPropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// スタンプカテゴリ情報を生成します。
        /// </summary>
        /// <param name="categoryId">カテゴリID</param>
        /// <param name="categoryName">カテゴリ名</param>
        /// <param name="stampFiles">スタンプファイル情報コレクション</param>
        /// <param name="hasSubCategories">サブカテゴリの有無</param>
        /// <param name="imageSource">カテゴリサムネイル画像</param>
        /// <remarks>サブカテゴリが存在し、スタンプファイル情報にnullが入る場合、<see cref="HasSubCategories"/>は必ずtrueとする</remarks>
        public StampCategoryData(string categoryId, string categoryName , StampFileCollection stampFiles, bool hasSubCategories, ImageSource imageSource)
        {
            // 親カテゴリの場合、スタンプファイル情報は無く、CategoryIdはnullもしくは空白文字
            this._categoryId = categoryId;
            // Fields are set directly, not through the properties, so no PropertyChanged events
            // fire while the object is built.
            this._categoryName = categoryName;
            this._stampFiles = stampFiles;
            this._hasSubCategories = hasSubCategories;
            this._imageSource = imageSource;
        }
    }
}
