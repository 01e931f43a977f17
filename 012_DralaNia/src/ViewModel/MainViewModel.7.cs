/*
 * Exports the selected receipts to MYOB one at a time, from the export menu through to a summary
 * of receipts whose accounts could not be matched. The handler checks for unreviewed receipts,
 * asks for the transaction type in a dialog, and warns about receipts missing required fields. It
 * drops those receipts, narrows SelectedReceipts to what remains, and uploads each one through its
 * own MyobUploadController. Some upload failures stop the run with a message; missing-account
 * failures are collected into lists that feed a closing ClassificaionInvalidErrorWindow. IsBusy is
 * cleared on each early exit and in each catch.
 */
using ReceiptDB;
using ReceiptDB.Model;
using ScanManagerReceipt.MYOB;
using DralaNia.MYOB;
using DralaNia.Properties;
using DralaNia.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ScanManager;

namespace DralaNia.ViewModel
{
    public partial class MainViewModel : ViewModelBase
    {

        #region MYOB
        /// <summary>
        /// Being async void, no caller awaits or observes it, so the outer try/catch is where
        /// upload failures are reported.
        /// </summary>
        private async void MyobSendButtonClick()
        {
            CloseExportMenu?.Invoke();

            // Holds receipts whose upload threw AccountNotFoundException or
            // BankAndAccountNotFoundException; they are listed under the Classification heading of
            // the closing summary.
            List<ReceiptInfo> extraInfo_v = new List<ReceiptInfo>();
            List<ReceiptInfo> extraInfo_p = new List<ReceiptInfo>();

            // Holds receipts whose upload threw BankAccountNotFoundException or
            // BankAndAccountNotFoundException, listed under the Pay Account heading.
            List<ReceiptInfo> extraInfo_a = new List<ReceiptInfo>();

            // Awaited before the try, so anything it throws is not caught by the handlers below.
            await WaitBusy();

            try
            {
                // Any answer other than Yes to the unreviewed-receipt prompt ends the export
                // before the dialog or any upload.
                if (CheckContainUnreviewedAndShowMessage() != MessageBoxResult.Yes)
                {
                    IsBusy = false;
                    return;
                }

                // Send MYOB画面を表示

                MyobSendWindow dialog = new MyobSendWindow();
                dialog.Owner = Application.Current.MainWindow;
                // ShowDialog yields null or false when the window closes without confirming; only
                // true continues.
                bool? DialogResult = dialog.ShowDialog();
                if (DialogResult != true)
                {
                    // Skipped or canceled.
                    IsBusy = false;
                    return;
                }


                // Called before the field checks below read the receipts.
                CommitEditData();
                // The transaction type chosen in the dialog decides which fields are required, and
                // it is passed to every upload controller.
                MyobUploadController.MyobTransaction sendTransaction = TransactionFromRadiobutton_ForMyOb(dialog.TargetExpenceTransaction);
                List<ReceiptInfo> validatedReceipts = null;

                // A bill needs Vendor and Category; the other transaction type also needs
                // PaymentAccount.
                if (sendTransaction == MyobUploadController.MyobTransaction.Bill)
                {
                    // ベンダ、仕入先が設定されて居ない場合は末警告を表示
                    var targets_v = SelectedReceipts.Where(x => string.IsNullOrEmpty(x.Vendor));
                    int countVendorEmpty = targets_v.Count();

                    var targets_p = SelectedReceipts.Where(x => string.IsNullOrEmpty(x.Category));
                    int countCategoryEmpty = targets_p.Count();

                    // The warning only reports what is missing. Answering Yes continues with the
                    // incomplete receipts dropped, not fixed.
                    if (countVendorEmpty > 0 || countCategoryEmpty > 0)
                    {

                        string wMessage = DralaNia.Properties.Resources.WarningMessage_Export_TurboTax;

                        if (countVendorEmpty > 0)
                        {
                            // Each reason resource is formatted with its count. For example, 2
                            // receipts without a vendor give the vendor reason filled with 2,
                            // appended on a new line.
                            var message = string.Format(DralaNia.Properties.Resources.WarningReason_Export_VendorEmpty, countVendorEmpty);
                            wMessage += "\n" + message;
                        }

                        if (countCategoryEmpty > 0)
                        {
                            var message = string.Format(DralaNia.Properties.Resources.WarningReason_Export_ClassificationEmpty, countCategoryEmpty);
                            wMessage += "\n" + message;
                        }

                        var wTitle = DralaNia.Properties.Resources.MainWindowTitle;

                        var wResult = System.Windows.MessageBox.Show(wMessage, wTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

                        if (wResult != System.Windows.MessageBoxResult.Yes)
                        {
                            // Skipped or canceled.
                            IsBusy = false;
                            return;
                        }
                    }

                    // Keeps receipts that have both Category and Vendor set. For example, if 2 of
                    // 5 selected receipts lack a vendor, 3 go on.
                    var selectedItems_v = SelectedReceipts.Where(x => !string.IsNullOrEmpty(x.Category));
                    var selectedItems = selectedItems_v.Where(x => !string.IsNullOrEmpty(x.Vendor)).ToList();

                    validatedReceipts = selectedItems;
                }
                else
                {

                    // Makes the same checks as the bill branch plus PaymentAccount. A receipt
                    // missing several fields is counted in each matching count, so the counts can
                    // add up to more than the number of receipts.
                    var targets_v = SelectedReceipts.Where(x => string.IsNullOrEmpty(x.Vendor));
                    int countVendorEmpty = targets_v.Count();
                    var targets_a = SelectedReceipts.Where(x => string.IsNullOrEmpty(x.PaymentAccount));
                    int countPaymentAccountEmpty = targets_a.Count();
                    var targets_p = SelectedReceipts.Where(x => string.IsNullOrEmpty(x.Category));
                    int countCategoryEmpty = targets_p.Count();

                    if (countVendorEmpty > 0 || countCategoryEmpty > 0 || countPaymentAccountEmpty > 0)
                    {
                        string wMessage = DralaNia.Properties.Resources.WarningMessage_Export_TurboTax;

                        if (countVendorEmpty > 0)
                        {
                            var message = string.Format(DralaNia.Properties.Resources.WarningReason_Export_VendorEmpty, countVendorEmpty);
                            wMessage += "\n" + message;
                        }

                        if (countPaymentAccountEmpty > 0)
                        {
                            var message = string.Format(DralaNia.Properties.Resources.WarningReason_Export_PaymentAccountEmpty, countPaymentAccountEmpty);
                            wMessage += "\n" + message;
                        }

                        if (countCategoryEmpty > 0)
                        {
                            var message = string.Format(DralaNia.Properties.Resources.WarningReason_Export_ClassificationEmpty, countCategoryEmpty);
                            wMessage += "\n" + message;
                        }

                        var wTitle = DralaNia.Properties.Resources.MainWindowTitle;

                        var wResult = System.Windows.MessageBox.Show(wMessage, wTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

                        if (wResult != System.Windows.MessageBoxResult.Yes)
                        {
                            // Skipped or canceled.
                            IsBusy = false;
                            return;
                        }
                    }

                    // A receipt must have PaymentAccount, Category and Vendor all set to be
                    // uploaded.
                    var selectedItems_v = SelectedReceipts.Where(x => !string.IsNullOrEmpty(x.PaymentAccount));
                    var selectedItems_a = selectedItems_v.Where(x => !string.IsNullOrEmpty(x.Category));
                    var selectedItems = selectedItems_a.Where(x => !string.IsNullOrEmpty(x.Vendor)).ToList();

                    validatedReceipts = selectedItems;
                }

                // Reached when every selected receipt was dropped or none was selected; the export
                // stops with a message and nothing is uploaded.
                if (validatedReceipts == null || validatedReceipts.Count == 0)
                {
                    MessageBox.Show(Resources.ErrorMessage_Export_NoItem,
                            Resources.MainWindowTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);

                    IsBusy = false;
                    return;
                }



                // レシートのフィルタリングでなければ、アップロードしたレシート分だけ選択し、フィルタリングする。
                this.Progress = new ProgressViewModel()
                {
                    IsIndeterminateProgress = true,
                    ShowCancelButton = true,
                };


                // SelectedReceipts is narrowed to the validated list, so the progress text and the
                // later ExportCount count only these receipts. With 3 of 5 kept, the text runs
                // from "1 / 3" to "3 / 3".
                this.SelectedReceipts = validatedReceipts;

                foreach (var receipt in this.SelectedReceipts.Select((x, index) => new { index, ReceiptInfo = x }))
                {
                    // Checked before each receipt, so a cancel takes effect between uploads; the
                    // exception reaches the outer catch, which closes the progress.
                    this.Progress.CancelToken?.Token.ThrowIfCancellationRequested();
                    this.Progress.ProgressText = $"{receipt.index + 1} / {this.SelectedReceipts.Count}";

                    // A new controller is built for each receipt, sharing the same progress,
                    // database and cancel token.
                    var uploadController = new MyobUploadController()
                    {
                        Progress = this.Progress.ProgressInterface,
                        DataBase = DataBase,
                        Receipt = receipt.ReceiptInfo,
                        CancelToken = this.Progress.CancelToken,
                        UploadTransactionType = sendTransaction,
                    };

                    // Missing-account exceptions are recorded and the loop moves on to the next
                    // receipt; the other caught exceptions end the whole run.
                    try
                    {
                        // Only a receipt equal to the list's last entry subscribes
                        // DeleteConfigFolder to OnDisposed, which ties that cleanup to the final
                        // upload.
                        if (this.SelectedReceipts.Last().Equals(receipt.ReceiptInfo))
                        {
                            uploadController.OnDisposed += this.DeleteConfigFolder;
                        }
                        // The argument is true only for the last index, for example index 2 when
                        // there are 3 receipts.
                        await uploadController.DoUpload(receipt.index == this.SelectedReceipts.Count - 1);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // 対向する勘定科目のバンクIDが作成されてない為、uporadが実施されていない。
                        System.Windows.MessageBox.Show(Application.Current.MainWindow, Resources.ErrorMessage_QB_BankAccount_Required, Resources.MainWindowTitle, System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        // Rethrown as a cancellation so the outer catch closes the progress
                        // without a second error box; the remaining receipts are not uploaded.
                        throw new OperationCanceledException();
                    }
                    catch (MyObUploadException myobE)
                    {
                        String message = String.Empty;
                        String date = String.Empty;

                        // DateIssued?.ToString() is null when there is no date, so the date part
                        // of the message stays empty.
                        if (!string.IsNullOrEmpty(receipt.ReceiptInfo.DateIssued?.ToString()))
                        {
                            date = receipt.ReceiptInfo.DateIssued.Value.ToString("d");
                        }

                        string wTitle = DralaNia.Properties.Resources.MainWindowTitle;

                        // Code "4224" is shown with the resource message instead of the
                        // exception's own text. Either way, the failing receipt's vendor and date
                        // follow on an indented line.
                        if (myobE.Code == "4224")
                        {
                            message = $"{DralaNia.Properties.Resources.ErrorMessage_Export_BeforeConversionMonth} \n   - {receipt.ReceiptInfo.Vendor}  {date}";
                        }
                        else
                        {
                            message = $"{myobE.Message} \n   - {receipt.ReceiptInfo.Vendor}  {date}";
                        }

                        System.Windows.MessageBox.Show(Application.Current.MainWindow, message, wTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                        // Ends the whole run after the message, as in the bank-account case above.
                        throw new OperationCanceledException();
                    }
                    catch (OperationCanceledException oce)
                    {
                        // ユーザーによってキャンセルされた。
                        uploadController?.Dispose();
                        // Disposes this receipt's controller before the cancellation passes to the
                        // outer catch.
                        throw oce;
                    }
                    catch (AccountNotFoundException)
                    {
                        // アカウントが見つからない
                        extraInfo_v.Add(receipt.ReceiptInfo);
                    }
                    catch (BankAccountNotFoundException)
                    {
                        // バンクアカウントが見つからない
                        extraInfo_a.Add(receipt.ReceiptInfo);
                    }
                    catch (BankAndAccountNotFoundException)
                    {
                        // Receipts with this exception go into both lists, so they appear under
                        // both headings of the summary.
                        extraInfo_a.Add(receipt.ReceiptInfo);
                        extraInfo_v.Add(receipt.ReceiptInfo);
                    }
                }
                // Reached only when the loop finishes, including when some receipts were recorded
                // for the summary. The count is of the validated receipts.
                var filtering = new AnalyticsExportInfo()
                {
                    Export = GALabel.EXPORT_MYOB,
                    Transaction = MyobTransactionToGALabel(sendTransaction),
                    ExportCount = SelectedReceipts.Count
                };
                GoogleAnalytics4Manager.GetInstance().SendExport(filtering, true);
            }
            catch (OperationCanceledException)
            {
                this.CloseProgress();
                this.IsBusy = false;
            }
            catch (Exception e)
            {
                // Any other failure is shown with its message, and the run then ends as a cancel
                // does.
                MessageBox.Show(Application.Current.MainWindow, e.Message, Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                this.CloseProgress();
                this.IsBusy = false;
            }


            // Also runs after a cancel or error caught above, so receipts recorded before the run
            // stopped are still reported.
            if (extraInfo_v.Count > 0 || extraInfo_a.Count > 0)
            {
                var warningReason = DralaNia.Properties.Resources.ErrorMessage_MyobE_Classification;

                var catagoryLbl = "Classification\n";
                var vendorLbl = "Pay Account\n";

                var classificaionList = string.Empty;
                var makerUrl = "https://app.myob.com/";

                foreach (var item in extraInfo_v)
                {
                    // A receipt without DateIssued shows the current date in the summary rather
                    // than an empty one.
                    var date = item.DateIssued ?? DateTime.Now;
                    var dateString = date.ToString("d");

                    // Each line holds the vendor, the date and, in parentheses, the Category; the
                    // Pay Account lines show PaymentAccount there instead.
                    catagoryLbl += string.Format("   - {0}  {1}  ({2})\n",
                        item.Vendor,
                        dateString,
                        item.Category);
                }

                foreach (var item in extraInfo_a)
                {
                    var date = item.DateIssued ?? DateTime.Now;
                    var dateString = date.ToString("d");

                    vendorLbl += string.Format("   - {0}  {1}  ({2})\n",
                        item.Vendor,
                        dateString,
                        item.PaymentAccount);
                }

                // A heading block is added only when its list has entries, and each block is
                // followed by a blank line.
                if (extraInfo_v.Count > 0)
                {
                    classificaionList += catagoryLbl + "\n";
                }



                if (extraInfo_a.Count > 0)
                {
                    classificaionList += vendorLbl + "\n";
                }


                // The retry text always closes the list.
                classificaionList += "\n" + DralaNia.Properties.Resources.ErrorMessage_MyobE_Classification_retry + "\n";


                // The same address serves as both link target and link text.
                ClassificaionInvalidErrorWindow pop = new ClassificaionInvalidErrorWindow(new ClassificaionInvalidErrorWindow.Warning()
                {
                    InvalidClassificationList = classificaionList,
                    WarningReason = warningReason,
                    MakerUrl = makerUrl,
                    LinkMessage = makerUrl,
                });

                pop.Owner = Application.Current.MainWindow;
                bool? popResult = pop.ShowDialog();
                // Both results close the progress and clear IsBusy; the dialog's result changes
                // nothing else.
                if (popResult != true)
                {
                    // Skipped or canceled.
                    this.IsBusy = false;
                    this.CloseProgress();
                }
                else
                {
                    this.CloseProgress();
                    this.IsBusy = false;
                }

            }



            // Runs on every path that gets past the early returns, including cancel and error.
            if (this.ViewMode == ViewModeType.EditView && this.EditView != null)
            {
                // 編集画面表示中に他の画面からExportを選択した場合はLockアイコンの表示を更新する
                this.UpdateEditData();
            }

        }
        #endregion

    }
}
