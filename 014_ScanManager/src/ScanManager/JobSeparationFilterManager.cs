/*
 * Runs folder-level separation filters and a file-name filter over every image in an
 * IImageDatabase, then offers confirmation dialogs. ProcessFilter creates the filters, ExecFilter
 * passes each image through up to two folder levels and then the file filter, and ShowConfirmation
 * asks per level before carrying file-name text across pages. Results travel only as image
 * properties with keys such as "Folder.Text", "Folder.1.<guid>.00.Text" or "File.<guid>.Text",
 * where the guid comes from the static filterGuid map. Filters are created once per run and
 * disposed in ProcessFilter's finally block.
 */
using Mivolix.Imaging.Filter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using DocumentCaptureCore;
using Mivolix.Imaging;

namespace ScanManager
{
    public class JobSeparationFilterManager
    {
        /// <summary>
        /// Maps a filter setting's TypeId to the naming-item GUID used in the middle of the typed
        /// property keys; settings whose TypeId is not in this map get only the plain
        /// "&lt;target&gt;.Text" key from DoFilter.
        /// </summary>
        private static Dictionary<Guid, Guid> filterGuid = new Dictionary<Guid, Guid>();

        static JobSeparationFilterManager()
        {
            filterGuid[BarcodeFilterSetting.GetTypeId()] = BarcodeCharacterNamingItem.GetTypeId();
            filterGuid[OcrFilterSetting.GetTypeId()] = OcrCharacterNamingItem.GetTypeId();
            filterGuid[FormFilterSetting.GetTypeId()] = FormCharacterNamingItem.GetTypeId();
        }

        private IImageDatabase _imageDatabase;

        /// <summary>
        /// Index 0 is the first separation level and index 1 the second; PreProcessFolderFilter
        /// creates filters only for these two.
        /// </summary>
        private List<IImageFilterSetting> _folderFilterSetting;

        private IImageFilterSetting _fileFilterSetting;


        private SaveSetting _saveSetting;

        /// <summary>
        /// The list is a copy, but the setting objects are shared with the caller and each gets a
        /// new IndexKey here. A null folder array leaves _folderFilterSetting null, which every
        /// later method checks.
        /// </summary>
        public JobSeparationFilterManager(IImageDatabase dataBase, IImageFilterSetting[] folderFilterSetting, IImageFilterSetting fileFilterSetting, SaveSetting saveSetting)
        {
            _imageDatabase = dataBase;
            if (folderFilterSetting != null)
            {
                _folderFilterSetting = new List<IImageFilterSetting>(folderFilterSetting);
                foreach (var setting in _folderFilterSetting)
                {
                    setting.CreateUniqueIndexKey();
                }
            }
            _fileFilterSetting = fileFilterSetting;
            _fileFilterSetting?.CreateUniqueIndexKey();

            _saveSetting = saveSetting;
        }

        /// <summary>
        /// Raised once per image from the thread running ProcessFilter, with a percentage computed
        /// in ExecFilter.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Creates the file filter and the folder filters up front, runs them over all images, and
        /// disposes every filter even if ExecFilter throws.
        /// </summary>
        public DocumentCaptureCore.ProcessResult ProcessFilter(CreateFilterRecognitionResultWindowDelegate dialogFactory)
        {
            IImageFilter fileFilter = null;
            if (_fileFilterSetting != null)
            {
                fileFilter = _fileFilterSetting.CreateFilter();
            }

            IImageFilter[] folderFilter = PreProcessFolderFilter();
            try
            {
                return ExecFilter(dialogFactory, fileFilter, folderFilter);
            }
            finally
            {
                DisposeFilter(fileFilter);
                if (folderFilter != null)
                {
                    foreach (IImageFilter filter in folderFilter)
                    {
                        DisposeFilter(filter);
                    }
                }
            }
        }

