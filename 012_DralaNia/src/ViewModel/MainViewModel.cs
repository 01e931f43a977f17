using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Threading.Tasks;
using DralaNia.Model;
using ReceiptDB;
using ReceiptDB.Model;
using ScanManager;

namespace DralaNia.ViewModel
{
    public partial class MainViewModel : ViewModelBase
    {
        public event EventHandler ViewModeChanged;

        public IsExportMenuOpenedDelegate IsExportMenuOpened { get; set; }
        public IsExportMenuClosedDelegate IsExportMenuClosed { get; set; }
        public OpenExportMenuDelegate OpenExportMenu { get; set; }
        public CloseExportMenuDelegate CloseExportMenu { get; set; }
        public LoadDataGridStatusDelegate LoadDataGridStatus { get; set; }
        public SaveDataGridStatusDelegate SaveDataGridStatus { get; set; }
        public ReceiptDataGridDelegate ReceiptDataGrid { get; set; }
        public PreviewControlDelegate PreviewControl { get; set; }

        private ViewModeType _viewMode;
        #region Busy control
        static ManualResetEvent waitBusyEvent;
        private bool _busy = false;
        #endregion Busy control
        private ProgressViewModel _progress = null;
        private ReceiptEditViewModel _editview = null;

        private FilterType _filterType = FilterType.All;
        private ListCollectionView _receipts;
        private List<ReceiptImage> _currentReceiptImages;
        private ReceiptImage _selectedImage;
        private ReceiptInfo _lastSelected = null;

        #region Commands
        public ICommand AddCommand { get; set; }
        public ICommand AddFromScannerCommand { get; set; }
        public ICommand AddFromFileCommand { get; set; }

        public ICommand DoOCRCommand { get; set; }
        public ICommand OCRAtEnglishCommand { get; set; }
        public ICommand OCRAtCanadianEnglishCommand { get; set; }
        public ICommand OCRAtEnglishAustraliaCommand { get; set; }
        public ICommand OCRAtCanadianFrenchCommand { get; set; }
        public ICommand ComfirmSelectedReceiptCommand { get; set; }
        public ICommand UnComfirmSelectedReceiptCommand { get; set; }
        public ICommand ComfirmAllReceiptCommand { get; set; }
        public ICommand DeleteReceiptCommand { get; set; }
        public ICommand CombineReceiptCommand { get; set; }
        public ICommand DuplicateReceiptCommand { get; set; }
        public ICommand EnterEditModeCommand { get; set; }
        public ICommand LeaveEditModeCommand { get; set; }
        public ICommand OpenExportMenuCommand { get; set; }
        public ICommand CloseExportMenuCommand { get; set; }

        public ICommand UploadCommand { get; set; }
        public ICommand SendToQBDesktopCommand { get; set; }
        public ICommand SendToXeroCommand { get; set; }
        public ICommand SendToMyobCommand { get; set; }
        public ICommand SendToMyobDesktopCommand { get; set; }
        public ICommand SaveAsQuickenCommand { get; set; }
        public ICommand SaveAsTurboTaxCommand { get; set; }
        public ICommand SaveAsImageCommand { get; set; }
        public ICommand SaveAsCSVCommand { get; set; }

        public ICommand RotateLeftCommand { get; set; }
        public ICommand RotateRightCommand { get; set; }
        public ICommand PrevReceiptCommand { get; set; }
        public ICommand NextReceiptCommand { get; set; }
        public ICommand HelpCommand { get; set; }
        public ICommand SettingCommand { get; set; }
        public ICommand ExitAppCommand { get; set; }
        public ICommand PurchaseCommand { get; set; }
        public ICommand InputLicenseCommand { get; set; }
        #endregion Commands

        /// <summary>
        /// A command over the two delegates; no check here reads the command parameter.
        /// </summary>
        private ICommand CreateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            return new ScanManager.DelegateCommand(execute, () => canExecute(null));
        }

