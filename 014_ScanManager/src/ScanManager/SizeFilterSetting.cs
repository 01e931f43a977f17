/*
 * Splits a batch of pages into groups whose saved output stays under a byte threshold.
 * SizeFilterSetting stores that threshold clamped to a fixed range, keeps it in an INI section and
 * creates a SizeSplitFilter from it. ProcessImages first estimates each page's compressed size and
 * guesses how many pages fit. It then repeatedly saves trial files to the temp folder, measures
 * and deletes them, and shrinks the range until one fits, marking the first page of each new
 * group. Afterwards ProcessImage counts pages one at a time, and GetProperty reports whether a
 * group starts at the page just counted.
 */
using System;
using System.Collections.Generic;
using Mivolix.Imaging.Filter;
using System.ComponentModel;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.IO;

namespace ScanManager
{
    public class SizeFilterSetting : IImageFilterSetting, ICloneable
    {
        public const int MinSplitSize = 50*1024;
        public const int MaxSplitSize = 1024 * 1024 * 20;
        private const int DefaultSplitSize = 1 * 1024 * 1024;

        private static readonly Guid typeId = new Guid("A6EE7DAB-CB18-4660-AE48-AD8AAD11D114");
        private int threshold = 1 * 1024 * 1024;

        public bool ShowSplitError
        {
            get;set;
        }

        public int Threshold
        {
            get { return threshold; }
            // Clamps to between 50 KiB and 20 MiB, so 10000 becomes 51200 and 30 MiB becomes
            // 20971520.
            set { threshold = Math.Max(MinSplitSize, Math.Min(value, MaxSplitSize)); }
        }

        public Guid IndexKey { get; private set; }

        public void CreateUniqueIndexKey()
        {
            IndexKey = Guid.NewGuid();
        }

        public IImageFilter CreateFilter()
        {
            return new SizeSplitFilter(Threshold);
        }

        public Guid TypeId
        {
            get { return typeId; }
        }

        /// <summary>
        /// Loads the existing file first so other sections survive, then writes this section's type
        /// id and threshold and saves the file back.
        /// </summary>
        public void Save(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            doc.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            doc.SetValueAsInt(sectionName, "Threshold", Threshold);
            doc.Save(fileName);
        }

        public void Load(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            // A missing value falls back to 1 MiB, and the setter still clamps whatever is read.
            // The TypeId that Save writes is not read here.
            Threshold = doc.GetValueAsInt(sectionName, "Threshold", DefaultSplitSize);
        }

        public object Clone()
        {
            // Only Threshold is carried to the copy; ShowSplitError and IndexKey keep their
            // defaults.
            return new SizeFilterSetting() { Threshold = this.Threshold };
        }

        public static Guid GetTypeId()
        {
            return typeId;
        }
    }

    class SizeSplitFilter : IImageFilter
    {
        class SizeProperty : IImageProperty
        {
            bool isSeparator;

            public SizeProperty(bool isSeparator)
            {
                this.isSeparator = isSeparator;
            }

            public object GetData(string keyName)
            {
                // Only a marked page answers the Text key, returning a fixed separator label;
                // every other key or page gives null.
                if (keyName == "Text" && isSeparator)
                {
                    return "<Size Separation>";
                }
                return null;
            }
        }

        int _threshold;
        /// <summary>
        /// Counts ProcessImage calls; GetProperty uses it to find the page just processed.
        /// </summary>
        int index;
        /// <summary>
        /// After ProcessImages this has one slot per page, and 1 marks a page that starts a new
        /// group. It is empty until ProcessImages runs.
        /// </summary>
        int[] pagesSeparted = new int[0];

        public SizeSplitFilter(int threshold)
        {
            // Only the lower bound is enforced here. The upper bound applies when the filter comes
            // from SizeFilterSetting, whose setter already clamped the value.
            _threshold = Math.Max(SizeFilterSetting.MinSplitSize, threshold);
        }

        public int Threshold
        {
            get { return _threshold; }
        }

