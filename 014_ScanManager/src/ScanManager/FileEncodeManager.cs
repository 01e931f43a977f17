/*
 * Collects scanned page images, then writes them out through file encoders, splitting the pages
 * into output files and tracking the saved file names. Pages are queued with AddSourceFile, and
 * Save then walks them in order. For each page it copies the recognised text into a
 * FileNameGenerator and drops separator, duplex back-side or blank pages as the job separation
 * settings require. It flushes the current encoder into a file at each separator or at the
 * 999-page multi-page limit, and each flush builds a fresh encoder, so an encoder serves one
 * output file. Encoders report the names they write through AddFileName, and their progress is
 * rescaled into whole-job progress before page annotations are built from the per-page saved
 * names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Mivolix.Imaging;
using Mivolix.Imaging.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using ScanManager;
using System.Linq;
using DocumentCaptureCore;

namespace ScanManager
{
    /// <summary>
    /// Acts as the IFileNameStore handed to each encoder in DoSave, so every file name an encoder
    /// reports lands in fileNames.
    /// </summary>
    public class FileEncodeManager : IFileNameStore
    {
        /// <summary>
        /// Queued pages in scan order; a position in this list is the source index used by Save,
        /// the file name generator, the logger and the annotation list.
        /// </summary>
        private List<IImageFile> sources = new List<IImageFile>();
        private Mivolix.Imaging.IO.IFileEncoderFactory2 _factory;
        /// <summary>
        /// Number of pages actually handed to the current encoder; skipped pages are not counted,
        /// and SavePages resets it to zero after each flush.
        /// </summary>
        private int pageCount = 0;
        /// <summary>
        /// When set by the constructor, replaces the save setting's naming scheme and clears the
        /// base directory in SetupNamingEngine.
        /// </summary>
        readonly FileNamingScheme customNameScheme = null;
        /// <summary>
        /// Used as a set of reported output file names; the values are always empty strings and
        /// only the keys are exposed.
        /// </summary>
        private Dictionary<string, string> fileNames = new Dictionary<string, string>();
        /// <summary>
        /// Fraction of all sources reached by the Save loop, (sourceIndex + 1) / count, so at
        /// source index 3 of 10 this is 0.4.
        /// </summary>
        private double totalProgress = 0.0;
        /// <summary>
        /// Fraction of sources already written by earlier flushes; encoder_ProgressChanged scales
        /// an encoder's percentage into the span between this and totalProgress.
        /// </summary>
        private double prevProgress = 0.0;
        /// <summary>
        /// Page count at which a PDF or MultiTiff batch is flushed; with page indexes 0 to 998
        /// filled first, a multi-page file holds at most 999 pages.
        /// </summary>
        public const int MultiPageMax = 999;

        public event ProgressChangedEventHandler ProgressChanged;
        /// <summary>
        /// Distinct names reported by encoders since construction or the last ResetResultFileList
        /// call; Save itself never clears them, so names accumulate across calls.
        /// </summary>
        public IEnumerable<string> ResultFiles => fileNames.Keys;
        public void ResetResultFileList()
        {
            fileNames.Clear();
        }
        public FileEncodeManager(FileNamingScheme customNameScheme)
        {
            // Both constructors build the registry path with 0 padded to four digits, giving a
            // 0000 suffix; the path is passed to each factory-made encoder as RegistryBase.
            this.SaveRegistryRoot = "Software\\Mivolix\\Easy Photo Scan\\CustomProject" + 0.ToString("D4", CultureInfo.InvariantCulture);
            this.customNameScheme = customNameScheme;
        }

        public FileEncodeManager()
        {
            this.SaveRegistryRoot = "Software\\Mivolix\\Document Capture\\CustomProject" + 0.ToString("D4", CultureInfo.InvariantCulture);
        }
        public string SaveRegistryRoot { get; set; } = null;
        /// <summary>
        /// Loads the encoder factory from ImageEncoder.dll and caches it on success; any exception
        /// during loading yields null and leaves the cache empty, so the next call tries to load
        /// again. Overriding lets a subclass supply its own factory.
        /// </summary>
        protected virtual IFileEncoderFactory2 CreateFactory()
        {
            if (_factory != null)
            {
                return _factory;
            }

            try
            {
                return this._factory = (IFileEncoderFactory2)ProjectUtility.CreateInstance("ImageEncoder.dll",
                    "Mivolix.Imaging.IO.FileEncoderFactory2");
            }
            catch (IOException)
            {
            }
            catch (BadImageFormatException)
            {
            }
            catch (TypeLoadException)
            {
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Copies every setting of the encoder UI into the saved settings for the current format,
        /// storing each value as its ToString text; it is the reverse of SyncToUI.
        /// </summary>
        public static void SyncFromUI(SaveSetting setting, IFileEncoderUI encoderUI)
        {
            for (int i = 0; i < encoderUI.Settings.Count; ++i)
            {
                string key = encoderUI.Settings.GetKey(i);
                object value = encoderUI.Settings.GetValue(key);

                setting.FileFormatSettings.SetData(setting.Format, key, value.ToString());
            }
        }

        /// <summary>
        /// Loads stored settings for the current format back into the encoder UI, using the UI's
        /// present value as the default when nothing is stored.
        /// </summary>
        public static void SyncToUI(SaveSetting setting, IFileEncoderUI encoderUI)
        {
            for (int i = 0; i < encoderUI.Settings.Count; ++i)
            {
                string key = encoderUI.Settings.GetKey(i);
                object value = encoderUI.Settings.GetValue(key);

                string stringValue = setting.FileFormatSettings.GetData(
                    setting.Format, key, value?.ToString());

                try
                {
                    // The stored text is parsed by the type of the UI's current value, e.g. a
                    // stored "85" over an int becomes 85; values of other types are left as they
                    // are, and text that fails to parse leaves that one setting unchanged while
                    // the loop goes on.
                    if (value is int)
                    {
                        encoderUI.Settings.SetValue(key, int.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else if (value is bool)
                    {
                        encoderUI.Settings.SetValue(key, bool.Parse(stringValue));
                    }
                    else if (value is string)
                    {
                        encoderUI.Settings.SetValue(key, stringValue);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// A page counts as a separator only if its IsSeparator property is a bool equal to true
        /// and job separation is switched on; a missing or non-bool property means an ordinary
        /// page.
        /// </summary>
        private static bool IsSeparatorObject(SaveSetting setting, object oIsSeparator)
        {
            return (oIsSeparator != null && oIsSeparator is bool
                && setting.JobSeparationSettings.UseJobSeparation
                && (bool)oIsSeparator);
        }

        public PageAnnotationList Annotations { get; private set; }

        protected virtual void SetPagesProperty(FileNameGenerator fgn, IImageFile file)
        { }

        /// <summary>
        /// Writes all queued pages, building one encoder per output file; pages gather in the
        /// current encoder until a flush, and pageIndex is the page's position inside the file
        /// being built.
        /// </summary>
        public void Save(SaveSetting setting, FileNameRequiredDelegate fileNameRequired)
        {
            IFileEncoder encoder = CreateEncoder(setting);

            FileNameGenerator fgn = SetupNamingEngine(setting);
            fgn.FileNameRequired += fileNameRequired;

            int sourceIndex = 0;
            int pageIndex = 0;
            prevProgress = 0;

            // 区切り全体
            var prevPageHasKeys = new Dictionary<Guid, bool>();
            bool continued = false;
            // Parent and child filter keys default to Guid.Empty when no filter is set; their
            // string forms serve as page property names.
            Guid currentIndex = setting.JobSeparationSettings?.CurrentFilter?.IndexKey ?? Guid.Empty;
            Guid currentChildIndex = setting.JobSeparationSettings?.Child?.CurrentFilter?.IndexKey ?? Guid.Empty;

            for (; sourceIndex < sources.Count; ++sourceIndex)
            {
                this.totalProgress = (double)(sourceIndex + 1) / sources.Count;

                // Before each page except the first, records whether the page before it carried a
                // bool under the parent and child filter keys; on the first page the map stays
                // empty, so no back side is deleted there. If both keys are equal, the child entry
                // overwrites the parent one.
                if (sourceIndex > 0)
                {
                    prevPageHasKeys[currentIndex] = sources[sourceIndex - 1].GetProperty(currentIndex.ToString()) is bool;
                    prevPageHasKeys[currentChildIndex] = sources[sourceIndex - 1].GetProperty(currentChildIndex.ToString()) is bool;
                }

                // Subclass hook run for every page before any separator or save decision.
                SetPagesProperty(fgn, sources[sourceIndex]);

                bool isSeparator = false;
                object oIsSeparator = sources[sourceIndex].GetProperty("IsSeparator");
                // A separator closes the batch collected before it, so those pages become one file
                // and the separator itself opens the next batch, where AddImageSourceToEncoder may
                // still drop it.
                if (IsSeparatorObject(setting, oIsSeparator))
                {
                    isSeparator = true;
                    if (pageIndex > 0)
                    {
                        encoder = SavePages(setting, encoder, fgn, sourceIndex);
                        pageIndex = 0;
                    }
                }
                else if (IsMultiPageMax(setting, pageIndex))
                {
                    // ここで出力する
                    encoder = SavePages(setting, encoder, fgn, sourceIndex);
                    // For PDF and MultiTiff only, reaching 999 collected pages flushes them, so
                    // the 1000th page starts a new file at page index 0.
                    pageIndex = 0;
                }

                // Every page, kept or dropped, takes up a page slot in the generator, so pageIndex
                // advances even for skipped pages.
                AddImageSourceToEncoder(sources[sourceIndex], setting, encoder, fgn, sourceIndex, pageIndex,
                    prevPageHasKeys, isSeparator);
                // Copies the page's barcode, OCR and naming-item texts into the generator for this
                // page slot, for use when the file name is built.
                UpdateFilePropertyDatabase(fgn, sourceIndex, pageIndex);

                ++pageIndex;
            }

            // まだ出力していない場合は出力
            if (pageIndex > 0)
            {
                Path.GetDirectoryName(
                    fgn.TryCreateFileName(sourceIndex) + SaveSetting.GetFileExtension(setting.Format));
                // Writes whatever batch is left after the loop; sourceIndex now equals the source
                // count, so SavePages reports 100 percent. With no queued pages nothing is saved.
                encoder = SavePages(setting, encoder, fgn, sourceIndex);
            }

            // Annotations are built only after every file is written, from the pages and the saved
            // name recorded for each page.
            this.Annotations = AnnotationGenerator.CreateAnnotationList(
                setting,
                sources,
                GetOutputFileNamesForPage(sources, fgn)
            );
        }

        /// <summary>
        /// Returns one saved file name per page, asked of the generator by source index, in the
        /// same order as the pages.
        /// </summary>
        static List<String> GetOutputFileNamesForPage(List<IImageFile> pages, FileNameGenerator fgn)
        {
            var outputFileNames = new List<string>();
            for (var pageIndex = 0; pageIndex < pages.Count; pageIndex++)
            {
                outputFileNames.Add(fgn.GetSavedFileName(pageIndex));
            }

            return outputFileNames;
        }

        /// <summary>
        /// Decides whether a page reaches the encoder; a dropped page is marked skipped in the
        /// generator at its page slot and does not count toward pageCount.
        /// </summary>
        void AddImageSourceToEncoder(IImageFile file, SaveSetting setting, IFileEncoder encoder, FileNameGenerator fgn,
            int sourceIndex, int pageIndex, Dictionary<Guid, bool> prevPageHasKeys, bool isSeparator)
        {
            // 区切りページ削除設定であり、区切りページ・対象フィルターである場合省く
            if (ShouldDeleteSeparatorPage(file, setting.JobSeparationSettings, isSeparator, sourceIndex, prevPageHasKeys))
            {
                fgn.SetSkipped(sourceIndex, pageIndex);
                return;
            }

            // Blank-page removal runs after the separator checks, so a page already dropped there
            // is never tested here.
            if (IsBlankPage(sourceIndex))
            {
                fgn.SetSkipped(sourceIndex, pageIndex);
                return;
            }

            encoder.AddFile(sources[sourceIndex]);
            this.pageCount += 1;
        }

        /// <summary>
        /// True only for a page whose IsBlank property is true and which carries none of the
        /// recognised texts checked by IsBlankImageFile; a blank page with a barcode, OCR or form
        /// text is kept.
        /// </summary>
        bool IsBlankPage(int sourceIndex)
        {
            IImageFile file = sources[sourceIndex];
            if (file.GetProperty("IsBlank") is bool isBlank && isBlank)
            {
                if (IsBlankImageFile(file))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the page carries any recognised text: a folder or file text for any
        /// naming item type at index 00, or a file barcode or OCR text at index 00.
        /// </summary>
        static bool IsBlankImageFile(IImageFile file)
        {
            bool result = false;
            foreach (var itemID in NamingSchemeManager.ItemIDs)
            {
                result = result || file.GetProperty(
                          "Folder." + itemID.ToString() +
                          "." + 0.ToString("D2", CultureInfo.InvariantCulture) +
                          ".Text") != null;
            }
            foreach (var itemID in NamingSchemeManager.ItemIDs)
            {
                result = result || file.GetProperty(
                          "File." + itemID.ToString() +
                          "." + 0.ToString("D2", CultureInfo.InvariantCulture) +
                          ".Text") != null;
            }
            return file.GetProperty("File.Barcode." + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text") != null ||
                   file.GetProperty("File.OCR." + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text") != null ||
                   result;
        }

        /// <summary>
        /// Drops a duplex back side when the page before it carried the parent filter's key and the
        /// parent setting asks for back sides of separators to be removed; the same test then runs
        /// for the child filter. E.g. a front side matched by the parent filter, followed by its
        /// back side with DeleteBacksideOfSeparator on, returns true.
        /// </summary>
        bool ShouldDeleteBacksideOfDuplexSeparator(IImageFile file, JobSeparationSetting setting,
            int sourceIndex, Dictionary<Guid, bool> prevPageHasKeys)
        {
            Guid currentIndex = setting.CurrentFilter?.IndexKey ?? Guid.Empty;

            // 両面原稿の裏面用の区切り指定情報が一致する場合これを省略するかどうか
            bool deleteByBacksideOfDuplex = IsBacksidePageOfDuplex(sourceIndex)
                && setting.DeleteBacksideOfSeparator;

            // 生成ファイル名に reference するフィルターキーが存在したかどうかのフラグ
            if (prevPageHasKeys.ContainsKey(currentIndex) && prevPageHasKeys[currentIndex]
                && deleteByBacksideOfDuplex)
            {
                return true;
            }

            // The child test needs a child setting with the flag set; a missing child leaves this
            // false.
            deleteByBacksideOfDuplex = IsBacksidePageOfDuplex(sourceIndex)
                && setting.Child?.DeleteBacksideOfSeparator == true;
            Guid currentChildIndex = setting.Child?.CurrentFilter?.IndexKey ?? Guid.Empty;

            if (prevPageHasKeys.ContainsKey(currentChildIndex) && prevPageHasKeys[currentChildIndex]
                && deleteByBacksideOfDuplex)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies string page properties into the generator for the given page slot: folder and
        /// file barcodes 00 to 03, each naming item type for folders under two key forms and for
        /// files, and file OCR 00.
        /// </summary>
        void UpdateFilePropertyDatabase(FileNameGenerator fgn, int sourceIndex, int pageIndex)
        {
            for (int i = 0; i < 4; ++i)
            {
                UpdateKey(fgn, sourceIndex, pageIndex, "Folder.Barcode" +
                    i.ToString("D2", CultureInfo.InvariantCulture) + ".Text");
            }

            foreach (var itemID in NamingSchemeManager.ItemIDs)
            {
                UpdateKey(fgn, sourceIndex, pageIndex, "Folder." + itemID + ".Text");
            }

            foreach (var itemID in NamingSchemeManager.ItemIDs)
            {
                UpdateKey(fgn, sourceIndex, pageIndex, "Folder." + "1." + itemID + ".Text");
            }

            for (int i = 0; i < 4; ++i)
            {
                UpdateKey(fgn, sourceIndex, pageIndex, "File.Barcode" +
                    i.ToString("D2", CultureInfo.InvariantCulture) + ".Text");
            }

            foreach (var itemID in NamingSchemeManager.ItemIDs)
            {
                UpdateKey(fgn, sourceIndex, pageIndex, "File." + itemID + ".Text");
            }

            UpdateKey(fgn, sourceIndex, pageIndex, "File.OCR" +
                    0.ToString("D2", CultureInfo.InvariantCulture) + ".Text");
        }

        //書類仕分け：区切りページの削除
        bool ShouldDeleteSeparatorPage(IImageFile file, JobSeparationSetting setting, bool currentIsSeparator,
            int sourceIndex, Dictionary<Guid, bool> prevPageHasKeys)
        {
            // A page is dropped as a separator when deletion is enabled and it holds a bool under
            // the current filter's key, whatever that bool's value; with no filter the key is the
            // string of Guid.Empty.
            if (setting.UseJobSeparation && setting.DeleteSeparatorPage
                && file.GetProperty(setting.CurrentFilter?.IndexKey.ToString() ?? Guid.Empty.ToString()) is bool)
            {
                return true;
            }

            // The child rule does not check UseJobSeparation; it needs only the child's delete
            // flag and a bool under the child filter's key.
            if (setting?.Child?.DeleteSeparatorPage == true && file.GetProperty(setting.Child?.CurrentFilter?.IndexKey.ToString() ?? Guid.Empty.ToString()) is bool)
            {
                return true;
            }

            return ShouldDeleteBacksideOfDuplexSeparator(file, setting, sourceIndex, prevPageHasKeys);
        }

        /// <summary>
        /// Writes the current batch, then returns a fresh encoder for the next one; callers must
        /// replace their reference with the result, since the old encoder has already saved its
        /// pages.
        /// </summary>
        IFileEncoder SavePages(SaveSetting setting, IFileEncoder encoder, FileNameGenerator fgn, int sourceIndex)
        {
            DoSave(encoder, fgn, sourceIndex);

            encoder = CreateEncoder(setting);

            if (ProgressChanged != null)
            {
                // Reports the share of sources passed so far, e.g. a flush at source index 4 of 10
                // reports 40.
                int progress = sourceIndex * 100 / sources.Count;
                ProgressChanged(this, new ProgressChangedEventArgs(progress, null));
            }

            pageCount = 0;
            return encoder;
        }

        /// <summary>
        /// True only when the page's Duplex.Backside property is a bool equal to true.
        /// </summary>
        bool IsBacksidePageOfDuplex(int sourceIndex)
        {
            object oBackside = sources[sourceIndex].GetProperty("Duplex.Backside");
            return oBackside is bool && (bool)oBackside;
        }

        /// <summary>
        /// Other formats never split here; only PDF and MultiTiff batches are cut at MultiPageMax
        /// pages.
        /// </summary>
        bool IsMultiPageMax(SaveSetting setting, int pageIndex)
        {
            return ((setting.Format == SaveFormat.PDF || setting.Format == SaveFormat.MultiTiff)
                && pageIndex >= MultiPageMax);
        }

        /// <summary>
        /// Runs one encoder save and then prepares the generator for the next file.
        /// </summary>
        void DoSave(IFileEncoder encoder, FileNameGenerator fgn, int sourceIndex)
        {
            Stopwatch sw = new Stopwatch();

            // Directory date-time items are refreshed right before saving, so folder names carry
            // the time of this save.
            PrepareTime(fgn);

            if (this.sources.Count > 0)
            {
                sw.Start();
                // The manager passes itself as the file name store, so the encoder reports each
                // written name through AddFileName.
                encoder.Save(fgn, this);
                sw.Stop();
            }

            // Directory counters advance only if this batch encoded at least one page, so a batch
            // made only of dropped pages does not use up a counter value.
            UpdateNamingScheme(fgn, pageCount > 0);
            fgn.ClearPageInfo();
            // The next file's names are based from the source index at which this flush happened.
            fgn.FileBaseIndex = sourceIndex;
            // Marks progress up to and including this source, e.g. 0.5 after a flush at index 4 of
            // 10, as the base for later encoder progress.
            prevProgress = (double)(sourceIndex + 1) / sources.Count;
        }

        private static void PrepareTime(FileNameGenerator fgn)
        {
            for (int j = 0; j < fgn.NamingScheme.Count; ++j)
            {
                INamingSchemeItem item = fgn.NamingScheme.GetItem(j);
                if (item.IsDirectory && item is DateTimeCharacterNamingItem dtcItem)
                {
                    dtcItem.UpdateTime();
                }
            }
        }

        /// <summary>
        /// Writes a CSV row per page with its separator and deleted state, recognised texts and
        /// saved file name, using the same per-page names as the annotations.
        /// </summary>
        void OutputCSVLog(SaveSetting setting, FileNameGenerator fng)
        {
            using (var logger = new Logger(setting))
            {
                int sourceIndex = 0;

                logger.Write(
                    "Page,IsSeparator,IsDeleted,SeparatorBarcode0,SeparatorBarcode1,SeparatorBarcode2,SeparatorBarcode3,SeparatorOCR" +
                    ",FileBarcode0,FileBarcode1,FileBarcode2,FileBarcode3,FileOCR,Date,OutputFile");
                for (; sourceIndex < this.sources.Count; ++sourceIndex)
                {
                    bool isSeparator = AnnotationGenerator.IsSeparator(setting, sources[sourceIndex]);
                    bool isDeleted = AnnotationGenerator.IsDeleted(setting, isSeparator);
                    WriteLog(logger, sourceIndex, isSeparator, isDeleted, fng.GetSavedFileName(sourceIndex));
                }
            }
        }

        /// <summary>
        /// Owns the CSV writer; when logging is off or the file cannot be opened, the writer stays
        /// null and every write is ignored.
        /// </summary>
        internal class Logger : IDisposable
        {
            const string DefaultFileName = "savelog.csv";

            private StreamWriter sw;

            public Logger(SaveSetting setting)
            {
                // Logs go to the save folder unless a custom log location is configured.
                string path = setting.GetSaveFolder();
                // ログ出力先が指定された場合一旦変更
                if (AppGlobalSettings.Instance.LogLocationMode != LogLocationConst.SameSaveDestination)
                {
                    path = AppGlobalSettings.Instance.CustomLogFolder;
                    // A missing custom folder is created, and if that fails the log falls back to
                    // the save folder; an empty custom folder is left as is, so Path.Combine
                    // yields the bare file name.
                    if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                    {
                        try
                        {
                            Directory.CreateDirectory(path);
                        }
                        catch (IOException)
                        {
                            path = setting.GetSaveFolder();
                        }
                        catch (Exception ex) when (ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                        {
                            path = setting.GetSaveFolder();
                        }
                    }
                }

                string fileName = DefaultFileName;
                if (!string.IsNullOrEmpty(AppGlobalSettings.Instance.LogFileName))
                {
                    fileName = AppGlobalSettings.Instance.LogFileName;
                }

                if (AppGlobalSettings.Instance.ShouldOutputLog)
                {
                    try
                    {
                        // Opens the file for overwrite, not append, in UTF-16 (Encoding.Unicode),
                        // so each save replaces the previous log; an IOException leaves logging
                        // off.
                        sw = new StreamWriter(
                            Path.Combine(path, fileName),
                            false,
                            Encoding.Unicode);
                    }
                    catch (IOException)
                    {
                    }
                }
            }

            public void Write(string text)
            {
                sw?.WriteLine(text);
            }

            public void Close()
            {
                sw?.Dispose();
            }

            public void Dispose()
            {
                this.Close();
            }
        }

        /// <summary>
        /// Builds one CSV row matching the 15 header columns; each present value is quoted, and a
        /// missing value leaves an empty field.
        /// </summary>
        void WriteLog(Logger log, int sourceIndex, bool isSeparator, bool isDeleted, string fileName)
        {
            StringBuilder sb = new StringBuilder("\"" + (sourceIndex + 1).ToString(CultureInfo.InvariantCulture) + "\",\"" + isSeparator.ToString() + "\",");
            sb.Append("\"" + isDeleted.ToString() + "\",");

            for (int i = 0; i < 4; ++i)
            {
                sb.Append(GetCSVFormatedProperty(sourceIndex, "Folder.Barcode." +
                    i.ToString("D2", CultureInfo.InvariantCulture) + ".Text"));
            }

            // OCR
            sb.Append(GetCSVFormatedProperty(sourceIndex, "Folder.OCR." +
                    0.ToString("D2", CultureInfo.InvariantCulture) + ".Text"));

            for (int i = 0; i < 4; ++i)
            {
                sb.Append(GetCSVFormatedProperty(sourceIndex, "File.Barcode." +
                    i.ToString("D2", CultureInfo.InvariantCulture) + ".Text"));
            }

            // OCR
            sb.Append(GetCSVFormatedProperty(sourceIndex, "File.OCR." +
                    0.ToString("D2", CultureInfo.InvariantCulture) + ".Text"));
            // 時刻
            DateTime now = DateTime.Now;
            // The time is taken per row, in invariant culture, with the local UTC offset given by
            // K.
            sb.Append("\"" + now.ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture) + "\",");

            // ファイル名
            if (!isDeleted)
            {
                // Deleted pages leave the last column empty.
                sb.Append("\"" + fileName + "\"");
            }

            // Line breaks inside recognised text become a literal backslash-n, so each page stays
            // on one CSV line.
            log.Write(sb.ToString().Replace(Environment.NewLine, "\\n"));
        }

        /// <summary>
        /// Returns the page property as a quoted field followed by a comma, or just a comma when it
        /// is null or empty.
        /// </summary>
        String GetCSVFormatedProperty(int sourceIndex, string prop)
        {
            prop = (string)sources[sourceIndex].GetProperty(prop);
            if (string.IsNullOrEmpty(prop))
                return ",";
            else
                return "\"" + prop + "\",";
        }

        void encoder_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Turns an encoder's own percentage into whole-job progress across the span of sources
            // this batch covers. E.g. 10 sources, first flush at index 4: prevProgress 0,
            // totalProgress 0.5, so an encoder at 50 percent reports (0.5 × 50) + 0 = 25.
            int totalError = (int)((totalProgress - prevProgress) * e.ProgressPercentage) + (int)(prevProgress * 100);

            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(totalError, null));
            }
        }

        /// <summary>
        /// Copies one page property into the generator only when the index is in range and the
        /// value is a string; other values and missing keys are ignored.
        /// </summary>
        void UpdateKey(FileNameGenerator fgn, int sourceIndex, int pageIndex, string key)
        {
            if (sourceIndex >= 0 && sourceIndex < sources.Count)
            {
                object val = sources[sourceIndex].GetProperty(key);

                if (val != null && val is string)
                {
                    fgn.SetValue(pageIndex, key, (string)val);
                }
            }
        }

        /// <summary>
        /// Resets the naming scheme between files.
        /// </summary>
        static void UpdateNamingScheme(FileNameGenerator fgn, bool updateConter)
        {
            for (int i = 0; i < fgn.NamingScheme.Count; ++i)
            {
                INamingSchemeItem item = fgn.NamingScheme.GetItem(i);

                // バーコードの数値はインスタンス時に毎回更新されるため初期化
                if (item is BarcodeCharacterNamingItem bcnItem)
                {
                    // Barcode text is cleared so a value from one file does not carry into the
                    // next file's name.
                    bcnItem.SetText(String.Empty);
                }
                // OCRの数値はインスタンス時に毎回更新されるため初期化
                if (item is OcrCharacterNamingItem ocItem)
                {
                    ocItem.SetText(String.Empty);
                }

                // Counters inside directory fixed-string items step by one per file when
                // updateConter is true.
                if (updateConter && item.IsDirectory && item is FixedStringCharacterNamingItem fscnItem)
                {
                    for (int j = 0; j < fscnItem.Count; ++j)
                    {
                        if (fscnItem.GetItem(j) is CounterCharacterNamingItem ccnItem)
                        {
                            ccnItem.Counter += 1;
                        }
                    }
                }

                // Directory date-time items are refreshed again after the save as well.
                if (item.IsDirectory && item is DateTimeCharacterNamingItem dtcItem)
                {
                    dtcItem.UpdateTime();
                }
            }
        }

        /// <summary>
        /// Subclass hook for supplying another generator.
        /// </summary>
        protected virtual FileNameGenerator CreateNewFileNameGenerator()
        {
            return new FileNameGenerator();
        }

        /// <summary>
        /// Builds the generator for one Save call: format, save folder, optional file system, and a
        /// naming scheme.
        /// </summary>
        private FileNameGenerator SetupNamingEngine(SaveSetting setting)
        {
            FileNameGenerator fgn = CreateNewFileNameGenerator();
            fgn.Format = setting.Format;

            string baseFolder = setting.GetSaveFolder();
            fgn.BaseDirectory = baseFolder;
            // The file system is passed on only when one is set; otherwise the generator keeps its
            // own.
            if (FileSystem != null) { fgn.FileSystem = this.FileSystem; }

            if (customNameScheme != null)
            {
                // A custom scheme replaces the setting's scheme and runs with an empty base
                // directory instead of the save folder.
                fgn.BaseDirectory = string.Empty;
                fgn.NamingScheme = customNameScheme;
            }
            else
            {
                fgn.NamingScheme = setting.FileNamingScheme;
            }

            return fgn;
        }

        /// <summary>
        /// When set, CreateEncoder returns this delegate's encoder for every format, without
        /// hooking progress or setting encoder properties.
        /// </summary>
        public Func<IFileEncoder> EncoderFactoryMethod { get; set; } = null;

        public IFileSystem FileSystem { get; set; }

        /// <summary>
        /// Each call makes a new encoder; SavePages calls it after every flush.
        /// </summary>
        public IFileEncoder CreateEncoder(SaveSetting setting)
        {
            IFileEncoder encoder = null;

            if (this.EncoderFactoryMethod != null)
            {
                return this.EncoderFactoryMethod();
            }

            // PNG uses the local PngEncoder instead of the loaded factory.
            if (setting.Format == SaveFormat.PNG)
            {
                return this.CreatePngEncoder();
            }

            string mime = GetMimeType(setting.Format);

            // The factory is looked up twice here, but CreateFactory returns the cached instance
            // after the first load.
            encoder = this.CreateFactory().CreateEncoder(mime);
            if (encoder != null)
            {
                // The UI object carries the stored settings for this format into the encoder as
                // FormatSettings.
                IFileEncoderUI encoderUI = this.CreateFactory().CreateEncoderUI(mime);
                if (encoderUI != null)
                {
                    SyncToUI(setting, encoderUI);
                    encoder.SetEncoderProperty("FormatSettings", encoderUI.Settings);
                }

                // Progress is routed through encoder_ProgressChanged for rescaling.
                encoder.ProgressChanged += encoder_ProgressChanged;

                encoder.SetEncoderProperty("RegistryBase", this.SaveRegistryRoot);
            }

            return encoder;
        }

        private IFileEncoder CreatePngEncoder()
        {
            var encoder = new PngEncoder();
            encoder.ProgressChanged += encoder_ProgressChanged;
            return encoder;
        }

        /// <summary>
        /// Returns null when the factory cannot be loaded.
        /// </summary>
        public IFileEncoderUI CreateEncoderUI(SaveFormat format)
        {
            Mivolix.Imaging.IO.IFileEncoderFactory2 factory = this.CreateFactory();
            if (factory != null)
            {
                return factory.CreateEncoderUI(GetMimeType(format));
            }

            return null;
        }

        /// <summary>
        /// Only DOCX, PPTX and XLSX are checked, by the factory against the window's handle; every
        /// other format, or a missing factory, counts as valid.
        /// </summary>
        public bool IsValidEncoder(SaveFormat format, FrameworkElement window, bool bUseNuance)
        {
            if (
                format == SaveFormat.DOCX ||
                format == SaveFormat.PPTX ||
                format == SaveFormat.XLSX
                )
            {
                IFileEncoderFactory2 factory = this.CreateFactory();
                HwndSource hwndSource = (HwndSource)HwndSource.FromVisual(window);
                if (factory != null)
                {
                    return factory.ValidateEncoder(GetMimeType(format), hwndSource.Handle);
                }
                else
                {
                    return true;
                }
            }

            return true;
        }

        private static string GetMimeType(SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.BMP:
                // PNG maps to the BMP type here; CreateEncoder handles PNG before this is reached,
                // but CreateEncoderUI does not.
                case SaveFormat.PNG:
                    return "image/bmp";

                case SaveFormat.PDF:
                    // PDF uses a second type when the OCR configuration reports support, so the
                    // factory is asked for a different type.
                    if (OcrEngineConfiguration.Instance.IsNuanceOcrSupported)
                    {
                        return "application/pdf/2";
                    }
                    return "application/pdf";

                case SaveFormat.TIFF:
                    return "image/tiff";
                case SaveFormat.MultiTiff:
                    return "application/vnd.dcp.mtiff";

                case SaveFormat.JPEG:
                    return "image/jpeg";

                case SaveFormat.DOCX:
                    return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";

                case SaveFormat.XLSX:
                    return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

                case SaveFormat.PPTX:
                    return "application/vnd.openxmlformats-officedocument.presentationml.presentation";

                // Formats without a mapping yield an empty type string.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Pages must be queued before Save; each is kept in order and may be added twice.
        /// </summary>
        public void AddSourceFile(IImageFile imageFile)
        {
            this.sources.Add(imageFile);
        }

        /// <summary>
        /// Repeated names are ignored, so each name is kept once.
        /// </summary>
        public void AddFileName(string fileName)
        {
            if (!this.fileNames.ContainsKey(fileName))
            {
                this.fileNames.Add(fileName, string.Empty);
            }
        }
    }
}
