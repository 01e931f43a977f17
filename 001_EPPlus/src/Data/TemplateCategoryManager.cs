/*
 * Manages template categories the same way stamp categories are managed: one lazily created
 * instance merges the built-in directory and the extra directories from UpdateInfoManager by
 * category ID. It also records the first source directory for each ID. Root categories are
 * filtered by the current region, and each item becomes a bindable TemplateCategoryData with a
 * thumbnail. GetPaperSizeIds collects the distinct paper size IDs used by a category's templates.
 * Fixed paths point to two built-in templates, LA_SP and LA_FL, and their PNG thumbnails. The JSON
 * model classes at the end describe update directory data; their Name property picks a display
 * name by language.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Linq;

using EPPlus.Util;

using System.Xml.Serialization;

namespace EPPlus.Data
{
    /// <summary>
    /// 簡単にはがきテンプレートカテゴリ情報取得/管理
    /// </summary>
    /// <remarks>
    /// スタンプテンプレートの取得とキャッシュ、フィルタリングについては、
    /// StampCategoryManagerを参照の予定。
    /// </remarks>
    public class TemplateCategoryManager
    {
        /// <summary>
        /// Folder and base file name of the built-in photo print template; the file name adds
        /// AppConfig.TemplateFileNameExtension and the thumbnail adds ".png".
        /// </summary>
        private static readonly string PHOTOPRINT_TEMPLATE_FOLDERNAME = "LA_SP";
        public static readonly string PHOTOPRINT_TEMPLATE_FILENAME_WITHOUT_EXTENSION = "LA_SP";

        /// <summary>
        /// Built when the class is first used, from the base name, a dot and the configured
        /// template extension.
        /// </summary>
        private static readonly string PHOTOPRINT_TEMPLATE_FILENAME = PHOTOPRINT_TEMPLATE_FILENAME_WITHOUT_EXTENSION + "." + AppConfig.TemplateFileNameExtension;
        private static readonly string PHOTOPRINT_TEMPLATE_THUMBNAIL_FILENAME = PHOTOPRINT_TEMPLATE_FILENAME_WITHOUT_EXTENSION + "." + "png";

        /// <summary>
        /// Folder and base file name of the built-in empty-page template, put together the same way
        /// as LA_SP.
        /// </summary>
        public static readonly string PHOTOPRINT_TEMPLATE_EMPTY_FOLDERNAME = "LA_FL";
        public static readonly string PHOTOPRINT_TEMPLATE_EMPTY_FILENAME_WITHOUT_EXTENSION = "LA_FL";

        private static readonly string PHOTOPRINT_TEMPLATE_EMPTY_FILENAME = PHOTOPRINT_TEMPLATE_EMPTY_FILENAME_WITHOUT_EXTENSION + "." + AppConfig.TemplateFileNameExtension;
        private static readonly string PHOTOPRINT_TEMPLATE_EMPTY_THUMBNAIL_FILENAME = PHOTOPRINT_TEMPLATE_EMPTY_FILENAME_WITHOUT_EXTENSION + "." + "png";

        /// <summary>
        /// Shared instance, created on the first GetInstance call.
        /// </summary>
        private static TemplateCategoryManager _instance = null;

        /// <summary>
        /// データ元ディレクトリとファイルなしモデルのカテゴリIDのペア
        /// </summary>
        private Dictionary<string, string> _categoryIdSavedPathDictionary = new Dictionary<string, string>();

        /// <summary>
        /// テンプレートカテゴリ一覧
        /// </summary>
        private TemplateCategoryCollection _templateCategories = new TemplateCategoryCollection();

        /// <summary>
        /// Private so instances come only from GetInstance; all template sources are loaded here.
        /// </summary>
        private TemplateCategoryManager()
        {
            Initialize();
        }

        /// <summary>
        /// The first call loads and merges every source; later calls return the same merged data.
        /// </summary>
        public static TemplateCategoryManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new TemplateCategoryManager();
            }

            return _instance;
        }

        /// <summary>
        /// Returns the live merged collection, which GetPaperSizeIds also queries directly.
        /// </summary>
        internal TemplateCategoryCollection TemplateCategories
        {
            get
            {
                return _templateCategories;
            }
        }

        /// <summary>
        /// Built-in categories go first, so they keep the saved path for their IDs, and extra
        /// directories with the same IDs can only add to them.
        /// </summary>
        internal void Initialize()
        {
            string dataDir = AppConfig.GetBuiltinTemplateInstallDirPath();
            // The built-in directory is always loaded with the flag set to false; extra
            // directories pass their own flag from the update dictionary.
            TemplateCategoryCollection builtin = new TemplateCategoryCollection(dataDir, false);
            foreach (TemplateCategory tc in builtin)
            {
                if (!_categoryIdSavedPathDictionary.ContainsKey(tc.id))
                {
                    _categoryIdSavedPathDictionary.Add(tc.id, dataDir);
                }
            }
            // AddRange includes duplicate built-in IDs, even though only the first one registered
            // a path above.
            _templateCategories.AddRange(builtin);

            // EdgeUpdaterで取得したカテゴリ情報を読み込む
            IDictionary<string, bool> extTemplateDirPathInfo = UpdateInfoManager.GetInstance().GetExtTemplateDirPathInfo();
            // A null or empty dictionary means only built-in templates are available.
            if (extTemplateDirPathInfo != null && extTemplateDirPathInfo.Count > 0)
            {
                foreach (KeyValuePair<string, bool> kvp in extTemplateDirPathInfo)
                {
                    // The dictionary maps each directory path to a flag that is passed through to
                    // TemplateCategoryCollection unchanged.
                    TemplateCategoryCollection alt = new TemplateCategoryCollection(kvp.Key, kvp.Value);
                    foreach (TemplateCategory tc in alt)
                    {
                        if (!_categoryIdSavedPathDictionary.ContainsKey(tc.id))
                        {
                            // A new ID gets this directory as its thumbnail source, and the
                            // category is added as it is.
                            _categoryIdSavedPathDictionary.Add(tc.id, kvp.Key);
                            _templateCategories.Add(tc);
                        }
                        else
                        {
                            // Finds the first category already in the list with the same ID; only
                            // that one receives merged data.
                            TemplateCategory existingTemplateCategory = null;
                            foreach (TemplateCategory templateCategory in _templateCategories)
                            {
                                if (templateCategory.id == tc.id)
                                {
                                    existingTemplateCategory = templateCategory;
                                    break;
                                }
                            }
                            // Categories are merged only when both have the same HasSubCategory
                            // value; when they differ, the incoming definition is ignored
                            // completely.
                            if (existingTemplateCategory != null 
                                && existingTemplateCategory.HasSubCategory == tc.HasSubCategory)
                            {
                                // サブカテゴリを持つカテゴリ
                                if (existingTemplateCategory.HasSubCategory)
                                {
                                    // Adds sub-IDs that are missing and keeps the existing order.
                                    // Example: [x, y] merged with [y, z] gives [x, y, z].
                                    foreach (string newsubid in tc.subids)
                                    {
                                        if (!existingTemplateCategory.subids.Contains(newsubid))
                                        {
                                            existingTemplateCategory.subids.Add(newsubid);
                                        }
                                    }
                                }
                                // サブカテゴリを持たないカテゴリ
                                else
                                {
                                    foreach (TemplateContentInfo template in tc.objects)
                                    {
                                        // Templates count as the same when their fileName matches.
                                        // Example: existing a, b plus incoming b, c adds only c,
                                        // and the added c keeps its own directory.
                                        if (existingTemplateCategory.objects.Exists(t => t.fileName == template.fileName) == false)
                                        {
                                            existingTemplateCategory.objects.Add(template);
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
        /// ルートカテゴリを取得する
        /// </summary>
        /// <returns><see cref="TemplateCategoryData"/>インスタンスのコレクション</returns>
        internal ObservableCollection<TemplateCategoryData> GetRootCategories()
        {
            // Builds new data objects and reloads thumbnails on each call, in merged-list order.
            var roots = new ObservableCollection<TemplateCategoryData>();
            foreach (TemplateCategory category in _templateCategories)
            {
                if (category.root)
                {
                    // 90021・90020対応 start filter country
                    if (category.countries == null ||
						category.countries.Contains(RegionInfo.CurrentRegion.TwoLetterISORegionName))
                    {
                        // The template ID collection starts empty; the country list is passed on
                        // as the same reference.
                        roots.Add(new TemplateCategoryData(category.id, category.function, category.countries, category.Name, 
                            new TemplateIdCollection(), category.HasSubCategory, 
                            GetCategoryThumbnailImage(category.thumbnail, category.id)));
                    }
                    // 90021・90020対応 end
                }
            }

            return roots;
        }

        /// <summary>
        /// サブカテゴリを取得する
        /// </summary>
        /// <param name="parentId">親カテゴリのカテゴリID</param>
        /// <returns>parentId が空白文字、null の場合はルートカテゴリ、サブカテゴリがない場合は空のリストを返す</returns>
        internal ObservableCollection<TemplateCategoryData> GetSubCategories(string parentId)
        {
            var subcats = new ObservableCollection<TemplateCategoryData>();
            // A null or empty parent ID returns the root list, including its country filter.
            if (parentId == null || parentId == "")
            {
                return GetRootCategories();
            }

            foreach (TemplateCategory parent in _templateCategories)
            {
                // Only the first matching parent is used. Sub-IDs with no category are skipped,
                // results follow the order of subids, and no country filter is applied at this
                // level.
                if (parent.id == parentId)
                {
                    // subidsには存在しないカテゴリIDが含まれるので、マッチするオブジェクトで更に検索
                    foreach (string subid in parent.subids)
                    {
                        foreach (TemplateCategory child in _templateCategories)
                        {
                            if (subid == child.id)
                            {
                                subcats.Add(new TemplateCategoryData(child.id, child.function, child.countries, child.Name,
                                    new TemplateIdCollection(), child.HasSubCategory,
                                    GetCategoryThumbnailImage(child.thumbnail, child.id)));
                                break;
                            }
                        }
                    }

                    break;
                }
            }

            return subcats;
        }

        /// <summary>
        /// Returns the Name of the first category with this ID, or null.
        /// </summary>
        internal string GetCategoryName(string categoryId)
        {
            foreach (TemplateCategory templateCategory in _templateCategories)
            {
                if (templateCategory.id == categoryId)
                {
                    return templateCategory.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// カテゴリIDから保存先パスを取得する
        /// </summary>
        internal string GetCategorySavedPath(string categoryId)
        {
            // Unknown IDs give null; a null ID makes the dictionary throw ArgumentNullException.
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
            // Each missing input, directory or file returns null, so categories are still listed,
            // just without images.
            if (string.IsNullOrEmpty(thumbnailPath) || string.IsNullOrEmpty(categoryId))
            {
                return null;
            }

            string savePath = GetCategorySavedPath(categoryId);
            if (string.IsNullOrEmpty(savePath))
            {
                return null;
            }

            // Template thumbnails live under the categories folder and then the template
            // thumbnails folder, a different layout from stamps. Example:
            // D:\data\<categories>\<thumbnails>\c01\t.png.
            string templateThumbnailSaveDir = Path.Combine(savePath, AppConfig.CategoriesDirName, AppConfig.TemplateThumbnailsDirName, categoryId);
            if (!Directory.Exists(templateThumbnailSaveDir))
            {
                return null;
            }

            string templateThumbnailPath = Path.Combine(templateThumbnailSaveDir, thumbnailPath);
            if (!File.Exists(templateThumbnailPath))
            {
                return null;
            }
            
            
                // The OnLoad cache reads all pixels during EndInit, so closing the stream right
                // after is fine and the file is not left locked.
                var image = new System.Windows.Media.Imaging.BitmapImage();
                FileStream fs = System.IO.File.OpenRead(templateThumbnailPath);
                image.BeginInit();
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.StreamSource = fs;
                image.EndInit();
                fs.Close();

                return image;
            
        }

        /// <summary>
        /// テンプレートカテゴリに属するテンプレート情報の用紙サイズIDのリストを返します。
        /// </summary>
        /// <param name="category"></param>
        /// <returns>重複を除いた用紙サイズIDのコレクションを返します。</returns>
        internal IEnumerable<string> GetPaperSizeIds(TemplateCategoryData category)
        {
            // Collects template info from the category itself, or from its direct sub-categories
            // only; deeper levels are not visited.
            var categoryTemplates = new List<TemplateContentInfo>();

            if (category.HasSubCategories)
            {
                // GetSubCategories resolves the sub-IDs against the merged list, so sub-IDs
                // without a category add nothing.
                foreach (TemplateCategoryData subCategory in GetSubCategories(category.CategoryId))
                {
                    categoryTemplates.AddRange(TemplateCategories.GetTemplatesContentInfo(subCategory.CategoryId));
                }
            }
            else
            {
                categoryTemplates.AddRange(TemplateCategories.GetTemplatesContentInfo(category.CategoryId));
            }

            // Flattens every template's paper size list and removes duplicates. Example: templates
            // with [A4, L] and [L, B5] give A4, L, B5.
            return categoryTemplates.SelectMany(info => info.paperSizeIds).Distinct();
        }

        /// <summary>
        /// "LA_SP"フォルダで存在するスタンプ写真テンプレートのファイルパスを返します。
        /// </summary>
        internal static string GetPhotoPrintTemplatePath()
        {
            // Built from the install directory, the templates folder, LA_SP and LA_SP plus the
            // template extension; whether the file exists is not checked.
            return Path.Combine(AppConfig.GetBuiltinTemplateInstallDirPath(), AppConfig.TemplatesDirName, PHOTOPRINT_TEMPLATE_FOLDERNAME, PHOTOPRINT_TEMPLATE_FILENAME);
        }

        /// <summary>
        /// "LA_SP"フォルダで存在するスタンプ写真テンプレートのサムネイルパスを返します。
        /// </summary>
        internal static string GetPhotoPrintTemplateThumbnailPath()
        {
            string dataDir = AppConfig.GetBuiltinTemplateInstallDirPath();
            // The thumbnails folder sits inside the templates folder, and the LA_SP folder inside
            // that, unlike the template file path above.
            return Path.Combine(dataDir, AppConfig.TemplatesDirName, AppConfig.TemplateThumbnailsDirName, PHOTOPRINT_TEMPLATE_FOLDERNAME, 
                PHOTOPRINT_TEMPLATE_THUMBNAIL_FILENAME);
        }

        /// <summary>
        /// "LA_FL"フォルダで存在する空白ページテンプレートのファイルパスを返します。
        /// </summary>
        internal static string GetPhotoPrintEmptyTemplatePath()
        {
            // Same layout as the photo print template, using the LA_FL folder and file name.
            return Path.Combine(AppConfig.GetBuiltinTemplateInstallDirPath(), AppConfig.TemplatesDirName, PHOTOPRINT_TEMPLATE_EMPTY_FOLDERNAME, 
                PHOTOPRINT_TEMPLATE_EMPTY_FILENAME);
        }

        /// <summary>
        /// "LA_FL"フォルダで存在する空白ページテンプレートのサムネイルパスを返します。
        /// </summary>
        internal static string GetPhotoPrintEmptyTemplateThumbnailPath()
        {
            string dataDir = AppConfig.GetBuiltinTemplateInstallDirPath();
            // Thumbnail of the empty-page template: templates folder, thumbnails folder, LA_FL,
            // then LA_FL.png.
            return Path.Combine(dataDir, AppConfig.TemplatesDirName, AppConfig.TemplateThumbnailsDirName, PHOTOPRINT_TEMPLATE_EMPTY_FOLDERNAME, 
                PHOTOPRINT_TEMPLATE_EMPTY_THUMBNAIL_FILENAME);
        }

        /// <summary>
        /// Uses the same LA_SP thumbnail folder as the parameterless overload, but with a file name
        /// supplied by the caller.
        /// </summary>
        internal static string GetPhotoPrintTemplateThumbnailPath(string fileName)
        {
            string dataDir = AppConfig.GetBuiltinTemplateInstallDirPath();
            return Path.Combine(dataDir, AppConfig.TemplatesDirName, AppConfig.TemplateThumbnailsDirName, PHOTOPRINT_TEMPLATE_FOLDERNAME,
                fileName);
        }
    }

    /// <summary>
    /// テンプレートのカテゴリ情報を保持するクラス (データバインディング用)
    /// </summary>
    public class TemplateCategoryData : System.ComponentModel.INotifyPropertyChanged
    {
        private string _categoryId;

        private string _function;

        /// <summary>
        /// Holds the category's country list as given, or null when the category is shown in every
        /// region.
        /// </summary>
        private IEnumerable<string> _countries;

        private string _categoryName;

        /// <remarks>
        /// ファイル順固定するためにリストにしているが、必要がなくなればカウントだけにする
        /// </remarks>
        private TemplateIdCollection _templateFiles;

        private bool _hasSubCategories;

        private ImageSource _imageSource;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so derived classes can change how notifications are raised; the name passed must
        /// match the property for bindings to refresh.
        /// </summary>
        protected virtual void NotifyPropertyChanged(String propertyName)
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

        public string Function
        {
            get
            {
                return _function;
            }
            set
            {
                _function = value;
                NotifyPropertyChanged("Function");
            }
        }

        public IEnumerable<string> Countries
        {
            get
            {
                return _countries;
            }
            set
            {
                _countries = value;
                NotifyPropertyChanged("Countries");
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

        internal TemplateIdCollection TemplateFiles
        {
            get
            {
                return _templateFiles;
            }
            set
            {
                _templateFiles = value;
                NotifyPropertyChanged("TemplateFiles");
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
        /// Internal, so only this assembly creates these; fields are set directly, so no change
        /// events fire during construction.
        /// </summary>
        internal TemplateCategoryData(string categoryId, string function, IEnumerable<string> countries, string categoryName, 
            TemplateIdCollection templateFiles, bool hasSubCategories, ImageSource imageSource)
        {
            this._categoryId = categoryId;
            this._function = function;
            this._countries = countries;
            this._categoryName = categoryName;
            this._templateFiles = templateFiles;
            this._hasSubCategories = hasSubCategories;
            this._imageSource = imageSource;
        }
    }

    /// <summary>
    /// 色々なJSONの"directory"に該当します。
    /// いずれも以下で定めたテキスト構成となります。
    /// ・EdgeUpdaterのJSON
    /// ・スタンプテンプレートの"directory"
    /// </summary>
    [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
    public class UpdatepostcodeRoot
    {
        /// <summary>
        /// Format version constant for this model; nothing in these classes compares formatVersion
        /// against it.
        /// </summary>
        public static readonly int CurrentVersion = 1;

        /// <summary>
        /// formatVersion
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public int formatVersion { get; set; }

        /// <summary>
        /// ディレクトリ名
        /// ディレクトリ名。
        /// NameがnullになるようなJSONでは、このDirectory名をほぼひとしいカテゴリ名として解釈する。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public string directory { get; set; }

        /// <summary>
        /// ディレクトリのversion
        /// ディレクトリのバージョン。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public string version { get; set; }

        /// <summary>
        /// ディレクトリのファイルサイズ
        /// この分類のすべての画像サイズの合計。KB単位。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public int size { get; set; }

        /// <summary>
        /// 表示する国名データ(サーバー側側面)
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public List<string> countries { get; set; }

        /// <summary>
        /// 表示時に何を表示するか
        /// 表示時に何を表示するか。
        /// nullの時はディレクトリ名を表示する。"ja"→日本語、"en"→英語。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public List<DirectoryCategoryName> names { get; set; }

        /// <summary>
        /// 更新しない指示
        /// 更新しない指示。
        /// nullあるいはfalseなら従来通り。
        /// trueになっている場合は当該ファイルの更新を無視する。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public bool? notUpdate { get; set; }

        /// <summary>
        /// Computed only and marked JsonIgnore, so it never appears in the JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Name
        {
            get
            {
                // Uses the language code from LanguageUtil to choose among the localized names.
                string langCode = LanguageUtil.GetMivolixLanguageCode();

                if (names == null || names.Count <= 0)
                {
                    return null;
                }

                // Takes the first entry whose lang equals the app's code. Example:
                // [{en,"Spring"},{ja,"Haru"}] with code "ja" gives "Haru".
                string retval = names.FirstOrDefault(n => n.lang == langCode)?.name;

                // No match, or a matching entry whose name is null, falls back to the first entry.
                // Example: code "fr" gives "Spring".
                if (retval == null)
                {
                    retval = (names != null && names.Count > 0) ? names[0].name : null;
                }

                return retval;
            }
        }
    }

    /// <summary>
    /// Updatepostcode.jsonを定義する。
    /// Updatepostcode.jsonにはカテゴリの指定を行う
    /// EdgeUpdaterからのフェッチ時に、このファイルを取得して、name等を取得したり、各ページディレクトリのjsonを取得する。
    /// </summary>
    [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
    public class UpdateInfoRoot
    {
        /// <summary>
        /// Expected version of the update info file; this class does not check the version itself.
        /// </summary>
        public static readonly int CurrentVersion = 3;

        /// <summary>
        /// 定義ファイルのバージョンです。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public int version { get; set; }


        /// <summary>
        /// 追加で取り込むスタンプのリストのディレクトリです。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public List<UpdateInfo> directories { get; set; }
    }

    /// <summary>
    /// One entry of the update info file's directories list. There is no OptIn attribute, so
    /// Json.NET's default handling applies to its public properties.
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// ディレクトリ名
        /// ディレクトリ名。
        /// NameがnullになるようなJSONでは、このDirectory名をほぼひとしいカテゴリ名として解釈する。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public string directory { get; set; }

        /// <summary>
        /// directoryディレクトリのバージョン
        /// directoryディレクトリのバージョン。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public string version { get; set; }

        /// <summary>
        /// directoryディレクトリのファイルサイズ
        /// directoryディレクトリのファイルサイズ。
        /// この分類のすべての画像サイズの合計。KB単位。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public int size { get; set; }

        /// <summary>
        /// 表示する国名データ(サーバー側側面)
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public List<string> countries { get; set; }



        /// <summary>
        /// 表示時に何を表示するか
        /// 表示時に何を表示するか。
        /// nullの時はディレクトリ名を表示する。"ja"→日本語、"en"→英語。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public List<DirectoryCategoryName> names { get; set; }

        /// <summary>
        /// 更新しない指示
        /// 更新しない指示。
        /// nullあるいはfalseなら従来通り。
        /// trueになっている場合は当該ファイルの更新を無視する。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public bool? notUpdate { get; set; }



        /// <summary>
        /// JsonIgnore keeps this computed name out of the JSON, which matters because this class
        /// does not use OptIn.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Name
        {
            get
            {
                string langCode = LanguageUtil.GetMivolixLanguageCode();

                if (names == null || names.Count <= 0)
                {
                    return null;
                }

                // Looks for the entry matching the app's language code first; a missing entry or a
                // null name falls through to the first entry below.
                string retval = names.FirstOrDefault(n => n.lang == langCode)?.name;

                if (retval == null)
                {
                    // Falls back to the first entry's name, which can itself be null, so callers
                    // must handle a null display name.
                    retval = (names != null && names.Count > 0) ? names[0].name : null;
                }

                return retval;
            }
        }



    }

    /// <summary>
    /// 表示する国名データ
    /// </summary>
    [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
    public class DirectoryCategoryName
    {
        /// <summary>
        /// 表示言語
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public string lang { get; set; }

        /// <summary>
        /// 表示文字列
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public string name { get; set; }
    }
}
