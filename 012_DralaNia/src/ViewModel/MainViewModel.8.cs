/*
 * Exports the selected receipts to the desktop accounting application, one at a time, through a
 * MyobSendController. It first clears the saved created-supplier list and commits pending edits.
 * It then asks the user to confirm and checks the OS, the installation and any needed SQL Compact
 * runtime. Next it drops receipts that lack required fields and sends the rest. Account-lookup
 * failures are gathered into two lists so the loop can go on, while upload and out-of-range errors
 * show a message and end the loop through OperationCanceledException. Once the finally block
 * closes and disposes the controller, MyObConfig is reloaded from XML to report suppliers created
 * while sending, and then the receipts whose accounts were not found are listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;
using ReceiptDB;
using ReceiptDB.Model;
using ScanManagerReceipt.MYOB;
using DralaNia.MYOB;
using DralaNia.Properties;
using DralaNia.View;
using DralaNia.Xero;
using Xero.NetStandard.OAuth2.Client;
using ScanManager;

namespace DralaNia.ViewModel
{
	public partial class MainViewModel : ViewModelBase
	{
		/// <summary>
		/// The export code compares against this only at its end, to decide whether the edit view
		/// needs refreshing.
		/// </summary>
		public enum ViewModeType
		{
			MainView = 0,
			EditView = 1,
		}

		//-------------------------------------------------
		// Export
		//-------------------------------------------------
		private async void Export_MyObDesktop()
		{
			CloseExportMenu?.Invoke();

			// リセット
			MyObConfig.Instance.CreateSupplierList = null;
			// The list is emptied and saved before sending because it is read back from the XML
			// file after the export. It then only reports suppliers recorded during this run.
			MyObConfig.SaveToXmlFile();

			await WaitBusy();
			// Pending edits are committed before the checks below, so the missing-field counts see
			// the current values.
			CommitEditData();

			// Any answer other than Yes aborts, and each early return in this method resets IsBusy
			// itself.
			if (CheckContainUnreviewedAndShowMessage() != MessageBoxResult.Yes)
			{
				IsBusy = false;
				return;
			}

			string companyName = AppGlobalSettings.Instance.MyobDesktopCompanyName;
			var myobDesktopSendWindow = new MyobDesktopSendWindow();
			myobDesktopSendWindow.Owner = Application.Current.MainWindow;
			myobDesktopSendWindow.CompanyName = companyName;

			if ((bool)myobDesktopSendWindow.ShowDialog() == false)
			{
				IsBusy = false;
				return;
			}

			// The transaction type chosen in the dialog decides which receipt fields are required
			// further down.
			var transaction = GetMyobDesktopTransaction(myobDesktopSendWindow.TargetExpenceTransaction);
			Progress = new ProgressViewModel() { IsIndeterminateProgress = true, ShowCancelButton = false };

			// OSチェック
			if (!IsAvailableOS())
			{
				MessageBox.Show("This program does not support the current operating system.", Properties.Resources.MainWindowTitle,
								MessageBoxButton.OK, MessageBoxImage.Information);
				IsBusy = false;
				return;
			}

			var desktopUtility = new MyobDesktopUtility();

			// MYOBインストールチェック
			if (!await desktopUtility.IsExistMyobAsync())
			{
				MessageBox.Show(Properties.Resources.ErrorMessage_Export_MyobDesktop_NotInstalled, Properties.Resources.MainWindowTitle, 
								MessageBoxButton.OK, MessageBoxImage.Information);
				IsBusy = false;
				return;
			}

			// Accountのバージョンにより"Microsoft SQL Compact 3.5 SP1 X64 ENU"または "Microsoft SQL Compact 3.5 SP1 X32 ENU"がインストールされているかチェック
			if (desktopUtility.IsInstalledRequiredObject("MYOB AccountRight 2020.2") || desktopUtility.IsInstalledRequiredObject("MYOB AccountRight 2020.3"))
			{
				if (!desktopUtility.IsInstalledSQLCompact35())
				{
					IsBusy = false;
					return;
				}
			}

			// 送信開始
			MyobSendController controller = new MyobSendController()
			{
				Progress = Progress.ProgressInterface,
				DataBase = this.DataBase,
				CancelToken = Progress.CancelToken
			};

			// These lists are declared outside the try blocks so the failure report after the
			// finally block can still read them.
			List<ReceiptInfo> notFoundAccountList = new List<ReceiptInfo>();
			List<ReceiptInfo> notFoundAccountBankList = new List<ReceiptInfo>();

			try
			{
				try
				{
					CloseProgress();
					Progress = new ProgressViewModel() { IsIndeterminateProgress = true, ShowCancelButton = true };

					List<ReceiptInfo> exportSelectedReceiptList = null;

					// SpendMoney requires Vendor and Category, and the other transaction types
					// also require PaymentAccount. Each field is counted on its own, so a receipt
					// missing two fields adds to both counts.
					if (transaction == MyobSendController.MyobDesktopTransaction.SpendMoney)
					{
						// チェック：Classification未入力でエクスポート
						int missingVendorCount = SelectedReceipts.Where(x => string.IsNullOrEmpty(x.Vendor)).Count();
						int missingCategoryCount = SelectedReceipts.Where(x => string.IsNullOrEmpty(x.Category)).Count();


						if ((missingVendorCount > 0) || (missingCategoryCount > 0))
						{
							string warningMessage = Resources.WarningMessage_Export_TurboTax;

							// Vendor 欠損
							if (missingVendorCount > 0)
							{
								string itemMessage = string.Format(Resources.WarningReason_Export_VendorEmpty, missingVendorCount);
								warningMessage += "\n" + itemMessage;
							}
							// Classification 欠損
							if (missingCategoryCount > 0)
							{
								string itemMessage = string.Format(Resources.WarningReason_Export_ClassificationEmpty, missingCategoryCount);
								warningMessage += "\n" + itemMessage;
							}

							string title = Properties.Resources.MainWindowTitle;

							// A return from inside the try still runs the finally block, which
							// closes the progress view. It then leaves the method, so the supplier
							// and account reports below are skipped.
							if (MessageBox.Show(warningMessage, title, MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes)
							{
								IsBusy = false;
								return;
							}
						}

						// 未入力の項目があれば除外する
						exportSelectedReceiptList = SelectedReceipts.Where(x => ((!string.IsNullOrEmpty(x.Category)) && (!string.IsNullOrEmpty(x.Vendor)))).ToList();
					}
					else
					{
						// チェック：Classification未入力でエクスポート
						int missingVendorCount = SelectedReceipts.Where(x => string.IsNullOrEmpty(x.Vendor)).Count();
						int missingPaymentAccountCount = SelectedReceipts.Where(x => string.IsNullOrEmpty(x.PaymentAccount)).Count();
						int missingCategoryCount = SelectedReceipts.Where(x => string.IsNullOrEmpty(x.Category)).Count();

						if ((missingVendorCount > 0) || (missingPaymentAccountCount > 0) || (missingCategoryCount > 0))
						{
							string warningMessage = Resources.WarningMessage_Export_TurboTax;

							// Vendor 欠損
							if (missingVendorCount > 0)
							{
								string itemMessage = string.Format(Resources.WarningReason_Export_VendorEmpty, missingVendorCount);
								warningMessage += "\n" + itemMessage;
							}
							// PaymentAccount 欠損
							if (missingPaymentAccountCount > 0)
							{
								string itemMessage = string.Format(Resources.WarningReason_Export_PaymentAccountEmpty, missingPaymentAccountCount);
								warningMessage += "\n" + itemMessage;
							}
							// Classification 欠損
							if (missingCategoryCount > 0)
							{
								string itemMessage = string.Format(Resources.WarningReason_Export_ClassificationEmpty, missingCategoryCount);
								warningMessage += "\n" + itemMessage;
							}

							string title = Properties.Resources.MainWindowTitle;

							if (MessageBox.Show(warningMessage, title, MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes)
							{
								IsBusy = false;
								return;
							}
						}

						// 未入力の項目があれば除外する
						exportSelectedReceiptList = SelectedReceipts.Where(x => ((!string.IsNullOrEmpty(x.PaymentAccount)) && (!string.IsNullOrEmpty(x.Category)) && (!string.IsNullOrEmpty(x.Vendor)))).ToList();
					}

					// This is reached when every selected receipt lacked a required field and was
					// filtered out.
					if ((exportSelectedReceiptList == null) || (exportSelectedReceiptList.Count == 0))
					{
						MessageBox.Show(Resources.ErrorMessage_Export_NoItem, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
						IsBusy = false;
						return;
					}

					Progress = new ProgressViewModel() { IsIndeterminateProgress = true, ShowCancelButton = true };
					// The selection is replaced by the filtered list, so the progress text and the
					// last-item test count only the receipts actually sent.
					SelectedReceipts = exportSelectedReceiptList;

					// Pairing each receipt with its index drives the "n / total" text. For
					// example, with 3 receipts the texts are "1 / 3" to "3 / 3", and index 2 is
					// the last.
					var items = SelectedReceipts.Select((x, index) => new { Index = index, ReceiptInfo = x });

					foreach (var item in items)
					{
						try
						{
							// Cancellation is checked before each receipt. The exception it throws
							// is caught by the outer OperationCanceledException handler, which
							// ends the loop without a message.
							Progress.CancelToken?.Token.ThrowIfCancellationRequested();
							Progress.ProgressText = $"{item.Index + 1} / {SelectedReceipts.Count}";
							// The controller is pointed at the current Progress on every pass, so
							// its reports go to the view that is showing.
							controller.Progress = Progress.ProgressInterface;
							controller.DataBase = this.DataBase;
							controller.CancelToken = Progress.CancelToken;

							// MyobDesktopに1件データ登録
							await controller.DoSend(item.ReceiptInfo, transaction);

							// Import and the success report run only after the final receipt is
							// sent. If that receipt throws an account-not-found exception, both
							// are skipped.
							if (item.Index == SelectedReceipts.Count - 1)
							{
								// 最後の1件を登録したら、ファイルを取込
								if(AppGlobalSettings.Instance.MyobDesktop_ImportAfterSend)
								{
									await new MyobDesktopImportBridge().Import(Progress.ProgressInterface, controller);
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

								try
								{
									// A cancelled confirmation is swallowed, so dismissing it does
									// not count as a failed export.
									await WaitConfirmation(Progress);
								}
								catch (OperationCanceledException)
								{

								}
							}
						}
						catch (ArgumentOutOfRangeException)
						{
							// An ArgumentOutOfRangeException from sending is reported as a missing
							// bank account. It is then rethrown as a cancellation, which stops the
							// remaining receipts.
							MessageBox.Show(Application.Current.MainWindow, Resources.ErrorMessage_QB_BankAccount_Required,
							Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);

							throw new OperationCanceledException();
						}
						catch (MyObUploadException errorMyobEx)
						{
							var issuedDate = item.ReceiptInfo.DateIssued ?? DateTime.Today;
							// "d" formats the short date pattern of the current culture. A missing
							// DateIssued shows today's date.
							string dateString = issuedDate.ToString("d");
							string caption = Properties.Resources.MainWindowTitle;
							string text = string.Empty;

							// For this error code a resource message replaces the exception text.
							// Both forms append the vendor and the date on an indented line.
							if (errorMyobEx.Code == "4224")
							{
								// 登録に失敗しました。登録年月以前の登録はできません。
								// エラーメッセージ以外に対象の取引先情報、日付情報を表示する
								text = string.Format("{0} \n   - {1}  {2}", Resources.ErrorMessage_Export_BeforeConversionMonth,
									item.ReceiptInfo.Vendor, dateString);
							}
							else
							{
								text = string.Format("{0} \n   - {1}  {2}", errorMyobEx.Message,
									item.ReceiptInfo.Vendor, dateString);
							}

							MessageBoxResult dlgResult = MessageBox.Show(Application.Current.MainWindow, text, caption, MessageBoxButton.OK, MessageBoxImage.Error);

							throw new OperationCanceledException();
						}
						catch (AccountNotFoundException)
						{
							// Lookup failures are recorded and the loop moves on to the next
							// receipt.
							notFoundAccountList.Add(item.ReceiptInfo);
						}
						catch (BankAccountNotFoundException)
						{
							notFoundAccountBankList.Add(item.ReceiptInfo);
						}
						catch (BankAndAccountNotFoundException)
						{
							notFoundAccountBankList.Add(item.ReceiptInfo);
							// A receipt missing both accounts is listed under both Classification
							// and Pay Account.
							notFoundAccountList.Add(item.ReceiptInfo);
						}

						// GA送信(Export)
						var exportInfo = new AnalyticsExportInfo()
						{
							Export = GALabel.EXPORT_MYOB_DESKTOP,
							Transaction = this.MyobDesktopTransactionToGALabel(transaction),
							ExportCount = SelectedReceipts.Count,
						};
						// This runs once per loop pass, including passes whose receipt hit a
						// lookup failure. Each event carries the full count of receipts sent.
						GoogleAnalytics4Manager.GetInstance().SendExport(exportInfo, true);
					}
				}
				catch (OperationCanceledException)
				{

				}
				catch (Exception error)
				{
					// Other errors close the application connection and show the controller's
					// error message. The finally block then closes and disposes the controller a
					// second time.
					await controller?.DoCloseMyob();

					controller?.ShowMyobErrorMessage(error);
					controller?.Dispose();
				}
			}
			finally
			{
				await controller?.DoCloseMyob();

				controller?.Dispose();

				// Cleanup here covers normal completion, cancellation, errors and the early
				// returns inside the try.
				CloseProgress();
				IsBusy = false;
			}

			// Reloading picks up any supplier names written to the XML file while sending.
			MyObConfig.LoadFromXmlFile();
			if ((MyObConfig.Instance.CreateSupplierList?.Count > 0))
			{
				string WarningReason = Properties.Resources.WarningMessage_MyobA_Supplier_Created;

				string supplierName = string.Empty;
				foreach (var supplier in MyObConfig.Instance.CreateSupplierList)
				{
					// For suppliers A and B the list becomes "   - A\n   - B\n", followed by the
					// second resource message.
					supplierName += string.Format("   - {0}\n", supplier);
				}
				supplierName += "\n" + Properties.Resources.WarningMessage_MyobA_Supplier_Created2 + "\n";

				var dlg = new ClassificaionInvalidErrorWindow(new ClassificaionInvalidErrorWindow.Warning()
				{
					InvalidClassificationList = supplierName,
					WarningReason = WarningReason
				});
				dlg.Owner = Application.Current.MainWindow;

				if ((bool)dlg.ShowDialog() == false)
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

			if ((notFoundAccountList.Count > 0) || (notFoundAccountBankList.Count > 0))
			{
				string WarningReason = Properties.Resources.ErrorMessage_MyobA_Classification;

				// Both section headers are always built, but each is added only if its list has
				// entries.
				string errorClassification = "Classification \n";
				string errorPayAccount = "Pay Account\n";

				string errorList = string.Empty;
				foreach (var errorReceipt in notFoundAccountList)
				{
					var issuedDate = errorReceipt.DateIssued ?? DateTime.Today;
					string dateString = issuedDate.ToString("d");
					// Each line shows vendor, date and the unmatched value, for example "   - Shop
					// <date>  (Meals)".
					errorClassification += string.Format("   - {0}  {1}  ({2})\n", errorReceipt.Vendor, dateString, errorReceipt.Category);
				}
				foreach (var errorReceipt in notFoundAccountBankList)
				{
					var issuedDate = errorReceipt.DateIssued ?? DateTime.Today;
					string dateString = issuedDate.ToString("d");
					errorPayAccount += string.Format("   - {0}  {1}  ({2})\n", errorReceipt.Vendor, dateString, errorReceipt.PaymentAccount);
				}

				if (notFoundAccountList.Count > 0)
				{
					errorList += errorClassification + "\n";
				}
				if (notFoundAccountBankList.Count > 0)
				{
					errorList += errorPayAccount + "\n";
				}
				// The retry hint always closes the list, after whichever sections were added.
				errorList += "\n" + Properties.Resources.ErrorMessage_MyobA_Classification_retry + "\n";

				var dlg = new ClassificaionInvalidErrorWindow(new ClassificaionInvalidErrorWindow.Warning()
				{
					InvalidClassificationList = errorList,
					WarningReason = WarningReason
				});
				dlg.Owner = Application.Current.MainWindow;

				if ((bool)dlg.ShowDialog() == false)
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

			// The edit view is refreshed because the export may have changed the selection and the
			// receipt data shown.
			if (ViewMode == ViewModeType.EditView && EditView != null)
			{
				UpdateEditData();
			}
		}
	}
}