        private void CreateCommands()
        {
            // The execute body is empty. This command only opens a submenu, and it is enabled when
            // either source is available.
            AddCommand = CreateCommand((v) =>
            {
            }, (v) =>
            {
                return CanAddFromScanner() || CanAddFromFile();
            });
            AddFromScannerCommand = CreateCommand((v) =>
            {
                AddFromScanner();
            }, (v) =>
            {
                return CanAddFromScanner();
            });
            AddFromFileCommand = CreateCommand((v) =>
            {
                AddFromFile();
            }, (v) =>
            {
                return CanAddFromFile();
            });
            ComfirmSelectedReceiptCommand = CreateCommand((v) =>
            {
                ComfirmSelectedReceipt();
            }, (v) =>
            {
                return CanComfirmSelectedReceipt();
            });
            UnComfirmSelectedReceiptCommand = CreateCommand((v) =>
            {
                UnComfirmSelectedReceipt();
            }, (v) =>
            {
                return CanUnComfirmSelectedReceipt();
            });
            ComfirmAllReceiptCommand = CreateCommand((v) =>
            {
                ComfirmAllReceipt();
            }, (v) =>
            {
                return CanComfirmAllReceipt();
            });
            // The execute body is empty. It only groups the language choices and shares their
            // CanDoOCR check.
            DoOCRCommand = CreateCommand((v) =>
            {
            }, (v) =>
            {
                return CanDoOCR();
            });
            OCRAtEnglishCommand = CreateCommand((v) =>
            {
                OCRAtEnglish();
            }, (v) =>
            {
                return CanDoOCR();
            });
            OCRAtCanadianEnglishCommand = CreateCommand((v) =>
            {
                OCRAtCanadianEnglish();
            }, (v) =>
            {
                return CanDoOCR();
            });
            OCRAtEnglishAustraliaCommand = CreateCommand((v) =>
            {
                OCRAtEnglishAustralia();
            }, (v) =>
            {
                return CanDoOCR();
            });
            OCRAtCanadianFrenchCommand = CreateCommand((v) =>
            {
                OCRAtCanadianFrench();
            }, (v) =>
            {
                return CanDoOCR();
            });
            EnterEditModeCommand = CreateCommand((v) =>
            {
                EnterEditMode();
            }, (v) =>
            {
                return CanEnterEditMode();
            });
            LeaveEditModeCommand = CreateCommand((v) =>
            {
                LeaveEditMode();
            }, (v) =>
            {
                return CanLeaveEditMode();
            });
            DeleteReceiptCommand = CreateCommand((v) =>
            {
                DeleteReceipts();
            }, (v) =>
            {
                return CanDeleteReceipts();
            });
            CombineReceiptCommand = CreateCommand((v) =>
            {
                CombineReceipts();
            }, (v) =>
            {
                return CanCombineRecipts();
            });
            DuplicateReceiptCommand = CreateCommand((v) =>
            {
                DuplicateReceipt();
            }, (v) =>
            {
                return CanDuplicateRecipt();
            });
            OpenExportMenuCommand = CreateCommand((v) =>
            {
                OpenExportMenu?.Invoke();
            }, (v) =>
            {
                return CanOpenExportMenu();
            });
            CloseExportMenuCommand = CreateCommand((v) =>
            {
                CloseExportMenu?.Invoke();
            }, (v) =>
            {
                return CanCloseExportMenu();
            });
            UploadCommand = CreateCommand((v) =>
            {
                SendToQBOnline();
             }, (v) => 
             {
                 return CanSendToQBOnline();
             });
            SendToXeroCommand = CreateCommand((v) =>
            {
                SendToXero();
            }, (v) =>
            {
                return CanSendToXero();
            });
            SendToMyobCommand = CreateCommand((v) =>
            {
                SendToMyob();
            }, (v) =>
            {
                return CanSendToMyob();
            });
            SendToMyobDesktopCommand = CreateCommand((v) =>
            {
                SendToMyobDesktop();
            }, (v) =>
            {
                return CanSendToMyobDesktop();
            });
            SendToQBDesktopCommand = CreateCommand((v) =>
            {
                SendToQBDesktop();
            }, (v) =>
            {
                return CanSendTo();
            });
            SaveAsQuickenCommand = CreateCommand((v) =>
            {
                SaveAsQuicken();
            }, (v) =>
            {
                return CanSaveAsQuicken();
            });
            SaveAsTurboTaxCommand = CreateCommand((v) =>
            {
                SaveAsTurboTax();
            }, (v) =>
            {
                return CanSaveAsTurboTax();
            });
            SaveAsImageCommand = CreateCommand((v) =>
            {
                SaveAsImage();
            }, (v) =>
            {
                return CanSaveAsImage();
            });
            SaveAsCSVCommand = CreateCommand((v) =>
            {
                SaveAsCSV();
            }, (v) =>
            {
                return CanSaveAsCSV();
            });
            RotateLeftCommand = CreateCommand((v) =>
            {
                RotateLeft();
            }, (v) =>
            {
                return CanRotateLeft();
            });
            RotateRightCommand = CreateCommand((v) =>
            {
                RotateRight();
            }, (v) =>
            {
                return CanRotateRight();
            });
            PrevReceiptCommand = CreateCommand((v) =>
            {
                PrevReceipt();
            }, (v) =>
            {
                return CanPrevReceipt();
            });
            NextReceiptCommand = CreateCommand((v) =>
            {
                NextReceipt();
            }, (v) =>
            {
                return CanNextReceipt();
            });
            HelpCommand = CreateCommand((v) =>
            {
                Help();
            }, (v) =>
            {
                return CanHelp();
            });
            SettingCommand = CreateCommand((v) =>
            {
                Setting();
            }, (v) =>
            {
                return CanSetting();
            });
            ExitAppCommand = CreateCommand((v) =>
            {
                Application.Current.Shutdown();
            }, (v) =>
            {
                // Quitting is blocked while an operation holds the busy flag.
                return !IsBusy;
            });

            PurchaseCommand = CreateCommand((v) =>
            {
                Purchase();
            }, (v) =>
            {
                return true; // can always Purchase
            });
            InputLicenseCommand = CreateCommand((v) =>
            {
                InputLicense();
            }, (v) =>
            {
                return true;
            });
        }
        #region Props

