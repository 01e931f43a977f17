/*
 * Saves the pages of an image database to disk. DoBatchSave and DoSave are the entry points: they
 * make sure the naming scheme yields distinct names and tag every page with its index. When the
 * settings call for it, they run barcode, OCR or form filters, then encode the pages through
 * FileEncodeManager instances on a worker thread. Progress, cancellation and errors are passed
 * back through events and WPF message boxes marshalled to the UI dispatcher. The filter step reads
 * the database from the _imageDatabase field, so it must be set before DoFilter runs. Error
 * reporting reads lastFileSaveResult, which the file-name prompt writes during the same save.
 */
using DocumentCaptureCore;
using Mivolix.Action;
using Mivolix.Imaging;
using Mivolix.Imaging.IO;
using ScanManager.StorageModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ScanManager
{
    #region Complex Type

    public class SaveController
    {
        /// <summary>
        /// Raised with filter progress while PerformImageFilter runs DoFilter on a worker thread.
        /// </summary>
        public event ProgressChangedEventHandler PrefilterProgressChanged;
        /// <summary>
        /// Raised with encoder progress; for a batch of encoders the percentages are rescaled to
        /// cover the whole batch.
        /// </summary>
        public event ProgressChangedEventHandler SaveProgressChanged;
        /// <summary>
        /// Raised with null event args whenever SaveProc catches an exception, before any error
        /// message is shown.
        /// </summary>
        public event ProgressChangedEventHandler SaveCanceled;
        public SaveSetting SaveSettings { get; protected set; }
        public Window Parent { get; protected set; }
        /// <summary>
        /// Handed to every FileEncodeManager built by CreateEncodeManager; it is null unless it has
        /// been set.
        /// </summary>
        public Func<IFileEncoder> EncoderFactoryMethod { get; internal set; }

        /// <summary>
        /// Answer from the last file-name prompt. SaveProc resets it before each save so that
        /// ShowError judges a failure only by the prompt of the current save.
        /// </summary>
        private FileNameCreationMode lastFileSaveResult;
        /// <summary>
        /// Database that DoFilter hands to the job-separation filter manager; PerformImageFilter
        /// sets it just before filtering.
        /// </summary>
        private IImageDatabase _imageDatabase;

        /// <summary>
        /// File-system view over a storage directory tree. It reports every directory as existing
        /// and treats nothing as a step to create, so only file checks consult the tree.
        /// </summary>
        private class VirtualFileSystem : IFileSystem
        {
            private DcpImageStorageDirectory _directory;

            public VirtualFileSystem(DcpImageStorageDirectory directory)
            {
                _directory = directory;
            }

            public void CreateDirectory(string path)
            {
            }

            public bool ExistsDirectory(string path)
            {
                return true;
            }

            /// <summary>
            /// A path counts as existing if a file in its directory node matches it, or if the file
            /// exists on disk. The extension added for the match comes from the first file's format
            /// only, so a node holding files of several formats is matched with that single
            /// extension. For example, a node file "C:\out\doc_001" whose format maps to ".pdf"
            /// matches the path "C:\out\doc_001.pdf".
            /// </summary>
            public bool ExistsFile(string path)
            {
                var node = GetDirectoryNode(path);

                //The virtual file system can not contain the file extension and only contains the base file name, 
                //and the serial number is added after the pagination to detect whether the file name already exists
                var ext = string.Empty;
                if (node.Files.Count > 0)
                {
                    ext = SaveSetting.GetFileExtension(node.Files[0].Format);
                }
                var file = node.Files.Where(item => item.FullPath + ext == path).FirstOrDefault();
                if (file == null)
                {
                    if (File.Exists(path) == false)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// The root directory is returned when the path's parent equals its path; otherwise the
            /// child node is looked up by the parent directory path.
            /// </summary>
            private DcpImageStorageDirectory GetDirectoryNode(string path)
            {
                var dirPath = Path.GetDirectoryName(path);
                if (dirPath == _directory.Path)
                {
                    return _directory;
                }

                return (DcpImageStorageDirectory)_directory.GetChildNode(dirPath);
            }
        }

        /// <summary>
        /// Naming scheme that yields one fixed name. ParepareEncoder uses it so that each encoder
        /// writes exactly the file path laid out in the storage tree.
        /// </summary>
        private class FixedFileNamingScheme : FileNamingScheme
        {
            private string name;

            public FixedFileNamingScheme(string name)
            {
                this.name = name;
            }

            public override string ToString()
            {
                return this.name;
            }
        }

        #endregion

        /// <summary>
        /// Registry root handed to every encode manager as its SaveRegistryRoot.
        /// </summary>
        private const string SaveRegistryRoot = @"Software\Mivolix\Document Capture\CustomProjectFFFF";

        /// <summary>
        /// A null setting is replaced by defaults. The controller then keeps its own SaveSetting
        /// built from the given one, and later changes are made to that object:
        /// VerifyFileNameScheme adds naming items and SaveWithConfirmation writes PNG data.
        /// </summary>
        public SaveController(SaveSetting saveSetting, Window parent)
        {
            if (saveSetting == null)
            {
                saveSetting = new SaveSetting();
            }
            this.SaveSettings = new SaveSetting(saveSetting);
            this.Parent = parent;
        }

        #region Difinitions of conditions for error message (defines for me)
        /// <summary>
        /// ShowError compares Exception.Source with these strings to choose which message to show.
        /// </summary>
        private const string DiskFullError = "Disk Full";

        private const string FormatError = "Format Error";
        private const string PngEncodeError = "PNG Error";

        /// <summary>
        /// Copies the database's image files into a list by index, from 0 to ItemCount - 1, so the
        /// encoder receives them in page order.
        /// </summary>
        private IEnumerable<IImageFile> GetFiles(IImageDatabase database)
        {
            var result = new List<IImageFile>();
            for (int i = 0; i < database.ItemCount; i++)
            {
                result.Add(database.GetImageFile(i));
            }
            return result;
        }

        /// <summary>
        /// Creates a new encoding session.
        /// </summary>
        /// <param name="scheme">The file naming scheme, or null for the default one.</param>
        /// <returns>A new encoding session.</returns>
        protected virtual FileEncodeManager CreateNewEncodeManager(FileNamingScheme scheme)
        {
            if (scheme == null)
            {
                return new FileEncodeManager();
            }
            else
            {
                return new FileEncodeManager(scheme);
            }
        }

        /// <summary>
        /// A null file list gives an encoder with no source files. Files are added in the order
        /// they are enumerated, and that order is the page order of the output.
        /// </summary>
        public FileEncodeManager CreateEncodeManager(IEnumerable<IImageFile> files, FileNamingScheme scheme)
        {
            var result = CreateNewEncodeManager(scheme);
            if (files == null)
            {
                files = new List<IImageFile>();
            }

            result.EncoderFactoryMethod = this.EncoderFactoryMethod;
            result.SaveRegistryRoot = SaveRegistryRoot;

            foreach (IImageFile file in files)
            {
                result.AddSourceFile(file);
            }
            return result;
        }

        #region save process

        /// <summary>
        /// Converts a rotation value to degrees; a null or unlisted value gives 0, so no rotation
        /// is applied.
        /// </summary>
        private static double AngleFromRotaiton(Rotation? rotation)
        {
            if (rotation != null)
            {
                switch (rotation)
                {
                    case Rotation.Rotate0:
                        return 0.0d;
                    case Rotation.Rotate90:
                        return 90.0d;
                    case Rotation.Rotate180:
                        return 180.0d;
                    case Rotation.Rotate270:
                        return 270.0d;
                }
            }
            return 0.0d;
        }

        /// <summary>
        /// Applies each page's pending rotation to the image itself. The property is set back to
        /// Rotate0 before the transform, so a second call will not rotate the page again. The cast
        /// means imageDb must be an ImageDatabase whenever a page has a non-zero rotation.
        /// </summary>
        public static void RotateBeforeSave(IImageDatabase imageDb)
        {
            for (int i = 0; i < imageDb.ItemCount; i++)
            {
                var rotation = (Rotation?)imageDb.GetImageProperty(i, ImageDatabase.KEY_ROTATION_ANGLE);
                if (rotation != null)
                {
                    if (rotation != Rotation.Rotate0)
                    {
                        imageDb.SetImageProperty(i, ImageDatabase.KEY_ROTATION_ANGLE, Rotation.Rotate0);
                        ((ImageDatabase)imageDb).DoImageTransform(i, new RotateCommandImpl(AngleFromRotaiton(rotation)));
                    }
                }
            }
        }

        #endregion

        #region Functions for open folder using windows shell (defines for me)

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr ILCreateFromPathW(string pszPath);

        [DllImport("shell32.dll")]
        private static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, int cild, IntPtr apidl, int dwFlags);

        [DllImport("shell32.dll")]
        private static extern void ILFree(IntPtr pidl);

        /// <summary>
        /// Opens Explorer at the folder that contains filePath with the file selected. The shell
        /// item ID list made from the path is freed after the call. Null or empty paths are
        /// ignored.
        /// </summary>
        public static void OpenFolderAndSelectFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            IntPtr pidlList = ILCreateFromPathW(filePath);
            SHOpenFolderAndSelectItems(pidlList, 0, IntPtr.Zero, 0);
            ILFree(pidlList);
        }

        #endregion

        /// <summary>
        /// Rotates the pages, saves them, and releases cached image data. When files were written
        /// and openFolder is true, it selects the last file in Explorer, or the only file if there
        /// is just one. Out-of-memory failures are reported on the UI thread and give a null
        /// result. The scheme check at the start is repeated inside DoSave, but the second pass
        /// adds nothing because the scheme then holds more than one item.
        /// </summary>
        public async Task<IReadOnlyCollection<IFileInfo>> DoBatchSave(IImageDatabase imageDb, bool openFolder)
        {
            VerifyFileNameScheme(imageDb);
            try
            {
                RotateBeforeSave(imageDb);
                var saveResult = await DoSave(imageDb);
                var resultFiles = saveResult?.Files;
                (imageDb as ImageDatabase)?.PurgeCache();
                if (resultFiles != null && resultFiles.Count > 0 && openFolder == true)
                {
                    string folder = this.SaveSettings.GetSaveFolder();
                    if (resultFiles.Count > 1)
                    {
                        OpenFolderAndSelectFile(resultFiles[resultFiles.Count - 1].FileName);
                    }
                    else
                    {
                        OpenFolderAndSelectFile(resultFiles[0].FileName);
                    }
                }
                return resultFiles;

            }
            catch (OutOfMemoryException)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    MessageBox.Show(
                        Properties.Resources.MESSAGE_MEMORY_ERROR,
                        Properties.Resources.String_AppName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error,
                        MessageBoxResult.OK,
                        ProjectUtility.GetMessageBoxOptions());
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() => {
                        MessageBox.Show(
                            Properties.Resources.MESSAGE_MEMORY_ERROR,
                            Properties.Resources.String_AppName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK,
                            ProjectUtility.GetMessageBoxOptions());
                    });
                }
                return null;
            }
        }

        /// <summary>
        /// Output is split into several files when the format is not multi-page, when PNG
        /// "CreateAll" parses to false, or when job separation is on. If the database then holds
        /// more than one image and the naming scheme is a single fixed-string item with Count 0, a
        /// document counter item is appended so that each file gets its own name. Example: TIFF as
        /// multi-page, no job separation, 5 pages gives no split and no change.
        /// </summary>
        private void VerifyFileNameScheme(IImageDatabase imageDb)
        {
            bool separate = !ApplicationUtility.IsMultiPage(SaveSettings.Format);
            if (SaveSettings.Format == SaveFormat.PNG && bool.TryParse(SaveSettings.FileFormatSettings.GetData(SaveFormat.PNG, "CreateAll", "true"), out bool value))
            {
                separate |= (value == false);
            }
            separate |= (SaveSettings.JobSeparationSettings.UseJobSeparation == true);
            if (separate && imageDb.ItemCount > 1 && SaveSettings.FileNamingScheme.Count == 1)
            {
                if (SaveSettings.FileNamingScheme.GetItem(0) is FixedStringCharacterNamingItem item && item.Count == 0)
                {
                    SaveSettings.FileNamingScheme.Add(new DocumentCounterCharacterNamingItem(3, 1));
                }
            }
        }

        #region File save

        /// <summary>
        /// Shows the name-conflict dialog on the UI thread and blocks until it closes. Closing
        /// without a true result, or with no option chosen, leaves Cancel. The result is stored for
        /// ShowError as well as returned to the encoder.
        /// </summary>
        private FileNameCreationMode DoFileNamePrompt()
        {
            FileNameCreationMode result = FileNameCreationMode.Cancel;
            Application.Current.Dispatcher.Invoke(() =>
            {
                var dlg = new FileNameConfirmationWindow();
                dlg.Owner = Parent;
                dlg.ShowOverwriteFile = !SaveSettings.ShowConfirmation;
                if (dlg.ShowDialog() == true)
                {
                    if (dlg.AddCounter)
                    {
                        result = FileNameCreationMode.Rename;
                    }
                    else if (dlg.OverwriteFile)
                    {
                        result = FileNameCreationMode.Overwrite;
                    }
                    else if (dlg.CancelSaving)
                    {
                        result = FileNameCreationMode.Cancel;
                    }
                }
            });
            this.lastFileSaveResult = result;
            return result;
        }

        /// <summary>
        /// Runs one encoder synchronously and returns true only if Save completes. Every exception
        /// is caught and gives false after SaveCanceled is raised. IO and access errors go to
        /// ShowError, memory errors show a memory message, and any other exception is not shown.
        /// Messages are dispatched to the UI thread because this method runs inside Task.Run.
        /// </summary>
        private bool SaveProc(FileEncodeManager fileEncoder)
        {
            lastFileSaveResult = default(FileNameCreationMode);
            try
            {
                fileEncoder.Save(SaveSettings, new FileNameRequiredDelegate(DoFileNamePrompt));
                return true;
            }
            catch (System.IO.IOException ex)
            {
                // Cancel
                SaveCanceled?.Invoke(this, null);
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    ShowError(ex);
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ShowError(ex);
                    });
                }
            }
            catch (OutOfMemoryException)
            {
                SaveCanceled?.Invoke(this, null);
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    MessageBox.Show(Properties.Resources.MESSAGE_MEMORY_ERROR, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() => {
                        MessageBox.Show(Properties.Resources.MESSAGE_MEMORY_ERROR, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                    });
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                SaveCanceled?.Invoke(this, null);
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    ShowError(ex);
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ShowError(ex);
                    });
                }
            }
            catch (Exception)
            {
                SaveCanceled?.Invoke(this, null);
            }
            return false;
        }

        /// <summary>
        /// Chooses the message by Exception.Source first, then by exception type, then by the last
        /// prompt answer. A PNG error shows a memory or an unknown-error message only when the
        /// prompt answer was not Cancel. Any other error shows the save error for missing drives
        /// and denied access. Otherwise it shows the save error after an Overwrite answer, the
        /// unknown error after other non-Cancel answers, and nothing after Cancel.
        /// </summary>
        private void ShowError(Exception e)
        {
            if (e.Source == DiskFullError)
            {
                MessageBox.Show(Properties.Resources.Message_DiskSpaceNoEnough, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                return;
            }
            else if (e.Source == FormatError)
            {
                MessageBox.Show(Properties.Resources.Message_FileFormatLimitation, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                return;
            }
            else if (e.Source == PngEncodeError)
            {
                //not export the PNG file，同 lastFileSaveResult != FileNameCreationMode.Cancel 时的情况
                if (lastFileSaveResult != FileNameCreationMode.Cancel)
                {
                    if (e.InnerException is OutOfMemoryException)
                    {
                        MessageBox.Show(Properties.Resources.MESSAGE_MEMORY_ERROR, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                    }
                }
                //不处理Cancel情况，是为了在磁盘满情况下，正常输出的png文件不会被删除
                //窗口Cancel就说明已经有输出成功的文件，我们就不要执行清理的工作了。否则用户输出的文件会在用户不确定的情况丢失
            }
            else
            {
                if (e is DriveNotFoundException || e is UnauthorizedAccessException)
                {
                    MessageBox.Show(Properties.Resources.Message_SaveFileError, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                    return;
                }
                if (lastFileSaveResult != FileNameCreationMode.Cancel)
                {
                    if (lastFileSaveResult == FileNameCreationMode.Overwrite)
                    {
                        MessageBox.Show(Properties.Resources.Message_SaveFileError, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());

                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                    }
                }
            }
        }

        /// <summary>
        /// Saves each encoder in turn on one worker thread, and each encoder's progress is scaled
        /// into its own slice of 0 to 100. Example with 4 encoders: the slice is 25, so the second
        /// encoder (count 1) at 50% reports 25 * (1 + 0.5) = 37.5, truncated to 37. Failures of
        /// single encoders are reported by SaveProc and do not stop the loop; the returned value is
        /// always 0.
        /// </summary>
        public async Task<int> SaveFiles(List<FileEncodeManager> pendingForEncode)
        {
            await Task.Run(() =>
            {
                var count = 0;
                double granularity = (100.0d / pendingForEncode.Count);
                foreach (FileEncodeManager encoder in pendingForEncode)
                {
                    encoder.ProgressChanged += (o, e) =>
                    {
                        var value = granularity * (count + e.ProgressPercentage / 100.0d);
                        this.NotifySaveProgress(this, new ProgressChangedEventArgs((int)value, null));
                    };
                    this.SaveProc(encoder);
                    count++;
                }
            });

            return 0;
        }

        /// <summary>
        /// Passes the encoder's progress straight to SaveProgressChanged and returns SaveProc's
        /// result once the worker thread finishes.
        /// </summary>
        public async Task<bool> SaveFiles(FileEncodeManager encodeManager)
        {
            encodeManager.ProgressChanged += this.NotifySaveProgress;
            bool saveResult = false;
            await Task.Run(() =>
            {
                saveResult = SaveProc(encodeManager);
            });
            return saveResult;
        }

        #endregion

        #region image filter

        /// <summary>
        /// Builds up to two job-separation filters, the current filter and the child's current
        /// filter. The child's filter is used only when the parent has one; with no current filter
        /// the array passed on is null. The file-name filter comes from the last naming item that
        /// is not a directory and uses image metadata, because each match in the loop replaces the
        /// one before. The filter manager works on _imageDatabase.
        /// </summary>
        private DocumentCaptureCore.ProcessResult DoFilter(JobSeparationSetting jobSeparationSetting,
            FileNamingScheme fileNaming,
            ProgressChangedEventHandler handler)
        {
            List<IImageFilterSetting> filterSets = null;
            IImageFilterSetting fileNameFilterSetting = null;
            if (jobSeparationSetting.CurrentFilter != null)
            {
                filterSets = new List<IImageFilterSetting>();
                filterSets.Add(jobSeparationSetting.CurrentFilter);

                if (jobSeparationSetting.Child?.CurrentFilter != null)
                {
                    filterSets.Add(jobSeparationSetting.Child?.CurrentFilter);
                }
            }
            for (int i = 0; i < fileNaming.Count; i++)
            {
                var item = fileNaming.GetItem(i);
                if (!item.IsDirectory && item.IsImageMetadata)
                {
                    fileNameFilterSetting = CreateFileNameFilter(item);
                }
            }
            var jobSeparationFilterManager
                = new JobSeparationFilterManager(_imageDatabase, filterSets?.ToArray(), fileNameFilterSetting, SaveSettings);

            jobSeparationFilterManager.ProgressChanged += handler;
            return jobSeparationFilterManager.ProcessFilter(CreateRecognitionResultWindow);
        }

        /// <summary>
        /// Returns null on every path, including when no application or dispatcher exists.
        /// </summary>
        private IRecognitionResultWindow CreateRecognitionResultWindow(IImageFilterSetting setting)
        {
            var app = Application.Current;
            if (app == null)
            {
                return null;
            }

            var dispatcher = app.Dispatcher;
            if (dispatcher == null)
            {
                return null;
            }

            dispatcher.Invoke(() =>
            {
            });

            return null;
        }

        /// <summary>
        /// Maps a barcode, OCR or form naming item to a matching filter setting that carries the
        /// item's settings; any other item type gives null.
        /// </summary>
        private static IImageFilterSetting CreateFileNameFilter(INamingSchemeItem item)
        {
            IImageFilterSetting filter = null;
            if (item is BarcodeCharacterNamingItem)
            {
                filter = new BarcodeFilterSetting()
                {
                    BarcodeSettings = ((BarcodeCharacterNamingItem)item).BarcodeSettings
                };
            }
            if (item is OcrCharacterNamingItem)
            {
                filter = new OcrFilterSetting()
                {
                    OcrSettings = ((OcrCharacterNamingItem)item).OcrSettings
                };
            }
            if (item is FormCharacterNamingItem)
            {
                filter = new FormFilterSetting()
                {
                    FormSettings = ((FormCharacterNamingItem)item).FormSettings
                };
            }
            return filter;
        }

        /// <summary>
        /// True when job separation is on with at least one filter and the first separator item is
        /// not null, or when any naming item that is not a directory uses image metadata.
        /// </summary>
        private static bool HasFilter(SaveSetting saveSetting)
        {
            IImageFilterSetting filter = null;
            var namingItemHasFilter = false;
            if (saveSetting.JobSeparationSettings.UseJobSeparation && saveSetting.JobSeparationSettings.FilterCount > 0)
            {
                filter = saveSetting.JobSeparationSettings.GetSeparatorItem(0);
            }
            for (int i = 0; i < saveSetting.FileNamingScheme.Count; i++)
            {
                INamingSchemeItem item = saveSetting.FileNamingScheme.GetItem(i);
                if (!item.IsDirectory)
                {
                    namingItemHasFilter |= item.IsImageMetadata;
                }
            }

            return filter != null || namingItemHasFilter;
        }

        #endregion

        #region control / annotation

        private void NotifySaveProgress(object sender, ProgressChangedEventArgs e)
        {
            SaveProgressChanged?.Invoke(sender, e);
        }

        private void NotifyFilterProgress(object sender, ProgressChangedEventArgs e)
        {
            PrefilterProgressChanged?.Invoke(sender, e);
        }
        #endregion

        #region Define for my need

        /// <summary>
        /// Returns true when no filter is configured. Otherwise it clears every image property,
        /// stores the database for DoFilter, runs the filters on a worker thread, and returns false
        /// unless the result is OK.
        /// </summary>
        private async Task<bool> PerformImageFilter(IImageDatabase dataDase)
        {
            if (HasFilter(SaveSettings))
            {
                dataDase.ClearAllImageProperties();
                _imageDatabase = dataDase;
                DocumentCaptureCore.ProcessResult filterResult = DocumentCaptureCore.ProcessResult.OK;
                await Task.Run(() =>
                {
                    filterResult = DoFilter(SaveSettings.JobSeparationSettings,
                        SaveSettings.FileNamingScheme,
                        NotifyFilterProgress);
                });
                if (filterResult != DocumentCaptureCore.ProcessResult.OK)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Waits one millisecond and returns null, so SaveWithConfirmation takes its empty-result
        /// path.
        /// </summary>
        private async Task<DcpImageStorageDirectory> ShowSaveConfirmation(SaveSetting saveSetting, IImageDatabase dataDase, object[] parameters = null)
        {
            await Task.Delay(1);
            return null;
        }

        /// <summary>
        /// Image property that holds each page's zero-based position, set by DoSave before
        /// filtering.
        /// </summary>
        private const string PageNumberIndexKey = "PageNumber";

        /// <summary>
        /// Steps: adjust the naming scheme, number the pages, filter, and save under a cache lock,
        /// either through the confirmation path or directly. After that it purges the cache, writes
        /// the log if logging is enabled and files exist, and warns when job separation left no
        /// files. A failed filter returns an empty FilesDatabase, while a failed direct save
        /// returns null, so no log is written and no warning is shown.
        /// </summary>
        public async Task<FilesDatabase> DoSave(IImageDatabase dataBase, object[] parameters = null)
        {
            VerifyFileNameScheme(dataBase);
            for (int i = 0; i < dataBase.ItemCount; i++)
            {
                dataBase.SetImageProperty(i, PageNumberIndexKey, i);
            }

            if (!await PerformImageFilter(dataBase))
            {
                return new FilesDatabase(new List<TargetFileInfo>(), new PageAnnotationList());
            }

            FilesDatabase files = null;
            using (dataBase.CreateCacheLock())
            {
                if (this.SaveSettings.ShowConfirmation)
                {
                    files = await SaveWithConfirmation(dataBase, parameters);
                }
                else
                {
                    files = await SaveFiles(dataBase);
                }
            }
            (dataBase as ImageDatabase)?.PurgeCache();
            if (files != null && AppGlobalSettings.Instance.ShouldOutputLog)
            {
                WriteLog(SaveSettings, dataBase, files.FileAnnotations);
            }

            if (IsAllFilesDeleted(SaveSettings, files?.Files))
            {
                MessageBox.Show(Properties.Resources.Message_Error_ImageProcess, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
            }
            return files;
        }

        /// <summary>
        /// Each storage file from the confirmation tree becomes its own encoder. PNG "CreateAll" is
        /// set to true, and job separation is switched off while the encoders are built and saved
        /// and then restored. Annotation pages and target file info are gathered encoder by encoder
        /// in tree order; an encoder with null Annotations adds no pages, because the null
        /// comparison in the loop is false.
        /// </summary>
        private async Task<FilesDatabase> SaveWithConfirmation(IImageDatabase dataDase, object[] parameters = null)
        {
            using (var imageDirectory = await ShowSaveConfirmation(SaveSettings, dataDase, parameters))
            {
                if (imageDirectory == null)
                {
                    return new FilesDatabase(new List<TargetFileInfo>(), new PageAnnotationList());
                }

                SaveSettings.FileFormatSettings.SetData(SaveFormat.PNG, "CreateAll", "true");
                List<FileEncodeManager> pendingForEncode = new List<FileEncodeManager>();
                var useJobSeparation = this.SaveSettings.JobSeparationSettings.UseJobSeparation;
                this.SaveSettings.JobSeparationSettings.UseJobSeparation = false;
                await ParepareEncoder(imageDirectory, pendingForEncode);
                await SaveFiles(pendingForEncode);
                this.SaveSettings.JobSeparationSettings.UseJobSeparation = useJobSeparation;

                List<TargetFileInfo> files = new List<TargetFileInfo>();
                PageAnnotationList annotations = new PageAnnotationList();
                foreach (var encoder in pendingForEncode)
                {
                    for (var i = 0; i < encoder.Annotations?.PageCount; i++)
                    {
                        annotations.AddPage(encoder.Annotations.GetPage(i));
                    }
                    files.AddRange(ApplicationUtility.CreateTargetFileInfo(encoder, SaveSettings));
                }

                return new FilesDatabase(files, annotations);
            }
        }

        /// <summary>
        /// True only for a non-null, empty result when job separation and separator-page deletion
        /// are both on, that is, when separation removed every page.
        /// </summary>
        private static bool IsAllFilesDeleted(SaveSetting saveSetting, IReadOnlyCollection<IFileInfo> files)
        {
            return (files != null)
                && (files.Count == 0)
                && saveSetting.JobSeparationSettings.UseJobSeparation == true
                && saveSetting.JobSeparationSettings.DeleteSeparatorPage == true;
        }

        /// <summary>
        /// Walks the tree depth first. The files of a directory are queued before those of its
        /// subdirectories, one encoder per file, named by the file's full path.
        /// </summary>
        private async Task ParepareEncoder(DcpImageStorageDirectory imageDirectory, List<FileEncodeManager> pendingForEncode)
        {
            foreach (IStorageFile file in imageDirectory.Files)
            {
                var images = file.Pages.Select(page => ((DcpImagePage)page).ImageFile);
                var encoder = CreateEncodeManager(images, new FixedFileNamingScheme(file.FullPath));
                pendingForEncode.Add(encoder);
            }
            foreach (IStorageDirectory directory in imageDirectory.Children)
            {
                await ParepareEncoder((DcpImageStorageDirectory)directory, pendingForEncode);
            }
        }

        /// <summary>
        /// Encodes all database images with one encoder using the default naming scheme; returns
        /// null if SaveProc reports failure.
        /// </summary>
        private async Task<FilesDatabase> SaveFiles(IImageDatabase dataDase)
        {
            var encoder = CreateEncodeManager(GetFiles(dataDase), null);
            var saveResult = await SaveFiles(encoder);
            if (saveResult)
            {
                return new FilesDatabase(
                    ApplicationUtility.CreateTargetFileInfo(encoder, SaveSettings),
                    encoder.Annotations);
            }
            return null;
        }

        /// <summary>
        /// Logging is best-effort: any exception while the properties are prepared or the log is
        /// written is swallowed, so the save result is not affected.
        /// </summary>
        private static void WriteLog(SaveSetting saveSetting, IImageDatabase dataDase, PageAnnotationList annotations)
        {
            var logSettings = CreateLogSettings();
            try
            {
                PrepareLogProperties(dataDase, annotations);
                LogHelper.WriteLog(logSettings, saveSetting.GetSaveFolder(), dataDase);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the "LogSettings" section of globallog.ini from the data folder when the file
        /// exists; otherwise the default LogSetting is used.
        /// </summary>
        private static LogSetting CreateLogSettings()
        {
            var setting = Path.Combine(SpecialPath.DocumentCaptureDataFolder, "globallog.ini");
            LogSetting logSetting = new LogSetting();
            if (File.Exists(setting))
            {
                IniDocument document = new IniDocument();
                document.Load(setting);
                logSetting.Load(document, "LogSettings");
            }
            return logSetting;
        }

        /// <summary>
        /// Copies size, bit depth, resolution and annotation properties onto database item i for
        /// each annotation page i, so annotation page order is taken to match database order.
        /// Resolution is the X resolution rounded to an integer, for example 299.7 gives "300". All
        /// items then get a 1-based "ScanPageNumber". Numbers use the invariant culture so that the
        /// log format does not depend on the locale.
        /// </summary>
        private static void PrepareLogProperties(IImageDatabase dataDase, PageAnnotationList annotations)
        {
            for (int i = 0; i < annotations.PageCount; i++)
            {
                var size = dataDase.GetImageSize(i);
                dataDase.SetImageProperty(i, "ImageWidth", size.Width.ToString(CultureInfo.InvariantCulture));
                dataDase.SetImageProperty(i, "ImageHeight", size.Height.ToString(CultureInfo.InvariantCulture));

                SetPixelBitDepth(dataDase, i);

                dataDase.SetImageProperty(i, "ImageResolution", ((int)Math.Round(dataDase.GetResolutionX(i))).ToString(CultureInfo.InvariantCulture));

                var anno = annotations.GetPage(i);
                if (anno != null)
                {
                    foreach (var key in anno.PropertyNames)
                    {
                        dataDase.SetImageProperty(i, key, anno.GetProperty(key));
                    }
                }
            }

            for (int i = 0; i < dataDase.ItemCount; i++)
            {
                dataDase.SetImageProperty(i, "ScanPageNumber", (i + 1).ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Writes a "BitDepth" string for two named pixel formats; every other format, including
        /// BGR_24BPP, is written as "24".
        /// </summary>
        private static void SetPixelBitDepth(IImageDatabase dataDase, int i)
        {
            switch (dataDase.GetPixelFormat(i))
            {
                case Mivolix.DocumentCaptureCore.ImagingCore.DcPixelFormats.BW_1BPP:
                    dataDase.SetImageProperty(i, "BitDepth", "8");
                    break;
                case Mivolix.DocumentCaptureCore.ImagingCore.DcPixelFormats.BPP1_BW:
                    dataDase.SetImageProperty(i, "BitDepth", "1");
                    break;
                case Mivolix.DocumentCaptureCore.ImagingCore.DcPixelFormats.BGR_24BPP:
                default:
                    dataDase.SetImageProperty(i, "BitDepth", "24");
                    break;
            }
        }

        #endregion
    }

    #endregion
}
