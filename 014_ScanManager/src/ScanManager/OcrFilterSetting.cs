/*
 * Wraps an OcrSetting that drives OCR-based separation and turns it into a filter loaded from
 * OCRFilter.dll. CreateFilter makes a new filter on each call. It translates the setting's mode,
 * area, font type and character-class flags into the filter's named properties. Persistence writes
 * TypeId itself and leaves the rest of the section to OcrSetting.
 */
namespace ScanManager
{
    using System;

    /// <summary>
    /// OCR用フィルター設定クラス
    /// </summary>
    public class OcrFilterSetting : IImageFilterSetting
    {
        /// <summary>
        /// Save writes this as TypeId, and SeparationFilterFactory matches it to recreate this
        /// class.
        /// </summary>
        private static readonly Guid typeId = new Guid("1372EBA2-8927-4F88-88E6-77AF2395E300");

        /// <summary>
        /// OCR設定
        /// </summary>
        public OcrSetting OcrSettings { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OcrFilterSetting()
        {
            this.OcrSettings = new OcrSetting();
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

        /// <summary>
        /// Holds the most recent filter returned by CreateFilter.
        /// </summary>
        private Mivolix.Imaging.Filter.IImageFilter filter;
        /// <summary>
        /// フィルター生成
        /// </summary>
        /// <returns>作成したフィルター</returns>
        public virtual Mivolix.Imaging.Filter.IImageFilter CreateFilter()
        {
            // A new instance replaces the stored one on every call; nothing is reused from a
            // previous call.
            this.filter = (Mivolix.Imaging.Filter.IImageFilter)ProjectUtility.CreateInstance("OCRFilter.dll", "Mivolix.Imaging.Filter.OCRFilter");

            // Only the multi-language properties are guarded. A failure there is ignored and the
            // later properties are still set, but failures in the later calls propagate to the
            // caller.
            try
            {
                if (this.OcrSettings.OcrMode == OcrMode.MultiLang)
                {
                    filter.SetFilterProperty("EngineMode", "MultiLanguageOcr");
                    filter.SetFilterProperty("Language", (int)this.OcrSettings.Language);
                }
            }
            catch
            {
                // ignore
            }

            this.filter.SetFilterProperty("DetectAllArea_Enabled", this.OcrSettings.DetectAllArea);
            this.filter.SetFilterProperty("TargetArea", this.OcrSettings.TargetArea);

            // The filter takes a number here: OCR-A maps to 0 and every other font type maps to
            // 1.
            if (this.OcrSettings.FontType == OcrFontType.OCRA)
            {
                this.filter.SetFilterProperty("OcrMode", 0);
            }
            else
            {
                this.filter.SetFilterProperty("OcrMode", 1);
            }

            // AllCharacterType_Enabled is true only when TargetCharacter equals exactly these four
            // flags, and the four per-class keys are set from the single flags in any case. For
            // example, Numeric | Symbol gives All false, Numeric and Symbol true, and both
            // alphabets false.
            var allcharmode = OcrTargetCharacter.SmallAlphabet | OcrTargetCharacter.CapitalAlphabet | OcrTargetCharacter.Numeric | OcrTargetCharacter.Symbol;
            this.filter.SetFilterProperty("AllCharacterType_Enabled", this.OcrSettings.TargetCharacter == allcharmode);
            this.filter.SetFilterProperty("NumericCharacter_Enabled", (this.OcrSettings.TargetCharacter & OcrTargetCharacter.Numeric) != 0);
            this.filter.SetFilterProperty("SmallAlphabetType_Enabled", (this.OcrSettings.TargetCharacter & OcrTargetCharacter.SmallAlphabet) != 0);
            this.filter.SetFilterProperty("CapitalAlphabetCharacter_Enabled", (this.OcrSettings.TargetCharacter & OcrTargetCharacter.CapitalAlphabet) != 0);
            this.filter.SetFilterProperty("SymbolCharacter_Enabled", (this.OcrSettings.TargetCharacter & OcrTargetCharacter.Symbol) != 0);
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
            doc.Load(fileName);
            doc.SetValueAsString(sectionName, "TypeId", this.TypeId.ToString());
            doc.Save(fileName);

            // OcrSetting writes its own keys into the same section after TypeId has been saved.
            this.OcrSettings.Save(fileName, sectionName);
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

            // The OcrSetting constructor rebuilds the whole object from this file and section,
            // replacing the previous one.
            this.OcrSettings = new OcrSetting(fileName, sectionName);
        }

        /// <summary>
        /// クローン作成
        /// </summary>
        /// <returns>クローン</returns>
        public object Clone()
        {
            // Options are copied through OcrSetting's copy constructor. The stored filter and
            // IndexKey are not carried over.
            return new OcrFilterSetting() { OcrSettings = new OcrSetting(this.OcrSettings) };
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
