/*
 * Splits a scanned stream into groups of a fixed page count by marking the page that opens each
 * new group. The setting holds the group size and whether to number pages from the file's
 * ActualPageIndex property, and it stores both in an INI section. CreateFilter builds a private
 * FixedPageCounter from these values. The counter tracks the page position in ProcessImage, and
 * GetProperty returns a property whose Text is "<Fixed Page>" on a page that opens a group and
 * null otherwise. Process must run for the current file before ProcessImage and GetProperty, or
 * the actual index is not used.
 */
namespace ScanManager
{
    using System;
    using Mivolix.Imaging.Filter;
    using Mivolix.DocumentCaptureCore.ImagingCore;
    using Mivolix.Imaging.IO;

    /// <summary>
    /// 固定枚数分け用フィルター設定クラス
    /// </summary>
    public class FixedPageFilterSetting : IImageFilterSetting
    {
        private static readonly Guid typeId = new Guid("F6DE03F5-703F-4163-AEE7-6B5FAEEB6072");
        private int separationPageCount = 3;

        /// <summary>
        /// 区切りページ数
        /// </summary>
        public int SeparationPageCount
        {
            get 
            {
                return this.separationPageCount;
            }

            set
            {
                // Clamps the value to 1..99999, so 0 becomes 1 and 100000 becomes 99999. Load and
                // Clone also go through this setter.
                this.separationPageCount = Math.Max(1, Math.Min(value, 99999));
            }
        }

        /// <summary>
        /// 実ページ番号を使用するか
        /// </summary>
        public bool UseActualPageIndex { get; set; }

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
        /// フィルター生成
        /// </summary>
        /// <returns>フィルター</returns>
        public IImageFilter CreateFilter()
        {
            return new FixedPageCounter(this.SeparationPageCount, this.UseActualPageIndex);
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
            doc.SetValueAsInt(sectionName, "SeparationPageCount", this.SeparationPageCount);
            doc.SetValueAsInt(sectionName, "UseActualPageIndex", this.UseActualPageIndex ? 1 : 0);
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
            // A missing key gives 1, so a section without it separates after every page, while a
            // new instance starts at 3.
            this.SeparationPageCount = doc.GetValueAsInt(sectionName, "SeparationPageCount", 1);
            this.UseActualPageIndex = doc.GetValueAsInt(sectionName, "UseActualPageIndex", 0) > 0;
        }

        /// <summary>
        /// クローン作成
        /// </summary>
        /// <returns>クローン</returns>
        public object Clone()
        {
            return new FixedPageFilterSetting() { SeparationPageCount = this.SeparationPageCount, UseActualPageIndex = this.UseActualPageIndex };
        }

        /// <summary>
        /// TypeId取得
        /// </summary>
        /// <returns>TypeId</returns>
        public static Guid GetTypeId()
        {
            return typeId;
        }

        private class FixedPageProperty : IImageProperty
        {
            private bool isSeparator;
            public FixedPageProperty(bool isSeparator)
            { 
                this.isSeparator = isSeparator;
            }
            public object GetData(string keyName)
            {
                // Text is the only key answered, and only on a separator page; every other request
                // returns null.
                if (keyName == "Text" && this.isSeparator)
                {
                    return "<Fixed Page>";
                }

                return null;
            }
        }

        private class FixedPageCounter : IImageFilter, IImageMetadataProcessor
        {
            private bool useActualPageIndex;

            private readonly int separationPage;

            private int index;

            private int nextSeparationPage;

            /// <summary>
            /// Set by Process from the file's ActualPageIndex. It is null when that option is off
            /// or the property is not an int, and the counter then falls back to its own index.
            /// </summary>
            private int? actualPageCount;

            public FixedPageCounter(int separationPage, bool useActualPageIndex)
            {
                // Clamped again so the modulo in GetProperty never divides by zero. The first
                // separator is expected at page separationPage + 1.
                this.separationPage = Math.Max(1, separationPage);
                this.useActualPageIndex = useActualPageIndex;
                this.nextSeparationPage = this.separationPage + 1;
            }

            public void Cancel()
            {
            }

            /// <summary>
            /// The index argument is ignored. With the actual page number, a page at or past
            /// nextSeparationPage opens a group and moves nextSeparationPage to the next multiple
            /// of the group size plus 1: with size 3, count 5 gives (5+2)/3*3+1 = 7. The second
            /// branch also marks a page one past a multiple, such as 4 arriving again after next
            /// has moved to 7.
            /// </summary>
            public IImageProperty GetProperty(int index)
            {
                if (this.actualPageCount.HasValue)
                {
                    int count = this.actualPageCount.Value;
                    if (count >= this.nextSeparationPage)
                    {
                        this.nextSeparationPage = ((count + separationPage - 1) / separationPage) * separationPage + 1;
                        return new FixedPageProperty(true);
                    }
                    else if (((count - 1) > 0) && ((count - 1) % separationPage == 0))
                    {
                        this.nextSeparationPage = ((count + separationPage - 1) / separationPage) * separationPage + 1;
                        return new FixedPageProperty(true);
                    }
                    else
                    {
                        return new FixedPageProperty(false);
                    }
                }
                else
                {
                    // Without actual numbers, index is the count of pages processed so far,
                    // 1-based after ProcessImage. With size 3, pages 4, 7 and 10 are marked
                    // because (index-1) % 3 == 0 there, and page 1 is never marked.
                    return new FixedPageProperty(((this.index - 1 > 0) && (this.index - 1) % this.separationPage == 0));
                }
            }

            public Guid Id 
            {
                get
                {
                    return new Guid("178C8F4C-85BE-4718-8F81-D70A62C6466C");
                }
            }

            public void ProcessImage(IBitmapImage bmp)
            {
                // Reports completion at once, before the position is updated.
                this.ProgressChanged?.Invoke(this, new System.ComponentModel.ProgressChangedEventArgs(100, null));

                if (this.actualPageCount.HasValue)
                {
                    this.index = this.actualPageCount.Value;
                }
                else
                {
                    this.index++;
                }
            }

            public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;
            public int PropertyCount 
            {
                get 
                {
                    // There is always one property per page; GetProperty decides whether it marks
                    // a separator.
                    return 1;
                }
            }

            public void SetFilterProperty(string key, object value)
            {
            }

            public void Process(IImageFile file)
            {
                // Reset first, so a file whose property cannot be read does not reuse the previous
                // file's number.
                this.actualPageCount = null;
                if (!useActualPageIndex)
                {
                    return;
                }

                // Any exception from reading the property is swallowed and leaves actualPageCount
                // null.
                try
                {
                    object pageIndex = file?.GetProperty("ActualPageIndex");
                    if (pageIndex is int)
                    {
                        this.actualPageCount = (int)pageIndex;
                    }
                }
                catch
                {
                }
            }
        }
    }
}