        /// <summary>
        /// Sends trial saves to the system temp folder under a naming scheme of a fixed string, a
        /// date-time and a counter, so they do not land in the caller's target folder or reuse its
        /// names.
        /// </summary>
        static SaveSetting CreateTempSaveSetting(SaveSetting setting)
        {
            SaveSetting temp = new SaveSetting(setting);
            temp.FileNamingScheme = new FileNamingScheme();
            temp.FileNamingScheme.Add(new FixedStringCharacterNamingItem());
            temp.FileNamingScheme.Add(new DateTimeCharacterNamingItem());
            temp.FileNamingScheme.Add(new CounterCharacterNamingItem(4, 1));
            temp.TargetFolderIndex = TargetFolderIndex.Custom;
            temp.TargetFolder = Path.GetTempPath();
            return temp;
        }

        public void ProcessImages(IImageDatabase dataBase, SaveSetting setting)
        {
            int start = 0;
            int end = dataBase.ItemCount;
            int tried = 0;
            int lastEnd = -1;

            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            watch.Start();

            int counter = 0;
            // Maps each tried end index of the current group to the measured size of its trial
            // file. The keys are sorted so FindNearestPage can walk the ends in ascending order.
            var usedPage = new SortedDictionary<int, long>();
            long[] originalSizeTable = CreateEstimatedSizeTable(dataBase);
            pagesSeparted = new int[dataBase.ItemCount];
            // Makes the first guess from the estimates. With threshold 1000 and estimates 400,
            // 400, 400, this gives end 3, one page past the point where the running total would
            // exceed the threshold.
            end = EstimateEndPage(start, end, originalSizeTable);
            while (true)
            {
                // Try save files
                string fileName = TrySave(dataBase, setting, start, end);
                counter++;

                if (File.Exists(fileName))
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    long fileSize = fileInfo.Length;
                    File.Delete(fileName);

                    // PDFを生成する都度, ファイルサイズを計算しているとものすごく時間がかかる
                    // そこで、ざっとこれくらいだろうという範囲を決めて, そこに落としこむ
                    // といったアルゴリズムに変更する.
                    if (fileSize >= Threshold)
                    {
                        // 現在値 以前の要素でThreshold を超えているところまで戻ってから再度分割.
                        // -> これで, 結果がThresholdを超えることはない.
                        usedPage[end] = fileSize;

                        // Shrinks the range by one page, so the next pass saves one page fewer.
                        int added = 1;
                        if (!usedPage.ContainsKey(end - added))
                        {
                            end -= added;
                        }
                    }
                    else
                    {
                        // 見積もりが最大のところを探す.
                        lastEnd = end;
                        usedPage[end] = fileSize;
                        // ここまでのうちで見つけた最大のページまでで PDFを作成してもらう
                        // でも待って.. 現在見ているページが 上限を超えているときは やっぱりだめだよね..
                        lastEnd = FindNearestPage(lastEnd, usedPage);
                        // The measurements apply only to the group just finished, so they are
                        // dropped before the next group starts.
                        usedPage.Clear();

                        // When every remaining page fits, lastEnd equals ItemCount and nothing is
                        // marked, since no group follows.
                        if (lastEnd >= 0 && pagesSeparted.Length > lastEnd)
                        {
                            pagesSeparted[lastEnd] = 1; // separated here
                        }
                        start = lastEnd; // 次のスタートはたった今、割りとなったページということになる
                        end = dataBase.ItemCount; // 次の終わりは残りページ全部
                        tried = 0; // Clear the flag of having retried
                        end = EstimateEndPage(start, end, originalSizeTable);
                    }
                    // ここまで比較して、最後まで行ってしまっていたらもうだめ..
                    // 見つからないとき以外はtrue にならない
                    if (start == dataBase.ItemCount)
                    {
                        break;
                    }
                }

                // The retry count is reset after each finished group, so this fires only when one
                // group takes more than ItemCount passes, including passes that produced no file.
                if (tried > dataBase.ItemCount)
                {
                    throw new OperationCanceledException();
                }

                tried++;
            }
        }

