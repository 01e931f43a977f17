/*
 * Drives the main receipt window: it loads the receipt database into a sorted, filterable
 * collection view and runs the commands that import, confirm, OCR, delete and combine receipts.
 * Long jobs share one pattern: wait on WaitBusy, commit pending edits, publish a ProgressViewModel
 * through Progress, do the heavy work in Task.Run, and marshal every touch of Receipts, the data
 * grid or the edit view back through Application.Current.Dispatcher. IsBusy is set true by the
 * constructor, cleared by Initialize on success, and cleared again at the end of each command so
 * the CanXxx checks re-enable. Imports end by selecting the first new receipt and, if it is
 * visible, switching to the edit view.
 */
using Mivolix.OCR.Accounting;
using ReceiptDB;
using ReceiptDB.Model;
using DralaNia.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using ScanManager;

namespace DralaNia.ViewModel
{
    /// <summary>
    /// Main View Model
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        #region Private Variables
        /// <summary>
        /// Highlight area name
        /// </summary>
        private string _highlightAreaName = string.Empty;

        /// <summary>
        /// Search text
        /// </summary>
        private string _searchText = string.Empty;

        /// <summary>
        /// Selected receipts
        /// </summary>
        private List<ReceiptInfo> _selectedReceipts = new List<ReceiptInfo>();

        /// <summary>
        /// Preview pixel size
        /// </summary>
        private int _previewPixelSize = 1024;

        #endregion

        #region Life Time

        #region Constructor
        /// <summary>
        /// constructor
        /// </summary>
        public MainViewModel()
        {
            // Commands are created first so they exist before any property change below can query
            // them.
            CreateCommands();
            // Created unsignaled and shared with WaitBusy, which the long-running commands await
            // before starting.
            waitBusyEvent = new ManualResetEvent(false);
            // Starts busy so the CanXxx checks stay false until Initialize has loaded the database
            // and clears the flag.
            IsBusy = true;
            ViewMode = ViewModeType.MainView;
            // The license manager is a singleton, so this subscription ties it to this view model
            // for as long as the manager lives.
            ScanManager.LicenseManager.Instance.PropertyChanged += Instance_PropertyChanged;
        }