        public ReceiptDataBase DataBase { get; set; }
        public Mivolix.OCR.Accounting.AccountingOcrLanguage DefaultOCRLanguage
        {
            get { return AppGlobalSettings.Instance.OCRLanguage; }
        }

        #region Busy control

        public bool IsBusy
        {
            get { return _busy; }
            set
            {
                // Reset makes WaitBusy callers block until busy is cleared, and Set releases them.
                // The static event must exist before IsBusy is first assigned.
                if (value)
                {
                    waitBusyEvent.Reset();
                }
                else if ((!value))
                {
                    waitBusyEvent.Set();
                }
                this.SetProperty(ref _busy, value);
                // Busy gates ExitAppCommand and other CanExecute checks, so WPF is asked to query
                // them again.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private async Task WaitBusy()
        {
            await Task.Run(() =>
            {
                // A timeout of -1 ms waits with no limit. Busy is claimed on a pool thread after
                // the event is signalled.
                waitBusyEvent.WaitOne(TimeSpan.FromMilliseconds(-1));
                IsBusy = true;
            });
        }
        #endregion Busy control
        public bool IsActivated
        {
            get { return ScanManager.LicenseManager.Instance.IsReceiptAvailable; }

        }
        public bool IsAustralia
        {
            get
            {
                return App.IsAustraliaRegion || App.IsNewZealandRegion;
            }
        }

        public ViewModeType ViewMode
        {
            get { return _viewMode; }
            set
            {
                SetProperty(ref _viewMode, value);
                // Every mode change drops the field highlight, because it belongs to the old edit
                // session.
                HighlightAreaName = string.Empty;

                if (_viewMode == ViewModeType.EditView)
                {
                    // Make the first selected receipt current before EditView is created, so
                    // UpdateEditData loads that receipt. While EditView is still null,
                    // Receipts_CurrentChanged does not commit or reload.
                    if (SelectedReceipts.Count > 0 && SelectedReceipts.FirstOrDefault() != null)
                    {
                        this.Receipts.MoveCurrentTo(this.SelectedReceipts.FirstOrDefault());
                        var dataGrid = this.ReceiptDataGrid?.Invoke();
                        if (dataGrid != null)
                        {
                            dataGrid.SelectedValue = this.CurrentReceipt;
                            dataGrid.ScrollIntoView(this.CurrentReceipt);
                        }
                    }
                    EditView = new ReceiptEditViewModel();
                    UpdateEditData();
                    // Handlers are attached after the first UpdateEditData, so loading the data
                    // cannot trigger a confirm or a highlight.
                    EditView.ConfirmedReceived += ReceiptEditView_ConfirmedReceived;
                    EditView.AreaHighlightReceived += ReceiptEditView_AreaHighlightReceived;
                }
                else
                {
                    EditView = null;
                }
                CommandManager.InvalidateRequerySuggested();
                ViewModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ProgressViewModel Progress
        {
            get { return _progress; }
            private set { SetProperty(ref _progress, value); }
        }
        private void CloseProgress()
        {
            // Tell the progress UI to stop first, then clear it on the UI thread, because this may
            // be called from a worker thread.
            Progress?.ProgressInterface?.Report(new ProgressInfo() { IsBusy = false });
            Application.Current.Dispatcher.Invoke(() =>
            {
                Progress = null;
            });
        }
        public ReceiptEditViewModel EditView
        {
            get { return _editview; }
            private set { SetProperty(ref _editview, value); }
        }

        // filter and searched receipt list
        public FilterType FilterType
        {
            get { return _filterType; }
            set
            {
                // Refresh only on a real change. If the current receipt was filtered out, fall
                // back to the first visible one. An empty list leaves nothing current.
                if (SetProperty(ref _filterType, value))
                {
                    Receipts.Refresh();
                    if (CurrentReceipt == null)
                    {
                        if (Receipts.Count > 0)
                        {
                            Receipts.MoveCurrentToFirst();
                        }
                    }
                }
            }
        }
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Each text change re-runs the filter over the whole list.
                if (SetProperty(ref _searchText, value))
                {
                    Receipts.Refresh();
                }
            }
        }

        public ListCollectionView Receipts
        {
            get { return _receipts; }
            private set
            {
                SetProperty(ref _receipts, value);
            }
        }


        private void Receipts_CurrentChanged(object sender, EventArgs e)
        {
            // Save edits to the receipt being left before loading the new current one. This is
            // skipped while the collection view is itself editing or adding an item.
            if (EditView != null && !Receipts.IsEditingItem && !Receipts.IsAddingNew)
            {
                CommitEditData();
                EditView.AreaHighlight = string.Empty;
                UpdateEditData();
                // Editing may change the status of the receipt just left so it no longer passes
                // the filter. Refreshing drops it from the list. This runs after UpdateEditData so
                // the new receipt is already loaded.
                if (_lastSelected != null)
                {
                    if (!Receipts.PassesFilter(_lastSelected))
                    {
                        Receipts.Refresh();
                    }
                }
            }
            UpdateImages();
            // Bindings read these Can* names as properties, so they are raised every time the
            // current item changes.
            RaisePropertyChanged("CanComfirmSelectedReceipt");
            RaisePropertyChanged("CanUnComfirmSelectedReceipt");
            RaisePropertyChanged("CanComfirmAllReceipt");
            RaisePropertyChanged("CanDoOCR");
            RaisePropertyChanged("CanDeleteReceipts");
            RaisePropertyChanged("CanCombineRecipts");
            RaisePropertyChanged("CanDuplicateRecipt");
            RaisePropertyChanged("CanSendToQBOnline");
            RaisePropertyChanged("CanSendToXero");
            RaisePropertyChanged("CanSendToMyob");
            RaisePropertyChanged("CanSendToMyobDesktop");
            RaisePropertyChanged("CanSendTo");
            RaisePropertyChanged("CanSaveAsQuicken");
            RaisePropertyChanged("CanSaveAsTurboTax");
            RaisePropertyChanged("CanSaveAsImage");
            RaisePropertyChanged("CanSaveAsCSV");
            RaisePropertyChanged("CanOpenExportMenu");
            RaisePropertyChanged("CanCloseExportMenu");
        }
        private void Receipts_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
            // Remember the receipt being left, because the current item has already moved when
            // CurrentChanged runs.
            _lastSelected = this.CurrentReceipt;
        }


        public List<ReceiptInfo> SelectedReceipts
        {
            get
            {
                return _selectedReceipts;
            }
            set
            {
                SetProperty(ref _selectedReceipts, value);
                // OCR availability depends on the selection, so it is re-evaluated whenever the
                // selection list is replaced.
                RaisePropertyChanged("CanDoOCR");
            }
        }
        public bool IsReceiptOnlySelected
        {
            get
            {
                // In edit view, a known document type means the selection is not receipt-only.
                // Otherwise the selection counts as receipt-only when no other selected item, not
                // counting the current one, is an invoice.
                if (EditView != null)
                {
                    if (EditView.DocumentType != AccountingDocumentType.ACC_DOCUMENT_UNKNOWN)
                    {
                        return false;
                    }
                    if (!SelectedReceipts.Where(x => x.Id != this.CurrentReceipt.Id && x.DocumentType == AccountingDocumentType.ACC_DOCUMENT_INVOICE).Any())
                    {
                        return true;
                    }
                }
                else
                {
                    // In the main view, an empty selection gives false. Any invoice in the
                    // selection also gives false.
                    if (SelectedReceipts.Count > 0)
                    {
                        if (!SelectedReceipts.Where(x => x.DocumentType == AccountingDocumentType.ACC_DOCUMENT_INVOICE).Any())
                        {
                            return true;
                        }
                    }

                }
                return false;
            }
        }
        public ReceiptInfo CurrentReceipt
        {
            get
            {
                return Receipts?.CurrentItem as ReceiptInfo;
            }
        }
        public List<ReceiptImage> CurrentReceiptImages
        {
            get { return _currentReceiptImages; }
            set
            {
                SetProperty(ref _currentReceiptImages, value);
                // The highlight rectangles depend on the image list, so they are raised again
                // along with it.
                RaisePropertyChanged("HighlightAreas");

            }
        }
        public ReceiptImage SelectedReceiptImage
        {
            get
            {
                return _selectedImage;
            }
            set
            {
                // Detach the previous image from size and source callbacks and clear its cache, so
                // only the shown page keeps a bitmap and raises updates.
                var old = _selectedImage;
                if (SetProperty(ref _selectedImage, value))
                {
                    if (old != null)
                    {
                        old.MaxImagePixelSize -= GetPreviewPixelSize;
                        old.ImageSourceChanged -= OnUpdateImageSource;
                        old.ClearCash();
                    }
                    if (value != null)
                    {
                        // The size must be current before subscribing and refreshing, so the first
                        // bitmap is built at the right resolution.
                        UpdatePreviewPixelSize();
                        value.MaxImagePixelSize += GetPreviewPixelSize;
                        value.ImageSourceChanged += OnUpdateImageSource;
                        value.RefleshBitmapSource();
                    }
                }
                // Raised even when the image did not change, so highlights are recalculated for
                // the current receipt.
                RaisePropertyChanged("HighlightAreas");

            }
        }

        public event View.PreviewControl.UpdateImageSourceEventHandler ImageSourceChanged;
        public void OnUpdateImageSource(View.PreviewControl.UpdateImageSourceEventArgs e)
        {
            ImageSourceChanged?.Invoke(e);
        }

        private bool UpdatePreviewPixelSize()
        {
            var previewCtrl = PreviewControl?.Invoke();
            if (previewCtrl != null)
            {
                // A control that is not laid out yet reports NaN or 0. In that case the previous
                // size is kept and false is returned, so callers do not reload the bitmap.
                if (!double.IsNaN(previewCtrl.ActualWidth) &&
                        !double.IsNaN(previewCtrl.ActualHeight) &&
                         previewCtrl.ActualWidth != 0 &&
                         previewCtrl.ActualHeight != 0)
                {
                    // Used when no image is selected, or as the starting value: the longer side of
                    // the control times the zoom limit.
                    _previewPixelSize = (int)(Math.Max(previewCtrl.ActualWidth, previewCtrl.ActualHeight) * previewCtrl.MaxZoomRatio);
                    if (SelectedReceiptImage != null)
                    {
                        int pixelWidth = 0;
                        int pixelHeight = 0;
                        // A quarter turn swaps the displayed width and height, so the aspect test
                        // must use the swapped pair.
                        if (SelectedReceiptImage.Rotation == Rotation.Rotate90 || SelectedReceiptImage.Rotation == Rotation.Rotate270)
                        {
                            pixelHeight = SelectedReceiptImage.PixelWidth;
                            pixelWidth = SelectedReceiptImage.PixelHeight;
                        }
                        else
                        {
                            pixelWidth = SelectedReceiptImage.PixelWidth;
                            pixelHeight = SelectedReceiptImage.PixelHeight;
                        }
                        // Fit the image to the control, then scale by MaxZoomRatio. The size is
                        // taken from the side that fills the control. Example: control 800x600,
                        // image 1000x2000. 800*2000 >= 600*1000, so the width fills the control,
                        // giving 800*2000/1000 = 1600, and with MaxZoomRatio 2 the result is 3200.
                        if (previewCtrl.ActualWidth * pixelHeight >= previewCtrl.ActualHeight * pixelWidth)
                        {
                            _previewPixelSize = (int)(previewCtrl.ActualWidth * pixelHeight / pixelWidth * previewCtrl.MaxZoomRatio);
                        }
                        else
                        {
                            _previewPixelSize = (int)(previewCtrl.ActualHeight * pixelWidth / pixelHeight * previewCtrl.MaxZoomRatio);
                        }
                    }
                    return true;
                }
            }
            return false;
        }
        public int GetPreviewPixelSize()
        {
            return _previewPixelSize;
        }
        public void PreviewCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (UpdatePreviewPixelSize())
            {
                if (SelectedReceiptImage != null)
                {
                    // The && pair binds tighter than ||. Reload when there is no bitmap yet. Also
                    // reload when the bitmap is a reduced copy whose two sides are both below the
                    // newly wanted size. A full-resolution bitmap is never reloaded here.
                    if (SelectedReceiptImage.BitmapSource == null ||
                        (SelectedReceiptImage.BitmapSource.PixelWidth != SelectedReceiptImage.PixelWidth || SelectedReceiptImage.BitmapSource.PixelHeight != SelectedReceiptImage.PixelHeight) &&
                        (SelectedReceiptImage.BitmapSource.PixelWidth < _previewPixelSize && SelectedReceiptImage.BitmapSource.PixelHeight < _previewPixelSize))
                    {
                        SelectedReceiptImage.RefleshBitmapSource();
                    }
                }
            }
        }