        /// <summary>
        /// Encodes pages from start up to end minus one, capped at ItemCount, and returns the first
        /// result path. When no file came out it returns an empty string, which the caller's
        /// File.Exists check treats as no measurement.
        /// </summary>
        static string TrySave(IImageDatabase dataDase, SaveSetting setting, int start, int end)
        {
            FileEncodeManager manager = new FileEncodeManager();
            SaveSetting temp = CreateTempSaveSetting(setting);
            for (int i = start; i < Math.Min(end, dataDase.ItemCount); i++)
            {
                manager.AddSourceFile(dataDase.GetImageFile(i));
            }
            manager.Save(temp, null);
            foreach (string result in manager.ResultFiles)
            {
                return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// Adds estimates from start until a page would push the total over Threshold, then returns
        /// the index after that page, so the first trial includes the overflowing page. If every
        /// page fits, the given end is returned unchanged.
        /// </summary>
        int EstimateEndPage(int start, int end, long[] sizes)
        {
            long estimatedSize = 0;
            for (int i = start; i < end; i++)
            {
                if (estimatedSize + sizes[i] > Threshold)
                {
                    end = Math.Min(i + 1, sizes.Length);
                    break;
                }

                estimatedSize += sizes[i];
            }
            return end;
        }

        /// <summary>
        /// Estimates 1-bit pages as CCITT4 TIFF and 8-bit indexed or 24-bit RGB pages as quality-50
        /// JPEG, both encoded in memory. Other formats, and pages that fail to load or encode, keep
        /// an estimate of zero.
        /// </summary>
        static long[] CreateEstimatedSizeTable(IImageDatabase dataBase)
        {
            long[] originalSizeTable = new long[dataBase.ItemCount];
            // 見積もりテーブルを作成
            for (int i = 0; i < dataBase.ItemCount; i++)
            {
                try
                {
                    IBitmapImage bmp = dataBase.GetImageFile(i).GetBitmap();
                    switch (bmp.PixelFormat)
                    {
                        case DcPixelFormats.Bpp1:
                            originalSizeTable[i] = GetTiffEstimatedSize(bmp);
                            break;
                        case DcPixelFormats.Bpp8Indexed:
                        case DcPixelFormats.Bpp24Rgb:
                            originalSizeTable[i] = GetJpegEstimtedSize(bmp);
                            break;
                    }
                }
                catch { }
            }
            return originalSizeTable;
        }

        /// <summary>
        /// Starts from the end just saved and walks the ends upward, keeping the last one under the
        /// threshold and stopping at the first that reaches it. With threshold 1000, end 3 measured
        /// 1200 and then end 2 measured 800 give {2: 800, 3: 1200}. The result is 2, so pages 0 and
        /// 1 form the group and page 2 starts the next one.
        /// </summary>
        int FindNearestPage(int lastEnd, SortedDictionary<int, long> usedPage)
        {
            foreach (int key in usedPage.Keys)
            {
                if (usedPage[key] >= Threshold)
                {
                    break;
                }
                lastEnd = key;
            }
            return lastEnd;
        }

        static long GetJpegEstimtedSize(IBitmapImage bmp)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Dictionary<string, string> option = new Dictionary<string, string>();
                option.Add("Quality", "50");
                DcBitmapEncoder.Save(bmp, stream, ImageFileType.JPEG, option);
                return stream.Length;
            }
        }

        static long GetTiffEstimatedSize(IBitmapImage bmp)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Dictionary<string, string> option = new Dictionary<string, string>();
                option.Add("Compression", "CompressionCCITT4");
                DcBitmapEncoder.Save(bmp, stream, ImageFileType.TIFF, option);
                return stream.Length;
            }
        }

        public void Cancel()
        {
        }

        /// <summary>
        /// The passed index is replaced by the number of ProcessImage calls minus one, so the
        /// answer is for the page just processed. If ProcessImages has not run, every page reports
        /// no separation.
        /// </summary>
        public IImageProperty GetProperty(int index)
        {
            index = this.index - 1;
            if (index >= 0 && pagesSeparted.Length > index)
            {
                return new SizeProperty(pagesSeparted[index] > 0);
            }
            return new SizeProperty(false);
        }

        public Guid Id
        {
            get { return new Guid("9BBA46B0-F1FB-4FA2-87B1-B8B8969302A3"); }
        }

        /// <summary>
        /// Reports 100 percent at once and only advances the page counter; the image itself is not
        /// changed.
        /// </summary>
        public void ProcessImage(IBitmapImage bmp)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(100, null));
            }

            index++;
        }

        public event ProgressChangedEventHandler ProgressChanged;

        public int PropertyCount
        {
            get { return 1; }
        }

        public void SetFilterProperty(string key, object value)
        {
        }
    }
}
