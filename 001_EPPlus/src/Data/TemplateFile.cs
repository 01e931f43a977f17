using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

using EPPlus.Util;

namespace EPPlus.Data
{
    /// <summary>
    /// テンプレート一覧の1件(テンプレートブラウザの項目)
    /// </summary>
    /// <remarks>
    /// A template of category C in base directory D is D\templates\C\&lt;TemplateFile&gt;, its
    /// thumbnail D\templates\infofiles\C\&lt;thumbnail&gt;. GroupName is the name of D, the folder a
    /// downloaded template goes to.
    /// </remarks>
    public class TemplateId
    {
        public TemplateId(TemplateContentInfo info, string categoryId)
        {
            CategoryId = categoryId;
            TemplateFile = info.fileName;
            TemplateSize = info.paperSizeIds ?? new List<string>();
            GroupName = Path.GetFileName(info.DirPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            TemplateDirPath = Path.Combine(info.DirPath, AppConfig.TemplatesDirName, categoryId);
            ThumbnailPath = string.IsNullOrEmpty(info.thumbnail) ? null
                : Path.Combine(info.DirPath, AppConfig.TemplatesDirName, AppConfig.TemplateThumbnailsDirName, categoryId, info.thumbnail);
            IsDownloaded = !info.NeedsDownload || File.Exists(Path.Combine(TemplateDirPath, TemplateFile));
        }

        public string CategoryId { get; }

        /// <summary>
        /// The file name of the template.
        /// </summary>
        public string TemplateFile { get; }

        public string TemplateDirPath { get; }

        public string GroupName { get; }

        public string ThumbnailPath { get; }

        /// <summary>
        /// The paper size ids the template offers.
        /// </summary>
        public IEnumerable<string> TemplateSize { get; }

        public bool IsDownloaded { get; set; }
    }

    /// <summary>
    /// The templates of one category, in the order of the category file.
    /// </summary>
    public class TemplateIdCollection : ObservableCollection<TemplateId>
    {
        public TemplateIdCollection()
        {
        }

        public TemplateIdCollection(string categoryId)
        {
            var infos = TemplateCategoryManager.GetInstance().TemplateCategories.GetTemplatesContentInfo(categoryId);
            if (infos == null)
            {
                return;
            }
            foreach (var info in infos)
            {
                Add(new TemplateId(info, categoryId));
            }
        }
    }

    /// <summary>
    /// 選択中のテンプレートファイルと用紙
    /// </summary>
    public class TemplateFile
    {
        public TemplateFile(string templateId, string paperSizeId, int? orientationId, string templateFilePath,
            string categoryId, string thumbnailPath, bool isDownloaded)
        {
            TemplateId = templateId;
            PaperSizeId = paperSizeId;
            OrientationId = orientationId;
            TemplateFilePath = templateFilePath;
            CategoryId = categoryId;
            ThumbnailPath = thumbnailPath;
            IsDownloaded = isDownloaded;
        }

        public string TemplateId { get; set; }

        public string PaperSizeId { get; set; }

        /// <summary>
        /// 0: portrait, 1: landscape
        /// </summary>
        public int? OrientationId { get; set; }

        public string TemplateFilePath { get; set; }

        public string CategoryId { get; set; }

        public string ThumbnailPath { get; set; }

        public bool IsDownloaded { get; set; }
    }

    /// <summary>
    /// The template chosen on the layout page, kept for the editor.
    /// </summary>
    public class TemplateFileInfo
    {
        private static TemplateFileInfo _instance = null;

        public static TemplateFileInfo GetInstance()
        {
            if (_instance == null)
            {
                _instance = new TemplateFileInfo();
            }
            return _instance;
        }

        public TemplateFile TemplateFile { get; set; }

        public bool IsSelected => TemplateFile != null;
    }
}