        public int SelectedReceiptImageIndex
        {
            get
            {
                // Returns -1 when there are no images or nothing is selected. The page number
                // below adds 1 and keeps -1.
                return CurrentReceiptImages?.FindIndex(x => object.Equals(x, this.SelectedReceiptImage)) ?? -1;
            }
        }
        public int SelectedReceiptImagePage
        {
            get
            {
                var index = this.SelectedReceiptImageIndex;
                return (index == -1) ? -1 : index + 1;
            }
        }
        public string HighlightAreaName
        {
            get
            {
                return _highlightAreaName;
            }
            set
            {
                this.SetProperty(ref _highlightAreaName, value);
                RaisePropertyChanged("HighlightAreas");
            }
        }
        public List<Rect> HighlightAreas
        {
            get
            {
                ReceiptInfo receipt = this.CurrentReceipt;
                if (this.ViewMode == ViewModeType.EditView)
                {
                     // In edit view, highlights come from the receipt held by the edit view rather
                     // than the list's current item.
                     if (this.EditView != null) receipt = this.EditView.CurrentReceipt;
                }

                var areas = this.SelectedReceiptImage?.HighlightAreas(receipt, HighlightAreaName);
                if (areas != null && areas.Count > 0)
                {
                    var previewCtrl = PreviewControl?.Invoke();
                    if (previewCtrl != null)
                    {
                        // Reading this property also scrolls the preview to the first area, so
                        // each binding refresh can move the view.
                        previewCtrl.ScrollIntoView(areas[0]);
                    }
                }
                return areas;
            }
        }
        #endregion

