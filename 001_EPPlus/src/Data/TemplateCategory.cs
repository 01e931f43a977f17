using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using EPPlus.Util;

namespace EPPlus.Data
{
    /// <summary>
    /// カテゴリ定義(_info.json)のルート。テンプレート・スタンプ・背景パターンで共通。
    /// </summary>
    [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
    public class TemplateCategoryRoot
    {
        public static readonly int CurrentVersion = 1;

        [Newtonsoft.Json.JsonProperty]
        public int version { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public List<TemplateCategory> categories { get; set; }
    }

    /// <summary>
    /// カテゴリ
    /// </summary>
    /// <remarks>
    /// A category holds either sub categories (subids) or contents (objects). root marks the
    /// categories of the top level. function is the kind of template ("LA", "DL", "PA", ...).
    /// </remarks>
    [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
    public class TemplateCategory
    {
        [Newtonsoft.Json.JsonProperty]
        public string id { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public List<DirectoryCategoryName> names { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public bool root { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public string function { get; set; }

        /// <summary>
        /// Two-letter region codes the category is shown in; null shows it everywhere.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public List<string> countries { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public string thumbnail { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public List<string> subids { get; set; } = new List<string>();

        [Newtonsoft.Json.JsonProperty]
        public List<TemplateContentInfo> objects { get; set; } = new List<TemplateContentInfo>();

        public bool HasSubCategory
        {
            get { return subids != null && subids.Count > 0; }
        }

        /// <summary>
        /// Display name for the current app language, falling back to the first name.
        /// </summary>
        public string Name
        {
            get
            {
                if (names == null || names.Count <= 0)
                {
                    return null;
                }

                string langCode = LanguageUtil.GetMivolixLanguageCode();
                return names.FirstOrDefault(n => n.lang == langCode)?.name ?? names[0].name;
            }
        }
    }

    /// <summary>
    /// カテゴリに属するテンプレート(スタンプ・背景パターン)1件
    /// </summary>
    [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
    public class TemplateContentInfo
    {
        [Newtonsoft.Json.JsonProperty]
        public string fileName { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public string thumbnail { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public List<string> paperSizeIds { get; set; } = new List<string>();

        /// <summary>
        /// The base directory the entry was read from.
        /// </summary>
        public string DirPath { get; set; }

        /// <summary>
        /// The entry comes from a directory whose template files are downloaded on demand.
        /// </summary>
        internal bool NeedsDownload { get; set; }
    }

    /// <summary>
    /// Holds the template categories read from _info.json under &lt;baseDir&gt;\&lt;TemplatesDirName&gt;.
    /// </summary>
    public class TemplateCategoryCollection : ObservableCollection<TemplateCategory>
    {
        private static readonly string INFO_JSON_FILENAME = "_info.json";

        public TemplateCategoryCollection()
        {
        }

        /// <param name="baseDirPath">The directory holding the templates folder.</param>
        /// <param name="needsDownload">The template files of this directory are downloaded on demand.</param>
        public TemplateCategoryCollection(string baseDirPath, bool needsDownload)
        {
            Load(baseDirPath, needsDownload);
        }

        /// <summary>
        /// Like the stamp categories, any failure (no file, bad JSON, another version) leaves the
        /// collection empty.
        /// </summary>
        private void Load(string baseDirPath, bool needsDownload)
        {
            try
            {
                string jsonPath = Path.Combine(baseDirPath, AppConfig.TemplatesDirName, INFO_JSON_FILENAME);
                if (!File.Exists(jsonPath))
                {
                    throw new FileNotFoundException();
                }

                string jsonStr = File.ReadAllText(jsonPath, System.Text.Encoding.UTF8);
                TemplateCategoryRoot json = Newtonsoft.Json.JsonConvert.DeserializeObject<TemplateCategoryRoot>(jsonStr);
                if (json == null || json.version != TemplateCategoryRoot.CurrentVersion)
                {
                    throw new Exception();
                }
                if (json.categories != null)
                {
                    foreach (TemplateCategory category in json.categories)
                    {
                        if (category.objects != null)
                        {
                            foreach (TemplateContentInfo template in category.objects)
                            {
                                template.DirPath = baseDirPath;
                                template.NeedsDownload = needsDownload;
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
        /// 指定されたカテゴリのテンプレート情報配列を返します。
        /// </summary>
        /// <returns>null for an unknown id or a category without objects.</returns>
        public TemplateContentInfo[] GetTemplatesContentInfo(string categoryId)
        {
            TemplateCategory category = this.FirstOrDefault(c => c.id == categoryId);
            return category?.objects?.ToArray();
        }
    }
}
