using Mivolix.Action;
using Mivolix.OCR.Accounting;
using ReceiptDB;
using ReceiptDB.Model;
using DralaNia.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DralaNia
{
    /// <summary>
    /// Import image files strategy base class
    /// </summary>
    public class AbsImportImageFilesStrategy
    {
        #region Public methods
        /// <summary>
        /// Check is a signle image file like jpeg or png
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool IsSupportSingleImageFile(string filename)
        {
            var ext = Path.GetExtension(filename);
            return (string.Compare(ext, ".jpg", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(ext, ".jpeg", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(ext, ".png", StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Check is PDF file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool IsPDFFile(string filename)
        {
            return string.Compare(Path.GetExtension(filename), ".pdf", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Gets or sets the callback delegate which notify a received  file is imported
        /// </summary>
        public ImportedDelegate OnImported { get; set; }

        /// <summary>
        /// Gets or sets the callback delegate that notify the import of a file is failed.
        /// </summary>
        public ImporteFailerDelegate OnImportFailed { get; set; }

        /// <summary>
        /// Gets the output folder.
        /// </summary>
        public string OutputFolder
        {
            get
            {
                return ImportImageFilesUtility.OutputFolder;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the database which holding storage info
        /// </summary>
        protected ReceiptDataBase DataBase { get; private set; }

        /// <summary>
        /// Gets the ocr engine controller
        /// </summary>
        protected OCRController OCRController { get; private set; }

        /// <summary>
        /// Gets the import type
        /// </summary>
        public ImportType ImportType { get; private set; }

        /// <summary>
        /// Gets the source type of contents for google analtics
        /// </summary>
        public virtual string GAInputLabel { get; protected set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AbsImportImageFilesStrategy"/> class.
        /// </summary>
        /// <param name="db">The database which holding storage info</param>
        /// <param name="ocrController">The ocr engine controller</param>
        /// <param name="impportType">The import type</param>
        public AbsImportImageFilesStrategy(ReceiptDataBase db, OCRController ocrController, ImportType impportType)
        {
            DataBase = db;
            this.OCRController = ocrController;
            this.ImportType = impportType;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Import/Move image file to database folder
        /// </summary>
        /// <param name="inputInfo">The input image file  info</param>
        /// <returns>Success new <see cref="ImportFileInfo"/> for imported file(s); Otherwise returns null/></returns>
        private async Task<List<ImportFileInfo>> ImportImageFileToDataBaseFolder(ImportFileInfo inputInfo)
        {
            try
            {
                // The catch below reads inputInfo.ImageFileName, so a null inputInfo raises again
                // from inside the handler.
                if (inputInfo == null)
                {
                    throw new ArgumentNullException();
                }

                if (string.IsNullOrEmpty(inputInfo.FolderPath) || string.IsNullOrEmpty(inputInfo.ImageFileName))
                {
                    throw new ArgumentException("Invalid parameter.");
                }

                if (!Directory.Exists(OutputFolder))
                {
                    Directory.CreateDirectory(OutputFolder);
                }

                // GAInputLabel is set here as a side effect. ImportFolderStrategy overrides the
                // getter, so this assignment has no effect there.
                if (IsSupportSingleImageFile(inputInfo.ImageFileName))
                {
                    GAInputLabel = GALabel.INPUT_JPEG;
                    return await ImportSingleImageFileToDataBaseFolder(inputInfo);
                }
                else if (IsPDFFile(inputInfo.ImageFileName))
                {
                    GAInputLabel = GALabel.INPUT_PDF;
                    return await ImportPDFFileToDataBaseFolder(inputInfo);
                }

                // Any extension other than jpg, jpeg, png or pdf ends here and is reported through
                // OnImportFailed with a null result.
                throw new NotImplementedException("Unsupported file.");
            }
            catch (Exception ex)
            {
                // ↓COSMINI-1128 When there is corrupted jpeg file, app collapsed.
                if (OnImportFailed != null)
                {
                    OnImportFailed.Invoke(inputInfo.ImageFileName, ex);
                }
                return null;
                // ↑COSMINI-1128 When there is corrupted jpeg file, app collapsed.
            }
        }

        /// <summary>
        /// Import or Move single image file to database folder.
        /// </summary>
        /// <param name="inputInfo">The src file info.</param>
        /// <returns>Success new <see cref="ImportFileInfo"/> for imported file(s); Otherwise returns null/></returns>
        private async Task<List<ImportFileInfo>> ImportSingleImageFileToDataBaseFolder(ImportFileInfo inputInfo)
        {
            // The front image and any OCR image are decoded before anything is copied or moved, so
            // an unreadable image leaves the source files untouched.
            if (!IsValidImageFile(inputInfo))
            {
                throw new FormatException("Import file is not readable jpeg file.");
            }

            return await Task.Run(() =>
            {
                // The output names are chosen inside the task, just before the files are written,
                // so the sequence numbers reflect files already present in the folder.
                var outputInfo = ImportImageFilesUtility.CreateOutputFileInfo(inputInfo.IsOcrFileExist, inputInfo.IsBackImageFileExist);

                try
                {
                    if (ImportType == ImportType.Copy)
                    {
                        File.Copy(inputInfo.ImageFilePath, outputInfo.ImageFilePath);
                        if (inputInfo.IsOcrFileExist)
                        {
                            File.Copy(inputInfo.OcrFilePath, outputInfo.OcrFilePath);
                        }

                        if (inputInfo.IsBackImageFileExist)
                        {
                            File.Copy(inputInfo.BackImageFilePath, outputInfo.BackImageFilePath);
                        }
                    }
                    else if (ImportType == ImportType.Move)
                    {
                        // Moves run on the UI thread's dispatcher. The three moves are not atomic,
                        // so a failure after the first move leaves the moved files in the database
                        // folder.
                        Application.Current.Dispatcher.Invoke(() => {
                            File.Move(inputInfo.ImageFilePath, outputInfo.ImageFilePath);
                            if (inputInfo.IsOcrFileExist)
                            {
                                File.Move(inputInfo.OcrFilePath, outputInfo.OcrFilePath);
                            }

                            if (inputInfo.IsBackImageFileExist)
                            {
                                File.Move(inputInfo.BackImageFilePath, outputInfo.BackImageFilePath);
                            }
                        });
                    }
                    else
                    {
                        throw new ArgumentException("Invalid import type parameter.");
                    }

                    // A single image always yields a one-element list. A PDF can yield several.
                    return new List<ImportFileInfo>() { outputInfo };
                }
                catch (Exception ex)
                {
                    // This inner catch reports the failure itself and returns null, so the outer
                    // catch in ImportImageFileToDataBaseFolder does not report it a second time.
                    OnImportFailed?.Invoke(inputInfo.ImageFileName, ex);
                    return null;
                }
            });
        }

        /// <summary>
        /// Try to indentify the src file is a readable BitmapImage
        /// </summary>
        /// <param name="file">the file path</param>
        /// <returns></returns>
        private bool IsBitmapImageReadable(string file)
        {
            try
            {
                var img = new BitmapImage();
                using (var fileStream = File.OpenRead(file))
                {
                    img.BeginInit();
                    // OnLoad reads the whole image during EndInit, so the stream can be closed and
                    // a corrupt file throws here rather than later.
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.StreamSource = fileStream;
                    img.EndInit();
                    fileStream.Close();
                    img.Freeze();
                    img = null;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Check is valid image file to processing. 
        /// </summary>
        /// <param name="info">the file info</param>
        /// <returns></returns>
        private bool IsValidImageFile(ImportFileInfo info)
        {
            // Only the front and OCR images are checked. The back image is never decoded before it
            // is imported.
            if (!IsBitmapImageReadable(info.ImageFilePath))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(info.OcrFileName))
            {
                if (!IsBitmapImageReadable(info.OcrFilePath))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Create tmp destination folder for PdfDivider.DivideByPage
        /// </summary>
        /// <returns></returns>
        private string CreateTmpDstFolder()
        {
            // A new GUID per call keeps concurrent PDF splits from sharing a temporary folder.
            var uniqueFileName = "{" + Guid.NewGuid().ToString() + "}";
            var path = Path.Combine(SpecialPath.AppTempFolder, uniqueFileName);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Import or Move image file of PDF page to database folder.
        /// </summary>
        /// <param name="inputInfo">The src file info.</param>
        /// <returns>Success new <see cref="ImportFileInfo"/> for imported file(s); Otherwise returns null/></returns>
        private async Task<List<ImportFileInfo>> ImportPDFFileToDataBaseFolder(ImportFileInfo inputInfo)
        {
            var dstFolder = string.Empty;
            try
            {
                dstFolder = CreateTmpDstFolder();

                var pdfDivider = new PDFDivider();
                var fileInfos = await pdfDivider.DivideByPage(inputInfo, dstFolder);
                if (fileInfos == null)
                {
                    return null;
                }

                var outputInfos = new List<ImportFileInfo>();
                foreach (IFileInfo info in fileInfos)
                {
                    // Each page gets its own sequence number and no OCR or back image, so one PDF
                    // of 3 pages becomes 3 separate entries.
                    var outputInfo = ImportImageFilesUtility.CreateOutputFileInfo(false, false);
                    File.Move(info.FileName, outputInfo.ImageFilePath);
                    outputInfos.Add(outputInfo);
                }

                return outputInfos;
            }
            catch (Exception ex)
            {
                // ↓COSMINI-1128 When there is corrupted jpeg file, app collapsed.
                OnImportFailed?.Invoke(inputInfo.ImageFileName, ex);
                return null;
                // ↑COSMINI-1128 When there is corrupted jpeg file, app collapsed.
            }
            finally
            {
                // delete tmporaty from pdf divider progress
                try
                {
                    if (!string.IsNullOrEmpty(dstFolder) && Directory.Exists(dstFolder))
                    {
                        // Directory.Delete without recursion succeeds only when the folder is
                        // empty, that is, after every page was moved out. Any error is ignored.
                        Directory.Delete(dstFolder);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Import file
        /// </summary>
        /// <param name="inputInfo"></param>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        protected async Task<bool> ImportFile(ImportFileInfo inputInfo, CancellationTokenSource cancelToken)
        {
            // The whole import runs on a worker thread, and only the file moves and the database
            // write go back to the UI thread.
            return await Task.Run(async () =>
            {
                // import to DB folder
                // pdf might have muitl image files, so returns value is a list
                //
                List<ImportFileInfo> outputInfo = await ImportImageFileToDataBaseFolder(inputInfo);
                if (outputInfo == null || outputInfo.Count <= 0)
                {
                    return false;
                }

                int receiptCount = 0;
                int invoiceCount = 0;

                foreach (var info in outputInfo)
                {
                    try
                    {
                        // check abort import
                        //
                        if (cancelToken.Token.IsCancellationRequested)
                        {
                            // After cancellation, the output files already placed for the
                            // remaining pages are deleted, but the loop still visits each one.
                            RemoveMovedImportFile(info);
                            continue;
                        }

                        // doing ocr job
                        //
                        var receiptInfo = new ReceiptInfo(DateTime.Now, DateTime.Now);
                        if (OCRController != null)
                        {
                            // The OCR image is preferred for recognition when one exists;
                            // otherwise the front image is read. Without a controller, the receipt
                            // is saved with no recognized data.
                            OCRController.DoOCR(info.IsOcrFileExist ? info.OcrFilePath : info.ImageFilePath, ref receiptInfo, Rotation.Rotate0, 1);
                        }

                        if (receiptInfo == null)
                        {
                            throw new Exception("add database failure");
                        }

                        // add data source to db
                        //
                        var rawFile = info.IsOcrFileExist ? info.OcrFileName : null;
                        var images = new List<ImageInfo>()
                        {
                            new ImageInfo(0, 0, info.ImageFileName, rawFile)
                        };

                        if (info.IsBackImageFileExist)
                        {
                            images.Add(new ImageInfo(0, 0, info.BackImageFileName));
                        }

                        // Use UI thread to access to DB due to DB use a array parameter for AddReceipt method.
                        //
                        Application.Current.Dispatcher.Invoke(() => {
                            // The returned receipt replaces the local one, so DocumentType below
                            // comes from the stored entry.
                            receiptInfo = DataBase.AddReceipt(receiptInfo, images.ToArray(), true);
                        });

                        if (receiptInfo.DocumentType == AccountingDocumentType.Receipt) { ++receiptCount; }
                        if (receiptInfo.DocumentType == AccountingDocumentType.Invoice) { ++invoiceCount; }

                        // sending import info to ga
                        //
                        string strOcrLanguage = GALabel.OCR_LANGUAGE_UNKNOWN;
                        // The OCR language setting is mapped to an analytics label, and any
                        // language not listed is reported as US English.
                        switch (AppGlobalSettings.Instance.OCRLanguage)
                        {
                            case AccountingOcrLanguage.CanadianEnglish:
                                strOcrLanguage = GALabel.OCR_LANGUAGE_EN_CA;
                                break;
                            case AccountingOcrLanguage.CanadianFrench:
                                strOcrLanguage = GALabel.OCR_LANGUAGE_FR_CA;
                                break;
                            case AccountingOcrLanguage.AustraliaEnglish:
                                strOcrLanguage = GALabel.OCR_LANGUAGE_EN_AU;
                                break;
                            default:
                                strOcrLanguage = GALabel.OCR_LANGUAGE_EN_US;
                                break;
                        }

                        AnalyticsOcrInfo ocrInfo = new AnalyticsOcrInfo
                        {
                            Ocr = strOcrLanguage
                        };
                        GoogleAnalytics4Manager.GetInstance().SendOcr(ocrInfo, true);

                        // file import successfuly
                        //
                        if (OnImported != null)
                        {
                            // The callback receives the source file info, not the output info, so
                            // every page of one PDF reports the same input.
                            OnImported(inputInfo, receiptInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        OnImportFailed?.Invoke(inputInfo.ImageFileName, ex);
                        RemoveMovedImportFile(info);
                        // One failed page ends the whole file. Pages already saved stay in the
                        // database and are not counted in the analytics below.
                        return false;
                    }
                }

                // sending import information
                //
                try
                {
                    // Counts are sent once per input file, split by document type, and only when
                    // non-zero.
                    if (!String.IsNullOrEmpty(GAInputLabel))
                    {
                        if (receiptCount != 0)
                        {
                            AnalyticsInputInfo inputInfo1 = new AnalyticsInputInfo
                            {
                                Input = GAInputLabel,
                                Transaction = GALabel.INPUT_TRANSACTION_RECEIPT,
                                InputCount = receiptCount
                            };
                            GoogleAnalytics4Manager.GetInstance().SendInput(inputInfo1, true);
                        }

                        if (invoiceCount != 0)
                        {
                            AnalyticsInputInfo inputInfo2 = new AnalyticsInputInfo
                            {
                                Input = GAInputLabel,
                                Transaction = GALabel.INPUT_TRANSACTION_INVOICE,
                                InputCount = invoiceCount
                            };
                            GoogleAnalytics4Manager.GetInstance().SendInput(inputInfo2, true);
                        }
                    }
                }
                catch { }

                return true;
            });
        }

        /// <summary>
        /// Deletes the output copies of one import. This is used for both copy and move, so after a
        /// move the source files are gone and no longer exist anywhere once this runs.
        /// </summary>
        private void RemoveMovedImportFile(ImportFileInfo importInfo)
        {
            // remove moved file : scanue file. jpeg, jpeg ocr, PdfView.cs
            // Copy file doesn't have to delete because there is no copied file
            //
            if (File.Exists(importInfo.ImageFilePath))
            {
                try { File.Delete(importInfo.ImageFilePath); } catch { }
            }
            if (importInfo.IsOcrFileExist)
            {
                if (File.Exists(importInfo.OcrFilePath))
                {
                    try { File.Delete(importInfo.OcrFilePath); } catch { }
                }
            }
            if (importInfo.IsBackImageFileExist)
            {
                if (File.Exists(importInfo.BackImageFilePath))
                {
                    try { File.Delete(importInfo.BackImageFilePath); } catch { }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Folder import strategy 
    /// </summary>
    public class ImportFolderStrategy : AbsImportImageFilesStrategy, IImportContents
    {
        #region Properties

        /// <summary>
        /// Gets the File list
        /// </summary>
        private List<ImportFileInfo> FileInfos { get; set; }

        /// <summary>
        /// Gets the folder path
        /// </summary>
        private string Folder { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportFolderStrategy"/> class.
        /// </summary>
        /// <param name="folder">The import folder</param>
        /// <param name="db">The databae which containing storage information</param>
        /// <param name="ocrController">The OCR engine provider</param>
        /// <param name="importType">The import type</param>
        public ImportFolderStrategy(string folder, ReceiptDataBase db, OCRController ocrController, ImportType importType)
            : base(db, ocrController, importType)
        {
            Folder = folder;
        }
        #endregion

        public int Count
        {
            get
            {
                if (FileInfos == null)
                {
                    return 0;
                }
                return FileInfos.Count();
            }
        }

        /// <summary>
        /// Gets the content source type for google analytics
        /// </summary>
        public override string GAInputLabel
        {
            get
            {
                return GALabel.INPUT_SCAN;
            }
        }

        public IEnumerable<object> EmunContent()
        {
            foreach (var item in FileInfos)
            {
                yield return item;
            }
        }

        public void OnBeginImport()
        {
            if (!string.IsNullOrEmpty(Folder))
            {
                var dir = new DirectoryInfo(Folder);

                // Only the top level of the folder is scanned. Unsupported extensions and the
                // companion files map to null and are filtered out.
                FileInfos = dir.EnumerateFiles("*", SearchOption.TopDirectoryOnly)?.Select(fi =>
                {
                    // jpeg, jpg, png extentions?
                    //
                    string improtfilePattern = @"\.(jpeg|jpg|png)$";
                    if (Regex.IsMatch(fi.Name, improtfilePattern, RegexOptions.IgnoreCase))
                    {
                        if (ImportType == ImportType.Move)
                        {
                            // In move mode, read-only and system files are skipped, since the move
                            // would remove them from the source folder.
                            if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly ||
                                (fi.Attributes & FileAttributes.System) == FileAttributes.System)
                            {
                                return null;
                            }
                        }

                        // ends with "_g"
                        //
                        string ocrImagefilePattern = @"_g\.(jpeg|jpg|png)$";
                        // Files ending in _g or _b are companions of another image and are picked
                        // up with it, never imported as entries of their own.
                        if (Regex.IsMatch(fi.Name, ocrImagefilePattern, RegexOptions.IgnoreCase))
                        {
                            return null;
                        }

                        // ends with "_b"
                        //
                        string backImagefilePattern = @"_b\.(jpeg|jpg|png)$";
                        if (Regex.IsMatch(fi.Name, backImagefilePattern, RegexOptions.IgnoreCase))
                        {
                            return null;
                        }

                        // find a ocr image file name that starts with same name
                        //
                        string ocrFilesSearchPattern = string.Format("{0}_g{1}", Path.GetFileNameWithoutExtension(fi.Name), ".*");
                        var ocrDir = new DirectoryInfo(Folder);
                        string ocrImageFileName = ocrDir.EnumerateFiles(ocrFilesSearchPattern, SearchOption.TopDirectoryOnly)?.Select(fi2 =>
                        {
                            if (Regex.IsMatch(fi2.Name, ocrImagefilePattern, RegexOptions.IgnoreCase))
                            {
                                return fi2.Name;
                            }
                            return null;
                        })?.Where(fi2 => !string.IsNullOrEmpty(fi2))?.FirstOrDefault();

                        // find a back image file name that starts with same name
                        //
                        string backFilesSearchPattern = string.Format("{0}_b{1}", Path.GetFileNameWithoutExtension(fi.Name), ".*");
                        var backDir = new DirectoryInfo(Folder);
                        string backImageFileName  = backDir.EnumerateFiles(backFilesSearchPattern, SearchOption.TopDirectoryOnly)?.Select(fi3 =>
                        {
                            if (Regex.IsMatch(fi3.Name, backImagefilePattern, RegexOptions.IgnoreCase))
                            {
                                return fi3.Name;
                            }
                            return null;
                        })?.Where(fi3 => !string.IsNullOrEmpty(fi3))?.FirstOrDefault();

                        return new ImportFileInfo()
                        {
                            FolderPath = Folder,
                            ImageFileName = fi.Name,
                            BackImageFileName = backImageFileName,
                            OcrFileName = ocrImageFileName,
                        };
                    }
                    return null;

                })?.Where(fi => fi != null)?.ToList();
            }
        }

        public void OnEndImport()
        {
            try
            {
                if (ImportType == ImportType.Move)
                {
                    // The source folder is removed only when a move has emptied it completely.
                    // Non-recursive delete and the empty catch leave it in place otherwise.
                    if (!Directory.EnumerateFileSystemEntries(Folder).Any())
                    {
                        Directory.Delete(Folder, false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task<bool> ImportContent(object obj, CancellationTokenSource cancelToken)
        {
            // Items come from EmunContent as ImportFileInfo, and anything else counts as a failed
            // import.
            if (!(obj is ImportFileInfo inputInfo))
            {
                return false;
            }

            return await ImportFile(inputInfo, cancelToken);
        }
    }

    /// <summary>
    /// Files import strategy
    /// </summary>
    public class ImportImageFilesStrategy : AbsImportImageFilesStrategy, IImportContents
    {
        #region Properties
        /// <summary>
        /// Gets the array of file path to imported
        /// </summary>
        private string[] Files { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportImageFilesStrategy"/> class.
        /// </summary>
        /// <param name="importFiles">The file paths</param>
        /// <param name="db">The DataBase holds storage path</param>
        /// <param name="ocrController">The OCR engine provider</param>
        /// <param name="importType">the import type</param>
        public ImportImageFilesStrategy(string[] importFiles, ReceiptDataBase db, OCRController ocrController, ImportType importType)
            : base(db, ocrController, importType)
        {
            Files = importFiles;
        }
        #endregion

        public int Count
        {
            get
            {
                if (Files == null)
                {
                    return 0;
                }
                return Files.Count();
            }
        }

        public IEnumerable<object> EmunContent()
        {
            foreach (var item in Files)
            {
                yield return item;
            }
        }


        public void OnBeginImport()
        {
        }

        public void OnEndImport()
        {
        }

        public async Task<bool> ImportContent(object obj, CancellationTokenSource cancelToken)
        {
            // Each item is a full path. Its folder and name are split so that ImportFile can
            // resolve the paths.
            if (!(obj is string fileName) || string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            var inputInfo = new ImportFileInfo()
            {
                FolderPath = Path.GetDirectoryName(fileName),
                ImageFileName = Path.GetFileName(fileName),
                OcrFileName = string.Empty,
            };

            return await ImportFile(inputInfo, cancelToken);
        }
    }
}