        #region Operations
        public void UpdateImages()
        {
            if (CurrentReceipt != null)
            {
                var images = new List<ReceiptImage>();
                foreach (var i in DataBase.EnumReceiptImages(CurrentReceipt.Id).Select((value, index) => new { index, value }))
                {
                    // Page numbers start at 1 and follow the order the database returns the
                    // images.
                    var imageView = new ReceiptImage(CurrentReceipt, i.value) { Page = i.index + 1 };
                    images.Add(imageView);
                }
                // Clear the selection first so the old image is unhooked and its cache released
                // before the list is replaced.
                this.SelectedReceiptImage = null;
                this.CurrentReceiptImages = images;
            }
            else
            {
                this.SelectedReceiptImage = null;
                this.CurrentReceiptImages = null;
            }
        }
        private void UpdateEditData()
        {
            if (EditView != null)
            {
                if (CurrentReceipt != null)
                {
                    EditView.UpdateData(CurrentReceipt, DataBase, CanNextReceipt());
                }
                else
                {
                    // With nothing current there is nothing to edit. This switches to the main
                    // view, which also sets EditView to null.
                    this.ViewMode = ViewModeType.MainView;
                }
            }
            RaisePropertyChanged("HighlightAreas");
        }

        private void UpdateEditComboBoxs()
        {
            if (EditView != null)
            {
                EditView.UpdateVendorList();
                EditView.UpdateCategoryList();
                EditView.UpdatePaymentMethodList();
                EditView.UpdatePaymentAccountList();
                EditView.UpdateSalesTaxList();
            }
        }
        public void CommitEditData()
        {
            if (EditView != null)
            {
                // Moving focus to the data grid makes the focused editor lose focus so its binding
                // writes its value back. The old focus is then restored before the data is
                // committed.
                GenerateEditKillFocus();
                EditView.CommitData();
                UpdateEditComboBoxs();
            }
        }
        private void GenerateEditKillFocus()
        {
            if (EditView != null)
            {
                IInputElement focus = null;
                // Only the active window's focused element is restored. With no active window,
                // only the focus move to the grid happens.
                var activeWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
                if (activeWindow != null)
                {
                    focus = FocusManager.GetFocusedElement(activeWindow);
                }
                var dataGrid = this.ReceiptDataGrid?.Invoke();
                if (dataGrid != null)
                {
                    dataGrid.Focus();
                }
                if (focus != null)
                {
                    FocusManager.SetFocusedElement(activeWindow, focus);
                }
            }
        }