        /// <summary>
        /// Any property change on the license manager is forwarded as an IsActivated notification,
        /// which lets the bindings and the scanner and file import checks that read IsActivated
        /// re-evaluate.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("IsActivated");
            RaisePropertyChanged("IsActivated");
            RaisePropertyChanged("IsActivated");
            RaisePropertyChanged("IsActivated");
        }
        #endregion

        #region Initialize/ Terminate

        /// <summary>
        /// Initialize
        /// </summary>
        public async Task<bool> Initialize(bool skipUpgradeMsg = false)
        {
            // Database setup runs off the UI thread and may show its own message; a false result
            // skips loading and leads to Shutdown below.
            bool ret = await Task.Run(() => {
                return ReceiptUtility.InitializeDataBaseAndShowMessage(SpecialPath.ReceiptDBFilePath, skipUpgradeMsg);
            });
            if( ret )
            {
                ret = await Task.Run(()=>
                {
                    var b = true;
                    // The database object is only published to DataBase if loading the receipts
                    // succeeds; any exception while loading turns into a false result.
                    var db = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath);
                    try
                    {
                        var r = db.Receipts().ToList();
                        var receipts = new ListCollectionView(r);
                        // GetDefaultView returns the ListCollectionView itself when it is given a
                        // collection view, so this sorts Receipts newest CreatedDate first.
                        CollectionViewSource.GetDefaultView(receipts).SortDescriptions.Add(new SortDescription("CreatedDate", ListSortDirection.Descending));
                        // DataBase and Receipts are bound by the UI, so they are assigned on the
                        // dispatcher thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DataBase = db;
                            Receipts = receipts;
                        });
                    }
                    catch
                    {
                        b = false;
                    }
                    return b;
                });
            }
            if(ret )
            {
                // Filtering and current-item handlers are attached only after Receipts is
                // assigned, so they never see a half-built view.
                Receipts.Filter += IsMatchFilter;
                Receipts.CurrentChanging += Receipts_CurrentChanging;
                Receipts.CurrentChanged += Receipts_CurrentChanged;
                if ( Receipts.Count > 0 )
                {
                    var selected = Receipts.CurrentItem;
                    // When the first item is already current, MoveCurrentToFirst raises no
                    // CurrentChanged event, so UpdateImages is called directly to fill the
                    // preview.
                    Receipts.MoveCurrentToFirst();
                    if( selected == Receipts.CurrentItem )
                    {
                        UpdateImages();
                    }
                }
                IsBusy = false;
            }
            else
            {
                // A failed database setup or load closes the application, and the caller still
                // receives false.
                Application.Current.Shutdown();
            }
            return ret;
        }

        /// <summary>
        /// Terminate
        /// </summary>
        public void Terminate()
        {
            // Only an open edit view has data to commit; with no edit view Terminate does nothing.
            if( EditView != null )
            {
                EditView.CommitData();
            }
        }

        #endregion

        #region Edit Mode

        /// <summary>
        /// check enable enter edit mode
        /// </summary>
        /// <returns></returns>
        private bool CanEnterEditMode()
        {
            // Editing needs the main view, no running job and at least one selected receipt.
            return (ViewMode == ViewModeType.MainView) && (!IsBusy) && (SelectedReceipts.Count > 0);
        }

        /// <summary>
        /// enter edit mode
        /// </summary>
        private void EnterEditMode()
        {
            ViewMode = ViewModeType.EditView;
        }

        /// <summary>
        /// check can leave edit mode
        /// </summary>
        /// <returns></returns>
        private bool CanLeaveEditMode()
        {
            return ViewMode == ViewModeType.EditView;
        }

        /// <summary>
        /// leave edit mode
        /// </summary>
        private void LeaveEditMode()
        {
            // Edits are committed before the view switches, and Refresh then reapplies the filter
            // and sort so the list shows the edited values.
            CommitEditData();
            ViewMode = ViewModeType.MainView;
            Receipts.Refresh();
        }

        #endregion

        #region Import

        /// <summary>
        /// check can add from scanner
        /// </summary>
        /// <returns></returns>
        private bool CanAddFromScanner()
        {
            return (!IsBusy) && IsActivated;
        }

        /// <summary>
        /// add from scanner
        /// </summary>
        private async void AddFromScanner()
        {
            await Task.Run(() =>
            {
                // Fixed argument string passed unchanged to the external scan executable.
                string args = "/ACTION:\"44BB540B-E5ED-4B95-B14D-6B7D3D69916F\" /SCN";
                string FilePath = SpecialPath.ScanManagerExePath;
                // When the executable is missing nothing happens and no message is shown.
                if (File.Exists(FilePath))
                {
                    ProcessStartInfo sInfo = new ProcessStartInfo(FilePath, args);
                    sInfo.UseShellExecute = false;
                    // The process is started and its handle disposed at once; the call does not
                    // wait for the scan program to exit.
                    using (Process.Start(sInfo)) { }
                }
            });
        }

        /// <summary>
        /// Check can add from file
        /// </summary>
        /// <returns></returns>
        private bool CanAddFromFile()
        {
            return (!IsBusy) && IsActivated;
        }

        /// <summary>
        /// Add from file
        /// </summary>
        private async void AddFromFile()
        {
            await WaitBusy();

            // The first filter entry, selected by FilterIndex 1, accepts both JPEG and PDF;
            // Multiselect lets one import take many files.
            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                FilterIndex = 1,
                DefaultExt = ".jpg",
                Filter = "All Support files (*.jpg, *.jpeg , *.pdf)|*.jpg;*.jpeg;*.pdf;|Image files (*.jpg, *.jpeg)|*.jpg;*.jpeg|PDF files (*.pdf)|*.pdf",
                Multiselect = true
            };
            var ret = dialog.ShowDialog();
            if (ret == true)
            {
                // Pending edits are saved before the import changes the list and the current
                // receipt.
                CommitEditData();
                ret = await ImportFiles(dialog.FileNames,ImportType.Copy);
            }
            // IsBusy is cleared whether the dialog was accepted or cancelled.
            IsBusy = false;
            // ret is true only when a new receipt was imported and is visible in the filtered
            // list, and only then does the view switch to editing.
            if ( ret == true && EnterEditModeCommand.CanExecute(null))
            {
                EnterEditModeCommand.Execute(null);
            }
        }

        /// <summary>
        /// Selected new item
        /// </summary>
        /// <param name="newItem">new seleted item</param>
        /// <param name="oldItem">old seleted item</param>
        /// <returns>Is select new item</returns>
        public bool SelectNewItem( ReceiptInfo newItem, ReceiptInfo oldItem, List<ReceiptInfo> select = null)
        {
            var isSelectNewItem = false;
            // The whole check runs on the UI thread because it reads Receipts and the data grid.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Contains checks the filtered view, so a new receipt hidden by the current search
                // takes the else branch.
                if (Receipts.Contains(newItem))
                {
                    var dg = ReceiptDataGrid?.Invoke();
                    if( dg != null )
                    {
                        // Each call adds every item from select to the grid selection, so passing
                        // the growing imported list keeps all receipts imported so far selected.
                        if( select != null && select.Count > 0 )
                        {
                            foreach( var item in select )
                            {
                                dg.SelectedItems.Add(item);
                                dg.Focus();
                            }
                        }
                        dg.ScrollIntoView(newItem);
                    }
                    isSelectNewItem = true;
                }
                else
                {
                    // When the new item is hidden, the previous current receipt is restored if it
                    // is still in the view, otherwise the first row becomes current.
                    if ( oldItem != null && Receipts.IndexOf(oldItem) != -1 )
                    {
                        Receipts.MoveCurrentTo(oldItem);
                    }
                    else
                    {
                        Receipts.MoveCurrentToFirst();
                    }
                    isSelectNewItem = false;
                }
            });
            return isSelectNewItem;
        }

        /// <summary>
        /// Import files
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public async Task<bool> ImportFiles( string[] files ,  ImportType importType)
        {
            ReceiptInfo oldSelected = null;
            // The current receipt is read on the UI thread before import starts so the selection
            // can fall back to it later.
            Application.Current.Dispatcher.Invoke(() =>
            {
                oldSelected = CurrentReceipt;
            });
            List<ReceiptInfo> imported = new List<ReceiptInfo>();
            var strategy = new ImportImageFilesStrategy(files, DataBase, OCRControllerFactory.Create(DefaultOCRLanguage, AccountingOcrType.Generic, DataBase.VendorExtensionInfoDictionary()), importType);
            // The strategy may raise this from a worker thread, so the list and view changes go
            // through the dispatcher; SelectNewItem marshals its own work.
            strategy.OnImported += (sender, import) =>
            {
                if (import is ReceiptInfo receiptInfo)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        imported.Add(receiptInfo);
                        Receipts.AddNewItem(receiptInfo);
			// AddNewItem opens a pending new item in the view and CommitNew ends it, so the next
			// AddNewItem can run.
			Receipts.CommitNew();

		    });
                    SelectNewItem(receiptInfo, oldSelected, imported);
                }
            };
            strategy.OnImportFailed += (sender, e) =>
            {
                // The sender carries the failing file path; other sender types produce no message.
                if (sender is string path)
                {
                    // The extension check ignores case, so ".PDF" also matches; a
                    // CryptographicException on a PDF gets the encrypted-PDF message.
                    if (e is CryptographicException && string.Compare(Path.GetExtension(path), ".pdf", true) == 0)
                    {
                        var msg = DralaNia.Properties.Resources.ErrorMessage_Fails_LoadImage_EncryptPDF + Environment.NewLine + Environment.NewLine + path;
                        MessageBox.Show(msg, DralaNia.Properties.Resources.MainWindowTitle);
                    }
                    else if (e is NotSupportedException && string.Compare(Path.GetExtension(path), ".pdf", true) == 0)
                    {
                        var msg = DralaNia.Properties.Resources.ErrorMessage_Fails_LoadImage_UnsupportPDF + Environment.NewLine + Environment.NewLine + path;
                        MessageBox.Show(msg, DralaNia.Properties.Resources.MainWindowTitle);
                    }
                    else
                    {
                        var msg = DralaNia.Properties.Resources.ErrorMessage_Fails_LoadImage + Environment.NewLine + Environment.NewLine + path;
                        MessageBox.Show(msg, DralaNia.Properties.Resources.MainWindowTitle);
                    }
                }
            };
            var ret = false;
            string name = DralaNia.Properties.Resources.Progress_Importing;
            // The using block disposes the progress view model after Progress has been cleared
            // below.
            using (var progress = new ProgressViewModel() { ShowCancelButton = true, ProgressTitle = name, ProgressIcon = new BitmapImage(new Uri(@"../../Resources/btn_Rec_settings_Collection_bk.png", UriKind.Relative)) })
            {
                Progress = progress;
                using (var controller = new ImportController(strategy))
                {
                    // Cancelling from the progress dialog stops the import, and receipts already
                    // imported stay in the list.
                    await controller.DoImport(Progress.ProgressInterface, Progress.CancelToken);
                }
                if (imported.Count > 0)
                {
                    // A temporary view over only the new receipts, sorted like Receipts, finds
                    // which of them appears first in the list; with the default newest-first sort
                    // that is the one with the latest CreatedDate.
                    var view = new ListCollectionView(imported);
                    var defaultView = CollectionViewSource.GetDefaultView(view);
                    foreach (var sortDesc in Receipts.SortDescriptions)
                    {
                        defaultView.SortDescriptions.Add(sortDesc);
                    }
                    var firstItem = (ReceiptInfo)view.GetItemAt(0);
                    // A final CommitNew and Refresh settle any pending item and reapply the sort
                    // and filter before selection.
                    Receipts.CommitNew();
                    Receipts.Refresh();
                    ret = SelectNewItem(firstItem, oldSelected);
                }
                Progress = null;
            }
            return ret;
        }
            /// <summary>
            /// Shows the import-source dialog and runs the bridge that matches the chosen import
            /// type, reporting through a progress view without a cancel button. Nothing is imported
            /// when the dialog is not accepted or the type has no case below.
            /// </summary>
            public async Task Import()
            {
            string name = DralaNia.Properties.Resources.Progress_Importing;
            using (var progress = new ProgressViewModel() { ShowCancelButton = false, ProgressTitle = name, ProgressIcon = new BitmapImage(new Uri(@"../../Resources/btn_Rec_settings_Collection_bk.png", UriKind.Relative)) })
            {
                Progress = progress;
                bool? ret = false;
                ImportItemView dlg = new ImportItemView();
                dlg.Owner = Application.Current.MainWindow;
                // The dialog is shown modally on the UI thread, owned by the main window.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ret = dlg.ShowDialog();
                });
                if (ret == true)
                {
                    switch (dlg.Result_ImportType)
                    {
                        case ImportItemView.IMPORT_TYPE.Import_QuickbooksDesktop:
                            {
                                var bridge = new QBDesktopImportBridge();
                                await bridge.Import(Progress.ProgressInterface);
                            }
                            break;
                        case ImportItemView.IMPORT_TYPE.Import_QuickbooksOnline:
                            {
                                var bridge = new QBOnlineImportBridge();
                                await bridge.Import(Progress.ProgressInterface);
                            }
                            break;
                        case ImportItemView.IMPORT_TYPE.Import_Quicken:
                            {

                                // Only this source takes a file path, the QIF file chosen in the
                                // dialog.
                                var bridge = new QuickenImportBridge(dlg.QifFilePath);
                                await bridge.Import(Progress.ProgressInterface);
                            }
                            break;
                        case ImportItemView.IMPORT_TYPE.Import_Xero:
                            {
                                var bridge = new XeroImportBridge();
                                await bridge.Import(Progress.ProgressInterface);
                            }
                            break;
                        case ImportItemView.IMPORT_TYPE.Import_Myob:
                            {
                                var bridge = new MyobImportBridge();
                                await bridge.Import(Progress.ProgressInterface);
                            }
                            break;
                        case ImportItemView.IMPORT_TYPE.Import_MyobDesktop:
                            {
                                var bridge = new MyobDesktopImportBridge();
                                await bridge.Import(Progress.ProgressInterface);
                            }
                            break;
                    }
                }
                Progress = null;
            }
        }
        /// <summary>
        /// Import folder
        /// </summary>
        /// <param name="folder">folder</param>
        public async Task ImportFolder(string folder, ImportType importType)
        {
            // The export menu is closed first so it does not stay open over the progress display.
            CloseExportMenu?.Invoke();
            await WaitBusy();
            CommitEditData();
            ReceiptInfo oldSelected = null;
            Application.Current.Dispatcher.Invoke(() =>
            {
                oldSelected = CurrentReceipt;
            });
            List<ReceiptInfo> imported = new List<ReceiptInfo>();
            var strategy = new ImportFolderStrategy(folder, DataBase, OCRControllerFactory.Create(DefaultOCRLanguage, AccountingOcrType.Generic , DataBase.VendorExtensionInfoDictionary()), importType);
            strategy.OnImported += (sender, import) =>
            {
                if (import is ReceiptInfo receiptInfo)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        imported.Add(receiptInfo);
                        Receipts.AddNewItem(receiptInfo);
			            Receipts.CommitNew();

		    });
                    SelectNewItem(receiptInfo, oldSelected, imported);
                }
            };
            var ret = false;
            string name = DralaNia.Properties.Resources.Progress_Importing;
            using (var progress = new ProgressViewModel() { ShowCancelButton = true, ProgressTitle = name, ProgressIcon = new BitmapImage(new Uri(@"../../Resources/btn_Rec_settings_Collection_bk.png", UriKind.Relative)) })
            {
                Progress = progress;
                using (var controller = new ImportController(strategy))
                {
                    await controller.DoImport(Progress.ProgressInterface, Progress.CancelToken);
                }
                // With nothing imported, ret stays false and the view stays in the main list.
                if ( imported.Count > 0)
                {
                    var view = new ListCollectionView(imported);
                    var defaultView = CollectionViewSource.GetDefaultView(view);
                    foreach (var sortDesc in Receipts.SortDescriptions)
                    {
                        defaultView.SortDescriptions.Add(sortDesc);
                    }
                    var firstItem = (ReceiptInfo)view.GetItemAt(0);
                    Receipts.CommitNew();
                    Receipts.Refresh();
                    ret = SelectNewItem(firstItem, oldSelected);
                }
                Progress = null;
            }
            IsBusy = false;
            if( ret == true && EnterEditModeCommand.CanExecute(null))
            {
                EnterEditModeCommand.Execute(null);
            }
        }

        #endregion

        #region Confirm

        /// <summary>
        /// Check can confirm selected receipt
        /// </summary>
        /// <returns></returns>
        public bool CanComfirmSelectedReceipt()
        {
            // Needs a current receipt plus a non-empty selection and no running job.
            return (!IsBusy && CurrentReceipt != null && SelectedReceipts.Count > 0);
        }

        /// <summary>
        /// Confirm selected receipt
        /// </summary>
        public void ComfirmSelectedReceipt()
        {
            // Receipts below Confirmed are raised to Confirmed; those already at or above it are
            // left unchanged and not written.
            foreach (var info in SelectedReceipts)
            {
                if (info.Status < DocumentStatus.Confirmed)
                {
                    info.Status = DocumentStatus.Confirmed;
                    info.UpdateModify();
                    // Only the Status and ModifiedDate columns are written, so other fields in the
                    // database are not overwritten.
                    DataBase?.UpdateReceiptInfo(info, new string[] { "Status", "ModifiedDate" });
                    // Refresh reapplies the sort and filter after each change, so a status-based
                    // filter can remove the receipt from view immediately.
                    Receipts.Refresh();
                }
            }
        }

        /// <summary>
        /// Check can unconfirm selected receipt
        /// </summary>
        /// <returns></returns>
        public bool CanUnComfirmSelectedReceipt()
        {
            return (!IsBusy && CurrentReceipt != null && SelectedReceipts.Count > 0);
        }

        /// <summary>
        /// Unconfirm selected receipt
        /// </summary>
        public void UnComfirmSelectedReceipt()
        {
            foreach (var info in SelectedReceipts)
            {
                // Only receipts exactly at Confirmed go back to Pending; statuses above Confirmed
                // are not changed.
                if (info.Status == DocumentStatus.Confirmed)
                {
                    info.Status = DocumentStatus.Pending;
                    info.UpdateModify();
                    DataBase?.UpdateReceiptInfo(info, new string[] { "Status", "ModifiedDate" });
                    Receipts.Refresh();
                }
            }
        }

        /// <summary>
        /// Check can confirm all receipt
        /// </summary>
        /// <returns></returns>
        public bool CanComfirmAllReceipt()
        {
            return (!IsBusy && Receipts.Count > 0);
        }

        /// <summary>
        /// Confirm all receipt
        /// </summary>
        public void ComfirmAllReceipt()
        {
            // Enumerating the view yields only receipts that pass the current filter, and ToList
            // copies them first because Refresh inside the loop rebuilds the view.
            foreach (var item in Receipts.Cast<ReceiptInfo>().ToList())
            {
                if (item.Status < DocumentStatus.Confirmed)
                {
                    item.Status = DocumentStatus.Confirmed;
                    item.UpdateModify();
                    DataBase?.UpdateReceiptInfo(item, new string[] { "Status", "ModifiedDate" });
                    Receipts.Refresh();
                }
            }
        }



        #endregion

        #region OCR

        /// <summary>
        /// Check can OCR
        /// </summary>
        /// <returns></returns>
        public bool CanDoOCR()
        {
            if (IsBusy)
            {
                return false;
            }
            // The main view can OCR many selected receipts; the edit view needs exactly one
            // selected receipt and a selected image page.
            if (ViewMode == ViewModeType.MainView)
            {
                return (CurrentReceipt != null && SelectedReceipts.Count > 0);
            }
            else
            {
                return (CurrentReceipt != null && SelectedReceipts.Count == 1 && SelectedReceiptImage != null);
            }
        }

        /// <summary>
        /// Do with english ocr
        /// </summary>
        private async void OCRAtEnglish()
        {
            // Each language entry point is an async void wrapper so a command can start DoOCR for
            // a fixed language.
            await DoOCR(AccountingOcrLanguage.English);
        }

        /// <summary>
        /// Do with canadian english ocr
        /// </summary>
        private async void OCRAtCanadianEnglish()
        {
            await DoOCR(AccountingOcrLanguage.CanadianEnglish);
        }

        /// <summary>
        /// Do with english australia ocr
        /// </summary>
        private async void OCRAtEnglishAustralia()
        {
            await DoOCR(AccountingOcrLanguage.AustraliaEnglish);
        }

        /// <summary>
        /// Do with canadian french ocr
        /// </summary>
        private async void OCRAtCanadianFrench()
        {
            await DoOCR(AccountingOcrLanguage.CanadianFrench);
        }

        /// <summary>
        /// DoOcr
        /// </summary>
        /// <param name="ocrLanguage"></param>
        /// <returns></returns>
        private async Task DoOCR(Mivolix.OCR.Accounting.AccountingOcrLanguage ocrLanguage)
        {
            // Waits for any running job, then commits edits so the OCR works on saved data.
            await WaitBusy();
            CommitEditData();
            string name = DralaNia.Properties.Resources.Progress_Analyzing;
            using (var progress = new ProgressViewModel() { IsBusy = true, ShowCancelButton = true, ProgressTitle = name })
            {
                Progress = progress;
                //do ocr
                if (ViewMode == ViewModeType.MainView)
                {
                    // The main view OCRs every selected receipt; the edit view OCRs only the image
                    // shown in the editor.
                    await DoOCR_Main(SelectedReceipts, ocrLanguage);
                }
                else
                {
                    await DoOCR_Edit(ocrLanguage);
                }
                // analyze logging
                try
                {
                    // The language is reduced to an analytics label; English and any language
                    // without its own case map to the US label.
                    string ocrinfo = GALabel.OCR_LANGUAGE_UNKNOWN;
                    switch (ocrLanguage)
                    {
                        case Mivolix.OCR.Accounting.AccountingOcrLanguage.CanadianEnglish:
                            ocrinfo = GALabel.OCR_LANGUAGE_EN_CA;
                            break;
                        case Mivolix.OCR.Accounting.AccountingOcrLanguage.CanadianFrench:
                            ocrinfo = GALabel.OCR_LANGUAGE_FR_CA;
                            break;
                        case Mivolix.OCR.Accounting.AccountingOcrLanguage.AustraliaEnglish:
                            ocrinfo = GALabel.OCR_LANGUAGE_EN_AU;
                            break;
                        default:
                            ocrinfo = GALabel.OCR_LANGUAGE_EN_US;
                            break;
                    }
                    var analyticsOcrInfo = new AnalyticsOcrInfo() { Ocr = ocrinfo };
                    // Any failure while sending analytics is swallowed so it cannot affect the OCR
                    // result.
                    GoogleAnalytics4Manager.GetInstance().SendOcr(analyticsOcrInfo);
                }
                catch {}
                //end analyze logging
                // close progress
                CloseProgress();
            }
            // IsBusy is cleared only after the progress view is closed and disposed.
            IsBusy = false;
        }

        /// <summary>
        /// Do OCR with main view
        /// </summary>
        /// <param name="selectedReceipts">Selected receipts</param>
        /// <param name="ocrLanguage">ocr language</param>
        private async Task DoOCR_Main( List<ReceiptInfo> selectedReceipts, Mivolix.OCR.Accounting.AccountingOcrLanguage ocrLanguage)
        {
            // Runs on a worker thread, reading receipt images from the database and writing OCR
            // results back.
            await Task.Run(() =>
            {
                int total = 0;
                // total counts selected receipts whose status value is 0, 1 or 2; receipts with
                // other status values are neither counted nor OCR'd.
                for( int group = 0; group < 3; group++)
                {
                    foreach (var info in selectedReceipts)
                    {
                        if((int)info.Status == group )
                        {
                            total++;
                        }
                    }
                }
                int count = 0;
                // ProgressValue uses integer division, so 3 of 8 done reports 37.
                Progress.ProgressInterface.Report(new ProgressInfo() { ProgressText = $"{count} / {total}", ProgressValue = count * 100 / total });
                bool doResult = true;
                // Receipts are processed in status order, all with status 0 first, then 1, then 2.
                for (int group = 0; group < 3; group++)
                {
                    foreach (var info in selectedReceipts)
                    {
                        if ((int)info.Status == group)
                        {
                            var images = DataBase.ReceiptImagesForReceiptInfo(info.Id).ToList();
                            foreach (var image in images)
                            {
                                // A new OCR controller is made per image, using the document type
                                // of that receipt.
                                var ocrControll = OCRControllerFactory.Create(ocrLanguage, ReceiptUtility.ConvertDBDocumentTypeToOCrType(info.DocumentType), DataBase.VendorExtensionInfoDictionary());
                                if (ocrControll != null)
                                {
                                    // The page passed to OCR is the position of this image within
                                    // the receipt's Images list.
                                    int page = info.Images.FindIndex(i => i.Id == image.Id);
                                    string path = Path.Combine(SpecialPath.ReceiptDBImageFolder, image.OCRTargetFile);

                                    // OCR writes into a copy of the receipt, which is then stored
                                    // in the database; the object in the list is not edited
                                    // directly.
                                    var ocrResult = new ReceiptDB.Model.ReceiptInfo(info);
                                    if (ocrControll.DoOCR(path, ref ocrResult, ReceiptUtility.ConvertRotationDBtoUI(image.RotateType), page))
                                    {
                                        // Any receipt at or above Confirmed drops back to Pending
                                        // after OCR so its new values get reviewed again.
                                        if (ocrResult.Status >= DocumentStatus.Confirmed)
                                        {
                                            ocrResult.Status = DocumentStatus.Pending;
                                        }
                                        ocrResult.UpdateModify();
                                        if (!DataBase.UpdateReceiptInfo(ocrResult))
                                        {
                                            // A failed database write marks the run as failed; the
                                            // rest of this receipt's images are still processed,
                                            // and then the outer loops stop.
                                            doResult = false;
                                        }
                                    }
                                    // count advances once per image processed, and cancellation is
                                    // checked after each image.
                                    count++;
                                    Progress.ProgressInterface.Report(new ProgressInfo() { ProgressText = $"{count} / {total}", ProgressValue = count * 100 / total });
                                    if (Progress.CancelToken.IsCancellationRequested)
                                    {
                                        doResult = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    // No controller for this language and type stops the whole
                                    // run.
                                    doResult = false;
                                    break;
                                }
                            }
                        }
                        // doResult is checked after each receipt and each status group so a stop
                        // leaves all three loops.
                        if (!doResult)
                        {
                            break;
                        }
                    }
                    if (!doResult)
                    {
                        break;
                    }
                }
                // Short pause so the last progress report can be shown before the caller closes
                // the progress view.
                Thread.Sleep(100);
            });
        }
        
        /// <summary>
        /// Do OCR with edit view
        /// </summary>
        /// <param name="ocrLanguage">ocr language</param>
        private async Task DoOCR_Edit(Mivolix.OCR.Accounting.AccountingOcrLanguage ocrLanguage)
        {
            await Task.Run(() =>
            {
                // The interpolated literals show "0 / 1" at 0 percent while the single image is
                // processed.
                Progress.ProgressInterface.Report(new ProgressInfo() { ProgressText = $"{0} / {1}", ProgressValue=0});
                ReceiptInfo ocrResult = null;
                string ocrTargetFile = string.Empty;
                AccountingOcrType ocrType = AccountingOcrType.Generic;
                System.Windows.Media.Imaging.Rotation rotation = System.Windows.Media.Imaging.Rotation.Rotate0;
                int imagePage = 0;
                // Editor state is read on the UI thread and copied into locals so the OCR can run
                // off the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ocrResult = new ReceiptInfo(EditView.CurrentReceipt);
                    ocrTargetFile = SelectedReceiptImage.OCRImageTargetFilePath;
                    ocrType = ReceiptUtility.ConvertDBDocumentTypeToOCrType(EditView.DocumentType);
                    rotation = SelectedReceiptImage.Rotation;
                    imagePage = SelectedReceiptImagePage;
                });
                var ocrControll = OCRControllerFactory.Create(ocrLanguage, ocrType,DataBase.VendorExtensionInfoDictionary());
                // When no controller exists the method returns and the editor is left unchanged.
                if (ocrControll == null)
                    return;

                // OCR fills ocrResult, a copy of the editor's current receipt, for the selected
                // page and rotation.
                if (ocrControll.DoOCR(ocrTargetFile, ref ocrResult, rotation, imagePage))
                {
                    ocrResult.UpdateModify();
                    if (ocrResult.Status >= DocumentStatus.Confirmed)
                    {
                        ocrResult.Status = DocumentStatus.Pending;
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The result goes into the editor through its UpdateCurrentInfoAndAddUndo
                        // method, then HighlightAreas is raised so the highlight overlay follows
                        // the new values.
                        EditView.UpdateCurrentInfoAndAddUndo(ocrResult);
                        RaisePropertyChanged("HighlightAreas");
                        GenerateEditKillFocus();
                    });
                    Progress.ProgressInterface.Report(new ProgressInfo() { ProgressText = $"{1} / {1}", ProgressValue = 100 });
                    Thread.Sleep(100);
                }
            });            
        }

        #endregion

        #region Delete receipts

        /// <summary>
        /// Check can delete receipts
        /// </summary>
        /// <returns></returns>
        private bool CanDeleteReceipts()
        {
            // Enabled for any non-empty selection while no job is running.
            return (!IsBusy && SelectedReceipts.Count > 0);
        }

        /// <summary>
        /// Delete receipts
        /// </summary>
        private async void DeleteReceipts()
        {
            await WaitBusy();
            if (MessageBox.Show(DralaNia.Properties.Resources.Message_Confirm_Delete, DralaNia.Properties.Resources.MainWindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                string name = DralaNia.Properties.Resources.Progress_Delete;
                using (var progress = new ProgressViewModel() { IsBusy=true, IsIndeterminateProgress=true, ShowCancelButton = true, ProgressTitle = name })
                {
                    Progress = progress;
                    // A copy of the selection is passed so the delete loop works on a fixed list
                    // while items are removed from Receipts.
                    await DeleteReceipts(new List<ReceiptInfo>(SelectedReceipts));
                    CloseProgress();
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Checking file locked
        /// </summary>
        /// <param name="filePath">Path</param>
        /// <returns>Is Locked</returns>
        public bool IsFileLocked(string filePath)
        {
            // Opening with FileMode.Open and default sharing fails if another handle has the file
            // open.
            try
            {
                using (File.Open(filePath, FileMode.Open)) { }
            }
            catch (IOException e)
            {
                // The low 16 bits of the HRESULT hold the Win32 error code; 32 is a sharing
                // violation and 33 a lock violation, so an HRESULT of 0x80070020 gives 32 and
                // counts as locked.
                var errorCode = Marshal.GetHRForException(e) & ((1 << 16) - 1);
                return errorCode == 32 || errorCode == 33;
            }

            // Other IOExceptions, such as a missing file, count as not locked; exceptions that are
            // not IOExceptions are not caught here.
            return false;
        }

        private void DeleteDBImageFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            if ( !string.IsNullOrEmpty(path))
            {
                // Spins until the file is gone or can be opened exclusively, so deletion waits for
                // other handles to close.
                do
                {
                } while (File.Exists(path) && IsFileLocked(path));
                try
                {
                    if (File.Exists(path))
                    {
                        // Errors while deleting are ignored, so a file that cannot be deleted is
                        // simply left on disk.
                        File.Delete(path);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Delete receipts
        /// </summary>
        /// <param name="selectedReceipts">receipts to delete</param>
        /// <returns>result</returns>
        private async Task DeleteReceipts(List<ReceiptInfo> selectedReceipts)
        {
            await Task.Run(() =>
            {
                try
                {
                    foreach (var info in selectedReceipts)
                    {
                        List<ReceiptDB.Model.ImageInfo> images = null;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Receipts.Remove(info);
                            images = DataBase.EnumReceiptImages(info.Id).ToList();
                        });
                        if (images != null)
                        {
                            // Cancellation is checked once per receipt, after it has been removed
                            // from the view and before its files are deleted.
                            Progress.CancelToken.Token.ThrowIfCancellationRequested();
                            foreach (var image in images)
                            {
                                // Files are located by joining the stored file names with the
                                // image folder.
                                DeleteDBImageFile(Path.Combine(SpecialPath.ReceiptDBImageFolder, image.ImageFile));
                                if (!string.IsNullOrEmpty(image.OCRTargetFile))
                                {
                                    DeleteDBImageFile(Path.Combine(SpecialPath.ReceiptDBImageFolder, image.OCRTargetFile));
                                }
                            }
                        }
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DataBase.DeleteReceipt(info.Id);
                        });
                    }
                    return;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                finally
                {
                    if(Receipts.CurrentItem != null )
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            var current = Receipts.CurrentItem as ReceiptInfo;
                            // Clearing and then restoring the current item forces current-change
                            // events so the preview updates after the deletions.
                            Receipts.MoveCurrentTo(null);
                            Receipts.MoveCurrentTo(current);
                        });
                    }
                }
            });
        }

        #endregion

        #region Combine receipts

        /// <summary>
        /// Check can combine selected receipts
        /// </summary>
        /// <returns></returns>
        private bool CanCombineRecipts()
        {
            // Combining needs at least two selected receipts.
            return (!IsBusy && SelectedReceipts.Count > 1);
        }

        /// <summary>
        /// combine selected receipts
        /// </summary>
        private async void CombineReceipts()
        {
            await WaitBusy();
            if (MessageBox.Show(DralaNia.Properties.Resources.Message_Confirm_Combine, DralaNia.Properties.Resources.MainWindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                CommitEditData();
                var ret = false;
                string name = DralaNia.Properties.Resources.Progress_Combine;
                using(var progress = new ProgressViewModel() { ProgressTitle = name, IsIndeterminateProgress = true ,  IsBusy = true })
                {
                    Progress = progress;
                    // The selection is copied and sorted oldest CreatedDate first before being
                    // passed on, so the list is in creation order.
                    var list = new List<ReceiptInfo>(SelectedReceipts);
                    list.Sort((ReceiptInfo a, ReceiptInfo b) =>
                    {
                        return a.CreatedDate.CompareTo(b.CreatedDate);
                    });
                    // This overload does the merge and returns true when the view should switch to
                    // the edit view for the result.
                    ret = await CombineReceipts(list);
                    CloseProgress();
                }
                IsBusy = false;
                if ( ret && EnterEditModeCommand.CanExecute(null))
                {
                    EnterEditModeCommand.Execute(null);
                }

            }
            else
            {
                // A declined confirmation only clears IsBusy and leaves the selection unchanged.
                IsBusy = false;
            }
        }
        #endregion

        #endregion
    }
}
