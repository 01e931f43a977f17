/*
 * Collects background choices. A singleton reads the pattern categories from _info.json in the
 * built-in template folder and in each fetched template folder, and hands out new root category
 * objects for binding. BackgroundPatternCollection.Create then fills the list for one category on
 * request: the fixed solid colours, the pattern file paths resolved through the singleton, or the
 * files in the user's custom background folder. Each pattern read from a file records the folder
 * it came from, so its path is built under that folder.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;

using EPPlus.Util;

namespace EPPlus.Data
{
    /// <summary>
    /// 背景パターンのカテゴリ情報取得/管理
    /// </summary>
    /// <remarks>
    /// The root categories are, in order: the solid colours, the pattern categories read from
    /// _info.json under &lt;base&gt;\&lt;BgPatternsDirName&gt; of the built-in and the fetched
    /// directories (the first directory to supply an id owns it), and the user's own images.
    /// </remarks>
    public class BackgroundPatternCategoryManager
    {
        private static readonly string INFO_JSON_FILENAME = "_info.json";

        /// <summary>
        /// Created on the first GetInstance call and then kept. Categories are read only at that
        /// point, so files added later are not seen by this instance.
        /// </summary>
        private static BackgroundPatternCategoryManager _instance = null;

        /// <summary>
        /// The merged categories in load order, each id appearing once.
        /// </summary>
        private List<TemplateCategory> _patternCategories = new List<TemplateCategory>();

        private BackgroundPatternCategoryManager()
        {
            var dirPaths = new List<string> { AppConfig.GetBuiltinTemplateInstallDirPath() };
            // The result may be null, in which case only the built-in folder is read. Only the
            // keys, the folder paths, are used.
            var extTemplateDirPathInfo = UpdateInfoManager.GetInstance().GetExtTemplateDirPathInfo();
            if (extTemplateDirPathInfo != null)
            {
                dirPaths.AddRange(extTemplateDirPathInfo.Keys);
            }

            foreach (string dirPath in dirPaths)
            {
                foreach (TemplateCategory category in ReadCategories(dirPath))
                {
                    // A later folder's category whose id is already taken is dropped whole,
                    // patterns included. For example, id "x" in both the built-in and a fetched
                    // folder keeps only the built-in patterns.
                    if (!_patternCategories.Any(o => o.id == category.id))
                    {
                        _patternCategories.Add(category);
                    }
                }
            }
        }

        public static BackgroundPatternCategoryManager GetInstance()
        {
            if (_instance == null)
            {
                // Lazily created; every caller shares the categories read by this one instance.
                _instance = new BackgroundPatternCategoryManager();
            }
            return _instance;
        }

        /// <summary>
        /// New binding objects are built on every call; the pattern lists start empty.
        /// </summary>
        public ObservableCollection<BackgroundPatternCategoryData> GetRootCategories()
        {
            var roots = new ObservableCollection<BackgroundPatternCategoryData>();
            roots.Add(new BackgroundPatternCategoryData(BackgroundPatternCategoryData.PatternType.SolidColor, null, false));
            // Only categories marked root appear here. Their HasSubCategory flag is passed on as
            // HasSubCategories.
            foreach (TemplateCategory category in _patternCategories.Where(o => o.root))
            {
                roots.Add(new BackgroundPatternCategoryData(BackgroundPatternCategoryData.PatternType.Pattern, category.id, category.HasSubCategory));
            }
            roots.Add(new BackgroundPatternCategoryData(BackgroundPatternCategoryData.PatternType.Original, null, false));
            return roots;
        }

        /// <summary>
        /// The pattern files of a category: &lt;base&gt;\&lt;BgPatternsDirName&gt;\&lt;id&gt;\&lt;file name&gt;.
        /// </summary>
        internal IEnumerable<string> GetPatternFilePaths(string categoryId)
        {
            // The lookup uses the merged list, so patterns come only from the folder that owned
            // the id. An unknown id, or a category without an objects list, gives no paths.
            var category = _patternCategories.FirstOrDefault(o => o.id == categoryId);
            if (category?.objects == null)
            {
                return Enumerable.Empty<string>();
            }
            // For example, a pattern stamped with folder C:\T, in category "flowers" with file
            // name "a.png", gives C:\T\<BgPatternsDirName>\flowers\a.png.
            return category.objects.Select(o => Path.Combine(o.DirPath, AppConfig.BgPatternsDirName, categoryId, o.fileName));
        }

        /// <summary>
        /// A missing or unreadable file, or another version, gives no categories.
        /// </summary>
        private static IEnumerable<TemplateCategory> ReadCategories(string dirPath)
        {
            try
            {
                string jsonPath = Path.Combine(dirPath, AppConfig.BgPatternsDirName, INFO_JSON_FILENAME);
                if (!File.Exists(jsonPath))
                {
                    return Enumerable.Empty<TemplateCategory>();
                }
                var json = Newtonsoft.Json.JsonConvert.DeserializeObject<TemplateCategoryRoot>(File.ReadAllText(jsonPath, System.Text.Encoding.UTF8));
                // A version that is not exactly CurrentVersion, older or newer, is treated like a
                // missing file.
                if (json?.categories == null || json.version != TemplateCategoryRoot.CurrentVersion)
                {
                    return Enumerable.Empty<TemplateCategory>();
                }
                foreach (var category in json.categories)
                {
                    // DirPath does not come from the JSON; it is set here so that
                    // GetPatternFilePaths knows each pattern's folder. A category with no objects
                    // list is kept but has no patterns.
                    foreach (var pattern in category.objects ?? new List<TemplateContentInfo>())
                    {
                        pattern.DirPath = dirPath;
                    }
                }
                return json.categories;
            }
            catch
            {
                // Any read or parse error drops only this folder's categories; the other folders
                // are still read.
                return Enumerable.Empty<TemplateCategory>();
            }
        }
    }

    /// <summary>
    /// 背景パターンのカテゴリ (データバインディング用)
    /// </summary>
    public class BackgroundPatternCategoryData
    {
        /// <summary>
        /// Chooses which source Create fills a category from.
        /// </summary>
        public enum PatternType
        {
            SolidColor,
            Pattern,
            Original,
        }

        public BackgroundPatternCategoryData(PatternType type, string categoryId, bool hasSubCategories)
        {
            Type = type;
            CategoryId = categoryId;
            HasSubCategories = hasSubCategories;
        }

        public PatternType Type { get; }

        public string CategoryId { get; }

        public bool HasSubCategories { get; }

        /// <summary>
        /// The constructor does not set this. BackgroundPatternCollection.Create builds a value of
        /// this type from Type and CategoryId.
        /// </summary>
        public BackgroundPatternCollection BgPatternFiles { get; set; }
    }

    /// <summary>
    /// The backgrounds of one category.
    /// </summary>
    public class BackgroundPatternCollection : ObservableCollection<BackgroundPatternBase>
    {
        /// <summary>
        /// The colours offered as solid backgrounds.
        /// </summary>
        private static readonly Color[] SolidColors =
        {
            Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF),
            Color.FromArgb(0xFF, 0x00, 0x00, 0x00),
            Color.FromArgb(0xFF, 0x80, 0x80, 0x80),
            Color.FromArgb(0xFF, 0xFF, 0x00, 0x00),
            Color.FromArgb(0xFF, 0xFF, 0xA5, 0x00),
            Color.FromArgb(0xFF, 0xFF, 0xFF, 0x00),
            Color.FromArgb(0xFF, 0x00, 0x80, 0x00),
            Color.FromArgb(0xFF, 0x00, 0x00, 0xFF),
            Color.FromArgb(0xFF, 0x80, 0x00, 0x80),
            Color.FromArgb(0xFF, 0xFF, 0xC0, 0xCB),
            Color.FromArgb(0xFF, 0xAD, 0xD8, 0xE6),
            Color.FromArgb(0xFF, 0xF5, 0xF5, 0xDC),
        };

        /// <summary>
        /// Builds a new collection on every call. categoryId matters only for Pattern, and a type
        /// outside the three cases gives an empty collection.
        /// </summary>
        public static BackgroundPatternCollection Create(BackgroundPatternCategoryData.PatternType type, string categoryId)
        {
            var collection = new BackgroundPatternCollection();
            switch (type)
            {
                case BackgroundPatternCategoryData.PatternType.SolidColor:
                    // One entry per colour, in the order of SolidColors.
                    foreach (var color in SolidColors)
                    {
                        collection.Add(new SolidColorBackgroundPattern(color));
                    }
                    break;
                case BackgroundPatternCategoryData.PatternType.Pattern:
                    foreach (var path in BackgroundPatternCategoryManager.GetInstance().GetPatternFilePaths(categoryId))
                    {
                        collection.Add(new BackgroundPattern(path));
                    }
                    break;
                case BackgroundPatternCategoryData.PatternType.Original:
                    // The user's own images, added through the settings control.
                    string dirPath = Path.Combine(UpdateInfoManager.GetInstance().TemplatesBaseDir,
                        AppConfig.CustomDataDirName, AppConfig.CustomBackgroundDirName);
                    // A missing folder gives an empty list. Every file in the folder is offered
                    // whatever its extension, sorted by full path.
                    if (Directory.Exists(dirPath))
                    {
                        foreach (var path in Directory.GetFiles(dirPath).OrderBy(o => o))
                        {
                            collection.Add(new OriginalBackgroundPattern(path));
                        }
                    }
                    break;
            }
            return collection;
        }
    }

    /// <summary>
    /// 背景(単色・パターン・ユーザー画像)
    /// </summary>
    public abstract class BackgroundPatternBase
    {
    }

    public class SolidColorBackgroundPattern : BackgroundPatternBase
    {
        public SolidColorBackgroundPattern(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    /// <summary>
    /// A pattern file path taken from a category folder.
    /// </summary>
    public class BackgroundPattern : BackgroundPatternBase
    {
        public BackgroundPattern(string bgPatternFilePath)
        {
            BgPatternFilePath = bgPatternFilePath;
        }

        public string BgPatternFilePath { get; }
    }

    /// <summary>
    /// A file path from the user's custom background folder.
    /// </summary>
    public class OriginalBackgroundPattern : BackgroundPatternBase
    {
        public OriginalBackgroundPattern(string bgPatternFilePath)
        {
            BgPatternFilePath = bgPatternFilePath;
        }

        public string BgPatternFilePath { get; }
    }
}