        /// <summary>
        /// Searches forward from the current receipt to the end, then wraps from the start up to
        /// just before it. The current receipt itself is never returned. If current is null or
        /// filtered out, IndexOf gives -1, the first loop scans everything and the second does
        /// nothing.
        /// </summary>
        private ReceiptInfo FindNextNotConfirmedReceipt(ReceiptInfo current)
        {
            int index = Receipts.IndexOf(current);
            for (int i = index + 1; i < Receipts.Count; i++)
            {
                var receipt = Receipts.GetItemAt(i) as ReceiptInfo;
                if (receipt != null)
                {
                    // Any status that orders at or below NOT_COMFIRMED counts as still needing
                    // confirmation.
                    if (receipt.Status <= ReceiptStatus.NOT_COMFIRMED)
                    {
                        return receipt;
                    }
                }
            }
            for (int i = 0; i < index; i++)
            {
                var receipt = Receipts.GetItemAt(i) as ReceiptInfo;
                if (receipt != null)
                {
                    if (receipt.Status <= ReceiptStatus.NOT_COMFIRMED)
                    {
                        return receipt;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// After a confirm, jump to the next unconfirmed receipt in the filtered list. When none is
        /// left, edit mode ends.
        /// </summary>
        private void ReceiptEditView_ConfirmedReceived(object sender, PropertyChangedEventArgs e)
        {
            var next = FindNextNotConfirmedReceipt(this.CurrentReceipt);
            if (next != null)
            {
                Receipts.MoveCurrentTo(next);

                // Scroll on the UI thread so the grid shows the newly current row.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var dataGrid = this.ReceiptDataGrid?.Invoke();
                    if (dataGrid != null)
                    {
                        dataGrid.ScrollIntoView(next);
                    }
                });
            }
            else {
                LeaveEditModeCommand.Execute(null);
            }
        }

        private void ReceiptEditView_AreaHighlightReceived(object sender, PropertyChangedEventArgs e)
        {
            // highlight area
            HighlightAreaName = e.PropertyName;
        }
        /// <summary>
        /// Filter predicate for Receipts. Items that are not ReceiptInfo are always hidden. A
        /// receipt must match both the filter type and the search text.
        /// </summary>
        private bool IsMatchFilter(object ob)
        {
            var receipt = ob as ReceiptInfo;            
            if (receipt != null)
            {
                var result = ReceiptUtility.IsMatchFilterType(receipt, this.FilterType);
                result = result && ReceiptUtility.IsMatchSearchText(receipt, this.SearchText);

                return result;
            }

            return false;
        }
        #endregion
    }
}