        /// <summary>
        /// True only for PDF output whose "CreateAll" data parses as true; "true" is passed to
        /// GetData as the fallback, and a value that bool.TryParse rejects gives false.
        /// </summary>
        private static bool IsOneFilePdf(SaveSetting setting)
        {
            if (setting == null)
            {
                return false;
            }
            else if (setting.Format == SaveFormat.PDF)
            {
                bool cr = false;
                if (bool.TryParse(setting.FileFormatSettings.GetData(SaveFormat.PDF, "CreateAll", "true"), out cr))
                {
                    return cr;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns an array with the level 0 filter, plus a level 1 filter when a second non-null
        /// setting exists, or null when there are no folder settings. When the first setting is a
        /// SizeFilterSetting and output is one PDF file, the split filter runs ProcessImages over
        /// the whole database at once; a cancellation sets ShowSplitError, which later makes the
        /// level 0 confirmation return Cancel.
        /// </summary>
        private IImageFilter[] PreProcessFolderFilter()
        {
            IImageFilter splitFilter = null;

            if (_folderFilterSetting != null && _folderFilterSetting.Count > 0)
            {
                var sizeFilter = _folderFilterSetting[0] as SizeFilterSetting;
                if (sizeFilter != null && _saveSetting != null && IsOneFilePdf(_saveSetting))
                {
                    var sizeSplit = (SizeSplitFilter)_folderFilterSetting[0].CreateFilter();
                    try
                    {
                        // Assigned before ProcessImages, so even when that call throws this
                        // instance is kept and no second filter is created below.
                        splitFilter = sizeSplit;
                        sizeSplit.ProcessImages(_imageDatabase, _saveSetting);
                    }
                    catch (OperationCanceledException)
                    {
                        sizeFilter.ShowSplitError = true;
                    }
                    catch { }
                }

                if (splitFilter == null)
                {
                    splitFilter = _folderFilterSetting[0].CreateFilter();
                }

                var result = new List<IImageFilter>();
                result.Add(splitFilter);

                if (_folderFilterSetting.Count > 1 && _folderFilterSetting[1] != null)
                {
                    result.Add(_folderFilterSetting[1].CreateFilter());
                }

                return result.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Exceptions from Dispose are swallowed so that one filter cannot stop the others from
        /// being disposed in ProcessFilter.
        /// </summary>
        private static void DisposeFilter(IImageFilter filter)
        {
            try
            {
                (filter as IDisposable)?.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// For each image, folder level 0 runs first, then level 1, then the file filter. An
        /// OutOfMemoryException or DivideByZeroException on one image is swallowed and the loop
        /// goes on with the next image.
        /// </summary>
        private DocumentCaptureCore.ProcessResult ExecFilter(CreateFilterRecognitionResultWindowDelegate dialogFactory, IImageFilter fileFilter, IImageFilter[] folderFilter)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();

            for (int i = 0; i < _imageDatabase.ItemCount; i++)
            {
                IImageFilterSetting lastFolderFilter = null;
                try
                {
                    if (_folderFilterSetting != null)
                    {
                        // j stops at MaxSeparationDepth, which is 2, so only levels 0 and 1 run
                        // even when more settings are supplied.
                        for (int j = 0; j < _folderFilterSetting.Count && j < JobSeparationConstants.MaxSeparationDepth; ++j)
                        {
                            var filter = _folderFilterSetting[j];
                            try
                            {
                                // A form folder filter refreshes its settings from its created
                                // filter only when the file filter is a form filter too; any
                                // failure here is ignored.
                                if (filter is FormFilterSetting && _fileFilterSetting != null && _fileFilterSetting is FormFilterSetting)
                                {
                                    ((FormFilterSetting)filter).UpdateSettings(folderFilter[j]);
                                }
                            }
                            catch
                            {
                            }

                            // Level 0 writes under "Folder" and level 1 under "Folder.1"; for
                            // example j=1 gives the text key "Folder.1.Text".
                            string subIndex = string.Empty;
                            if (j > 0)
                            {
                                subIndex = "." + j.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }
                            string key = "Folder" + subIndex;

                            DoSeparationFilter(filter, folderFilter[j], key, i);
                            // Set even when DoSeparationFilter skipped the image, so it records
                            // the last level that was reached rather than the last one that ran.
                            lastFolderFilter = filter;
                        }
                    }

                    if (_fileFilterSetting != null)
                    {
                        try
                        {
                            // The file form filter refreshes its settings from fileFilter only
                            // when the last folder level reached was a form filter.
                            if (lastFolderFilter is FormFilterSetting && _folderFilterSetting != null && lastFolderFilter is FormFilterSetting)
                            {
                                ((FormFilterSetting)_fileFilterSetting).UpdateSettings(fileFilter);
                            }
                        }
                        catch
                        {
                        }

                        DoFilenameFilter(fileFilter, i);
                    }

                }
                catch (OutOfMemoryException)
                {
                }
                catch (DivideByZeroException)
                {
                }
                // The percentage uses i before it is incremented and integer division: with 10
                // images it reports 0, 10, ..., 90, and this loop never reports 100.
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(i * 100 / _imageDatabase.ItemCount, null));
            }

            watch.Stop();

            (fileFilter as IDisposable)?.Dispose();

            // Dialogs are shown only after every image has been filtered.
            return ShowConfirmation(dialogFactory);
        }

        /// <summary>
        /// Asks for level 0, then level 1 if it is configured, then the file filter, and returns
        /// the first result that is not OK.
        /// </summary>
        private DocumentCaptureCore.ProcessResult ShowConfirmation(CreateFilterRecognitionResultWindowDelegate dialogFactory)
        {
            var result = DocumentCaptureCore.ProcessResult.OK;
            IImageFilterSetting imageFilterSetting = null;
            if (_folderFilterSetting != null)
            {
                imageFilterSetting = _folderFilterSetting[0];
            }

            // With no folder settings imageFilterSetting is null, which
            // ShowFilterResultConfirmation answers with OK.
            result = ShowFilterResultConfirmation(null, imageFilterSetting, _imageDatabase, DcImageFilterType.FolderDepth0, dialogFactory);
            if (result != DocumentCaptureCore.ProcessResult.OK)
            {
                return result;
            }

            if (_folderFilterSetting?.Count > 1)
            {
                imageFilterSetting = _folderFilterSetting[1];
                result = ShowFilterResultConfirmation(null, imageFilterSetting, _imageDatabase, DcImageFilterType.FolderDepth1, dialogFactory);
                if (result != DocumentCaptureCore.ProcessResult.OK)
                {
                    return result;
                }
            }

            result = ShowFilterResultConfirmation(null, (IImageFilterSetting)_fileFilterSetting?.Clone(), _imageDatabase, DcImageFilterType.FileName, dialogFactory);
            // File-name text is spread across pages only after an OK from the file step, and only
            // for a setting type that is in filterGuid.
            if (result == DocumentCaptureCore.ProcessResult.OK && _fileFilterSetting != null && filterGuid.ContainsKey(_fileFilterSetting.TypeId))
            {
                // For example "File.<naming guid>.Text", the unindexed key that DoFilter fills
                // with the first result.
                string target = "File." + filterGuid[_fileFilterSetting.TypeId].ToString() + ".Text";
                UpdateFileNameForRecoginition(target);
            }

            return result;
        }

        /// <summary>
        /// Carries the last file-name text forward to following pages until a page marked
        /// IsSeparator resets it. Example: page 0 is a separator with "A" and is set to "A"; page 1
        /// has no text and gets "A"; page 2 is a separator with no text, so text becomes empty and
        /// nothing is written; page 3 also gets nothing.
        /// </summary>
        private void UpdateFileNameForRecoginition(string target)
        {
            string text = string.Empty;
            for (int i = 0; i < _imageDatabase.ItemCount; ++i)
            {
                var separator = _imageDatabase.GetImageProperty(i, JobSeparationConstants.SeparatorKey);
                if (separator != null)
                {
                    text = string.Empty;
                }

                var property = _imageDatabase.GetImageProperty(i, target);
                if (property != null && property is string)
                {
                    text = (string)property;
                }

                // Empty text leaves the page's property as it is; an empty string is never
                // written.
                if (!string.IsNullOrEmpty(text))
                {
                    _imageDatabase.SetImageProperty(i, target, text);
                }
            }
        }

        /// <summary>
        /// Shows the recognition result window only when the setting's own ShowConfirmationDialog
        /// flag is true. The dialog runs through the WPF dispatcher's synchronous Invoke, so this
        /// call blocks until the window closes. A SizeFilterSetting with ShowSplitError shows a
        /// warning and returns Cancel; all other cases return OK.
        /// </summary>
        public static DocumentCaptureCore.ProcessResult ShowFilterResultConfirmation(FrameworkElement window, IImageFilterSetting setting, IImageDatabase database, DcImageFilterType imageFilterType, CreateFilterRecognitionResultWindowDelegate dialogFactory)
        {
            if (setting != null && (
                (setting as BarcodeFilterSetting)?.BarcodeSettings?.ShowConfirmationDialog == true ||
                (setting as OcrFilterSetting)?.OcrSettings?.ShowConfirmationDialog == true ||
                (setting as FormFilterSetting)?.FormSettings?.ShowConfirmationDialog == true))
            {
                var result = DocumentCaptureCore.ProcessResult.OK;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The window receives its own clone of the setting, not the object the caller
                    // passed in.
                    setting = (IImageFilterSetting)setting.Clone();
                    IRecognitionResultWindow confirmer = dialogFactory?.Invoke(setting);
                    // A null factory or a null window gives OK; otherwise the window's result is
                    // cast to ProcessResult.
                    result = (DocumentCaptureCore.ProcessResult)(confirmer?.ShowConfirmation(setting, database, imageFilterType) ?? DocumentCaptureCore.ProcessResult.OK);
                });
                return result;
            }
            else if ((setting as SizeFilterSetting)?.ShowSplitError == true)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(DocumentCaptureCore.Properties.Resources.Message_PDFSplitError, DocumentCaptureCore.Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                });
                return DocumentCaptureCore.ProcessResult.Cancel;
            }
            return DocumentCaptureCore.ProcessResult.OK;
        }

        /// <summary>
        /// Returns OK when either the setting or the window is null, otherwise whatever the window
        /// returns.
        /// </summary>
        private static DocumentCaptureCore.ProcessResult ShowFilterResultConfirmation(IImageFilterSetting setting, IImageDatabase imageDatabase, IRecognitionResultWindow window, DcImageFilterType filterType)
        {
            if (setting == null)
            {
                return DocumentCaptureCore.ProcessResult.OK;
            }

            if (window == null)
            {
                return DocumentCaptureCore.ProcessResult.OK;
            }

            return window.ShowConfirmation(setting, imageDatabase, filterType);
        }

        /// <summary>
        /// The file filter always writes under "File", never skips an image and never marks
        /// separators.
        /// </summary>
        private void DoFilenameFilter(IImageFilter filter, int imageIndex)
        {
            DoFilter(_fileFilterSetting, filter, imageIndex, "File", false);
        }

        /// <summary>
        /// Folder filters can skip an image through ShouldSkipFilter, and the ones that run mark
        /// separators.
        /// </summary>
        private void DoSeparationFilter(IImageFilterSetting setting, IImageFilter filter, string targetKey, int imageIndex)
        {
            if (ShouldSkipFilter(setting, imageIndex))
            {
                return;
            }

            DoFilter(setting, filter, imageIndex, targetKey, true);
        }

        /// <summary>
        /// A page counts as blank only when IsBlank holds boolean true and HasImageText finds no
        /// stored recognition text for it.
        /// </summary>
        private bool IsBlankPage(int fileIndex)
        {
            var blank = _imageDatabase.GetImageProperty(fileIndex, "IsBlank");
            if (blank != null && blank is bool && (bool)blank)
            {
                if (HasImageText(fileIndex))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks at the "00" slot under File and the "00" and "01" slots under Folder for every
        /// naming GUID, e.g. "Folder.&lt;guid&gt;.01.Text"; any non-null value counts as text.
        /// </summary>
        private bool HasImageText(int fileIndex)
        {
            bool result = false;
            foreach (var guid in filterGuid.Values)
            {
                result |= _imageDatabase.GetImageProperty(fileIndex, "File." + guid + "." + 0.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + ".Text") != null;
            }
            foreach (var guid in filterGuid.Values)
            {
                result |= _imageDatabase.GetImageProperty(fileIndex, "Folder." + guid + "." + 0.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + ".Text") != null;
            }
            foreach (var guid in filterGuid.Values)
            {
                result |= _imageDatabase.GetImageProperty(fileIndex, "Folder." + guid + "." + 1.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + ".Text") != null;
            }
            return result;
        }

        /// <summary>
        /// A blank page filter skips a duplex back side unless ApplyBacksideOfDuplex is set. If
        /// Duplex.Backside is missing, nothing is skipped; if it is not a bool, the cast throws,
        /// the catch swallows it and nothing is skipped either. A fixed page filter skips pages
        /// that IsBlankPage reports as blank. Every other filter runs.
        /// </summary>
        private bool ShouldSkipFilter(IImageFilterSetting folderFilter, int imageIndex)
        {
            // Blank Page
            if (folderFilter is BlankPageFilterSetting)
            {
                try
                {
                    BlankPageFilterSetting blankFilterSetting = (BlankPageFilterSetting)folderFilter;
                    object duplexBacksideProperty = _imageDatabase.GetImageProperty(imageIndex, "Duplex.Backside");
                    if (duplexBacksideProperty != null)
                    {
                        return (bool)duplexBacksideProperty && !blankFilterSetting.ApplyBacksideOfDuplex;
                    }
                }
                catch
                {
                }
            }
            else if (folderFilter is FixedPageFilterSetting)
            {
                return IsBlankPage(imageIndex);
            }

            return false;
        }

        /// <summary>
        /// Runs the filter on the image, then copies each result property whose "Text" data is a
        /// string into the database under processingTarget. Exceptions from processing are
        /// swallowed, and the properties are read from the filter either way.
        /// </summary>
        private void DoFilter(IImageFilterSetting filterSetting, IImageFilter filter, int imageIndex, string processingTarget, bool isSeparator)
        {
            try
            {
                filter.ProcessImage(_imageDatabase.GetImage(imageIndex));
                (filter as IImageMetadataProcessor)?.Process(_imageDatabase.GetImageFile(imageIndex));
            }
            catch (System.Exception)
            {
            }
            // A full collection runs after every filter call, so its cost is paid once per image
            // and level.
            GC.Collect();

            // A form filter that produced no result properties marks the image as unclassified
            // before the loop below runs.
            if (IsUnclassifed(filterSetting, filter))
            {
                SetAsUnclassified(filterSetting, imageIndex, processingTarget, isSeparator);
            }

            int currentIndex = 0;
            for (int i = 0; i < filter.PropertyCount; ++i)
            {
                var property = filter.GetProperty(i);
                object text = property.GetData("Text");
                if (text != null && text is string)
                {
                    if (isSeparator)
                    {
                        // A separator filter flags the image both under its setting's IndexKey as
                        // a string and under IsSeparator.
                        _imageDatabase.SetImageProperty(imageIndex, "" + filterSetting.IndexKey, true);
                        _imageDatabase.SetImageProperty(imageIndex, JobSeparationConstants.SeparatorKey, true);
                    }
                    // Each text result overwrites this plain key, so after the loop it holds the
                    // last result.
                    _imageDatabase.SetImageProperty(imageIndex, processingTarget + ".Text", text);

                    if (filterGuid.ContainsKey(filterSetting.TypeId))
                    {
                        var future = filterGuid[filterSetting.TypeId];
                        // Only the first result goes to the unindexed typed key. Example: barcodes
                        // "A" then "B" at Folder give Folder.<guid>.Text = "A",
                        // Folder.<guid>.00.Text = "A", Folder.<guid>.01.Text = "B" and Folder.Text
                        // = "B".
                        if (currentIndex == 0)
                        {
                            _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + future + ".Text", text);
                        }

                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + future + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + ".Text", text);
                        if (filterSetting is BarcodeFilterSetting)
                        {
                            OutputBarcodeType(imageIndex, processingTarget, currentIndex, property, future);
                        }
                        // Advances only for results that have text and a mapped type, so the 00,
                        // 01, ... slots have no gaps.
                        ++currentIndex;
                    }
                }
            }
        }

        private const string SymbolTypePostFix = ".SymbolType";

        /// <summary>
        /// Writes a readable symbology name under the same indexed key plus ".SymbolType". An
        /// unknown code writes nothing, and a missing or non-int SymbolType throws on the cast and
        /// is swallowed by the catch.
        /// </summary>
        private void OutputBarcodeType(int imageIndex, string processingTarget, int currentIndex, IImageProperty property, Guid id)
        {
            try
            {
                switch ((int)property.GetData("SymbolType"))
                {
                    case 0x00000001:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "CODABAR");
                        break;
                    case 0x00000002:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "CODE128");
                        break;
                    case 0x00000004:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "CODE39");
                        break;
                    case 0x00000020:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "CODE93");
                        break;
                    case 0x00080008:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "EAN13");
                        break;
                    case 0x00040008:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "EAN8");
                        break;
                    case 0x00000010:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "ITF");
                        break;
                    case 0x00000200:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "PDF417");
                        break;
                    case 0x00000100:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "QR");
                        break;
                    case 0x00000008:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "UPC");
                        break;
                    case 0x00010008:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "UPCA");
                        break;
                    case 0x00020008:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "UPCE");
                        break;
                    case 0x00001000:
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id + "." + currentIndex.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + SymbolTypePostFix, "DataMatrix");
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called only for form settings, because IsUnclassifed checks for that, so the cast holds.
        /// When GenerateUnclassifiedForm is on, the bracketed resource name goes to the plain,
        /// typed and "00" keys, the same keys DoFilter fills for a first result; IndexKey is not
        /// written here.
        /// </summary>
        private void SetAsUnclassified(IImageFilterSetting filterSetting, int imageIndex, string processingTarget, bool isSeparator)
        {
            if (((FormFilterSetting)filterSetting).FormSettings.GenerateUnclassifiedForm)
            {
                if (isSeparator)
                {
                    _imageDatabase.SetImageProperty(imageIndex, JobSeparationConstants.SeparatorKey, true);
                }
                string unsortedName = "[" + DocumentCaptureCore.Properties.Resources.String_Unsorted + "]";
                _imageDatabase.SetImageProperty(imageIndex, processingTarget + ".Text", unsortedName);
                if (filterGuid.ContainsKey(filterSetting.TypeId))
                {
                    var future = filterGuid[filterSetting.TypeId];
                    _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + future + ".Text", unsortedName);
                    _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + future + "." + 0.ToString("D2", System.Globalization.CultureInfo.InvariantCulture) + ".Text", unsortedName);
                }
            }
        }

        /// <summary>
        /// 指定されたフィルタ設定とフィルタリング結果をもとに、UNCLASSIFIED結果を生成する必要があるかどうかを判定し、
        /// UNCLASSIFIED結果を生成する場合はtrue、しない場合はfalseを返す。
        /// </summary>
        /// <param name="filterSetting">フィルタ設定</param>
        /// <param name="filter">フィルタリング結果を含んだフィルタ</param>
        /// <returns>UNCLASSIFIED結果の生成要否</returns>
        private static bool IsUnclassifed(IImageFilterSetting filterSetting, IImageFilter filter)
        {
            // A form filter counts as unclassified only when it returned no result properties at
            // all.
            return filter.PropertyCount == 0 && filterSetting is FormFilterSetting;
        }
    }
}
