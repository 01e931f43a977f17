using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using EPPlus.Util;

namespace EPPlus.Data
{
    /// <summary>
    /// 編集中のドキュメント(ページの並び)の管理
    /// </summary>
    /// <remarks>
    /// Each page is a ProjectData: a TemplateDataManager with its own working folder and an
    /// UndoManager. A blank page of the loaded template is kept aside, so pages can be added in
    /// the layout of the template. The unsaved-data check compares every page with the snapshot
    /// taken at load or save, and the number of pages with the number then.
    /// </remarks>
    internal class ProjectManager : IEnumerable<ProjectData>
    {
        /// <summary>
        /// How the document was opened: from the layout page, by the launch argument, by File >
        /// Open, or as the photo print / free layout of the purpose menu.
        /// </summary>
        public enum LoadTemplateMode
        {
            FromSelectLayoutPage,
            FromEdit_OpenEtd,
            OpenEfds,
            OnlyPhoto,
        }

        private static ProjectManager _instance = null;

        private readonly List<ProjectData> _projects = new List<ProjectData>();
        private TemplateDataManager _templateBase;
        private int _currentIndex;
        private int _savedPageCount;
        private string _saveFilePath;
        private List<int> _selectedAddressIds = new List<int>();
        private LogUtil _logUtil = LogUtil.GetInstance();

