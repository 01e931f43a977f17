/*
 * Provides patch-code detection for separation. The setting stores only an ApplyBacksideOfDuplex
 * flag, and CreateFilter returns a new private PatchCodeFilter. That filter runs a
 * PatchCodeRecognizer configured from patchcode_setting.xml next to the executing assembly. After
 * each image it exposes one property whose Text is "<PatchCode>" when a code was recognized, and
 * no property otherwise.
 */
namespace ScanManager
{
    using System;
    using System.IO;
    using Mivolix.Imaging.Filter;
    using Mivolix.DocumentCaptureCore.ImagingCore;
    using JobCore;

    /// <summary>
    /// パッチコード検出フィルタ設定クラス
    /// </summary>
    public class PatchCodeFilterSetting : IImageFilterSetting
    {
        private static readonly Guid typeId = new Guid("3012FFEC-E49D-4B62-A8B3-F2FE455F49BD");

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
            // Each call builds a new filter, which reads the XML settings file again.
            this.filter = new PatchCodeFilter();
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
        /// Saved, loaded and cloned, but not passed to the filter here.
        /// </summary>
        public bool ApplyBacksideOfDuplex { get; set; }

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
            // Any non-zero value reads as true, and a missing key reads as false.
            this.ApplyBacksideOfDuplex = (doc.GetValueAsInt(sectionName, "ApplyBacksideOfDuplex", 0) != 0);
        }

        /// <summary>
        /// クローン作成
        /// </summary>
        /// <returns>クローン</returns>
        public object Clone()
        {
            return new PatchCodeFilterSetting() { ApplyBacksideOfDuplex = this.ApplyBacksideOfDuplex };
        }

        /// <summary>
        /// TypeId取得
        /// </summary>
        /// <returns>TypeId</returns>
        public static Guid GetTypeId()
        {
            return typeId;
        }

        private class PatchCodeFilter : IImageFilter
        {
            public Guid Id { get; private set; } = new Guid("046C6952-1966-49E3-B65B-6DE7F7069AF9");

            public PatchCodeFilter()
            {
                var path = Path.Combine(SpecialPath.ExecutingAssemblyDirectory, "patchcode_setting.xml");
                // The recognizer field initializer runs before this constructor body, so the
                // recognizer exists when its setting is assigned.
                this.recognizer.CurrentSetting = PatchCodeRecognizer.Setting.CreateSettingFromFile(path);
            }

            public int PropertyCount
            {
                get
                {
                    // This is 0 or 1, depending on whether the last processed image had a
                    // recognized patch code.
                    return (this.property != null) ? 1 : 0;
                }
            }

            public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

            public void Cancel() { }

            private PatchCodeFilterProperty property;
            private PatchCodeRecognizer recognizer = new PatchCodeRecognizer();

            /// <summary>
            /// The index is ignored; while a property exists, the same object is returned for any
            /// index.
            /// </summary>
            public IImageProperty GetProperty(int index)
            {
                if (this.property != null)
                {
                    return this.property;
                }

                return null;
            }

            public void ProcessImage(IBitmapImage bmp)
            {
                // Cleared first, so a page without a code, or one whose recognition throws, never
                // reports the previous page's result.
                this.property = null;
                try
                {
                    // A result of 0 or more counts as recognized; a negative result leaves the
                    // property null.
                    if (this.recognizer.Recognize(bmp) >= 0)
                    {
                        this.property = new PatchCodeFilterProperty();
                    }

                    // Progress is raised only when Recognize returns without throwing, and the
                    // sender passed is the integer 0.
                    this.ProgressChanged?.Invoke(0, new System.ComponentModel.ProgressChangedEventArgs(100, null));
                }
                catch
                {
                    // ignore
                }
            }

            /// <summary>
            /// Accepts and discards every key, so property settings from callers have no effect on
            /// this filter.
            /// </summary>
            public void SetFilterProperty(string key, object value)
            {
            }

            private class PatchCodeFilterProperty : IImageProperty
            {
                public object GetData(string keyName)
                {
                    // Text is the only key answered; every other key returns null.
                    if (keyName == "Text")
                    {
                        return "<PatchCode>";
                    }

                    return null;
                }
            }
        }
    }
}
