/*
 * Holds part of the main view model's receipt commands: combining and duplicating receipts,
 * choosing export targets, and saving selections as image, CSV or QIF files. Heavy work runs on a
 * thread-pool task, while every change to the Receipts view, every dialog and every database add
 * goes through the application dispatcher. Most commands follow one pattern: close the export
 * menu, await WaitBusy, commit pending edits with CommitEditData, do the work, then set IsBusy
 * back to false. The Can* methods gate those commands on IsBusy, the selection count and, for
 * exports to accounting targets, IsActivated.
 */
using System;
using System.Linq;
using ScanManager;

namespace DralaNia.ViewModel
{
	public partial class MainViewModel : ViewModelBase
	{
		/// <summary>
		/// Merges every selected receipt into the first one. It mutates the caller's list: the
		/// first item is removed, and the list then holds only the receipts folded in. First throws
		/// on an empty list, so at least one receipt is needed.
		/// </summary>
		async System.Threading.Tasks.Task<bool> CombineReceipts(System.Collections.Generic.List<ReceiptDB.Model.ReceiptInfo> selectedReceipts)
		{
			return await System.Threading.Tasks.Task.Run(() =>
			{
				var baseItem = selectedReceipts.First();
				selectedReceipts.RemoveAt(0);
				// The current item is cleared on the UI thread before any receipt is removed from
				// the view, because this body runs on a pool thread.
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					Receipts.MoveCurrentTo(null);
				});
				// Each amount is summed into the base; with totals 10.00 and 5.50 the base ends
				// with 15.50. Tip is summed only when the base is a receipt document, otherwise
				// the base keeps its own tip.
				foreach (var item in selectedReceipts)
				{
					baseItem.Tax += item.Tax;
					baseItem.Tax_GST += item.Tax_GST;
					baseItem.Tax_HST += item.Tax_HST;
					baseItem.Tax_PST += item.Tax_PST;
					baseItem.Tax_QST += item.Tax_QST;
					baseItem.Tax_Other += item.Tax_Other;
					baseItem.Total += item.Total;
					if (baseItem.DocumentType == ReceiptDB.Model.AccountingDocumentType.AccountingDocumentType_Receipt)
					{
						baseItem.Tip += item.Tip;
					}
					System.Windows.Application.Current.Dispatcher.Invoke(() =>
					{
						Receipts.Remove(item);
					});
				}
				// The merged receipt is set back to Unchecked, and its amount rectangles are
				// cleared so it keeps no rectangle for the summed fields.
				baseItem.Status = ReceiptDB.Model.DocumentStatus.Unchecked;
				baseItem.TotalRect = null;
				baseItem.TaxRect = null;
				baseItem.Tax_GSTRect = null;
				baseItem.Tax_HSTRect = null;
				baseItem.Tax_PSTRect = null;
				baseItem.Tax_QSTRect = null;
				baseItem.Tax_OtherRect = null;
				// The database receives the base receipt plus the list of receipts that were
				// merged into it.
				DataBase.CombineReceipt(baseItem, selectedReceipts);
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					Receipts.Refresh();
				});
				// The result of SelectNewItem, with the merged receipt as both the new item and
				// the base, becomes the task's result.
				return SelectNewItem(baseItem, baseItem, new System.Collections.Generic.List<ReceiptDB.Model.ReceiptInfo> { baseItem });
			});
		}
		bool CanDuplicateRecipt()
		{
			return !IsBusy && (SelectedReceipts.Count == 1);
		}
		/// <summary>
		/// Duplicates the current receipt under an indeterminate progress view. If the copy was
		/// selected, it then enters edit mode when that command allows it. IsBusy is reset after
		/// the progress view is closed and disposed.
		/// </summary>
		async void DuplicateReceipt()
		{
			await WaitBusy();
			CommitEditData();
			var isSelectNew = false;
			var title = DralaNia.Properties.Resources.Progress_Duplicate;
			using (var progress = new ProgressViewModel() { ProgressTitle = title, IsIndeterminateProgress = true, IsBusy = true })
			{
				Progress = progress;
				isSelectNew = await DuplicateReceipt(CurrentReceipt);
				CloseProgress();
			}
			IsBusy = false;
			if (isSelectNew && EnterEditModeCommand.CanExecute(null))
			{
				EnterEditModeCommand.Execute(null);
			}
		}

		/// <summary>
		/// Copies each stored image, and its OCR file when one is recorded, to new output paths,
		/// then adds a copy of the receipt that points at them. Returns true only when
		/// SelectNewItem selects the new receipt.
		/// </summary>
		async System.Threading.Tasks.Task<bool> DuplicateReceipt(ReceiptDB.Model.ReceiptInfo receiptInfo)
		{
			return await System.Threading.Tasks.Task.Run(() =>
			{
				var isSelectNew = false;
				var images = DataBase.EnumReceiptImages(receiptInfo.Id).ToList();
				if (images != null)
				{
					var duplicatedImages = new System.Collections.Generic.List<ReceiptDB.Model.ImageInfo>();
					foreach (var img in images)
					{
						// The first argument asks for an OCR output path only when the source
						// image has an OCR file.
						var info = ImportImageFilesUtility.CreateOutputFileInfo(!string.IsNullOrEmpty(img.OCRTargetFile), false);
						// A failed copy is swallowed, so the new ImageInfo entry is still added
						// even if its file was not written.
						try
						{
							System.IO.File.Copy(System.IO.Path.Combine(SpecialPath.ReceiptDBImageFolder, img.ImageFile), info.ImageFilePath);
						}
						catch (System.Exception) { /* Nothing */}
						try
						{
							if (info.IsOcrFileExist)
							{
								System.IO.File.Copy(System.IO.Path.Combine(SpecialPath.ReceiptDBImageFolder, img.OCRTargetFile), info.OcrFilePath);
							}
						}
						catch (System.Exception) { /* Nothing */}
						duplicatedImages.Add(new ReceiptDB.Model.ImageInfo(0, 0, info.ImageFileName, info.OcrFileName));
					}
					// The receipt is created on the UI thread, because it is added to the Receipts
					// view right after the database insert.
					System.Windows.Application.Current.Dispatcher.Invoke(() =>
					{
						// The copy gets fresh created and modified times, Unchecked status and an
						// ExportedState of 0, so earlier export marks are not carried over.
						var newItem = new ReceiptDB.Model.ReceiptInfo(receiptInfo)
						{
							CreatedDate = System.DateTime.Now,
							ModifiedDate = System.DateTime.Now,
							Status = ReceiptDB.Model.DocumentStatus.Unchecked,
							ExportedState = 0
						};
						newItem = DataBase.AddReceipt(newItem, duplicatedImages.ToArray(), false);
						// The current receipt is captured before the new item is added, and
						// SelectNewItem receives it as the base.
						var baseItem = this.CurrentReceipt;
						Receipts.AddNewItem(newItem);
						Receipts.CommitNew();
						Receipts.Refresh();
						isSelectNew = SelectNewItem(newItem, baseItem, new System.Collections.Generic.List<ReceiptDB.Model.ReceiptInfo> { newItem });
					});
				}
				return isSelectNew;
			});
		}

		/// <summary>
		/// Returns Yes when every selected receipt has at least Reviewed status. Otherwise it asks
		/// the user through a check-box message box keyed by the given string.
		/// </summary>
		System.Windows.MessageBoxResult CheckContainUnreviewedAndShowMessage()
		{
			// This relies on the enum order: any status that sorts before Reviewed counts as
			// unreviewed.
			if (SelectedReceipts.Where(x => x.Status < ReceiptDB.Model.DocumentStatus.Reviewed).Any())
			{
				var wndHelper = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow);
				var ret = ((System.Windows.MessageBoxResult)win32.SHMessageBoxCheck(wndHelper.Handle, DralaNia.Properties.Resources.WarningMessage_Export_ContainUnreviewed, DralaNia.Properties.Resources.MainWindowTitle, win32.MessageBoxCheckFlags.MB_ICONINFORMATION | win32.MessageBoxCheckFlags.MB_YESNO, (int)System.Windows.MessageBoxResult.None, "{C8A13BE3-350A-4BC0-B058-4EB8D2CB0084}"));
				// None, the value passed as the default, is mapped to Yes, so the export goes
				// ahead.
				if (ret == System.Windows.MessageBoxResult.None)
				{
					ret = System.Windows.MessageBoxResult.Yes;
				}
				return ret;
			}
			return System.Windows.MessageBoxResult.Yes;
		}

		#region Send QBOnline Command
		/// <summary>
		/// The three send checks share one rule: not busy, at least one selection, and activated.
		/// </summary>
		bool CanSendToQBOnline()
		{
			return (!IsBusy && SelectedReceipts.Count > 0 && IsActivated);
		}

		bool CanSendToXero()
		{
			return (!IsBusy && SelectedReceipts.Count > 0 && IsActivated);
		}

		bool CanSendToMyob()
		{
			return (!IsBusy && SelectedReceipts.Count > 0 && IsActivated);
		}

		/// <summary>
		/// QBOnline送信画面の送信先種類を取得
		/// </summary>
		private DralaNia.QuickBooks.QBUploadController.QuickbooksOnlineTransaction TransactionFromRadiobutton(DralaNia.View.QBOSendWindow.SendTarget radioValue)
		{
			// Any value not listed falls back to the expense transaction.
			switch (radioValue)
			{
				case DralaNia.View.QBOSendWindow.SendTarget.Bill:
					return DralaNia.QuickBooks.QBUploadController.QuickbooksOnlineTransaction.QuickbooksOnline_Bill;
				case DralaNia.View.QBOSendWindow.SendTarget.Check:
					return DralaNia.QuickBooks.QBUploadController.QuickbooksOnlineTransaction.QuickbooksOnline_Check;
				case DralaNia.View.QBOSendWindow.SendTarget.Expence:
					return DralaNia.QuickBooks.QBUploadController.QuickbooksOnlineTransaction.QuickbooksOnline_Expence;
				case DralaNia.View.QBOSendWindow.SendTarget.VendorCredit:
					return DralaNia.QuickBooks.QBUploadController.QuickbooksOnlineTransaction.QuickbooksOnline_VendorCredit;
				default:
					return DralaNia.QuickBooks.QBUploadController.QuickbooksOnlineTransaction.QuickbooksOnline_Expence;
			}
		}

		/// <summary>
		/// Xero送信画面の送信先種類を取得
		/// </summary>
		private DralaNia.Xero.XeroUploadController.XeroTransaction TransactionFromRadiobutton_ForXero(DralaNia.View.XeroView.SendTarget radioValue)
		{
			switch (radioValue)
			{
				case DralaNia.View.XeroView.SendTarget.Bill:
					return DralaNia.Xero.XeroUploadController.XeroTransaction.Xero_Bill;
				case DralaNia.View.XeroView.SendTarget.CreditNote:
					return DralaNia.Xero.XeroUploadController.XeroTransaction.Xero_CreditNote;
				default:
					return DralaNia.Xero.XeroUploadController.XeroTransaction.Xero_Bill;
			}
		}

		/// <summary>
		/// MYOB送信画面の送信先種類を取得
		/// </summary>
		private DralaNia.MYOB.MyobUploadController.MyobTransaction TransactionFromRadiobutton_ForMyOb(DralaNia.View.MyobSendWindow.SendTarget radioValue)
		{
			// The CreditNote choice is mapped to SpendMoney, and any unknown value falls back to
			// Bill.
			switch (radioValue)
			{
				case DralaNia.View.MyobSendWindow.SendTarget.Bill:
					return DralaNia.MYOB.MyobUploadController.MyobTransaction.Bill;
				case DralaNia.View.MyobSendWindow.SendTarget.CreditNote:
					return DralaNia.MYOB.MyobUploadController.MyobTransaction.SpendMoney;
				default:
					return DralaNia.MYOB.MyobUploadController.MyobTransaction.Bill;
			}
		}

		/// <summary>
		/// QBO転送先種類からAnalyticsInfoのLabelを取得する
		/// </summary>
		/// <param name="uploadTransactionType"></param>
		/// <returns></returns>
		private string QBOTransactionToGALabel(DralaNia.QuickBooks.QBUploadController.QuickbooksOnlineTransaction uploadTransactionType)
		{
			// Each label method appends one GALabel constant to an empty string; unlisted values
			// get the method's default label.
			var label = string.Empty;

			switch (uploadTransactionType)
			{
				case DralaNia.QuickBooks.QBUploadController.QuickbooksOnlineTransaction.QuickbooksOnline_Bill:
					label += GALabel.EXPORT_QBO_TRANSACTION_BILL;
					break;
				case DralaNia.QuickBooks.QBUploadController.QuickbooksOnlineTransaction.QuickbooksOnline_Check:
					label += GALabel.EXPORT_QBO_TRANSACTION_CHECK;
					break;
				case DralaNia.QuickBooks.QBUploadController.QuickbooksOnlineTransaction.QuickbooksOnline_VendorCredit:
					label += GALabel.EXPORT_QBO_TRANSACTION_VendorCredit;
					break;
				default:
					label += GALabel.EXPORT_QBO_TRANSACTION_EXPENCE;
					break;
			}

			return label;
		}

		/// <summary>
		/// Xero転送先種類からAnalyticsInfoのLabelを取得する
		/// </summary>
		/// <param name="uploadTransactionType"></param>
		/// <returns></returns>
		private string XeroTransactionToGALabel(DralaNia.Xero.XeroUploadController.XeroTransaction uploadTransactionType)
		{
			var label = string.Empty;

			switch (uploadTransactionType)
			{
				case DralaNia.Xero.XeroUploadController.XeroTransaction.Xero_Bill:
					label += GALabel.EXPORT_Xero_TRANSACTION_BILL;
					break;
				case DralaNia.Xero.XeroUploadController.XeroTransaction.Xero_CreditNote:
					label += GALabel.EXPORT_Xero_TRANSACTION_CREDITNOTE;
					break;
				default:
					label += GALabel.EXPORT_Xero_TRANSACTION_BILL;
					break;
			}

			return label;
		}

		/// <summary>
		/// Myob転送先種類からAnalyticsInfoのLabelを取得する
		/// </summary>
		/// <param name="uploadTransactionType"></param>
		/// <returns></returns>
		private string MyobTransactionToGALabel(DralaNia.MYOB.MyobUploadController.MyobTransaction uploadTransactionType)
		{
			var label = string.Empty;

			switch (uploadTransactionType)
			{
				case DralaNia.MYOB.MyobUploadController.MyobTransaction.Bill:
					label += GALabel.EXPORT_Myob_TRANSACTION_BILL;
					break;
				case DralaNia.MYOB.MyobUploadController.MyobTransaction.SpendMoney:
					label += GALabel.EXPORT_Myob_TRANSACTION_CREDITNOTE;
					break;
				default:
					label += GALabel.EXPORT_Myob_TRANSACTION_BILL;
					break;
			}

			return label;
		}

		/// <summary>
		/// QBD転送先種類からAnalyticsInfoのLabelを取得する
		/// </summary>
		/// <param name="uploadTransactionType"></param>
		/// <returns></returns>
		private string QBDTransactionToGALabel(DralaNia.QuickBooksDesktop.QBSendController.QuickbooksDesktopTransaction uploadTransactionType)
		{
			var label = string.Empty;

			switch (uploadTransactionType)
			{
				case DralaNia.QuickBooksDesktop.QBSendController.QuickbooksDesktopTransaction.QuickbooksDesktop_Bill_Credit:
					label += GALabel.EXPORT_QBD_TRANSACTION_BILL_CREDIT;
					break;
				case DralaNia.QuickBooksDesktop.QBSendController.QuickbooksDesktopTransaction.QuickbooksDesktop_Write_Checks:
					label += GALabel.EXPORT_QBD_TRANSACTION_CHECKS;
					break;
				case DralaNia.QuickBooksDesktop.QBSendController.QuickbooksDesktopTransaction.QuickbooksDesktop_CreditCardCharge:
					label += GALabel.EXPORT_QBD_TRANSACTION_CREDIT_CHARGES;
					break;
				default:
					label += GALabel.EXPORT_QBD_TRANSACTION_BILL;
					break;
			}

			return label;
		}

		/// <summary>
		/// MyobDesktop転送先種類からAnalyticsInfoのLabelを取得する
		/// </summary>
		/// <param name="uploadTransactionType"></param>
		/// <returns></returns>
		private string MyobDesktopTransactionToGALabel(DralaNia.MYOB.MyobSendController.MyobDesktopTransaction uploadTransactionType)
		{
			var label = string.Empty;

			// This switch has no default, so any value other than Bill or SpendMoney returns an
			// empty label.
			switch (uploadTransactionType)
			{
				case DralaNia.MYOB.MyobSendController.MyobDesktopTransaction.Bill:
					label += GALabel.EXPORT_MyobDesktop_TRANSACTION_BILL;
					break;
				case DralaNia.MYOB.MyobSendController.MyobDesktopTransaction.SpendMoney:
					label += GALabel.EXPORT_MyobDesktop_TRANSACTION_CREDITNOTE;
					break;
			}

			return label;
		}
		#endregion

		/// <summary>
		/// Returns false only on Win32NT when the major version is below 6 and the minor version is
		/// below 2. For example, 5.1 returns false, 5.2 returns true and 6.1 returns true.
		/// </summary>
		bool IsAvailableOS()
		{
			var os = System.Environment.OSVersion;
			if (os.Platform == System.PlatformID.Win32NT && os.Version.Major < 6)
			{
				System.Console.WriteLine("OSは、Windows Vista以降です。");
				if (os.Version.Minor < 2)
				{
					System.Console.WriteLine("OSは、Windows 7以前です。");
					return false;
				}
			}
			return true;
		}

		#region Send MYOB Desktop Command

		/// <summary>
		/// CanSendTo and CanSendToMyobDesktop apply the same rule as the other send checks.
		/// </summary>
		bool CanSendTo()
		{
			return (!IsBusy && ((SelectedReceipts.Count > 0)) && IsActivated);
		}


		bool CanSendToMyobDesktop()
		{
			return (!IsBusy && ((SelectedReceipts.Count > 0)) && IsActivated);
		}

		/// <summary>
		/// QBD送信画面の送信先種類を取得
		/// </summary>
		private DralaNia.QuickBooksDesktop.QBSendController.QuickbooksDesktopTransaction GetQBDTransaction(DralaNia.View.QBDSendWindow.SendTarget target)
		{
			// Any unlisted target falls back to creating a Bill.
			switch (target)
			{
				case DralaNia.View.QBDSendWindow.SendTarget.Bill_Bill:                     //Bill作成
					return DralaNia.QuickBooksDesktop.QBSendController.QuickbooksDesktopTransaction.QuickbooksDesktop_Bill;
				case DralaNia.View.QBDSendWindow.SendTarget.Bill_Credit:                   //Bill貸方メモ
					return DralaNia.QuickBooksDesktop.QBSendController.QuickbooksDesktopTransaction.QuickbooksDesktop_Bill_Credit;
				case DralaNia.View.QBDSendWindow.SendTarget.WriteCheck:                    //小切手の作成
					return DralaNia.QuickBooksDesktop.QBSendController.QuickbooksDesktopTransaction.QuickbooksDesktop_Write_Checks;
				case DralaNia.View.QBDSendWindow.SendTarget.CreditCardCharge:              //クレジットカード控除
					return DralaNia.QuickBooksDesktop.QBSendController.QuickbooksDesktopTransaction.QuickbooksDesktop_CreditCardCharge;
				default:
					return DralaNia.QuickBooksDesktop.QBSendController.QuickbooksDesktopTransaction.QuickbooksDesktop_Bill;
			}

		}


		/// <summary>
		/// MYOB Desktop送信画面の送信先種類を取得
		/// </summary>
		private DralaNia.MYOB.MyobSendController.MyobDesktopTransaction GetMyobDesktopTransaction(DralaNia.View.MyobDesktopSendWindow.SendTarget target)
		{
			switch (target)
			{
				case DralaNia.View.MyobDesktopSendWindow.SendTarget.Bill:
					return DralaNia.MYOB.MyobSendController.MyobDesktopTransaction.Bill;
				case DralaNia.View.MyobDesktopSendWindow.SendTarget.SpendMoney:
					return DralaNia.MYOB.MyobSendController.MyobDesktopTransaction.SpendMoney;
				default:
					return DralaNia.MYOB.MyobSendController.MyobDesktopTransaction.Bill;
			}
		}

		#endregion

		/// <summary>
		/// Both export-menu checks treat a missing delegate as false, so the menu can neither open
		/// nor close without a view attached.
		/// </summary>
		bool CanOpenExportMenu()
		{
			return !IsBusy && (IsExportMenuClosed?.Invoke() ?? false) && (SelectedReceipts.Count > 0);
		}

		bool CanCloseExportMenu()
		{
			return (IsExportMenuOpened?.Invoke() ?? false);
		}


		#region ===== SAVE AS IMAGE =====

		bool CanSaveAsImage()
		{
			return !IsBusy && SelectedReceipts.Count > 0;
		}


		/// <summary>
		/// Saves the selected receipts' images through ReceiptSaveController, with its progress
		/// view, on the UI thread. An out-of-memory error shows a message and refocuses the owner;
		/// any other exception is dropped without a message.
		/// </summary>
		async void SaveAsImage()
		{
			CloseExportMenu?.Invoke();
			await WaitBusy();
			CommitEditData();
			await System.Threading.Tasks.Task.Run(() =>
			{
				System.Windows.Application.Current.Dispatcher.Invoke(async () =>
				{
					// The owner is the one active window, or null if none is active.
					// SingleOrDefault throws if more than one window is active.
					var owner = System.Windows.Application.Current.Windows.OfType<System.Windows.Window>().SingleOrDefault(x => x.IsActive);
					var saveController = new ReceiptSaveController(owner, DataBase);
					try
					{
						using (var progress = new ProgressViewModel())
						{
							Progress = progress;
							await saveController.SaveImage(SelectedReceipts, Progress.ProgressInterface);
							CloseProgress();
							// The analytics event is sent only after SaveImage completes without
							// throwing.
							AnalyticsExportInfo info = new AnalyticsExportInfo() { Export = GALabel.EXPORT_IMAGE, Transaction = string.Empty, ExportCount = SelectedReceipts.Count };
							GoogleAnalytics4Manager.GetInstance().SendExport(info, true);
						}
					}
					catch (OutOfMemoryException)
					{
						System.Windows.MessageBox.Show(DralaNia.Properties.Resources.ErrorMessage_OutofMemory, DralaNia.Properties.Resources.MainWindowTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
						if (owner != null)
						{
							owner.Focus();
						}
					}
					catch (Exception)
					{

					}
				});
			});
			IsBusy = false;
		}

		#endregion
		#region ===== SAVE AS CSV =====

		bool CanSaveAsCSV()
		{
			return !IsBusy && SelectedReceipts.Count > 0;
		}


		/// <summary>
		/// Exports the receipt data grid to a CSV file that the user chooses. Without a grid
		/// delegate or grid, nothing is exported, but IsBusy is still reset and the owner
		/// refocused.
		/// </summary>
		async void SaveAsCSV()
		{
			CloseExportMenu?.Invoke();
			await WaitBusy();
			var owner = System.Windows.Application.Current.Windows.OfType<System.Windows.Window>().SingleOrDefault(x => x.IsActive);
			var dataGrid = ReceiptDataGrid?.Invoke();
			if (dataGrid != null)
			{
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					// OverwritePrompt is off because the FileOk handler checks for an existing
					// file itself, after it adds the extension.
					var dialog = new Microsoft.Win32.SaveFileDialog
					{
						Title = DralaNia.Properties.Resources.SaveFileDialog_Title,
						Filter = "csv file (*.csv)|*.csv",
						DefaultExt = "csv",
						OverwritePrompt = false
					};
					dialog.FileOk += (sender, e) =>
					{
						var d = sender as Microsoft.Win32.SaveFileDialog;
						if (d == null)
						{
							return;
						}
						// The extension check ignores case; a name such as "report" becomes
						// "report.csv" before the existence check.
						if (System.String.Compare(System.IO.Path.GetExtension(d.FileName), ".csv", true) != 0)
						{
							d.FileName = d.FileName + ".csv";
						}
						if (System.IO.File.Exists(d.FileName))
						{
							var title = d.Title;
							if (System.Windows.MessageBox.Show(string.Format(DralaNia.Properties.Resources.SaveFileDialog_OverWrite_MsgFormat, d.FileName), title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
							{
								// Cancelling FileOk keeps the dialog open so the user can pick
								// another name.
								e.Cancel = true;
							}
						}
					};
					var ret = dialog.ShowDialog();
					if (ret == true)
					{
						// Pending edits are committed only after the user confirms a file, so the
						// grid holds current values when it is exported.
						CommitEditData();
						var exporter = new CSVExporter();
						// The analytics event is sent only when Export reports success, and the
						// count is the number of selected receipts.
						if (exporter.Export(dialog.FileName, dataGrid))
						{
							AnalyticsExportInfo info = new AnalyticsExportInfo() { Export = GALabel.EXPORT_CSV, Transaction = string.Empty, ExportCount = SelectedReceipts.Count };
							GoogleAnalytics4Manager.GetInstance().SendExport(info, true);
						}
					}
				});
			}
			IsBusy = false;
			if (owner != null)
			{
				owner.Focus();
			}
		}

		#endregion

		#region ===== SAVE AS QUICKEN =====

		bool CanSaveAsQuicken()
		{
			return !IsBusy && IsReceiptOnlySelected && IsActivated;
		}


		/// <summary>
		/// Exports the selected receipts to a QIF file after three confirmations: the unreviewed
		/// warning, the empty-field warning and the account dialog. IsBusy is reset on every exit
		/// path.
		/// </summary>
		async void SaveAsQuicken()
		{
			CloseExportMenu?.Invoke();
			await WaitBusy();
			CommitEditData();
			if (CheckContainUnreviewedAndShowMessage() != System.Windows.MessageBoxResult.Yes)
			{
				IsBusy = false;
				return;
			}

			//Vendorがまだ未入力である項目があるなら確認ダイアログを表示する(OKボタンでExportしないCancelで画面に戻る)
			var vendorEmpty = SelectedReceipts.Where(x => string.IsNullOrEmpty(x.Vendor)).Count();
			var categoryEmpty = SelectedReceipts.Where(x => string.IsNullOrEmpty(x.Category)).Count();

			//未入力項目がある場合
			if (vendorEmpty > 0 || categoryEmpty > 0)
			{
				string warningString, warningTitle;
				string warningvendorEmpty, warningcategoryEmpty;

				warningString = DralaNia.Properties.Resources.WarningMessage_Export;
				if (vendorEmpty > 0)
				{
					warningvendorEmpty = string.Format(DralaNia.Properties.Resources.WarningReason_Export_VendorEmpty, vendorEmpty);
					warningString = warningString + "\n" + warningvendorEmpty;
				}
				if (categoryEmpty > 0)
				{
					warningcategoryEmpty = string.Format(DralaNia.Properties.Resources.WarningReason_Export_ClassificationEmpty, categoryEmpty);
					warningString = warningString + "\n" + warningcategoryEmpty;
				}
				warningTitle = DralaNia.Properties.Resources.MainWindowTitle;
				// Any answer other than Yes stops the export before the account dialog opens.
				if (System.Windows.MessageBox.Show(warningString, warningTitle, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Information) != System.Windows.MessageBoxResult.Yes)
				{
					IsBusy = false;
					return;
				}
			}
			//エクスポート処理
			var owner = System.Windows.Application.Current.Windows.OfType<System.Windows.Window>().SingleOrDefault(x => x.IsActive);
			var exportDialog = new View.ExportQuickenDialog();
			if (owner != null)
			{
				exportDialog.Owner = System.Windows.Window.GetWindow(owner);
			}
			var ret = exportDialog.ShowDialog();
			// A cancelled dialog, or one closed with no account selected, ends the export.
			if (ret != true || exportDialog.SelectedAccount == null)
			{
				IsBusy = false;
				return;
			}
			// The account settings are read before the dispatcher call and passed unchanged to the
			// writer.
			var isUseAccount = exportDialog.SelectedAccount.IsUseAccount;
			var accountName = exportDialog.SelectedAccount.AccountName;
			var accountType = exportDialog.SelectedAccount.AccountType;
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				var saveDialog = new Microsoft.Win32.SaveFileDialog
				{
					Title = DralaNia.Properties.Resources.SaveFileDialog_Title,
					Filter = "Quicken Interchange Format (*.qif)|*.qif",
					DefaultExt = "qif",
					OverwritePrompt = false
				};
				saveDialog.FileOk += (sender, e) =>
				{
					var d = sender as Microsoft.Win32.SaveFileDialog;
					if (d == null)
					{
						return;
					}
					if (System.String.Compare(System.IO.Path.GetExtension(d.FileName), ".qif", true) != 0)
					{
						d.FileName = d.FileName + ".qif";
					}
					if (System.IO.File.Exists(d.FileName))
					{
						var title = d.Title;
						if (System.Windows.MessageBox.Show(string.Format(DralaNia.Properties.Resources.SaveFileDialog_OverWrite_MsgFormat, d.FileName), title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
						{
							e.Cancel = true;
						}
					}
				};
				var result = saveDialog.ShowDialog();
				if (result == true)
				{
					try
					{
						var qifWriter = new QifUtility.QifWriter();
						qifWriter.Write(saveDialog.FileName, SelectedReceipts, isUseAccount, accountName, accountType);
						// Each exported receipt gets bit 4 ORed into ExportedState, so other marks
						// are kept; for example 1 becomes 5. Only the ExportedState and
						// ModifiedDate columns are written back.
						foreach (var item in SelectedReceipts.Select((x, index) => new { Item = x, Index = index }))
						{
							item.Item.ExportedState = (item.Item.ExportedState | 4);
							item.Item.UpdateModify();
							DataBase.UpdateReceiptInfo(item.Item, new string[] { "ExportedState", "ModifiedDate" }, false);
						}
						AnalyticsExportInfo analyticsinfo = new AnalyticsExportInfo() { Export = GALabel.EXPORT_QUICKEN, Transaction = string.Empty, ExportCount = SelectedReceipts.Count };
						GoogleAnalytics4Manager.GetInstance().SendExport(analyticsinfo, true);

					}
					catch (System.SystemException)
					{
					}
					catch (Exception)
					{
					}
				}
			});
			IsBusy = false;
			// In edit view, the edit data is reloaded so it shows the changed export state.
			if (ViewMode == ViewModeType.EditView && EditView != null)
			{
				UpdateEditData();
			}
			if (owner != null)
			{
				owner.Focus();
			}
		}

		#endregion

		#region ===== SAVE AS TURBOTAX =====

		/// <summary>
		/// Like the QIF export, this requires a receipts-only selection and activation.
		/// </summary>
		bool CanSaveAsTurboTax()
		{
			return !IsBusy && IsReceiptOnlySelected && IsActivated;
		}

		#endregion

	}
}