        public static ProjectManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ProjectManager();
            }
            return _instance;
        }

        #region Pages

        public int Count => _projects.Count;

        public int PageCount => _projects.Count;

        /// <summary>
        /// 1 for the first page; 0 without pages.
        /// </summary>
        public int CurrentPage => _projects.Count == 0 ? 0 : _currentIndex + 1;

        public int MaxPage { get; set; }

        /// <summary>
        /// The current page's manager; null without pages.
        /// </summary>
        public TemplateDataManager TemplateDataManager => _projects.Count == 0 ? null : _projects[_currentIndex].TemplateDataManager;

        public UndoManager UndoManager => _projects.Count == 0 ? null : _projects[_currentIndex].UndoManager;

        public TemplateDataManager GetTemplateDataManager(int index)
        {
            return _projects[index].TemplateDataManager;
        }

        /// <summary>
        /// Moves to the page, kept within the pages, and returns the page now current.
        /// </summary>
        public int SetCurrentPage(int page)
        {
            _currentIndex = Math.Max(0, Math.Min(page, _projects.Count) - 1);
            return CurrentPage;
        }

        /// <summary>
        /// Adds a copy of the given page at the end, or without one a blank page of the template
        /// turned like the current page. Nothing is added at MaxPage. Returns the number of pages.
        /// </summary>
        public int AddPage(TemplateDataManager templateDataManager)
        {
            var source = templateDataManager ?? _templateBase;
            if (_projects.Count >= MaxPage || source == null)
            {
                return _projects.Count;
            }

            var page = new ProjectData(source);
            var current = TemplateDataManager;
            if (templateDataManager == null && current?.Data != null && page.TemplateDataManager.Data != null)
            {
                page.TemplateDataManager.IsVertical = current.IsVertical;
            }
            _projects.Add(page);
            return _projects.Count;
        }

        /// <summary>
        /// Removes the page (1 for the first) and returns the number of pages left.
        /// </summary>
        public int RemovePage(int page)
        {
            int index = page - 1;
            if (index < 0 || index >= _projects.Count)
            {
                return _projects.Count;
            }
            _projects[index].TemplateDataManager.DeleteWorkingBaseDir();
            _projects.RemoveAt(index);
            if (index < _selectedAddressIds.Count)
            {
                _selectedAddressIds.RemoveAt(index);
            }
            _currentIndex = Math.Max(0, Math.Min(_currentIndex, _projects.Count - 1));
            return _projects.Count;
        }

        /// <summary>
        /// Every page starts a new undo history.
        /// </summary>
        public void InitUndoManager()
        {
            foreach (var project in _projects)
            {
                project.UndoManager?.Initialize();
            }
        }

        public IEnumerator<ProjectData> GetEnumerator()
        {
            return _projects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion Pages

        #region Load and save

        public LoadTemplateMode LoadMode { get; private set; }

        public bool IsTemplateLoaded { get; private set; }

        /// <summary>
        /// The file the document was loaded from.
        /// </summary>
        public string TemplateFilePath { get; private set; }

        /// <summary>
        /// A loaded document can be saved unless the program was started write-protected (/ua).
        /// </summary>
        public bool CanArchiveFile => IsTemplateLoaded && !AppConfig.GetInstance().IsUnableArchiveMode;

        /// <summary>
        /// Drops every page.
        /// </summary>
        public void Initialize(int maxPage)
        {
            ClearPages();
            MaxPage = maxPage;
        }

        /// <summary>
        /// Drops every page and the cache folder.
        /// </summary>
        public void DeleteCacheDir()
        {
            ClearPages();
            CacheManager.GetInstance().DeleteCacheDir();
        }

        /// <summary>
        /// A template chosen on the layout page, on the given paper size (the first size the
        /// printer supports when empty or not offered). A saved file keeps its pages as saved
        /// unless a paper size is given.
        /// </summary>
        public bool LoadSelectedTemplateData(string filePath, string paperSizeId)
        {
            LoadMode = LoadTemplateMode.FromSelectLayoutPage;
            return LoadFile(filePath, paperSizeId);
        }

        /// <summary>
        /// The photo print and free layout templates of the purpose menu.
        /// </summary>
        public bool LoadSelectedTemplateForAutoPhotoLayout(string filePath, string paperSizeId)
        {
            LoadMode = LoadTemplateMode.OnlyPhoto;
            return LoadFile(filePath, paperSizeId);
        }

        /// <summary>
        /// A saved file opened with File > Open, before the pages are shown.
        /// </summary>
        public bool PreLoadSavedTemplateData(string filePath)
        {
            LoadMode = LoadTemplateMode.OpenEfds;
            return LoadSavedFile(filePath);
        }

        /// <summary>
        /// A saved file given at launch. Without a path the pages in memory are kept, and the
        /// result says whether the current page is loaded.
        /// </summary>
        public bool LoadSavedTemplateData(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return TemplateDataManager?.IsLoaded == true;
            }
            LoadMode = LoadTemplateMode.FromEdit_OpenEtd;
            return LoadSavedFile(filePath);
        }

        /// <summary>
        /// Saves to the file the document was saved to or opened from, or, for a template or with
        /// saveAs, to a file the user chooses.
        /// </summary>
        public void SaveTemplateData(bool saveAs)
        {
            string filePath = saveAs ? null : _saveFilePath;
            if (filePath == null)
            {
                string extension = "(*." + AppConfig.TemplateFileNameExtension + ")|*." + AppConfig.TemplateFileNameExtension;
                var dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = Properties.Resources.IDS_OPENFILE_DLG_FILTER + extension,
                    DefaultExt = AppConfig.TemplateFileNameExtension,
                    InitialDirectory = AppConfig.GetDefaultSaveDir(),
                    FileName = Path.GetFileNameWithoutExtension(TemplateFilePath),
                };
                if (dialog.ShowDialog() != true)
                {
                    return;
                }
                filePath = dialog.FileName;
                AppConfig.SetDefaultSaveDir(Path.GetDirectoryName(filePath));
            }

            if (!SaveTemplateData(filePath))
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A02);
            }
        }

        /// <summary>
        /// Writes every page to the file; later saves go to the same file.
        /// </summary>
        internal bool SaveTemplateData(string filePath)
        {
            try
            {
                TemplateDataManager.SaveTemplateFile(filePath, _projects.Select(o => o.TemplateDataManager).ToList());
            }
            catch (Exception e)
            {
                _logUtil.W(e.ToString());
                return false;
            }
            _saveFilePath = filePath;
            SaveDataForUpdateCheck();
            return true;
        }

        /// <summary>
        /// True when there is nothing unsaved, or the user agrees to discard it.
        /// </summary>
        public bool CheckUnsavedData()
        {
            if (!IsDataUpdated)
            {
                return true;
            }
            return MessageBoxUtil.ShowConfirmation(Properties.Resources.IDS_C01,
                Properties.Resources.IDS_OK, Properties.Resources.IDS_CANCEL) == MessageBoxResult.Yes;
        }

        internal bool IsDataUpdated => _projects.Count != _savedPageCount || _projects.Any(o => o.TemplateDataManager.IsDataUpdated);

        /// <summary>
        /// Takes the snapshot of every page for the unsaved-data check.
        /// </summary>
        public void SaveDataForUpdateCheck()
        {
            foreach (var project in _projects)
            {
                project.TemplateDataManager.SaveDataForUpdateCheck();
            }
            _savedPageCount = _projects.Count;
        }

        /// <summary>
        /// Takes the snapshot of one page (1 for the first).
        /// </summary>
        public void SaveDataForUpdateCheck(int page)
        {
            if (page >= 1 && page <= _projects.Count)
            {
                _projects[page - 1].TemplateDataManager.SaveDataForUpdateCheck();
            }
        }

        /// <summary>
        /// Whether the printer supports the paper size of the file: the size of a saved page, or
        /// any size a template offers.
        /// </summary>
        public static bool IsSupportedPaperSize(string etdxPath)
        {
            var root = TemplateDataManager.GetTemplateDataRoot(etdxPath);
            if (root == null)
            {
                return false;
            }
            var printManager = PrintManager.GetInstance();
            if (root.editedPaperSize != null)
            {
                return printManager.IsSupportedPaperSize(root.editedPaperSize.paperSizeId, root.borderType);
            }
            return root.paperSizeList?.Any(o => printManager.IsSupportedPaperSize(o.paperSizeId, root.borderType)) == true;
        }

        public static void UpdateJsonFile<T>(string path, Encoding encoding, T data)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(data), encoding);
        }

        private bool LoadSavedFile(string filePath)
        {
            if (!LoadFile(filePath, null))
            {
                return false;
            }
            SaveDataForUpdateCheck();
            return true;
        }

        /// <summary>
        /// Reads every page of the file. A page without edited data is a template page and is
        /// laid out on the paper size; a new page of a template is snapshotted at its first layout.
        /// </summary>
        private bool LoadFile(string filePath, string paperSizeId)
        {
            ClearPages();
            try
            {
                foreach (var dirPath in TemplateDataManager.ExtractTemplateFile(filePath))
                {
                    var page = new ProjectData(dirPath);
                    var templateDataManager = page.TemplateDataManager;
                    _projects.Add(page);
                    if (!templateDataManager.IsLoaded)
                    {
                        templateDataManager.LoadTemplateLayout(paperSizeId ?? string.Empty);
                        templateDataManager.IsNeedSaveDataForUpdateCheckWhenFirstLayout = true;
                    }
                    else if (!string.IsNullOrEmpty(paperSizeId))
                    {
                        templateDataManager.OnChangeCurrentPaperSizeID(paperSizeId);
                    }
                }

                var first = _projects[0].TemplateDataManager;
                _templateBase = first.Clone(false);
                _templateBase.LoadTemplateLayout(first.CurrentPaperSizeID);
            }
            catch (Exception e)
            {
                _logUtil.W(e.ToString());
                ClearPages();
                return false;
            }

            TemplateFilePath = filePath;
            _saveFilePath = LoadMode == LoadTemplateMode.FromEdit_OpenEtd || LoadMode == LoadTemplateMode.OpenEfds ? filePath : null;
            _savedPageCount = _projects.Count;
            IsTemplateLoaded = true;
            return true;
        }

        private void ClearPages()
        {
            foreach (var project in _projects)
            {
                project.TemplateDataManager.DeleteWorkingBaseDir();
            }
            _templateBase?.DeleteWorkingBaseDir();
            _projects.Clear();
            _templateBase = null;
            _currentIndex = 0;
            _savedPageCount = 0;
            _saveFilePath = null;
            _selectedAddressIds = new List<int>();
            TemplateFilePath = null;
            IsTemplateLoaded = false;
        }

        #endregion Load and save

        #region Layout

        /// <summary>
        /// Whether the current page has photo frames.
        /// </summary>
        public bool HasFlame()
        {
            return TemplateDataManager?.ExistsPhotoFrame() == true;
        }

        /// <summary>
        /// Puts the images into the empty frames in frame order, page after page from the first
        /// page (initial layout) or the current one, adding pages of the template when multi-page
        /// is supported. A page without frames takes the images as free photos in its middle.
        /// </summary>
        public void DoAutoPhotoLayout(Size outputSize, IEnumerable<ImageItem> images, bool isMultiPageSupported, bool isInitialLayout)
        {
            var paths = new Queue<string>(images.Select(o => o.ThumbnailPath));
            int index = isInitialLayout ? 0 : _currentIndex;
            while (paths.Count > 0)
            {
                if (index >= _projects.Count && (!isMultiPageSupported || AddPage(null) <= index))
                {
                    break;
                }

                var templateDataManager = _projects[index].TemplateDataManager;
                if (templateDataManager.ExistsPhotoFrame())
                {
                    var emptyFrames = templateDataManager.Data.imageFrames
                        .Where(o => templateDataManager.Data.GetFramePhoto(o.index) == null)
                        .OrderBy(o => o.index).ToList();
                    foreach (var frame in emptyFrames.TakeWhile(o => paths.Count > 0))
                    {
                        AddLayoutPhoto(templateDataManager, paths.Dequeue(), frame);
                    }
                }
                else
                {
                    while (paths.Count > 0 && templateDataManager.CanAddPhoto)
                    {
                        AddLayoutPhoto(templateDataManager, paths.Dequeue(), null);
                    }
                }
                index++;
            }
        }

        private void AddLayoutPhoto(TemplateDataManager templateDataManager, string imagePath, TemplateImageFrame frame)
        {
            var localPath = templateDataManager.AddResourceFile(imagePath, true);
            if (string.IsNullOrEmpty(localPath))
            {
                return;
            }

            var photo = new TemplatePhoto
            {
                imagepath = StringUtil.ConvertSlashPathString(imagePath),
                CachePath = Path.GetFileName(localPath),
            };
            if (frame != null && !templateDataManager.InitializePhotoToFitImageFrame(photo, frame))
            {
                templateDataManager.RemoveResouceFile(photo.CachePath);
                return;
            }
            templateDataManager.AddPhoto(photo, frame);
        }

        /// <summary>
        /// One page for each address, in the order given, each addressed to it.
        /// </summary>
        public void DoSendeeLayout(IEnumerable<DatabaseAddress2> addresses)
        {
            var list = addresses.ToList();
            _selectedAddressIds = list.Select(o => o.DatabaseAddress2Id).ToList();

            int pageCount = Math.Max(1, list.Count);
            while (_projects.Count > pageCount)
            {
                RemovePage(_projects.Count);
            }
            while (_projects.Count < pageCount)
            {
                int count = _projects.Count;
                if (AddPage(null) == count)
                {
                    break;
                }
            }

            for (int i = 0; i < _projects.Count; i++)
            {
                SetSendee(_projects[i].TemplateDataManager.Data?.address, i < list.Count ? list[i] : null);
            }
        }

        /// <summary>
        /// The same addresses on the same pages, with their text brought up to date.
        /// </summary>
        public void UpdateSendeeLayout(IEnumerable<DatabaseAddress2> addresses)
        {
            for (int i = 0; i < _projects.Count && i < _selectedAddressIds.Count; i++)
            {
                var address = addresses.FirstOrDefault(o => o.DatabaseAddress2Id == _selectedAddressIds[i]);
                SetSendee(_projects[i].TemplateDataManager.Data?.address, address);
            }
        }

        /// <summary>
        /// The addresses of the pages, in page order.
        /// </summary>
        public IEnumerable<int> GetSelectedAddressIds()
        {
            return _selectedAddressIds;
        }

        private static void SetSendee(TemplateSendee sendee, DatabaseAddress2 address)
        {
            if (sendee == null)
            {
                return;
            }

            if (sendee.postcodeGroup == null)
            {
                sendee.postcodeGroup = new TemplatePostcodeGroup();
            }
            sendee.postcodeGroup.postCode = address?.Postcode;

            var group = sendee.addressGroup;
            if (group != null)
            {
                SetContent(group.address1, address?.Address1);
                SetContent(group.address2, address?.Address2);
                SetContent(group.company, address?.Sendee?.CompanyName);
                SetContent(group.department, address?.Sendee?.DepartmentName);
                SetContent(group.title, address?.Sendee?.PositionName);
            }

            sendee.familyName = address?.Sendee?.FamilyName;
            sendee.firstName = address?.Sendee?.FirstName;
            sendee.honorific = address?.Sendee?.Honorific;
            sendee.jointNames = address?.JointNames?.Select(o => o.Name ?? string.Empty).ToList();
            sendee.jointHonorifics = address?.JointNames?.Select(o => o.Honorific ?? string.Empty).ToList();
        }

        private static void SetContent(TemplateAddressItem item, string content)
        {
            if (item != null)
            {
                item.content = content;
            }
        }

        /// <summary>
        /// The font and colour of the addressee on every page.
        /// </summary>
        public void SetSendeeFontInfo(string fontName, Color fontColor)
        {
            foreach (var project in _projects)
            {
                var sendee = project.TemplateDataManager.Data?.address;
                if (sendee?.addressGroup == null)
                {
                    continue;
                }
                foreach (var item in sendee.addressGroup.Items)
                {
                    if (item.fontInfo == null)
                    {
                        item.fontInfo = new TemplateFontInfo();
                    }
                    item.fontInfo.fontName = fontName;
                    item.fontInfo.Color = fontColor;
                }
            }
        }

        /// <summary>
        /// The sender is the same on every page: the edited sender's information, font and
        /// visibility go to the other pages.
        /// </summary>
        public void UpdateTemplateSenderData(TemplateSender templateSender)
        {
            foreach (var project in _projects)
            {
                var sender = project.TemplateDataManager.Data?.sender;
                if (sender == null || sender == templateSender)
                {
                    continue;
                }
                sender.senderInfo = templateSender.senderInfo == null ? null : new TemplateSenderInfo(templateSender.senderInfo);
                sender.fontInfo = templateSender.fontInfo == null ? null : new TemplateFontInfo(templateSender.fontInfo);
                sender.show = templateSender.show;
            }
        }

        /// <summary>
        /// Every page, and the blank page kept for new pages, changes to the paper size.
        /// </summary>
        public void UpdateTemplatePaperSizeID(string paperSizeId)
        {
            foreach (var project in _projects)
            {
                project.TemplateDataManager.OnChangeCurrentPaperSizeID(paperSizeId);
            }
            _templateBase?.OnChangeCurrentPaperSizeID(paperSizeId);
        }

        /// <summary>
        /// Removes the photos whose files are missing; false when any was removed.
        /// </summary>
        public bool CheckAndRemoveTemplatePhoto()
        {
            bool allFound = true;
            foreach (var project in _projects)
            {
                var templateDataManager = project.TemplateDataManager;
                var photos = templateDataManager.Data?.photos?.ToList();
                if (photos == null)
                {
                    continue;
                }
                foreach (var photo in photos.Where(o => string.IsNullOrEmpty(o.CachePath) ||
                    !File.Exists(Path.Combine(templateDataManager.TemplateDataDirPath, o.CachePath))))
                {
                    templateDataManager.DeletePhoto(photo);
                    allFound = false;
                }
            }
            return allFound;
        }

        #endregion Layout
    }
}
