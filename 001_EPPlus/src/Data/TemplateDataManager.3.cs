using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Ionic.Zip;
using Newtonsoft.Json;
using EPPlus.Util;

namespace EPPlus.Data
{
    /// <summary>
    /// The state of one page: its template data and its working folder, and the .etdx file.
    /// </summary>
    /// <remarks>
    /// An .etdx file is a zip. A template holds _info.json (a TemplateDataRoot) with the files it
    /// names at the top. A saved project holds each page in a folder named by its number (1, 2,
    /// ...) with its own _info.json, whose editedPaperSize is the page as edited. Each page is
    /// extracted into a working folder of its own, Data_&lt;guid&gt; in the cache folder; the file
    /// names in the data (CachePath, clipartName, ...) are relative to it.
    /// </remarks>
    public partial class TemplateDataManager
    {
        private TemplateDataRoot _dataRoot;
        private TemplateData _data;
        private string _jsonForUpdateCheck;
        private Dictionary<string, int> _resourceFileReferenceCount = new Dictionary<string, int>();
        private string _workingBaseDirPath;
        private string _workingForThumbnailTempDirPath;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the stacking order of the items changed.
        /// </summary>
        public event EventHandler ZIndexChanged;

        /// <summary>
        /// With a working folder, the page is read from the _info.json in it; without one, the
        /// manager stays empty until Initialize.
        /// </summary>
        public TemplateDataManager(string workingBaseDirPath)
        {
            _workingBaseDirPath = workingBaseDirPath;
            if (!string.IsNullOrEmpty(workingBaseDirPath))
            {
                ReadInfoJson();
            }
        }

        public TemplateDataRoot DataRoot => _dataRoot;

        public bool IsLoaded => _dataRoot != null && _data != null;

        public string WorkingBaseDirPath => _workingBaseDirPath;

        /// <summary>
        /// The folder of the page's files, the working folder.
        /// </summary>
        public string TemplateDataDirPath => _workingBaseDirPath;

        public string CurrentPaperSizeID => _data?.paperSizeId;

        /// <summary>
        /// The page has no sender information to print.
        /// </summary>
        public bool IsSenderInfoEmpty => Data?.sender?.senderInfo?.IsEmpty != false;

        /// <summary>
        /// A manager used only to draw a thumbnail; it gets no undo.
        /// </summary>
        public bool IsThumbnail { get; set; }

        /// <summary>
        /// Set for a page made from a template, so the first layout takes the snapshot for the
        /// unsaved-data check.
        /// </summary>
        public bool IsNeedSaveDataForUpdateCheckWhenFirstLayout { get; set; }

        /// <summary>
        /// The photo frames as printed: while the frame is on, each frame is cut to the paper less
        /// the frame width on every side. The copies keep the frames' ids, indexes and date stamps.
        /// </summary>
        public List<TemplateImageFrame> ImageFrames
        {
            get
            {
                var frames = Data?.imageFrames;
                if (frames == null || !Data.IsFrameEnabled)
                {
                    return frames;
                }

                var baseRect = PrintManager.GetInstance().BaseRect;
                double width = Data.IsVerticalLayout ? baseRect.Width : baseRect.Height;
                double height = Data.IsVerticalLayout ? baseRect.Height : baseRect.Width;
                double verge = Data.VergeWidth;
                var inner = new Rect(verge, verge, Math.Max(0, width - verge * 2), Math.Max(0, height - verge * 2));

                return frames.Select(frame =>
                {
                    var result = new TemplateImageFrame(frame);
                    var rect = Rect.Intersect(new Rect(frame.Left, frame.Top, frame.Width, frame.Height), inner);
                    if (!rect.IsEmpty)
                    {
                        result.topleft = new float[] { (float)rect.X, (float)rect.Y };
                        result.size = new int[] { (int)rect.Width, (int)rect.Height };
                    }
                    result.DateInfo = frame.DateInfo;
                    return result;
                }).ToList();
            }
        }

        /// <summary>
        /// Drops the data and the resource counts; a manager without a working folder gets a new
        /// empty one.
        /// </summary>
        internal void Initialize()
        {
            _dataRoot = null;
            _data = null;
            _jsonForUpdateCheck = null;
            _resourceFileReferenceCount.Clear();
            if (_workingBaseDirPath == null)
            {
                _workingBaseDirPath = CreateWorkingDir();
            }
        }

