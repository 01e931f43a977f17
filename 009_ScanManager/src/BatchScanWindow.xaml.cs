using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ScanManager
{
    /// <summary>
    /// BatchScanWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class BatchScanWindow : Window
    {
        public BatchScanWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Determines from the event number whether duplex scanning is requested.
        /// </summary>
        /// <param name="EventNum">The event number to be examined.</param>
        /// <returns>Whether duplex scanning is enabled or not based on the event number.</returns>
        public static uint EREQ_FEATURE_BIT_DUPLEX = 0x00000010;
        /// <summary>
        /// Bit 0x10 of the event number requests duplex. For example, 0x30 &amp; 0x10 = 0x10, so
        /// the result is true; 0x20 gives false.
        /// </summary>
        public static bool GetDuplexScanParam(int EventNum)
        {
            return ((EventNum & EREQ_FEATURE_BIT_DUPLEX) != 0);
        }

        /// <summary>
        /// Retrieves the paper size ID from the given event number.
        /// </summary>
        /// <param name="EventNum">Event number containing paper size information.</param>
        /// <returns>Paper size ID that corresponds to the event number's paper size information.</returns>
        public static uint EREQ_FEATURE_BIT_PAPERSIZE = 0x000000e0;
        public static DrvDocumentSize GetPaperSizeIdFromEventNum(int EventNum)
        {
            // Bits 5 to 7 hold a paper size code from 0 to 7. For example, 0x40 & 0xE0 = 0x40, and
            // shifted right by 5 that is 2, which is Letter. Code 7 has no case and falls back to
            // None, the same as 0.
            switch ((EventNum & EREQ_FEATURE_BIT_PAPERSIZE) >> 5)
            {
                case 0: return DrvDocumentSize.kDrvDocumentSizeNone;
                case 1: return DrvDocumentSize.kDrvDocumentSizeA4;
                case 2: return DrvDocumentSize.kDrvDocumentSizeLetter;
                case 3: return DrvDocumentSize.kDrvDocumentSizeLegal;
                case 4: return DrvDocumentSize.kDrvDocumentSizeJISB4;
                case 5: return DrvDocumentSize.kDrvDocumentSizeA3;
                case 6: return DrvDocumentSize.kDrvDocumentSizeLedger;
                default: return DrvDocumentSize.kDrvDocumentSizeNone;
            }
        }

        /// <summary>
        /// Handles the loading of the window, setting up scanning and document saving processes.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // スキャンコントローラの初期化
            ScanController ctrl = new ScanController();
            // Reconnects to the scanner last chosen, identified by the name, address and serial
            // number stored in the global settings.
            ctrl.Initialize(null, this,
                DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerDSName,
                DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerAddress,
                DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerSerialNumber,
                false, true);

            // Without a device there is nothing to scan or save, so we stop before building the
            // image representation.
            if (ctrl.ProjectManager?.Device == null)
            {
                return;
            }
            
            var imagesRepresentation = new ImagesRepresentation(null, ctrl);
            DataContext = imagesRepresentation;
            // 用紙設定、詳細設定のスキャン設定を変更する
            imagesRepresentation.SetEditMode(EditMode.Custom).Wait();

            // 詳細設定の場合は、モードを高画質設定に変更する
            // ※前回設定が残ることがあるので必ず高画質を使用する
            if (ctrl.ProjectManager.DevSetting.SelectedSettingType == DeviceSettings.ScanSettingType.TYPE_ACVANCED)
            {
                ctrl.ProjectManager.DevSetting.SelectedSettingType = DeviceSettings.ScanSettingType.TYPE_RECOMMEND;
            }

            // プッシュスキャン用キャラシを引数から取得する
            var paperSize = DrvDocumentSize.kDrvDocumentSizeNone;
            // Stays null unless the device marks the duplex bit as modified; only then is a value
            // passed to StartScan.
            bool? isDuplex = null;
            // The device's ModifiedEvent decides which fields apply. The field values themselves
            // are read from App.PushScanEventNumber.
            if ((ctrl.ProjectManager.Device.ModifiedEvent & EREQ_FEATURE_BIT_PAPERSIZE) != 0)
            {
                // 用紙設定をキャラシから変更する
                paperSize = GetPaperSizeIdFromEventNum(App.PushScanEventNumber);
                // None, from code 0 or 7, keeps the document size already in the settings.
                if (paperSize != DrvDocumentSize.kDrvDocumentSizeNone)
                {
                    ctrl.ProjectManager.DevSetting.SelectedDocumentSize = paperSize;
                }
            }

            if ((ctrl.ProjectManager.Device.ModifiedEvent & EREQ_FEATURE_BIT_DUPLEX) != 0)
            {
                // 両面設定をキャラシから変更する
                isDuplex = GetDuplexScanParam(App.PushScanEventNumber);
            }

            var resultScan = await ctrl.StartScan(this, ScanController.BatchScanId, imagesRepresentation,
                imagesRepresentation, isDuplex);

            // 保存の設定作成
            SaveSetting saveSetting = ActionViewModelBase.CreateSaveSetting(
                ctrl.ProjectManager?.DevCap?.IsSupportPhotoMode == false);
            // JPEG mode saves into the Pictures folder. Every other launch mode saves PDF
            // to the desktop.
            if (App.LaunchMode == App.ScanSmartLaunchMode.JpegSaveMode)
            {
                saveSetting.Format = SaveFormat.JPEG;
                saveSetting.TargetFolderIndex = TargetFolderIndex.Pictures; // 保存先指定の設定
            }
            else
            {
                saveSetting.Format = SaveFormat.PDF; // 常にPDF
                saveSetting.TargetFolderIndex = TargetFolderIndex.Desktop;
            }
            // 保存コントローラ
            var saveController = new SaveController(saveSetting, Application.Current.MainWindow);

            // 撮影時と保存 時のプレフィルタリング処理でひっかっかった場合は中止する
            try
            {
                // Any exception from the batch save, including a prefilter rejection, is caught
                // here so that the window still closes.
                saveController.PrefilterProgressChanged += imagesRepresentation.PrefilterProgressChangedEvent;
                saveController.SaveProgressChanged += imagesRepresentation.SaveProgressChangedEvent;
                await saveController.DoBatchSave(imagesRepresentation.Database, true);
                saveController.PrefilterProgressChanged -= imagesRepresentation.PrefilterProgressChangedEvent;
                saveController.SaveProgressChanged -= imagesRepresentation.SaveProgressChangedEvent;
                // キャッシュファイルを削除
                imagesRepresentation.Database.PurgeCache();
            }
            catch (Exception) { }
            // 実質表示は完了なので
            Close();
            saveController = null;
        }
    }
}
