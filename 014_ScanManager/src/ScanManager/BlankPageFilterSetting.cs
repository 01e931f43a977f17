/*
 * Holds the blank-page detection setting used for separation, stores it in one INI section, and
 * turns it into an imaging filter loaded from BlankPageFilter.dll. CreateFilter passes only the
 * detection level to the filter; ApplyBacksideOfDuplex is saved and loaded but not handed to the
 * filter here. Load stays compatible with version 1 files by deriving the back-side flag from the
 * level.
 */
namespace ScanManager
{
    using System;
    using Mivolix.Imaging.Filter;

    /// <summary>
    /// 白紙検出フィルタ設定クラス
    /// </summary>
    public class BlankPageFilterSetting : IImageFilterSetting
    {
        /// <summary>
        /// Shared by every instance. Save writes it as the section's TypeId, and
        /// SeparationFilterFactory uses it to map that section back to this class.
        /// </summary>
        private static readonly Guid typeId = new Guid("1FE376E5-5B85-4C28-BA2A-2636CE21B435");

        /// <summary>
        /// 白紙レベル
        /// </summary>
        public BlankPageDetectionLevel DetectionLevel { get; set; }

        /// <summary>
        /// 両面スキャン時に裏面にも適用する
        /// </summary>
        public bool ApplyBacksideOfDuplex { get; set; }

        /// <summary>
        /// ユニークキー
        /// </summary>
        public Guid IndexKey
        {
            get;
            private set;
        }

        /// <summary>
        /// ユニークキー生成
        /// </summary>
        public void CreateUniqueIndexKey()
        {
            // Gives a new random value on each call. Clone does not copy it, so a clone keeps
            // Guid.Empty until this is called on it.
            this.IndexKey = Guid.NewGuid();
        }

        private IImageFilter filter;
        /// <summary>
        /// フィルター生成
        /// </summary>
        /// <returns>フィルター</returns>
        public virtual IImageFilter CreateFilter()
        {
            this.filter = (IImageFilter)ProjectUtility.CreateInstance("BlankPageFilter.dll", "Mivolix.Imaging.Filter.BlankPageFilter");
            // The enum is sent as its integer value. A new filter instance is created and stored
            // in the field on every call, so nothing carries over from an earlier call.
            this.filter.SetFilterProperty("Prop_DetectionLevel", (int)this.DetectionLevel);
            return this.filter;
        }

        /// <summary>
        /// TypeId
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return typeId;
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="fileName">保存ファイル名</param>
        /// <param name="sectionName">保存セクション名</param>
        public void Save(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            // The existing file is loaded before the keys are set and saved, because
            // JobSeparationSetting.Save has each item write into the same file one after another.
            doc.Load(fileName);
            doc.SetValueAsString(sectionName, "TypeId", this.TypeId.ToString());
            doc.SetValueAsInt(sectionName, "BlankPageDetectionLevel", (int)this.DetectionLevel);
            doc.SetValueAsInt(sectionName, "ApplyBacksideOfDuplex", (this.ApplyBacksideOfDuplex ? 1 : 0));
            doc.Save(fileName);
        }

        /// <summary>
        /// 読み込み
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="sectionName">セクション名</param>
        public void Load(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            // A missing key yields 1. Any number that is not a member of BlankPageDetectionLevel
            // falls back to Low below.
            int levelValue = doc.GetValueAsInt(sectionName, "BlankPageDetectionLevel", 1);

            this.DetectionLevel = BlankPageDetectionLevel.Low;
            if (Enum.IsDefined(typeof(BlankPageDetectionLevel), levelValue))
            {
                this.DetectionLevel = (BlankPageDetectionLevel)levelValue;
            }

            // The file-wide version lives in the General section, and a file without it counts as
            // version 1.
            int version = doc.GetValueAsInt("General", "Version", 1);
            if (version > 1)
            {
                this.ApplyBacksideOfDuplex = (doc.GetValueAsInt(sectionName, "ApplyBacksideOfDuplex", 0) != 0);
            }
            else
            {
                // Version 1 files have no back-side key, so it is turned on whenever detection is
                // active; with Off the current value is kept.
                if (this.DetectionLevel != BlankPageDetectionLevel.Off)
                {
                    this.ApplyBacksideOfDuplex = true;
                }
            }
        }

        /// <summary>
        /// クローン作成
        /// </summary>
        /// <returns>クローン</returns>
        public object Clone()
        {
            return new BlankPageFilterSetting() { DetectionLevel = this.DetectionLevel, ApplyBacksideOfDuplex = this.ApplyBacksideOfDuplex };
        }

        /// <summary>
        /// TypeId取得
        /// </summary>
        /// <returns>TypeId</returns>
        public static Guid GetTypeId()
        {
            return typeId;
        }
    }
}
