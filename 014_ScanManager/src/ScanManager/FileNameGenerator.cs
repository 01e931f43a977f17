/*
 * Produces output file paths for captured pages from a naming scheme rooted at BaseDirectory.
 * Per-page values supplied through SetValue are pushed into the scheme's items by
 * UpdateNamingScheme before each name is rendered. CreateFileName then searches for a name that
 * does not exist yet, advancing whichever counter item the scheme holds and remembering the last
 * number per directory. When the numbers run out it asks FileNameRequired whether to skip,
 * overwrite or append an extra counter, and keeps that answer for later pages. Each created path
 * is recorded by source index, so GetSavedFileName can map pages to files and SetSkipped can mark
 * pages that produced none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mivolix.Imaging.IO;

namespace ScanManager
{
    public class FileNameGenerator :IFileNameGenerator
    {
        /// <summary>
        /// Last counter value used in each directory; ClearPageInfo leaves it alone, so numbering
        /// in a directory continues across batches.
        /// </summary>
        private readonly Dictionary<string, int> directoryCounter = new Dictionary<string, int>();
        /// <summary>
        /// Per-page values written by SetValue, keyed by page index, e.g.
        /// "File.&lt;TypeId&gt;.Text" or "Folder.1.&lt;id&gt;.Text".
        /// </summary>
        private Dictionary<int, Dictionary<string, object>> pageInfoList = new Dictionary<int, Dictionary<string, object>>();
        /// <summary>
        /// Path with extension per source index (FileBaseIndex plus the page index mapped past
        /// skipped pages); an empty string marks a skipped page.
        /// </summary>
        private readonly Dictionary<int, string> outputFilenameDict = new Dictionary<int, string>();
        /// <summary>
        /// Only the keys are used: each is a skipped page index that shifts later indices in
        /// GetActualPageIndex.
        /// </summary>
        private Dictionary<int, string> skippedPageDict = new Dictionary<int, string>();
        /// <summary>
        /// Folder texts by separation depth and item id; entries stay until overwritten, so a page
        /// without folder values reuses the previous page's folder names.
        /// </summary>
        private Dictionary<int, Dictionary<Guid, string>> folderNameDict = new Dictionary<int, Dictionary<Guid, string>>();
        /// <summary>
        /// Starts at Confirm; after the first overflow the answer from FileNameRequired replaces it
        /// for the lifetime of this instance.
        /// </summary>
        private DocumentCaptureCore.FileNameCreationMode creationMode = DocumentCaptureCore.FileNameCreationMode.Confirm;
        /// <summary>
        /// Depth 0 reads keys "Folder.&lt;id&gt;.Text" and depth 1 reads
        /// "Folder.1.&lt;id&gt;.Text".
        /// </summary>
        private const int MaxSeparationDepth = 2;

        public IFileSystem FileSystem { get; set; } = new NetFxFileSystem();
        public string BaseDirectory { get; set; }
        public int FileBaseIndex { get; set; }
        public SaveFormat Format { get; set; }
        public FileNamingScheme NamingScheme { get; set; }

        public event FileNameRequiredDelegate FileNameRequired;

        /// <summary>
        /// Resets per-page values, skipped pages and folder names, but keeps directoryCounter, the
        /// recorded output paths and creationMode.
        /// </summary>
        public void ClearPageInfo()
        {
            skippedPageDict = new Dictionary<int, string>();
            pageInfoList = new Dictionary<int, Dictionary<string, object>>();
            folderNameDict.Clear();
        }

        /// <summary>
        /// Renders the scheme as it stands, without checking for existing files, moving counters or
        /// recording the path; the target directory is still created.
        /// </summary>
        public string TryCreateFileName(int pageIndex)
        {
            if (NamingScheme != null)
            {
                UpdateNamingScheme(pageIndex);
                try
                {
                    string name = NamingSchemeString(NamingScheme);
                    if (string.IsNullOrEmpty(name))
                    {
                        return string.Empty;
                    }

                    string path = Path.Combine(BaseDirectory, name);
                    path = GetSafeEncodedStringForACP(path);
                    string directory = Path.GetDirectoryName(path);
                    VerifyDirectory(directory);
                    return path;
                }
                catch (Exception ex)
                {
                    // Cancellation, I/O and access errors propagate to the caller; any other
                    // failure yields an empty string, meaning no name.
                    if (ex is OperationCanceledException || ex is IOException || ex is UnauthorizedAccessException)
                    {
                        throw;
                    }

                    return string.Empty;
                }
            }

            // Without a scheme the name is "img" plus FileBaseIndex, e.g. "img3", with no
            // extension and no directory check.
            return Path.Combine(BaseDirectory, "img" + FileBaseIndex.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Unlike TryCreateFileName, this searches for an unused name, may raise FileNameRequired,
        /// and records the final path for GetSavedFileName.
        /// </summary>
        public string CreateFileName(int pageIndex)
        {
            if (NamingScheme != null)
            {
                UpdateNamingScheme(pageIndex);
                try
                {
                    string newFileName = FindNewFileName();
                    if (string.IsNullOrEmpty(newFileName))
                    {
                        return string.Empty;
                    }

                    string path = Path.Combine(BaseDirectory, newFileName);
                    path = GetSafeEncodedStringForACP(path);
                    string directory = Path.GetDirectoryName(path);
                    VerifyDirectory(directory);

                    // With FileBaseIndex 10, pageIndex 2 and page 1 skipped, the key is 10 + 3 =
                    // 13. The recorded path includes the extension, while the returned path does
                    // not.
                    outputFilenameDict[FileBaseIndex + GetActualPageIndex(pageIndex)] =
                        path + SaveSetting.GetFileExtension(Format);
                    return path;
                }
                catch (Exception ex)
                {
                    if (ex is OperationCanceledException || ex is IOException || ex is UnauthorizedAccessException)
                    {
                        throw;
                    }

                    return string.Empty;
                }
            }

            return Path.Combine(BaseDirectory, "img" + FileBaseIndex.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A non-UNC root must match an existing drive root, so a path on an absent drive throws
        /// DriveNotFoundException. Any failure while creating the directory is rethrown as
        /// UnauthorizedAccessException, which the callers let propagate.
        /// </summary>
        private void VerifyDirectory(string dir)
        {
            if (!Path.GetPathRoot(dir).StartsWith(@"\\") && DriveInfo.GetDrives().Where(x => x.RootDirectory.Name == Path.GetPathRoot(dir)).Count() == 0)
            {
                throw new DriveNotFoundException();
            }

            if (!FileSystem.ExistsDirectory(dir))
            {
                try
                {
                    // 存在しない場合は作成する。
                    FileSystem.CreateDirectory(dir);
                }
                catch (Exception)
                {
                    throw new UnauthorizedAccessException();
                }
            }
        }

        /// <summary>
        /// Maps an index among kept pages to a source index by stepping over skipped ones: with
        /// skipped {1, 3} and pageIndex 2, key 1 ≤ 2 gives 3, then key 3 ≤ 3 gives 4. This holds
        /// only when the keys are visited in ascending order.
        /// </summary>
        private int GetActualPageIndex(int pageIndex)
        {
            int page = pageIndex;
            foreach (int skippedPage in skippedPageDict.Keys)
            {
                if (skippedPage <= page)
                {
                    page++;
                }
            }

            return page;
        }

        private static string GetSafeEncodedStringForACP(string path)
        {
            return path;
        }

        /// <summary>
        /// Every scheme rendering in this class goes through here, so a subclass can change how
        /// names are built.
        /// </summary>
        protected virtual string NamingSchemeString(FileNamingScheme namingScheme)
        {
            return namingScheme.ToString();
        }

        /// <summary>
        /// Uses the last non-directory item of each counter kind, and checks them in order: plain
        /// counter, then document counter, then JPEG-add counter. Without any counter, overflow
        /// means only that the plain name already exists under BaseDirectory.
        /// </summary>
        private string FindNewFileName()
        {
            string extenstion = SaveSetting.GetFileExtension(Format);
            CounterCharacterNamingItem counter = null;
            DocumentCounterCharacterNamingItem documentCounter = null;
            JpegAddCounterCharacterNamingItem jpegAddCounter = null;
            for (var i = 0; i < NamingScheme.Count; i++)
            {
                INamingSchemeItem item = NamingScheme.GetItem(i);
                if (item is CounterCharacterNamingItem && !item.IsDirectory)
                {
                    counter = (CounterCharacterNamingItem)item;
                }
                if (item is DocumentCounterCharacterNamingItem && !item.IsDirectory)
                {
                    documentCounter = (DocumentCounterCharacterNamingItem)item;
                }
                if (item is JpegAddCounterCharacterNamingItem && !item.IsDirectory)
                {
                    jpegAddCounter = (JpegAddCounterCharacterNamingItem)item;
                }
            }

            bool overflow = false;
            string name = NamingSchemeString(NamingScheme);
            if (counter != null)
            {
                overflow = FindNewFileNameWithCounter(extenstion, counter, ref name);
            }
            else if (documentCounter != null)
            {
                overflow = FindNewFileNameWithDoucumentCounter(extenstion, documentCounter, ref name);
            }
            else if (jpegAddCounter != null)
            {
                overflow = FindNewFileNameWithJpegAddCounter(extenstion, jpegAddCounter, ref name);
            }
            else
            {
                string path = string.Empty;
                // With no BaseDirectory the rendered name is treated as a full path and stripped
                // of its extension; overflow stays false in this branch.
                if (string.IsNullOrEmpty(this.BaseDirectory))
                {
                    if (string.IsNullOrEmpty(name))
                    {
                        // 命名規則なし
                        return string.Empty;
                    }

                    path = name;
                    name = Path.Combine(Path.GetDirectoryName(name), Path.GetFileNameWithoutExtension(name));
                }
                else
                {
                    path = Path.Combine(this.BaseDirectory, name + extenstion);
                    overflow = FileSystem.ExistsFile(path);
                }
            }

            // ファイルが存在する場合、上書き確認
            if (overflow && this.creationMode == DocumentCaptureCore.FileNameCreationMode.Confirm)
            {
                this.creationMode = this.FileNameRequired?.Invoke() ?? DocumentCaptureCore.FileNameCreationMode.Counter;
            }

            // 保存しつつファイルが存在する場合、保存しない
            if (overflow && this.creationMode == DocumentCaptureCore.FileNameCreationMode.DontSave)
            {
                return string.Empty;
            }

            // Counter mode appends an extra counter to the name; with a three-digit counter the
            // main counter is set to 10^3 − 1 = 999 first. If the extra counter runs out, the page
            // gets an empty name.
            if (overflow && this.creationMode == DocumentCaptureCore.FileNameCreationMode.Counter)
            {
                if (counter != null)
                {
                    counter.Counter = (int)Math.Pow(10, counter.NumberOfDigit) - 1; // カウンターを最大値にして、最大値超はオーバーフロー名になるように仕向ける
                }

                try
                {
                    name = FineNewOverflowName(extenstion, name);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }

            // Overwrite mode renders the name again with the directory's next number, or reuses
            // the existing name when the scheme has no plain counter.
            if (overflow && this.creationMode == DocumentCaptureCore.FileNameCreationMode.Overwrite)
            {
                name = CreateOverwriteFileName(counter, name);
            }

            return name;
        }

        /// <summary>
        /// For a counter scheme, takes the directory's stored value (or StartNumber on first use),
        /// adds one and stores it back; e.g. a stored 999 becomes 1000.
        /// </summary>
        private string CreateOverwriteFileName(CounterCharacterNamingItem counter, string name)
        {
            if (counter != null)
            {
                string directory = Path.GetDirectoryName(Path.Combine(this.BaseDirectory, name));
                if (this.directoryCounter.ContainsKey(directory))
                {
                    counter.Counter = this.directoryCounter[directory];
                }
                else
                {
                    counter.Counter = counter.StartNumber;
                }

                counter.Counter = counter.Counter + 1;
                this.directoryCounter[directory] = counter.Counter;
            }


            name = NamingSchemeString(NamingScheme);
            return name;
        }

        /// <summary>
        /// Virtual so a subclass can control how the scheme is copied for overflow naming.
        /// </summary>
        protected virtual FileNamingScheme CloneFileNamingScheme(FileNamingScheme scheme)
        {
            return new FileNamingScheme(scheme);
        }

        /// <summary>
        /// Adds a counter item built with (4, 1) to a copy of the scheme, so the live scheme keeps
        /// its items. That counter is raised until no file exists; after overflow.Max attempts it
        /// throws IndexOutOfRangeException, which FindNewFileName turns into an empty name.
        /// </summary>
        private string FineNewOverflowName(string extenstion, string name)
        {
            CounterCharacterNamingItem overflow = new CounterCharacterNamingItem(4, 1);
            FileNamingScheme namingScheme = this.CloneFileNamingScheme(NamingScheme);
            namingScheme.Add(overflow);
            name = NamingSchemeString(namingScheme);
            string path = Path.Combine(BaseDirectory, name) + extenstion;
            int repeat = 0;
            while (FileSystem.ExistsFile(path))
            {
                repeat++;
                if (repeat >= overflow.Max)
                {
                    throw new IndexOutOfRangeException();
                }

                overflow.Counter = overflow.Counter + 1;
                name = NamingSchemeString(namingScheme);
                // Later probes join the parts with the separator character instead of
                // Path.Combine.
                path = this.BaseDirectory + Path.DirectorySeparatorChar + name + extenstion;
            }

            return name;
        }

        /// <summary>
        /// The first name in a directory starts at StartNumber; later names continue from the
        /// stored value plus one. Probing continues until a free name is found: with a stored 5 and
        /// files 6 and 7 present, 8 is used and stored. After Max probes it stores Max and reports
        /// overflow.
        /// </summary>
        private bool FindNewFileNameWithCounter(string extenstion, CounterCharacterNamingItem counter, ref string name)
        {
            bool overflow = false;
            string directory = Path.GetDirectoryName(Path.Combine(this.BaseDirectory, name));
            if (this.directoryCounter.ContainsKey(directory))
            {
                counter.Counter = this.directoryCounter[directory];
                counter.Counter = counter.Counter + 1;
            }
            else
            {
                counter.Counter = counter.StartNumber;
            }

            name = NamingSchemeString(NamingScheme);
            string path = Path.Combine(BaseDirectory, name) + extenstion;
            int repeat = 0;
            while (FileSystem.ExistsFile(path))
            {
                repeat++;
                if (repeat >= counter.Max)
                {
                    overflow = true;
                    this.directoryCounter[directory] = counter.Max;
                    break;
                }

                counter.Counter = counter.Counter + 1;
                name = NamingSchemeString(NamingScheme);
                path = this.BaseDirectory + Path.DirectorySeparatorChar + name + extenstion;
            }

            if (!overflow)
            {
                this.directoryCounter[directory] = counter.Counter;
            }

            return overflow;
        }

        /// <summary>
        /// Probes for a free name only on the first use of a directory. After that it takes the
        /// stored value plus one, reports overflow if that file exists without searching further,
        /// and stores the incremented value either way.
        /// </summary>
        private bool FindNewFileNameWithDoucumentCounter(string extenstion, DocumentCounterCharacterNamingItem counter, ref string name)
        {
            bool overflow = false;
            string directory = Path.GetDirectoryName(Path.Combine(this.BaseDirectory, name));
            if (this.directoryCounter.ContainsKey(directory))
            {
                counter.Counter = this.directoryCounter[directory];
                counter.Counter = counter.Counter + 1;
            }
            else
            {
                counter.Counter = counter.StartNumber;
            }

            name = NamingSchemeString(NamingScheme);
            string path = Path.Combine(BaseDirectory, name) + extenstion;
            int repeat = 0;
            if (!this.directoryCounter.ContainsKey(directory))
            {
                while (FileSystem.ExistsFile(path))
                {
                    repeat++;
                    if (repeat >= counter.Max)
                    {
                        overflow = true;
                        this.directoryCounter[directory] = counter.Max;
                        break;
                    }

                    counter.Counter = counter.Counter + 1;
                    name = NamingSchemeString(NamingScheme);
                    path = this.BaseDirectory + Path.DirectorySeparatorChar + name + extenstion;
                }

                if (!overflow)
                {
                    this.directoryCounter[directory] = counter.Counter;
                }
            }
            else
            {
                if (FileSystem.ExistsFile(path))
                {
                    overflow = true;
                }

                this.directoryCounter[directory] = this.directoryCounter[directory] + 1;
            }

            return overflow;
        }

        /// <summary>
        /// Same handling as the document counter: a search on the first use of a directory, then
        /// one step per call with an existence check only.
        /// </summary>
        private bool FindNewFileNameWithJpegAddCounter(string extenstion, JpegAddCounterCharacterNamingItem counter, ref string name)
        {
            bool overflow = false;
            string directory = Path.GetDirectoryName(Path.Combine(this.BaseDirectory, name));
            if (this.directoryCounter.ContainsKey(directory))
            {
                counter.Counter = this.directoryCounter[directory];
                counter.Counter = counter.Counter + 1;
            }
            else
            {
                counter.Counter = counter.StartNumber;
            }

            name = NamingSchemeString(NamingScheme);
            string path = Path.Combine(BaseDirectory, name) + extenstion;
            int repeat = 0;
            if (!this.directoryCounter.ContainsKey(directory))
            {
                while (FileSystem.ExistsFile(path))
                {
                    repeat++;
                    if (repeat >= counter.Max)
                    {
                        overflow = true;
                        this.directoryCounter[directory] = counter.Max;
                        break;
                    }

                    counter.Counter = counter.Counter + 1;
                    name = NamingSchemeString(NamingScheme);
                    path = this.BaseDirectory + Path.DirectorySeparatorChar + name + extenstion;
                }

                if (!overflow)
                {
                    this.directoryCounter[directory] = counter.Counter;
                }
            }
            else
            {
                if (FileSystem.ExistsFile(path))
                {
                    overflow = true;
                }

                this.directoryCounter[directory] = this.directoryCounter[directory] + 1;
            }

            return overflow;
        }

        /// <summary>
        /// Folder values are looked up by pageIndex as passed in, while file values use the index
        /// mapped past skipped pages.
        /// </summary>
        private void UpdateNamingScheme(int pageIndex)
        {
            NamingScheme.PageIndex = pageIndex;

            // 属性値更新
            UpdateFolderNaming(pageIndex);

            Dictionary<string, object> fileInfoDictionary = GetFileInfoDictionary(GetActualPageIndex(pageIndex));

            int directoryCounter = 0;
            for (int itorNamingSchemeItem = 0; itorNamingSchemeItem < NamingScheme.Count; itorNamingSchemeItem++)
            {
                INamingSchemeItem namingSchemeItem = NamingScheme.GetItem(itorNamingSchemeItem);
                if (fileInfoDictionary != null)
                {
                    // File keys carry no slot number, e.g. "File.<TypeId>.Text"; directory items
                    // never take their text from them.
                    string key = "File." + namingSchemeItem.TypeId.ToString() + ".Text";
                    if ((fileInfoDictionary.ContainsKey(key)) && !namingSchemeItem.IsDirectory)
                    {
                        namingSchemeItem.SetProperty("Text", fileInfoDictionary[key]);
                    }
                }

                // directoryCounter here counts directory items in scheme order, so the n-th
                // directory item takes its text from depth n; only depths 0 and 1 are ever filled.
                if (namingSchemeItem.IsDirectory)
                {
                    if ((folderNameDict.ContainsKey(directoryCounter)) &&
                         (folderNameDict[directoryCounter].ContainsKey(namingSchemeItem.TypeId)))
                    {
                        namingSchemeItem.SetProperty(
                            "Text",
                            folderNameDict[directoryCounter][namingSchemeItem.TypeId]);
                    }

                    directoryCounter++;
                }
            }
        }

        private Dictionary<string, object> GetFileInfoDictionary(int pageIndex)
        {
            Dictionary<string, object> dictionary = null;
            if (pageInfoList.ContainsKey(pageIndex))
            {
                dictionary = pageInfoList[pageIndex];
            }

            return dictionary;
        }

        private void UpdateFolderNaming(int pageIndex)
        {
            Dictionary<string, object> pageInfo = null;
            if (pageInfoList.ContainsKey(pageIndex))
            {
                pageInfo = pageInfoList[pageIndex];
            }

            if (pageInfo != null)
            {
                for (int separationDepth = 0; separationDepth < MaxSeparationDepth; separationDepth++)
                {
                    UpdateFolderNameInfo(pageInfo, separationDepth);
                }
            }
        }

        /// <summary>
        /// Depth 0 keys have no number, and depth 1 keys read "Folder.1.&lt;id&gt;.Text". A found
        /// text replaces the stored one; the cast throws if the stored value is not a string.
        /// </summary>
        private void UpdateFolderNameInfo(Dictionary<string, object> pageInfo, int separationDepth)
        {
            string str = string.Empty;
            if (separationDepth > 0)
            {
                str = separationDepth.ToString(CultureInfo.InvariantCulture) + ".";
            }

            foreach (Guid itemId in NamingSchemeManager.ItemIDs)
            {
                string key = "Folder." + str + itemId.ToString() + ".Text";
                if (pageInfo.ContainsKey(key))
                {
                    if (!this.folderNameDict.ContainsKey(separationDepth))
                    {
                        this.folderNameDict[separationDepth] = new Dictionary<Guid, string>();
                    }

                    this.folderNameDict[separationDepth][itemId] = (string)pageInfo[key];
                }
            }
        }

        /// <summary>
        /// Creates the page's dictionary on first use; a later write with the same key replaces the
        /// value.
        /// </summary>
        internal void SetValue(int pageIndex, string key, object value)
        {
            if (!this.pageInfoList.ContainsKey(pageIndex))
            {
                this.pageInfoList[pageIndex] = new Dictionary<string, object>();
            }

            this.pageInfoList[pageIndex][key] = value;
        }

        /// <summary>
        /// Returns the path recorded for this source index. Otherwise, unless the page was skipped,
        /// it returns the nearest earlier recorded path, so pages appended to a multi-page file
        /// resolve to that file: with {0: "a.pdf"}, index 2 gives "a.pdf". If nothing earlier is
        /// recorded, it returns an empty string.
        /// </summary>
        internal string GetSavedFileName(int sourceIndex)
        {
            if (this.outputFilenameDict.ContainsKey(sourceIndex))
            {
                string fileName = this.outputFilenameDict[sourceIndex];
                if (!string.IsNullOrEmpty(fileName))
                {
                    return fileName;
                }
            }

            if (!this.IsSkippedFile(sourceIndex))
            {
                for (int i = sourceIndex; i >= 0; i--)
                {
                    if (this.outputFilenameDict.ContainsKey(i))
                    {
                        string file = this.outputFilenameDict[i];
                        if (!string.IsNullOrEmpty(file))
                        {
                            return file;
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// A page counts as skipped only when its recorded path is exactly the empty string, as
        /// SetSkipped writes it.
        /// </summary>
        private bool IsSkippedFile(int sourceIndex)
        {
            return this.outputFilenameDict.ContainsKey(sourceIndex)
                   && this.outputFilenameDict[sourceIndex] == string.Empty;
        }

        /// <summary>
        /// Both records are needed: the page index shifts later index mapping, and the blank source
        /// entry stops GetSavedFileName from falling back to an earlier file.
        /// </summary>
        internal void SetSkipped(int sourceIndex, int pageIndex)
        {
            this.skippedPageDict[pageIndex] = string.Empty;
            this.outputFilenameDict[sourceIndex] = string.Empty;
        }
    }
}
