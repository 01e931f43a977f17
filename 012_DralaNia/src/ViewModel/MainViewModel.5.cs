/*
 * Exports the selected receipts to QuickBooks Online or QuickBooks Desktop. Both flows close the
 * export menu, wait on the busy state, and ask about unreviewed receipts. Each then shows a send
 * dialog and walks SelectedReceipts one at a time, showing "n / count" on a shared Progress view
 * model and checking its cancel token between receipts. Online creates a controller per receipt
 * and gives the last one's OnDisposed handler the finishing step. Desktop keeps one controller and
 * QuickBooks session for the whole batch and tears them down in a finally block. Both send an
 * analytics export event only after every receipt succeeds, then refresh the edit view.
 */
using DocumentCaptureCore;
using ReceiptDB.Model;
using DralaNia.Helper;
using DralaNia.MYOB;
using DralaNia.Properties;
using DralaNia.QuickBooks;
using DralaNia.QuickBooksDesktop;
using DralaNia.View;
using DralaNia.Xero;
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TfxUtility;
using ScanManager;

namespace DralaNia.ViewModel
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Both OperationCanceledException and any other exception inside the try end in
        /// CloseProgress and IsBusy = false, because an async void method has no caller to hand a
        /// failure to.
        /// </summary>
        private async void UploadToQuickbooksOnline()
        {
            CloseExportMenu?.Invoke();
            // From here on, every exit that does not upload sets IsBusy back to false itself.
            await WaitBusy();
            try
            {
                // Only an explicit Yes continues; any other answer leaves without uploading.
                if (CheckContainUnreviewedAndShowMessage() != MessageBoxResult.Yes)
                {
                    IsBusy = false;
                    return;
                }

                var qboSendWindow = new View.QBOSendWindow();
                qboSendWindow.Owner = Application.Current.MainWindow;
                var result = qboSendWindow.ShowDialog();
                // ShowDialog returns a nullable bool, so both false and null cancel here, unlike
                // the Desktop flow, which cancels only on false.
                if (result != true)
                {
                    IsBusy = false;
                    return;
                }

                // Edits are committed only after both confirmations, so a declined export commits
                // nothing.
                CommitEditData();

                //initialize progress
                Progress = new ProgressViewModel { IsIndeterminateProgress = true, ShowCancelButton = true };

                //export and progress
                var qbTransaction = TransactionFromRadiobutton(qboSendWindow.TargetExpenceTransaction);
                // A validation pass runs before any upload, so a single CAD receipt without a
                // sales tax stops the whole batch before anything is sent.
                foreach (var item in SelectedReceipts)
                {
                    if (item.Currency == "CAD" && string.IsNullOrEmpty(item.SalesTax))
                    {
                        MessageBox.Show(
                            Resources.ErrorMessage_QBO_NotSelectSalesTax,
                            Resources.MainWindowTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        // Throwing a cancellation routes to the outer handler that closes progress
                        // and clears IsBusy without showing a second message.
                        throw new OperationCanceledException();
                    }
                }

                // With three receipts the text reads "1 / 3", "2 / 3", "3 / 3", and DoUpload
                // receives true only when index is 2.
                var index = 0;
                foreach (var receipt in SelectedReceipts)
                {
                    // Cancellation is checked once per receipt, before its upload starts; if
                    // CancelToken is null the check is skipped.
                    Progress.CancelToken?.Token.ThrowIfCancellationRequested();

                    Progress.ProgressText = $"{index + 1} / {SelectedReceipts.Count}";
                    // It is declared outside the try so the cancellation handler below can dispose
                    // it.
                    QBUploadController qController = null;
                    try
                    {
                        //upload receipt
                        qController = new QBUploadController
                        {
                            Progress = Progress.ProgressInterface,
                            DataBase = DataBase,
                            Receipt = receipt,
                            CancelToken = Progress.CancelToken,
                            UploadTransactionType = qbTransaction
                        };
                        // Only the controller for the last receipt shows the finished state, then
                        // closes the progress and clears IsBusy, and it does so when it is disposed.
                        // If two receipts compare equal, the first match also gets the handler.
                        if (SelectedReceipts.Last().Equals(receipt))
                        {
                            //last page
                            //on disposed
                            qController.OnDisposed += () =>
                            {
                                //done
                                QBOSendProcess();
                            };
                        }

                        //do upload
                        await qController.DoUpload(index == SelectedReceipts.Count - 1);
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        // An ArgumentOutOfRangeException from the upload is reported as a missing
                        // bank account, then turned into a cancellation.
                        MessageBox.Show(
                            Application.Current.MainWindow,
                            Resources.ErrorMessage_QB_BankAccount_Required,
                            Resources.MainWindowTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        throw new OperationCanceledException();
                    }
                    catch (QBOUploadException ex)
                    {
                        // Falls back to the window title when the exception carries no type.
                        var title = !string.IsNullOrEmpty(ex.Type) ? ex.Type : Resources.MainWindowTitle;
                        var message = $"{ex.Message}\n\n{ex.Detail}";

                        //update error message if has for specific case
                        if (ex.Code == "6000" && message.Contains("tax rate"))
                        {
                            // Only code "6000" with the exact, case-sensitive text "tax rate" gets
                            // this sales-tax message; any other error shows the message followed
                            // by its detail.
                            message = Resources.ErrorMessage_QBO_CannotExport_WithSelectedSalesTax;
                        }

                        MessageBox.Show(
                            Application.Current.MainWindow,
                            message,
                            title,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        // Because this is thrown from a catch clause, it skips the sibling
                        // OperationCanceledException clause and goes straight to the outer
                        // handler.
                        throw new OperationCanceledException();
                    }
                    catch (OperationCanceledException ex)
                    {
                        // Reached when the token is cancelled during the upload or another
                        // cancellation surfaces from it; the controller is disposed before the
                        // rethrow.
                        qController?.Dispose();
                        throw ex;
                    }
                    finally
                    {
                        // Only the local reference is cleared; on a successful upload this method
                        // does not dispose the controller.
                        qController = null;
                    }
                    // The index advances only after a receipt uploads without an exception.
                    index++;
                }

                //Google analytics
                var info = new AnalyticsExportInfo()
                {
                    Export = GALabel.EXPORT_QUICKBOOKS_ONLINE,
                    Transaction = QBOTransactionToGALabel(qbTransaction),
                    ExportCount = SelectedReceipts.Count
                };
                // Reached only after the loop has finished for every selected receipt.
                GoogleAnalytics4Manager.GetInstance().SendExport(info, true);
            }
            catch (OperationCanceledException)
            {
                //Cancel
                CloseProgress();
                // Cancellation, including the validation failures converted above, ends silently
                // here apart from closing progress.
                IsBusy = false;
            }
            catch (Exception ex)
            {
                //Error
                MessageBox.Show(Application.Current.MainWindow, ex.Message, Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                // Any other failure is shown to the user, then cleaned up the same way as a
                // cancellation.
                CloseProgress();
                IsBusy = false;
            }

            //Rescan
            if (ViewMode == ViewModeType.EditView)
            {
                // Runs after success, cancellation or error, but only in edit view with a view
                // present.
                if (EditView != null)
                {
                    UpdateEditData();
                }
            }
        }

        /// <summary>
        /// Unlike the Online flow, edits are committed before the unreviewed-receipt check, and the
        /// QuickBooks connection is torn down in a finally block.
        /// </summary>
        private async void UploadToQuickBooksDesktop()
        {
            CloseExportMenu?.Invoke();
            await WaitBusy();

            string qbFile;
            QBSendController.QuickbooksDesktopTransaction qbTransaction;
            //initial check
            {
                // The installation check comes first, so nothing is committed when QuickBooks
                // Desktop is missing.
                if (!new QBDesktopUtility().IsExistQuickBooks())
                {
                    MessageBox.Show(
                        Resources.ErrorMessage_Export_QuickbooksDesktop_NotInstalled,
                        Resources.MainWindowTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    IsBusy = false;
                    return;
                }
                CommitEditData();

                if (CheckContainUnreviewedAndShowMessage() != MessageBoxResult.Yes)
                {
                    IsBusy = false;
                    return;
                }

                //show send window
                qbFile = AppGlobalSettings.Instance.QBCompanyFile;
                // The dialog is prefilled with the last company file; the chosen file is saved
                // back to settings only after QuickBooks opens successfully.
                var qbdSendWindow = new View.QBDSendWindow();
                qbdSendWindow.Owner = Application.Current.MainWindow;
                qbdSendWindow.FileName = qbFile;
                var result = qbdSendWindow.ShowDialog();
                // Only an explicit false cancels; a null dialog result continues with the export.
                if (result == false)
                {
                    IsBusy = false;
                    return;
                }

                qbFile = qbdSendWindow.FileName;

                qbTransaction = GetQBDTransaction(qbdSendWindow.TargetExpenceTransaction);
            }

            // The first progress has no cancel button while QuickBooks is being opened.
            Progress = new ProgressViewModel { IsIndeterminateProgress = true, ShowCancelButton = false };

            //init send controller
            var qbController = new QBSendController
            {
                Progress = Progress.ProgressInterface,
                DataBase = DataBase,
                CancelToken = Progress.CancelToken
            };
            // The outer finally closes QuickBooks, disposes the controller and clears the busy
            // state on every path out of the send.
            try
            {
                try
                {
                    await qbController.DoOpenQuickBooks(qbFile);
                    AppGlobalSettings.Instance.QBCompanyFile = qbFile;

                    //Initialize progress
                    CloseProgress();
                    // Once the file is open, the progress is replaced with one that can be
                    // cancelled for the send loop.
                    Progress = new ProgressViewModel { IsIndeterminateProgress = true, ShowCancelButton = true };

                    // Each receipt is paired with its zero-based index, which drives the progress
                    // text and the last-receipt check.
                    foreach (var i in SelectedReceipts.Select((x, index) => new { Index = index, ReceiptInfo = x }))
                    {
                        Progress.CancelToken?.Token.ThrowIfCancellationRequested();

                        //Start send
                        Progress.ProgressText = $"{i.Index + 1} / {SelectedReceipts.Count}";

                        //update progress
                        qbController.Progress = Progress.ProgressInterface;
                        // These are reassigned before each send so the controller reports to the
                        // current Progress and honors its token.
                        qbController.DataBase = DataBase;
                        qbController.CancelToken = Progress.CancelToken;

                        //do send
                        await qbController.DoSend(i.ReceiptInfo, qbTransaction);

                        // After the last receipt the optional import runs, success is reported at
                        // 100 with a close button, and the flow waits for the user.
                        if (i.Index == SelectedReceipts.Count - 1)
                        {
                            //Import to QuickBooks
                            if (AppGlobalSettings.Instance.QBD_ImportAfterSend)
                            {
                                await new QBDesktopImportBridge().Import(Progress.ProgressInterface, qbController);
                            }
                            Progress?.ProgressInterface?.Report(new ProgressInfo
                            {
                                IsBusy = true,
                                ProgressTitle = Resources.String_TransferSuccess,
                                ProgressText = "",
                                ShowCancelButton = false,
                                ShowCloseButton = true,
                                IsIndeterminateProgress = false,
                                ProgressValue = 100
                            });

                            //confirmation
                            try
                            {
                                //waiting for close button
                                await WaitConfirmation(Progress);
                            }
                            catch (OperationCanceledException)
                            {
                                //no-op
                            }
                        }
                    }

                    //Google analytics
                    var analyticsInfo = new AnalyticsExportInfo()
                    {
                        Export = GALabel.EXPORT_QUICKBOOKS_DESKTOP,
                        Transaction = QBDTransactionToGALabel(qbTransaction),
                        ExportCount = SelectedReceipts.Count
                    };
                    // Skipped when a cancellation or error leaves the loop early.
                    GoogleAnalytics4Manager.GetInstance().SendExport(analyticsInfo, true);
                }
                catch (OperationCanceledException)
                {
                    //no-op
                }
                catch (Exception ex)
                {
                    //Disconnect Quickbooks
                    await qbController?.DoCloseQuickBooks();
                    // On this path the controller is closed and disposed here and then again in
                    // the finally below.
                    qbController?.ShowQBErrorMessage(ex);
                    qbController?.Dispose();
                }
            }
            finally
            {
                //Disconnect Quickbooks
                await qbController?.DoCloseQuickBooks();
                qbController?.Dispose();

                // Cancellation is swallowed by the inner catch, so cleanup here is the only
                // visible result of cancelling.
                CloseProgress();
                IsBusy = false;
            }

            //Rescan
            if (ViewMode == ViewModeType.EditView)
            {
                // The edit view is refreshed after the QuickBooks session has been closed.
                if (EditView != null)
                {
                    UpdateEditData();
                }
            }
        }
    }
}
