using System.Collections.ObjectModel;
using System.IO;

using EPPlus.Util;

namespace EPPlus.Data
{
    /// <summary>
    /// スタンプ1件: &lt;base&gt;\&lt;StampsDirName&gt;\&lt;category id&gt;\&lt;file name&gt;
    /// </summary>
    public class StampFile
    {
        public StampFile(string stampFilePath)
        {
            StampFilePath = stampFilePath;
        }

        public string StampFilePath { get; }
    }

    /// <summary>
    /// The stamps of one category, in the order of the category file. Each stamp resolves to the
    /// base directory it was read from.
    /// </summary>
    public class StampFileCollection : ObservableCollection<StampFile>
    {
        public StampFileCollection()
        {
        }

        public StampFileCollection(string categoryId)
        {
            var stamps = StampCategoryManager.GetInstance().StampCategories.GetTemplatesContentInfo(categoryId);
            if (stamps == null)
            {
                return;
            }
            foreach (var stamp in stamps)
            {
                Add(new StampFile(Path.Combine(stamp.DirPath, AppConfig.StampsDirName, categoryId, stamp.fileName)));
            }
        }
    }
}