        /// <summary>
        /// A copy with a working folder of its own holding copies of the files. With
        /// withEditedData false the copy has the template's layouts only and no page yet.
        /// </summary>
        public TemplateDataManager Clone(bool withEditedData)
        {
            var clone = new TemplateDataManager(null);
            clone.Initialize();
            foreach (var filePath in Directory.GetFiles(_workingBaseDirPath))
            {
                File.Copy(filePath, Path.Combine(clone._workingBaseDirPath, Path.GetFileName(filePath)));
            }

            clone._dataRoot = _dataRoot == null ? null
                : JsonConvert.DeserializeObject<TemplateDataRoot>(JsonConvert.SerializeObject(_dataRoot));
            if (withEditedData)
            {
                clone._data = clone._dataRoot?.editedPaperSize;
                clone._jsonForUpdateCheck = _jsonForUpdateCheck;
                clone.IncResourceFileReferenceCounterCopyTo(_resourceFileReferenceCount);
            }
            else if (clone._dataRoot != null)
            {
                clone._dataRoot.editedPaperSize = null;
            }
            clone.IsThumbnail = IsThumbnail;
            clone.IsNeedSaveDataForUpdateCheckWhenFirstLayout = IsNeedSaveDataForUpdateCheckWhenFirstLayout;
            return clone;
        }

        public bool IsRotatable()
        {
            return _dataRoot != null && _dataRoot.rotatable;
        }

        /// <summary>
        /// 宛名面(アドレス帳から差し込む)のテンプレート
        /// </summary>
        public bool IsPAFunction()
        {
            return _dataRoot?.function == "PA";
        }

        public bool IsCHFunction()
        {
            return _dataRoot?.function == "CH";
        }

