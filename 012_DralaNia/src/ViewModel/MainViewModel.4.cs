using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Mivolix.OCR.Accounting;
using Microsoft.Win32;
using Newtonsoft.Json;
using ReceiptDB;
using ReceiptDB.Model;
using ScanManager;
using DralaNia.Model;
using DralaNia.Properties;
using DralaNia.View;
using static DralaNia.View.PreviewControl;
using TfxUtility;

namespace DralaNia.ViewModel
{
    public partial class MainViewModel : ViewModelBase
    {
        #region 公開メソッド
        /// <summary>
        /// TurboTaxエクスポートコマンドから呼び出されます
        /// </summary>
        private async void SaveAsTurboTax()
        {
            //メニューを閉じる
            CloseExportMenu?.Invoke();
            // WaitBusy comes before the commit and the checks. Every early return below must reset
            // IsBusy, or the view stays busy.
            await WaitBusy();

            //編集エリアのデータをコミット
            CommitEditData();
            // Anything other than Yes, including when no unreviewed receipts need a prompt,
            // depends on what this method returns. Only Yes lets the export go on.
            if (CheckContainUnreviewedAndShowMessage() != MessageBoxResult.Yes)
            {
                IsBusy = false; return;
            }

            //エクスポートの対象となるのは税有り分のみ
            List<ReceiptInfo> exportReceipts = null;
            {
                string currency = "CAD";
                // The prompt is shown only when at least one selected receipt is in CAD or has a
                // TaxCategory at or below TaxType.Non. Choosing No ends the export and clears
                // IsBusy.
                if (SelectedReceipts.Where(x => currency.CompareTo(x.Currency) == 0).Count() > 0
                    || SelectedReceipts.Where(x => (int)x.TaxCategory <= (int)TaxType.Non).Count() > 0)
                {
                    string message = Properties.Resources.WarningMessage_Export_TurboTax;
                    if (SelectedReceipts.Where(x => currency.CompareTo(x.Currency) == 0).Count() > 0)
                    {
                        string reason = string.Format(Properties.Resources.WarningReason_Export_CanadianDaller, SelectedReceipts.Where(x => currency.CompareTo(x.Currency) == 0).Count());
                        message += "\n" + reason;
                    }
                    if (SelectedReceipts.Where(x => (int)x.TaxCategory <= (int)TaxType.Non).Count() > 0)
                    {
                        string reason = string.Format(Properties.Resources.WarningReason_Export_TaxCategoryEmpty, SelectedReceipts.Where(x => (int)x.TaxCategory <= (int)TaxType.Non).Count());
                        message += "\n" + reason;
                    }
                    string caption = Properties.Resources.MainWindowTitle;
                    if (MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
                    {
                        IsBusy = false;
                        return;
                    }

                }
                // Only receipts whose currency is not "CAD" and whose TaxCategory index is at
                // least the number of TaxType names are kept. The warning above is built from a
                // different test (TaxCategory at or below TaxType.Non), so a receipt can be
                // dropped here without having been counted in the warning.
                exportReceipts = SelectedReceipts.Where(x => currency.CompareTo(x.Currency) != 0 && !((int)x.TaxCategory < Enum.GetNames(typeof(TaxType)).Length)).ToList();
            }

            //nullは選択なし、空はエクスポート不要
            if (exportReceipts == null || exportReceipts.Count == 0)
            {
                MessageBox.Show(Properties.Resources.ErrorMessage_Export_NoItem, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                IsBusy = false;
                return;
            }


            //アクティブなウィンドウ
            Window window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);

            //ファイル選択
            Application.Current.Dispatcher.Invoke(() =>
            {
                // OverwritePrompt is off because the FileOk handler below appends ".txf" first and
                // then asks about overwriting the final name. With the built-in prompt, the check
                // would run against the name before the extension is added.
                var sfd = new SaveFileDialog() { Title = Properties.Resources.SaveFileDialog_Title, Filter = "Tax Exchange Format (*.txf)|*.txf", DefaultExt = "qif", OverwritePrompt = false };
                sfd.FileOk += (sender, e) =>
                {
                    var dialog = sender as SaveFileDialog;
                    if (dialog == null)
                        return;
                    // The extension check ignores case, so "a.TXF" is kept as it is, while "a.qif"
                    // becomes "a.qif.txf".
                    if (string.Compare(Path.GetExtension(dialog.FileName), ".txf", true) != 0)
                        dialog.FileName += ".txf";
                    if (File.Exists(dialog.FileName))
                    {
                        var titile = dialog.Title;
                        // The default button is No, so pressing Enter keeps the existing file.
                        // Cancelling FileOk leaves the dialog open so the user can pick another
                        // name.
                        if (MessageBox.Show(string.Format(Properties.Resources.SaveFileDialog_OverWrite_MsgFormat, dialog.FileName), titile, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                            e.Cancel = true;
                    }
                };
                var result = sfd.ShowDialog();
                if (result == true)
                {
                    try
                    {
                        //ファイル出力
                        var write = new TfxUtility.TurboTaxWrite(SpecialPath.CategoryInformationFilePath);
                        write.Write(sfd.FileName, exportReceipts);

                        // Every exported receipt gets the TurboTax flag and a new modify time,
                        // even if it is not the current row.
                        foreach (var info in exportReceipts.Select((x, index) => new { ReceiptInfo = x, Index = index }))
                        {
                            //エクスポート済みフラグON
                            info.ReceiptInfo.ExportedState |= ExportedType.TurboTax;
                            info.ReceiptInfo.UpdateModify();

                            //カラムが増えてるので現在選択されていなくてもすべての領収書のExportedStateを更新する必要があるためcheckCurrentはfalse
                            DataBase.UpdateReceiptInfo(info.ReceiptInfo, new[] { "ExportedState", "ModifiedDate" }, false);
                        }

                        //略称→GoogleAnalyticsの用語の対応
                        //XeroExport→event_category, ExportCSV→event_label
                        //exportCountは付加的情報(event_label内に?option=value...で記載）
                        var e = new AnalyticsExportInfo() { Export = GALabel.EXPORT_TURBOTAX, Transaction = string.Empty, ExportCount = SelectedReceipts.Count };
                        GoogleAnalytics4Manager.GetInstance().SendExport(e, true);
                    }
                    catch (SystemException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                }
            });
            // IsBusy is cleared only after the dialog and the write have finished.
            // Dispatcher.Invoke blocks until the delegate returns.
            IsBusy = false;

            //編集モードの場合は編集エリアを更新
            if (ViewMode == ViewModeType.EditView && EditView != null)
                UpdateEditData();

            //アクティブだったウィンドウに戻す
            if (window != null)
                window.Focus();
        }

        #region 回転角度変更イベント
        /// <summary>
        /// 回転角度変更イベント
        /// </summary>
        /// <param name="newValue">回転角度</param>
        public void RotateionChanged(Rotation newValue)
        {
            if (SelectedReceiptImage != null)
            {
                var newRotate = ReceiptUtility.ConvertRotationUItoDB(newValue);
                // This uses the selected page number as the image key, while RotateLeft and
                // RotateRight pass ImageInfo.Id.
                DataBase.UpdateRotation(SelectedReceiptImage.ReceiptInfo.Id, (long)SelectedReceiptImagePage, newRotate);
            }
        }
        #endregion

        /// <summary>
        /// 入力データ削除
        /// </summary>
        /// <param name="previewImage"></param>
        public void RemovePageImage(IImagePreviewItem previewImage)
        {
            var image = (previewImage as ReceiptImage);
            if (image != null)
            {
                //編集エリアのデータをコミット
                CommitEditData();

                //DBから削除
                var receiptInfo = DataBase.RemoveReceiptImage(CurrentReceipt.Id, image.ImageInfo.Id);

                //削除成功した場合
                if (receiptInfo != null)
                {
                    //プレビュー解放
                    SelectedReceiptImage = null;

                    //削除ファイル名を保存
                    DeleteDBImageFile(image.ImageFilePath);
                    DeleteDBImageFile(image.OCRImageFilePath);

                    //カレント項目更新
                    var currentReceiptInfo = Receipts.GetItemAt(Receipts.CurrentPosition) as ReceiptInfo;
                    if (currentReceiptInfo != null)
                        ReceiptUtility.CopyReceiptInfo(receiptInfo, ref currentReceiptInfo);

                    UpdateImages();

                    //編集エリア
                    if (ViewMode == ViewModeType.EditView && EditView != null)
                        UpdateEditData();
                }
            }
        }
        #endregion

        #region 回転コマンド

        /// <summary>
        /// 左回転コマンドを実行できるかどうかを決定する
        /// </summary>
        /// <returns>実行できる場合はtrue</returns>
        private bool CanRotateLeft()
        {
            if (CurrentReceipt == null)
                return false;
            return true;
        }

        /// <summary>
        /// 左回転コマンドで呼ばれるハンドラ
        /// </summary>
        private void RotateLeft()
        {
            if (SelectedReceiptImage != null)
            {
                var newValue = SelectedReceiptImage.Rotation;
                // The rotation steps go Rotate0 up to Rotate270. Going down from the first value
                // wraps to Rotate270, for example Rotate0 becomes Rotate270.
                newValue--;
                if (newValue < 0)
                {
                    newValue = Rotation.Rotate270;
                }
                SelectedReceiptImage.Rotation = newValue;
                var newRotate = ReceiptUtility.ConvertRotationUItoDB(newValue);
                DataBase.UpdateRotation(SelectedReceiptImage.ReceiptInfo.Id, SelectedReceiptImage.ImageInfo.Id, newRotate);
            }
        }

        /// <summary>
        /// 右回転コマンドを実行できるかどうかを決定する
        /// </summary>
        /// <returns>実行できる場合はtrue</returns>
        private bool CanRotateRight()
        {
            if (CurrentReceipt == null)
                return false;
            return true;
        }

        /// <summary>
        /// 右回転コマンドで呼ばれるハンドラ
        /// </summary>
        private void RotateRight()
        {
            if (SelectedReceiptImage != null)
            {
                var newValue = SelectedReceiptImage.Rotation;
                newValue++;
                // Going up past Rotate270 wraps to Rotate0, for example Rotate270 becomes Rotate0.
                if (newValue > Rotation.Rotate270)
                {
                    newValue = Rotation.Rotate0;
                }
                SelectedReceiptImage.Rotation = newValue;
                var newRotate = ReceiptUtility.ConvertRotationUItoDB(newValue);
                DataBase.UpdateRotation(SelectedReceiptImage.ReceiptInfo.Id, SelectedReceiptImage.ImageInfo.Id, newRotate);

            }
        }
        #endregion

        #region 前の領収書へ移動
        /// <summary>
        /// 前の領収書へ移動コマンドを実行できるかどうかを決定する
        /// </summary>
        /// <returns>実行できる場合はtrue</returns>
        private bool CanPrevReceipt()
        {
            var orgCount = Receipts?.CurrentPosition;
            // A null Receipts gives a null position. Comparing null with 0 is false, so the
            // command is disabled.
            if (orgCount > 0)
                return true;

            return false;
        }
        /// <summary>
        /// 前の領収書へ移動コマンドで呼ばれるハンドラ
        /// </summary>
        private void PrevReceipt()
        {
            Receipts.MoveCurrentToPosition(Receipts.CurrentPosition - 1);
        }
        #endregion

        #region 次の領収書へ移動
        /// <summary>
        /// 次の領収書へ移動コマンドを実行できるかどうかを決定する
        /// </summary>
        /// <returns>実行できる場合はtrue</returns>
        private bool CanNextReceipt()
        {
            var orgCount = Receipts?.CurrentPosition;
            var maxCount = Receipts?.Count - 1;
            // If Receipts is null, both values are null and the comparison is false. With 4 items,
            // moving is allowed at positions 0 to 2.
            if (orgCount < maxCount)
                return true;

            return false;

        }
        /// <summary>
        /// 次の領収書へ移動コマンドで呼ばれるハンドラ
        /// </summary>
        private void NextReceipt()
        {
            Receipts.MoveCurrentToPosition(Receipts.CurrentPosition + 1);
        }
        #endregion

        #region 設定画面を開く（設定項目）
        /// <summary>
        /// 設定コマンドを実行できるかどうかを決定する
        /// </summary>
        /// <returns>実行できる場合はtrue</returns>
        private bool CanSetting()
        {
            //ビジーでない場合は実行可
            return !IsBusy;
        }

        /// <summary>
        /// 設定コマンドで呼ばれるハンドラ
        /// </summary>
        private void Setting()
        {
            // The grid layout is saved before the dialog opens and restored after it closes,
            // because an import inside the dialog can rebuild the list.
            SaveDataGridStatus?.Invoke();

            var parent = Window.GetWindow(Application.Current.MainWindow);
            //ダイアログで表示
            var appSetting = new DralaNia.View.AppSettingView()
            {
                ExportDataBase = new ExportDataBase(ExportDataBase),
                ImportDataBase = new ImportDataBase(ImportDataBase),
                Owner = parent,
            };
            appSetting.ShowDialog();

            LoadDataGridStatus?.Invoke();

            //コンボボックス用科目リストの更新
            if (appSetting.IsListModified)
                UpdateEditComboBoxs();
        }

        public async Task<bool> ExportDataBase(string dstFilePath)
        {
            try
            {
                //同じファイル名がある場合は強制削除
                if (File.Exists(dstFilePath))
                    File.Delete(dstFilePath);
            }
            catch
            {
                //ファイルが開かれているなどの理由で削除できなかった
                return false;
            }

            await WaitBusy();
            var result = await Task.Run(() =>
            {
                bool succeeded = false;
                //バックアップ前に必ずクローズ（WALがチェックポイントと呼ばれるスナップショットを作成するのを防ぐ為）
                DataBase.Close();
                try
                {
                    ZipFile.CreateFromDirectory(SpecialPath.DataBaseFolder, dstFilePath);
                    succeeded = true;
                }
                catch (Exception)
                {
                }
                // The database is reopened whether or not zipping succeeded, so a failed backup
                // still leaves it usable.
                DataBase.Open();
                return succeeded;
            }
            );
            IsBusy = false;
            return result;
        }

        public async Task<bool> ImportDataBase(string importFilePath)
        {
            // 一覧編集データ非表示
            Receipts.MoveCurrentTo(null);

            var result = await Task.Run(() =>
            {
                // インポートファイルを展開（bin/import_receipt.db）
                using (ZipArchive archive = ZipFile.OpenRead(importFilePath))
                {
                    ZipArchiveEntry entry = archive.GetEntry(SpecialPath.DataBaseFileName);

                    // An archive that lacks the database file is rejected before anything is
                    // written.
                    if (entry == null)
                        return false;

                    // インポート用DB
                    var importDBPath = Path.Combine(SpecialPath.DataBaseFolder, "import_receipt.db");

                    // DBファイル展開
                    try
                    {
                        // The entry is first extracted beside the live database, only so its
                        // version can be checked. The live folder is not touched until that check
                        // passes.
                        entry.ExtractToFile(importDBPath, true);
                    }
                    catch
                    {
                        return false;
                    }

                    // バージョン確認
                    var err = ReceiptDataBase.CheckDataBaseVersion(importDBPath);
                    if (err == ReceiptDataBase.InitizaliseError.OldError || err == ReceiptDataBase.InitizaliseError.NewError)
                    {
                        // エンドユーザーが目にすることはないはず
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            var window = Application.Current.MainWindow;
                            // The NewError case is rejected with no message. Only OldError shows
                            // one.
                            if (err == ReceiptDataBase.InitizaliseError.OldError)
                                MessageBox.Show(window, Properties.Resources.ErrorMessage_Database_FailsOpen_LoadNew, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        });
                        // bin/import_receipt.dbを削除
                        try
                        {
                            File.Delete(importDBPath);
                        }
                        catch
                        {

                        }
                        return false;
                    }
                }

                // 現在のDBを閉じてフォルダを削除
                try
                {
                    // The database must be disposed before the folder can be deleted, because its
                    // files are held open while it is in use.
                    DataBase?.Dispose();
                    DataBase = null;

                    //"bin"ごと削除
                    Directory.Delete(SpecialPath.DataBaseFolder, true);
                }
                catch (Exception)
                {
                    return false;
                }

                try
                {
                    // インポートファイルで解凍（bin）
                    ZipFile.ExtractToDirectory(importFilePath, SpecialPath.DataBaseFolder);
                }
                catch
                {

                }
                return true;
            });

            bool initializeResult = false;
            if (result)
                initializeResult = await Initialize(true);
            return initializeResult;
        }
        #endregion

        #region ヘルプコマンド
        private bool CanHelp()
        {
            return true;
        }

        private void Help()
        {
            try
            {
                Process.Start(Properties.Resources.HelpUrl);
            }
            catch
            {
            }
        }
        #endregion
        #region [ライセンス]タブ

        /// <summary>
        /// ライセンス情報
        /// </summary>
        public ScanManager.LicenseManager LicenseInfoInst
        {
            get { return ScanManager.LicenseManager.Instance; }
        }

        /// <summary>
        /// 「購入する」ボタンのクリック処理
        /// </summary>
        private void Purchase()
        {
            try
            {
                // 購入URLを取得
                string url = GoMivolixURLBuilder.GetURLForPurchase();

                // 購入リンクを開く
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }
        }

        /// <summary>
        /// ライセンス入力処理
        /// </summary>
        /// <remarks>
        /// ユーティリティを呼ぶ
        /// </remarks>
        private void InputLicense()
        {
            string cmdPath = SpecialPath.ScanManagerExePath;
            //ライセンス入力から開始
            string args = "/MANAGE_LICENSE /ENTER_LICENSE";

            // The process handle is disposed right away. The utility keeps running and is not
            // waited for.
            using (Process.Start(new ProcessStartInfo(cmdPath, args)))
            {
            }
        }
        #endregion
        #region DataBase-OCR処理

        private void OCRReceipt(AccountingOcrLanguage ocrLanguage)
        {
            Task.Run(() =>
            {
                try
                {
                    //NOTE:レシートの場合はユーザ登録科目を使わない
                    var ocr = OCRControllerFactory.Create(ocrLanguage, AccountingOcrType.Receipt, DataBase.VendorExtensionInfoDictionary(true));
                    if (ocr == null)
                        return;

                    foreach (var info in SelectedReceipts.Select((value, index) => new { index, value })) //with index
                    {
                        // Cancellation is checked before each receipt. The finally block still
                        // refreshes the list after a cancel.
                        Progress.CancelToken.Token.ThrowIfCancellationRequested();
                        // The text shows the zero-based index, so the first step reads "0 / N".
                        // The line below reports index + 1 once the receipt is done.
                        Progress.ProgressInterface.Report(new ProgressInfo { ProgressText = string.Format("{0} / {1}", info.index, SelectedReceipts.Count), ProgressValue = (int)((double)info.index / SelectedReceipts.Count * 100) });

                        ReceiptDB.Model.ImageInfo image = null;
                        int receiptIndex = 0;
                        // Database and list access go through the UI thread. The list index is
                        // captured so the result can be written back to the same row.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            //レシート画像のみ
                            image = DataBase.EnumReceiptImages(info.value.Id).FirstOrDefault();
                            receiptIndex = Receipts.IndexOf(info.value);
                        });

                        if (image != null)
                        {
                            // OCRTargetFile is used when it is set; otherwise ImageFile is used.
                            // Only the first image of the receipt is read.
                            string imageFile = Path.Combine(SpecialPath.ReceiptDBImageFolder, string.IsNullOrEmpty(image.OCRTargetFile) ? image.ImageFile : image.OCRTargetFile);

                            // OCR works on a copy, so a failed or partial pass leaves the listed
                            // receipt unchanged.
                            ReceiptInfo ocrResult = new ReceiptInfo(info.value);
                            if (ocr.DoOCR(imageFile, ref ocrResult, ReceiptUtility.ConvertRotationDBtoUI(image.RotateType), 1))
                            {
                                //OCR結果のUpdateDateがこの設定前に取れる時刻なら変更
                                ocrResult.UpdateModify();
                                //OCR解析の結果がNONE(処理済み)以上なら、NEEDS_PROCESSING(要処理)へ
                                if (ocrResult.Status > DocumentStatus.NeedsProcessing)
                                    ocrResult.Status = DocumentStatus.NeedsProcessing;

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    var currentInfo = Receipts.GetItemAt(receiptIndex) as ReceiptInfo;
                                    if (currentInfo != null)
                                    {
                                        //日付は非表示なのでここで処理
                                        OCRController.SetOcredReceiptInfo(ocrResult, ref currentInfo);

                                        //OCR結果を更新
                                        OCRController.UpdateOcredReceiptInfo(ocrResult, DataBase);
                                    }
                                });
                            }
                            // Forcing 100 on the last item avoids a rounding shortfall. For
                            // example, 2/3 gives 66.
                            Progress.ProgressInterface.Report(new ProgressInfo { ProgressText = string.Format("{0} / {1}", info.index + 1, SelectedReceipts.Count), ProgressValue = ((info.index + 1) == SelectedReceipts.Count) ? 100 : (int)(((double)(info.index + 1) / SelectedReceipts.Count) * 100) });
                        }
                    }
                    // The short pause lets the last progress report show before the list refresh.
                    Thread.Sleep(100);
                }
                catch (OperationCanceledException)
                {
                    //処理中断
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        //日付が更新されてるので一覧も更新する
                        Receipts.Refresh();
                    });
                }
            });
        }
        #endregion
        #region QuickBooks登録処理
        /// <summary>
        /// This and the two methods below show a finished state, wait for the user to close it,
        /// then clear busy. A cancel while waiting is treated as a close.
        /// </summary>
        private async void QBOSendProcess()
        {
            //この時点でプログレスを完了にしているのは、認証成功後からをプログレスとしていない(認証成功後にexportThreadをプログレスにしている)為
            Progress?.ProgressInterface?.Report(new ProgressInfo
            {
                IsBusy = true,
                ProgressTitle = Properties.Resources.String_TransferSuccess,
                ProgressText = string.Empty,
                ShowCancelButton = false,
                ShowCloseButton = true,
                IsIndeterminateProgress = false,
                ProgressValue = 100
            });

            try
            {
                await WaitConfirmation(Progress);
            }
            catch (OperationCanceledException)
            {
            }
            CloseProgress();
            IsBusy = false;
        }
        #endregion
        #region Xero登録処理
        private async void XeroSendProcess()
        {
            //この時点でプログレスを完了にしているのは、認証成功後からをプログレスとしていない(認証成功後にexportThreadをプログレスにしている)為
            Progress?.ProgressInterface?.Report(new ProgressInfo
            {
                IsBusy = true,
                ProgressTitle = Properties.Resources.String_TransferSuccess,
                ProgressText = string.Empty,
                ShowCancelButton = false,
                ShowCloseButton = true,
                IsIndeterminateProgress = false,
                ProgressValue = 100
            });

            try
            {
                await WaitConfirmation(Progress);
            }
            catch (OperationCanceledException)
            {
            }
            CloseProgress();
            IsBusy = false;
        }
        #endregion

        #region MYOB登録処理
        private async void MYOBSendProcess()
        {
            //この時点でプログレスを完了にしているのは、認証成功後からをプログレスとしていない(認証成功後にexportThreadをプログレスにしている)為
            Progress?.ProgressInterface?.Report(new ProgressInfo
            {
                IsBusy = true,
                ProgressTitle = Properties.Resources.String_TransferSuccess,
                ProgressText = string.Empty,
                ShowCancelButton = false,
                ShowCloseButton = true,
                IsIndeterminateProgress = false,
                ProgressValue = 100
            });

            try
            {
                await WaitConfirmation(Progress);
            }
            catch (OperationCanceledException)
            {
            }
            CloseProgress();
            IsBusy = false;
        }
        #endregion
    }
}
