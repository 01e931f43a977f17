/*
 * View model for the save dialog. The full constructor creates child view models for the target
 * folder, the file format and single- or multi-page file naming, all sharing one SaveSetting. It
 * builds one preview item per database image, numbered by page within its receipt, and selects the
 * first. Selecting an item detaches the previous one, clears its bitmap and starts an asynchronous
 * load for the new one, at a size derived from the preview control. Loaded images are relayed
 * through ImageSourceChanged. Format changes move SaveSetting, the image file and the
 * FileFormatChanged subscription to the matching naming view model.
 */
using ReceiptDB.Model;
using ScanManager;
using DralaNia.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DralaNia.View
{
    /// <summary>
    /// SaveImageDialogViewModel のクラス
    /// </summary>
    public class SaveImageDialogViewModel : ViewModelBase
    {
        #region Event
        public event PreviewControl.UpdateImageSourceEventHandler ImageSourceChanged;
        #endregion

        #region Private property
        private PreviewControl PreviewControl { get; set; }
        #endregion

        #region Public property
        public ScanManager.SaveSetting _saveSetting = null;
        public ScanManager.SaveSetting SaveSetting
        {
            get => _saveSetting;
            private set
            {
                if (SetProperty(ref _saveSetting, value))
                {
                    RaisePropertyChanged(nameof(IsMultiPage));
                    RaisePropertyChanged(nameof(IsSinglePage));
                }
            }
        }
        /// <summary>
        /// Recomputed on each read from the current SaveSetting. Code that changes the setting or
        /// its format must raise both IsMultiPage and IsSinglePage, as the setter and the format
        /// listener do.
        /// </summary>
        public bool IsMultiPage => ReceiptSaveController.IsMultiPage(SaveSetting);
        public bool IsSinglePage => !IsMultiPage;

        public ImageDatabase ImageDatabase { get; set; }

        private List<SaveImageDialogPreviewImage> _previewImages = null;
        public List<SaveImageDialogPreviewImage> PreviewImages
        {
            get => _previewImages;
            set { SetProperty(ref _previewImages, value); }
        }

        private SaveImageDialogPreviewImage _selectedImage = null;
        public SaveImageDialogPreviewImage SelectedImage
        {
            get => _selectedImage;
            set
            {
                // The old value is captured before SetProperty overwrites the field, so its
                // handlers can be removed below.
                var prev = _selectedImage;
                if (SetProperty(ref _selectedImage, value))
                {
                    //マルチページ時だけ選択していた値がある場合は残す
                    //シングルページの場合はページの先頭の値を選ぶ。
                    if (IsMultiPage)
                    {
                        // Only multi-page naming depends on the selected item, through its file
                        // and page index. Single-page naming always uses the first preview image.
                        UpdateFileNameProperties();
                    }

                    if (prev != null)
                    {
                        // Unhooking the handlers and calling ClearCash keeps the old item's
                        // pending load from publishing and releases its bitmap.
                        prev.MaxImagePixelSize -= GetPreviewPixelSize;
                        prev.ImageSourceChanged -= OnUpdateImageSource;
                        prev.ClearCash();
                    }
                    if (value != null)
                    {
                        // The limit is recomputed against the new item's dimensions before its
                        // load reads it through GetPreviewPixelSize.
                        UpdatePreviewPixelSize();
                        value.MaxImagePixelSize += GetPreviewPixelSize;
                        value.ImageSourceChanged += OnUpdateImageSource;
                        value.RefleshBitmapSource();
                    }
                }
            }
        }

        public void OnUpdateImageSource(PreviewControl.UpdateImageSourceEventArgs e)
        {
            ImageSourceChanged?.Invoke(e);
        }


        private DirectorySettingControlViewModel _dirViewModel = null;
        public DirectorySettingControlViewModel DirViewModel
        {
            get => _dirViewModel;
            private set { SetProperty(ref _dirViewModel, value); }
        }

        private SingleFileNameSettingControlViewModel _singleFileNameViewModel = null;
        public SingleFileNameSettingControlViewModel SingleFileNameViewModel
        {
            get => _singleFileNameViewModel;
            private set { SetProperty(ref _singleFileNameViewModel, value); }
        }
        
        private MultiFileNameSettingControlViewModel _multiFileNameViewModel = null;
        public MultiFileNameSettingControlViewModel MultiFileNameViewModel
        {
            get => _multiFileNameViewModel;
            private set { SetProperty(ref _multiFileNameViewModel, value); }
        }

        private FileFormatSettingControlViewModel _fileFormatViewModel = null;
        public FileFormatSettingControlViewModel FileFormatViewModel
        {
            get => _fileFormatViewModel;
            private set { SetProperty(ref _fileFormatViewModel, value); }
        }

        /// <summary>
        /// SendButtonの有効化・無効化フラグ：TRUE=有効化, FALSE=無効化
        /// </summary>
        public bool CanSave
        {
            get
            {
                //SaveSettingのターゲットが無い場合は保存ができない。
                if (DirViewModel == null ||
                    string.IsNullOrEmpty(DirViewModel.TargetFolder))
                {
                    return false;
                }
                return true;
            }
        }
        #endregion Public property

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SaveImageDialogViewModel()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SaveImageDialogViewModel(SaveSetting saveSetting, ImageDatabase imageDatabase, PreviewControl previewControl)
        {
            PreviewControl = previewControl;
            ImageDatabase = imageDatabase;
            SaveSetting = saveSetting;

            // The initializer assigns SaveSetting, which loads folder history and sets the target
            // folder. That happens before the handler below is attached, so CanSave is not raised
            // for this first value.
            DirViewModel = new DirectorySettingControlViewModel() { SaveSetting = saveSetting };
            //フォルダ名が変更されたら保存不可状態を解除する
            DirViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(DirectorySettingControlViewModel.TargetFolder))
                {
                    RaisePropertyChanged(nameof(CanSave));
                }
            };

            FileFormatViewModel = new FileFormatSettingControlViewModel
            {
                SaveSetting = saveSetting,
            };
            // The document type comes from the receipt info of image 0. A missing or non-receipt
            // value falls back to Unknown. ImageDatabase must be non-null here.
            var type = (ImageDatabase.GetImageProperty(0, ReceiptDB.Def_DB.ImageData_Item.Receipt) as ReceiptInfo)?.DocumentType ?? AccountingDocumentType.Unknown;
            SingleFileNameViewModel = new SingleFileNameSettingControlViewModel(type);
            MultiFileNameViewModel = new MultiFileNameSettingControlViewModel(type);

            // This must follow the naming view models, because selecting the first item can call
            // UpdateFileNameProperties, which uses them.
            InitializePreviewImages();

            //ファイル形式が変更された時はファイル名設定コントロールを切り替える
            FileFormatViewModel.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
            {
                if (e.PropertyName == nameof(FileFormatSettingControlViewModel.SaveFormat))
                {

                    RaisePropertyChanged(nameof(IsMultiPage));
                    RaisePropertyChanged(nameof(IsSinglePage));
                    UpdateFileNameProperties();
                }
            };
            // Covers the single-page case, where selecting the first item did not route the naming
            // view models.
            UpdateFileNameProperties();
        }

        private void UpdateFileNameProperties()
        {
            if (PreviewImages == null)
            {
                // An empty database leaves PreviewImages null, so nothing is routed.
                return;
            }
            if (IsMultiPage)
            {
                // Only the active naming view model gets the SaveSetting and image file; the other
                // is set to null.
                SingleFileNameViewModel.SaveSetting = null;
                SingleFileNameViewModel.ImageFile = null;
                MultiFileNameViewModel.SaveSetting = SaveSetting;
                MultiFileNameViewModel.ImageFile = SelectedImage?.ImageFile ?? null;
                // Receives the selected item's 1-based page position within its receipt, or 0 when
                // nothing is selected.
                MultiFileNameViewModel.ReceiptImagePageCount = SelectedImage?.ReceiptPageIndex ?? 0;
                FileFormatViewModel.FileFormatChanged -= SingleFileNameViewModel.FileFormat_Changed;
                FileFormatViewModel.FileFormatChanged += MultiFileNameViewModel.FileFormat_Changed;
            }
            else
            {
                MultiFileNameViewModel.SaveSetting = null;
                MultiFileNameViewModel.ImageFile = null;
                SingleFileNameViewModel.SaveSetting = SaveSetting;
                // Single-page naming uses the first image's file regardless of selection.
                SingleFileNameViewModel.ImageFile = (PreviewImages.Count() > 0) ? PreviewImages.First().ImageFile : null;
                FileFormatViewModel.FileFormatChanged += SingleFileNameViewModel.FileFormat_Changed;
                FileFormatViewModel.FileFormatChanged -= MultiFileNameViewModel.FileFormat_Changed;
            }
        }

        /// <summary>
        /// OKボタンでクローズする場合の処理
        /// </summary>
        public void OnOkClosing()
        {
            // Only the folder history needs an explicit save. The target folder was already
            // written into SaveSetting as it was edited.
            DirViewModel.Save();
        }

        /// <summary>
        /// 保存イメージ一覧の生成
        /// </summary>
        private void InitializePreviewImages()
        {
            if (ImageDatabase != null && ImageDatabase.ItemCount > 0)
            {
                List<SaveImageDialogPreviewImage> tmp = new List<SaveImageDialogPreviewImage>();

                // Consecutive images whose receipt info compares equal count up from 1, and a
                // change resets the count to 1. For example, receipts A, A, B, A give pages 1, 2,
                // 1, 1.
                int pageIndex = 1;
                ReceiptDB.Model.ReceiptInfo currRec = null;
                for (int i = 0; i < ImageDatabase.ItemCount; i++)
                {
                    ReceiptDB.Model.ReceiptInfo rec = ImageDatabase.GetImageProperty(i, ReceiptDB.Def_DB.ImageData_Item.Receipt) as ReceiptDB.Model.ReceiptInfo;
                    if (object.Equals(currRec, rec))
                    {
                        pageIndex++;
                    }
                    else
                    {
                        pageIndex = 1;
                    }
                    currRec = rec;

                    SaveImageDialogPreviewImage destFile = new SaveImageDialogPreviewImage(ImageDatabase, i, pageIndex);
                    tmp.Add(destFile);
                }
                PreviewImages = tmp;

                if (tmp.Count > 0)
                {
                    SelectedImage = tmp.First();
                }
            }
        }

        /// <summary>
        /// Default edge limit, used until the preview control has a measurable size.
        /// </summary>
        private int _previewPixelSize = 1024;
        public int GetPreviewPixelSize()
        {
            return _previewPixelSize;
        }

        private bool UpdatePreviewPixelSize()
        {
            PreviewControl previewControl = PreviewControl;
            if (previewControl == null)
            {
                return false;
            }

            // Returns true only when the control has a real, nonzero size. Without a selection,
            // the limit is the control's longer side times MaxZoomRatio.
            if (!Double.IsNaN(previewControl.ActualWidth) &&
                !Double.IsNaN(previewControl.ActualHeight) &&
                previewControl.ActualWidth != 0 && previewControl.ActualHeight != 0)
            {
                //最初の表示になるサイズ
                _previewPixelSize = (int)(Math.Max(previewControl.ActualWidth, previewControl.ActualHeight) * previewControl.MaxZoomRatio);

                //最大ズームになった場合に、コントロールで表示可能な最大のサイズに変更
                if (SelectedImage != null)
                {
                    var width = 0;
                    var height = 0;
                    //BitmapSourceがまだ存在しない場合、GetPixelSizeで取得したサイズを適応
                    width = SelectedImage.PixelWidth;
                    height = SelectedImage.PixelHeight;
                    // The limit becomes the image's height when its width is stretched to the
                    // control width, or its width when its height is stretched to the control
                    // height, times the zoom ratio. Example: an 800×600 control, a 1000×2000 image
                    // and MaxZoomRatio 2. Since 800·2000 ≥ 600·1000, the limit is 800·2000/1000·2
                    // = 3200.
                    if ((previewControl.ActualWidth * height) >= (previewControl.ActualHeight * width))
                    {
                        _previewPixelSize = (int)(previewControl.ActualWidth * height / width * previewControl.MaxZoomRatio);
                    }
                    else
                    {
                        _previewPixelSize = (int)(previewControl.ActualHeight * width / height * previewControl.MaxZoomRatio);
                    }
                }
                return true;
            }
            return false;
        }

        public void PreviewCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Reloads when nothing is loaded yet, or when the loaded bitmap is downscaled and both
            // its sides are below the new limit. A full-size bitmap is never reloaded.
            if (UpdatePreviewPixelSize() == true)
            {
                if (SelectedImage != null)
                {
                    if ((SelectedImage.BitmapSource == null) ||
                        ((SelectedImage.BitmapSource.PixelWidth != SelectedImage.PixelWidth || SelectedImage.BitmapSource.PixelHeight != SelectedImage.PixelHeight) &&
                        (SelectedImage.BitmapSource.PixelWidth < _previewPixelSize && SelectedImage.BitmapSource.PixelHeight < _previewPixelSize)))
                    {
                        SelectedImage.RefleshBitmapSource();
                    }
                }
            }
        }
    }
}