        public void OnZIndexChanged()
        {
            ZIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets up the page from the template's layout for the paper size (see
        /// OnChangeCurrentPaperSizeID) and stacks its items from scratch.
        /// </summary>
        internal void LoadTemplateLayout(string paperSizeId)
        {
            OnChangeCurrentPaperSizeID(paperSizeId);
            InitializeZIndex();
        }

        private void ReadInfoJson()
        {
            var infoPath = Path.Combine(_workingBaseDirPath, INFO_JSON_FILENAME);
            if (!File.Exists(infoPath))
            {
                throw new TemplateFileStructureException(infoPath);
            }
            try
            {
                _dataRoot = JsonConvert.DeserializeObject<TemplateDataRoot>(File.ReadAllText(infoPath, MivolixTemplateEncoding));
            }
            catch (JsonException e)
            {
                throw new ReadInfoJsonException(e.Message);
            }
            if (_dataRoot == null)
            {
                throw new ReadInfoJsonException(infoPath);
            }

            _data = _dataRoot.editedPaperSize;
            if (_data != null)
            {
                foreach (var name in GetResourceFileNames(_data))
                {
                    IncResourceFileReferenceCount(name);
                }
            }
        }

        /// <summary>
        /// The files of the page's folder that the page's items name.
        /// </summary>
        private static IEnumerable<string> GetResourceFileNames(TemplateData data)
        {
            var names = new List<string>();
            if (data.photos != null)
            {
                names.AddRange(data.photos.Select(o => o.CachePath));
            }
            if (data.cliparts != null)
            {
                names.AddRange(data.cliparts.Select(o => o.clipartName));
            }
            names.Add(data.backgroundData?.backgroundPattern?.patternName);
            names.Add(data.backgroundData?.backgroundPattern?.customImage?.imageName);
            return names.Where(o => !string.IsNullOrEmpty(o));
        }

        private static string CreateWorkingDir()
        {
            try
            {
                var path = Path.Combine(CacheManager.GetInstance().CacheDirPath, DATA_DIR_PREFIX + Guid.NewGuid().ToString());
                Directory.CreateDirectory(path);
                return path;
            }
            catch (Exception e)
            {
                throw new WorkingDirectoryException(e.Message);
            }
        }

        #region .etdx file

        /// <summary>
        /// The TemplateDataRoot of the file's first page, or null when the file cannot be read.
        /// </summary>
        public static TemplateDataRoot GetTemplateDataRoot(string templateFilePath)
        {
            try
            {
                using (var zip = ZipFile.Read(templateFilePath))
                {
                    var pages = GetPageEntries(zip);
                    var info = pages.FirstOrDefault()?.FirstOrDefault(o => Path.GetFileName(o.FileName) == INFO_JSON_FILENAME);
                    if (info == null)
                    {
                        return null;
                    }
                    using (var stream = new MemoryStream())
                    {
                        info.Extract(stream);
                        return JsonConvert.DeserializeObject<TemplateDataRoot>(MivolixTemplateEncoding.GetString(stream.ToArray()));
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Extracts every page of the file into a working folder of its own and returns the
        /// folders in page order.
        /// </summary>
        internal static List<string> ExtractTemplateFile(string templateFilePath)
        {
            ZipFile zip;
            try
            {
                zip = ZipFile.Read(templateFilePath);
            }
            catch (Exception e)
            {
                throw new OpenTemplateFileException(e.Message);
            }

            using (zip)
            {
                var pages = GetPageEntries(zip);
                if (pages.Count == 0)
                {
                    throw new TemplateFileStructureException(templateFilePath);
                }

                var dirPaths = new List<string>();
                foreach (var entries in pages)
                {
                    var dirPath = CreateWorkingDir();
                    foreach (var entry in entries)
                    {
                        // Only the file name is kept, so no entry can point outside the folder.
                        using (var stream = File.Create(Path.Combine(dirPath, Path.GetFileName(entry.FileName))))
                        {
                            entry.Extract(stream);
                        }
                    }
                    dirPaths.Add(dirPath);
                }
                return dirPaths;
            }
        }

        /// <summary>
        /// Writes the pages to the file: each page's _info.json is brought up to date and its
        /// folder stored as the folder of its page number. The file is written to a temporary file
        /// beside it first, so a failed save leaves the old file as it was.
        /// </summary>
        internal static void SaveTemplateFile(string filePath, IList<TemplateDataManager> pages)
        {
            if (pages.Count == 0 || pages.Any(o => !o.IsLoaded))
            {
                throw new TemplateNotLoadedException();
            }

            string tempPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(filePath)),
                TEMP_FILE_PREFIX + Guid.NewGuid().ToString() + TEMP_FILE_SUFFIX);
            try
            {
                using (var zip = new ZipFile(Encoding.UTF8))
                {
                    for (int i = 0; i < pages.Count; i++)
                    {
                        pages[i].UpdateUserTemplate(UserTemplateEncoding);
                        foreach (var path in Directory.GetFiles(pages[i].TemplateDataDirPath))
                        {
                            zip.AddFile(path, (i + 1).ToString(CultureInfo.InvariantCulture));
                        }
                    }
                    zip.Save(tempPath);
                }
                File.Copy(tempPath, filePath, true);
            }
            catch (Exception e)
            {
                throw new SaveTemplateFileException(e.Message);
            }
            finally
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
        }

        /// <summary>
        /// The file entries of each page, in page order: the top of a template, or the numbered
        /// folders of a saved project.
        /// </summary>
        private static List<List<ZipEntry>> GetPageEntries(ZipFile zip)
        {
            var files = zip.Entries.Where(o => !o.IsDirectory).ToList();
            var top = files.Where(o => !o.FileName.Contains("/")).ToList();
            if (top.Any(o => o.FileName == INFO_JSON_FILENAME))
            {
                return new List<List<ZipEntry>> { top };
            }

            int page;
            return files.Where(o => o.FileName.Contains("/"))
                .GroupBy(o => o.FileName.Substring(0, o.FileName.IndexOf('/')))
                .Where(o => int.TryParse(o.Key, NumberStyles.None, CultureInfo.InvariantCulture, out page)
                    && o.Any(e => Path.GetFileName(e.FileName) == INFO_JSON_FILENAME))
                .OrderBy(o => int.Parse(o.Key, CultureInfo.InvariantCulture))
                .Select(o => o.ToList())
                .ToList();
        }

        #endregion .etdx file
    }
}
