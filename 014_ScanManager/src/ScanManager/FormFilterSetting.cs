/*
 * Wraps a FormSetting that drives form-recognition separation and turns it into a filter loaded
 * from FormFilter.dll. Unlike the other settings, CreateFilter keeps the filter it built. On later
 * calls it pushes the current form options into that same instance through UpdateSettings instead
 * of creating a new one. Here persistence writes only TypeId and leaves the rest of the section to
 * FormSetting.
 */
namespace ScanManager
{
    using System;
    using Mivolix.Imaging.Filter;

    /// <summary>
    /// フォーム用フィルター設定クラス
    /// </summary>
    public class FormFilterSetting : IImageFilterSetting
    {
        private static readonly Guid typeId = new Guid("F9BD37F5-BB69-4246-A212-937026E2489D");

        /// <summary>
        /// フォーム設定
        /// </summary>
        public FormSetting FormSettings { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormFilterSetting()
        {
            this.FormSettings = new FormSetting();
        }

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
            this.IndexKey = Guid.NewGuid();
        }

        private IImageFilter filter;
        /// <summary>
        /// フィルター生成
        /// </summary>
        /// <returns>フィルター</returns>
        public virtual IImageFilter CreateFilter()
        {
            try
            {
                // A cached filter gets only the threshold, rotation, detect-all and per-form flags
                // again; FormDatabasePath is set once, at creation.
                if (filter != null)
                {
                    UpdateSettings(filter);
                    return filter;
                }

                // The instance is stored in the field before its properties are set. If a later
                // step throws, the catch returns null, but the next call takes the update path
                // with that instance.
                filter = (IImageFilter)ProjectUtility.CreateInstance("FormFilter.dll", "Mivolix.Imaging.Filter.FormFilter");

                /* フォーム設定ファイルのパスを決定 */
                string formDBPath = SpecialPath.FormDbPath;

                /* フォーム設定 */
                this.filter.SetFilterProperty("FormDatabasePath", formDBPath);
                // The threshold is passed as an int. Each form in FormIDs gets its own key, made
                // of FormEnabled. followed by the form's Guid.
                this.filter.SetFilterProperty("FormMatchingThreashold", (int)this.FormSettings.Threashold);
                this.filter.SetFilterProperty("AutoRotation", this.FormSettings.AutoRotation);
                this.filter.SetFilterProperty("DetectAll", this.FormSettings.DetectAll);

                foreach (Guid formId in this.FormSettings.FormIDs)
                {
                    this.filter.SetFilterProperty("FormEnabled." + formId.ToString(), this.FormSettings.GetEnableState(formId));
                }

                return this.filter;
            }
            catch
            {
                // ignore
            }

            return null;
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
            doc.Load(fileName);
            doc.SetValueAsString(sectionName, "TypeId", this.TypeId.ToString());
            doc.Save(fileName);

            // Runs after doc.Save, so FormSetting writes its keys into a file that already holds
            // TypeId in this section.
            this.FormSettings.Save(fileName, sectionName);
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

            // Replaces FormSettings with a new FormSetting read from the same file and section.
            this.FormSettings = new FormSetting(fileName, sectionName);
        }

        /// <summary>
        /// クローン作成
        /// </summary>
        /// <returns>クローン</returns>
        public object Clone()
        {
            // Copies the form options through FormSetting's copy constructor. The cached filter
            // and IndexKey are not carried over, so the clone builds its own filter.
            return new FormFilterSetting() { FormSettings = new FormSetting(this.FormSettings) };
        }

        /// <summary>
        /// 直接 フォーム設定正を反映
        /// </summary>
        /// <param name="filter">コントロールフィルター</param>
        internal void UpdateSettings(IImageFilter filter)
        {
            try
            {
                // A failure while setting any property is swallowed, and the properties set before
                // the failure stay applied.
                filter.SetFilterProperty("FormMatchingThreashold", (int)this.FormSettings.Threashold);
                filter.SetFilterProperty("AutoRotation", this.FormSettings.AutoRotation);
                filter.SetFilterProperty("DetectAll", this.FormSettings.DetectAll);

                foreach (Guid formId in this.FormSettings.FormIDs)
                {
                    filter.SetFilterProperty("FormEnabled." + formId.ToString(), this.FormSettings.GetEnableState(formId));
                }
            }
            catch
            {
            }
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
