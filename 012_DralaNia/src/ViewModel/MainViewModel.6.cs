using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using DralaNia.View;
using DralaNia.Xero;
using DralaNia.MYOB;

using Point = System.Windows.Point;
using ScanManager;

namespace DralaNia.ViewModel
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Exports the selected receipts to Xero one at a time. Receipts lacking a vendor or
        /// category are dropped after a warning. Receipts rejected for an invalid classification
        /// are gathered and listed together once the loop ends. Cancel, upload errors and service
        /// errors all end the run through the catch blocks below.
        /// </summary>
        async void ExecuteExportXeroUpload()
        {
            CloseExportMenu?.Invoke();

            // Waits for any running operation before continuing. Every early return after this
            // point resets IsBusy itself, because no finally block does it.
            await WaitBusy();
            List<ReceiptDB.Model.ReceiptInfo> uploadDelayed = new List<ReceiptDB.Model.ReceiptInfo>();
            try
            {
                if (CheckContainUnreviewedAndShowMessage() == MessageBoxResult.Yes)
                {
                    XeroView view = new XeroView() { Owner = Application.Current.MainWindow };
                    if (view.ShowDialog() == true)
                    {
                        CommitEditData();

                        List<ReceiptDB.Model.ReceiptInfo> subset = null;

                        // The warning appears only when at least one selected receipt is missing a
                        // vendor or category. Answering anything but Yes abandons the export with
                        // nothing uploaded.
                        if (SelectedReceipts.Where(x => String.IsNullOrEmpty(x.Vendor)).Count() > 0 
                            || SelectedReceipts.Where(x => String.IsNullOrEmpty(x.Category)).Count() > 0 )
                        {
                            String warningMessage = Properties.Resources.WarningMessage_Export_TurboTax;
                            int noVendorCount = SelectedReceipts.Where(x => String.IsNullOrEmpty(x.Vendor)).Count();
                            int noCategoryCount = SelectedReceipts.Where(x => String.IsNullOrEmpty(x.Category)).Count();
                            if (noVendorCount > 0)
                            {
                                String warningNoVendor = string.Format(Properties.Resources.WarningReason_Export_VendorEmpty, noVendorCount);
                                warningMessage += "\n" + warningNoVendor;
                            }
                            if (noCategoryCount > 0)
                            {
                                String warningNoClassification = string.Format(Properties.Resources.WarningReason_Export_ClassificationEmpty, noCategoryCount);
                                warningMessage += "\n" + warningNoClassification;
                            }
                            var caption = Properties.Resources.MainWindowTitle;
                            if (MessageBox.Show(warningMessage, caption, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
                            {
                                IsBusy = false;
                                return;
                            }
                            // Both branches build the same filter: only receipts that have both a
                            // vendor and a category are uploaded. Receipts counted in the warning
                            // are left out, not uploaded empty.
                            subset = SelectedReceipts.Where(x => !String.IsNullOrEmpty(x.Vendor) && !String.IsNullOrEmpty(x.Category)).ToList();
                        }
                        else
                        {
                            subset = SelectedReceipts.Where(x => !String.IsNullOrEmpty(x.Vendor) && !String.IsNullOrEmpty(x.Category)).ToList();
                        }

                        // check if selected subset is empty. if true, show error message and return.
                        if (subset == null || subset.Count == 0)
                        {
                            MessageBox.Show(Properties.Resources.ErrorMessage_Export_NoItem, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            IsBusy = false;
                            return;
                        }

                        Progress = new ProgressViewModel()
                        {
                            IsIndeterminateProgress = true,
                            ShowCancelButton = true
                        };

#pragma warning disable 4014
                        // The transaction type is read once from the dialog, so every receipt in
                        // this run uses the same type.
                        XeroUploadController.XeroTransaction uploadTransactionType = TransactionFromRadiobutton_ForXero(view.TargetExpenceTransaction);
                        // SelectedReceipts is replaced with the filtered subset. From here on the
                        // progress text, the last-item check and the analytics count refer only to
                        // receipts actually sent.
                        SelectedReceipts = subset;
                        foreach (var data in SelectedReceipts.Select((x, index) => new { ReceiptInfo = x, Index = index }))
                        {
                            // cancel確認
                            Progress.CancelToken?.Token.ThrowIfCancellationRequested();

                            // Shows a 1-based position. For a subset of 3 the text reads "1 / 3",
                            // "2 / 3", "3 / 3".
                            Progress.ProgressText = string.Format("{0} / {1}", data.Index + 1, SelectedReceipts.Count);

                            // A new controller is created and disposed for every receipt. The
                            // using block disposes it even when a catch below rethrows.
                            using (var upload = new XeroUploadController())
                            {
                                upload.Progress = Progress.ProgressInterface;
                                upload.DataBase = DataBase;
                                upload.Receipt = data.ReceiptInfo;
                                upload.CancelToken = Progress.CancelToken;
                                upload.UploadTransactionType = uploadTransactionType;
                                try
                                {
                                    // エクスポート対象最後のReceiptにだけコールバックを登録
                                    if (SelectedReceipts.Last().Equals(data.ReceiptInfo))
                                    {
                                        upload.OnDisposed += OnExportUploadDisposed;
                                    }
                                    // The flag is true only for the final receipt, letting the
                                    // controller treat the last upload differently.
                                    await upload.DoUpload(data.Index == (SelectedReceipts.Count - 1));
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    MessageBox.Show(Application.Current.MainWindow, Properties.Resources.ErrorMessage_QB_BankAccount_Required, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    throw new OperationCanceledException();
                                }
                                catch (XeroUploadException ex)
                                {
                                    String title = !String.IsNullOrEmpty(ex.Type) ? ex.Type : Properties.Resources.MainWindowTitle;
                                    String message = string.Format("{0}\n\n{1}", ex.Message, ex.Detail);
                                    MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
                                    throw new OperationCanceledException();
                                }
                                catch (OperationCanceledException ex)
                                {
                                    upload?.Dispose();
                                    // Rethrowing with "throw ex" resets the stack trace. The outer
                                    // catch only closes the progress display, so the trace is
                                    // never used.
                                    throw ex;
                                }
                                catch (XeroInvalidClassificationException)
                                {
                                    // Classification情報が不正な場合は、一旦キューに入れて最後にまとめて通知する
                                    uploadDelayed.Add(data.ReceiptInfo);
                                }
                            }
                        }
#pragma warning restore 4014

                        // Analytics are sent only when the loop finishes. The count is the
                        // filtered subset size, which includes receipts queued for invalid
                        // classification. A cancelled or failed run sends nothing.
                        var gaPara = new AnalyticsExportInfo
                        {
                            Export = GALabel.EXPORT_XERO,
                            Transaction = XeroTransactionToGALabel(uploadTransactionType),
                            ExportCount = SelectedReceipts.Count
                        };
                        GoogleAnalytics4Manager.GetInstance().SendExport(gaPara, true);
                    }
                    else
                    {
                        IsBusy = false;
                        return;
                    }
                }
                else
                {
                    // cancel
                    IsBusy = false;
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                // キャンセルボタンが押された
                CloseProgress();
                IsBusy = false;
            }
            catch (global::Xero.NetStandard.OAuth2.Client.ApiException xeroError)
            {
                var errorMsg = string.Empty;

                // HTTP 503 and 429 both mean the service is throttling or unavailable, so they
                // share the rate-limit message. A 403 is shown as a connection timeout.
                if (xeroError.ErrorCode == 503 || xeroError.ErrorCode == 429)
                {
                    errorMsg = Properties.Resources.ErrorMessage_Api_Limit;
                }
                else if (xeroError.ErrorCode == 403)
                {
                    errorMsg = Properties.Resources.ErrorMessage_Xero_ConnectionTimeOut;
                }
                else
                {
                    errorMsg = xeroError.Message;
                }
                MessageBox.Show(Application.Current.MainWindow, errorMsg, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                CloseProgress();
                IsBusy = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Application.Current.MainWindow, ex.Message, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                CloseProgress();
                IsBusy = false;
            }

            // This runs after the try/catch, so the list is shown even when a later receipt ended
            // the run with an error or cancel. It covers the receipts rejected before that point.
            if (uploadDelayed.Count > 0)
            {
                string invalidMessage = Properties.Resources.ErrorMessage_Xero_Classification;
                string invalidList = string.Empty;
                string xeroCategoryURL = "http://xero.com";
                foreach (var delayed in uploadDelayed)
                {
                    // A receipt with no issue date is listed with today's date, formatted as the
                    // current culture's short date.
                    string invoiceDate = delayed.DateIssued.GetValueOrDefault(DateTime.Today).ToString("d"); // localized date
                    invalidList += $"  - {delayed.Vendor}  {invoiceDate}  ({delayed.Category})\n";
                }
                invalidList += "\n" + Properties.Resources.ErrorMessage_Xero_Classification_retry + "\n";

                ClassificaionInvalidErrorWindow.Warning alertMessage = new ClassificaionInvalidErrorWindow.Warning()
                {
                    InvalidClassificationList = invalidList,
                    WarningReason = invalidMessage,
                    MakerUrl = xeroCategoryURL,
                    LinkMessage = xeroCategoryURL
                };
                var winAlert = new ClassificaionInvalidErrorWindow(alertMessage);
                winAlert.Owner = Application.Current.MainWindow;
                // Both dialog outcomes close the progress display and clear IsBusy; only the order
                // differs. When nothing was queued, a successful run reaches this point with the
                // progress display still open and IsBusy still set.
                if (winAlert.ShowDialog() != true)
                {
                    IsBusy = false;
                    CloseProgress();
                }
                else
                {
                    CloseProgress();
                    IsBusy = false;
                }
            }

            // update edit data
            if (ViewMode == ViewModeType.EditView && EditView != null)
                UpdateEditData();
        }

        /// <summary>
        /// Same flow as the Xero export, with a few differences. Analytics, closing progress and
        /// the edit refresh happen inside the try block, so they run only when the loop completes.
        /// There is no handler for a service API exception, so such errors fall to the generic
        /// message.
        /// </summary>
        async void ExecuteExportMyobUpload()
        {
            CloseExportMenu?.Invoke();

            await WaitBusy();
            List<ReceiptDB.Model.ReceiptInfo> uploadDelayed = new List<ReceiptDB.Model.ReceiptInfo>();
            // Declared outside the try with a default value so the analytics block after the loop
            // can read it.
            MyobUploadController.MyobTransaction uploadTransactionType = default(MyobUploadController.MyobTransaction);
            try
            {
                if (CheckContainUnreviewedAndShowMessage() == MessageBoxResult.Yes)
                {
                    // add extra information
                    // like as bankFeed and TargetTransecation information.
                    MyobView view = new MyobView() { Owner = Application.Current.MainWindow };
                    if (view.ShowDialog() == true)
                    {
                        CommitEditData();
                        List<ReceiptDB.Model.ReceiptInfo> subset = null;

                        if (SelectedReceipts.Where(x => String.IsNullOrEmpty(x.Vendor)).Count() > 0
                            || SelectedReceipts.Where(x => String.IsNullOrEmpty(x.Category)).Count() > 0)
                        {
                            String warningMessage = Properties.Resources.WarningMessage_Export_TurboTax;
                            int noVendorCount = SelectedReceipts.Where(x => String.IsNullOrEmpty(x.Vendor)).Count();
                            int noCategoryCount = SelectedReceipts.Where(x => String.IsNullOrEmpty(x.Category)).Count();
                            if (noVendorCount > 0)
                            {
                                String warningNoVendor = string.Format(Properties.Resources.WarningReason_Export_VendorEmpty, noVendorCount);
                                warningMessage += "\n" + warningNoVendor;
                            }
                            if (noCategoryCount > 0)
                            {
                                String warningNoClassification = string.Format(Properties.Resources.WarningReason_Export_ClassificationEmpty, noCategoryCount);
                                warningMessage += "\n" + warningNoClassification;
                            }
                            var caption = Properties.Resources.MainWindowTitle;
                            if (MessageBox.Show(warningMessage, caption, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
                            {
                                IsBusy = false;
                                return;
                            }
                            subset = SelectedReceipts.Where(x => !String.IsNullOrEmpty(x.Vendor) && !String.IsNullOrEmpty(x.Category)).ToList();
                        }
                        else
                        {
                            subset = SelectedReceipts.Where(x => !String.IsNullOrEmpty(x.Vendor) && !String.IsNullOrEmpty(x.Category)).ToList();
                        }

                        // check if selected subset is empty. if true, show error message and return.
                        if (subset == null || subset.Count == 0)
                        {
                            MessageBox.Show(Properties.Resources.ErrorMessage_Export_NoItem, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            IsBusy = false;
                            return;
                        }

                        Progress = new ProgressViewModel()
                        {
                            IsIndeterminateProgress = true,
                            ShowCancelButton = true
                        };

                        // Read before SelectedReceipts is replaced. The whole run uses the same
                        // transaction type.
                        uploadTransactionType = TransactionFromRadiobutton_ForMyob(view.TargetExpenceTransaction);
#pragma warning disable 4014
                        SelectedReceipts = subset;
                        foreach (var data in SelectedReceipts.Select((x, index) => new { ReceiptInfo = x, Index = index }))
                        {
                            // cancel確認
                            Progress.CancelToken?.Token.ThrowIfCancellationRequested();

                            Progress.ProgressText = string.Format("{0} / {1}", data.Index + 1, SelectedReceipts.Count);

                            using (var upload = new MyobUploadController())
                            {
                                upload.Progress = Progress.ProgressInterface;
                                upload.DataBase = DataBase;
                                upload.Receipt = data.ReceiptInfo;
                                upload.CancelToken = Progress.CancelToken;
                                upload.UploadTransactionType = uploadTransactionType;
                                try
                                {
                                    // エクスポート対象最後のReceiptにだけコールバックを登録
                                    if (SelectedReceipts.Last().Equals(data.ReceiptInfo))
                                    {
                                        upload.OnDisposed += OnExportUploadDisposed;
                                    }
                                    // True only for the last receipt of the filtered subset.
                                    await upload.DoUpload(data.Index == (SelectedReceipts.Count - 1));
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    MessageBox.Show(Application.Current.MainWindow, Properties.Resources.ErrorMessage_QB_BankAccount_Required, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    throw new OperationCanceledException();
                                }
                                catch (ScanManagerReceipt.MYOB.MyObUploadException ex)
                                {
                                    String title = !String.IsNullOrEmpty(ex.Type) ? ex.Type : Properties.Resources.MainWindowTitle;
                                    String message = string.Format("{0}\n\n{1}", ex.Message, ex.Detail);
                                    MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
                                    // A service error aborts the remaining receipts. The
                                    // cancellation keeps the outer handler from showing a second
                                    // message.
                                    throw new OperationCanceledException();
                                }
                                catch (OperationCanceledException ex)
                                {
                                    // dispose対象オブジェクトがない場合は何も実施しない
                                    upload?.Dispose();
                                    throw ex;
                                }
                                catch (ScanManagerReceipt.MYOB.AccountNotFoundException)
                                {
                                    // Classification情報が不正な場合は、一旦キューに入れて最後にまとめて通知する
                                    uploadDelayed.Add(data.ReceiptInfo);
                                }
                            }
                        }
#pragma warning restore 4014
                    }
                    else
                    {
                        IsBusy = false;
                        return;
                    }
                }
                else
                {
                    // cancel
                    IsBusy = false;
                    return;
                }

                // アップロードできなかったものは改めてメッセージを出す
                if (uploadDelayed.Count > 0)
                {
                    string invalidMessage = Properties.Resources.ErrorMessage_Myob_Classification;
                    string invalidList = string.Empty;
                    string myobCategoryURL = "http://myob.com";
                    foreach (var delayed in uploadDelayed)
                    {
                        string invoiceDate = delayed.DateIssued.GetValueOrDefault(DateTime.Today).ToString("d"); // localized date
                        invalidList += $"  - {delayed.Vendor}  {invoiceDate}  ({delayed.Category})\n";
                    }
                    invalidList += "\n" + Properties.Resources.ErrorMessage_Myob_Classification_retry + "\n";

                    ClassificaionInvalidErrorWindow.Warning alertMessage = new ClassificaionInvalidErrorWindow.Warning()
                    {
                        InvalidClassificationList = invalidList,
                        WarningReason = invalidMessage,
                        MakerUrl = myobCategoryURL,
                        LinkMessage = myobCategoryURL
                    };
                    var winAlert = new ClassificaionInvalidErrorWindow(alertMessage);
                    winAlert.Owner = Application.Current.MainWindow;
                    // Closing the list window without a true result returns early. That skips the
                    // edit refresh and the analytics for a run that did upload receipts.
                    if (winAlert.ShowDialog() != true)
                    {
                        IsBusy = false;
                        CloseProgress();
                        return;
                    }
                }
                // Reached after a clean run, or after the invalid-classification window returns
                // true.
                CloseProgress();
                IsBusy = false;

                // update edit data
                if (ViewMode == ViewModeType.EditView && EditView != null)
                    UpdateEditData();

                // analytics
                var gaPara = new AnalyticsExportInfo
                {
                    Export = GALabel.EXPORT_MYOB,
                    Transaction = MyobTransactionToGALabel(uploadTransactionType),
                    ExportCount = SelectedReceipts.Count
                };
                // The count is the filtered subset size, including receipts rejected for invalid
                // classification.
                GoogleAnalytics4Manager.GetInstance().SendExport(gaPara, true);
            }
            catch (OperationCanceledException)
            {
                // キャンセルボタンが押された
                CloseProgress();
                IsBusy = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Application.Current.MainWindow, ex.Message, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                CloseProgress();
                IsBusy = false;
            }
        }
    }
}
