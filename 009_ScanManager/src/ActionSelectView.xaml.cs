/*
 * Lists the transfer actions the scanned images can be sent to and starts the one the user picks.
 * A placeholder data context is shown until SetScanController supplies a controller whose project
 * manager has a device. Only then is a view model built from the controller's actions, filtered by
 * license and OCR support. A click, the Enter key or the receipt button all go through
 * ShowActionView, which either navigates the main window to a page for that action or, for the
 * receipt action, checks the license, moves the images into a temp folder, transfers them and
 * closes the main window. Confirmed settings dialogs reload the actions and rebuild the view
 * model.
 */
using DocumentCaptureCore;
using Mivolix.Imaging;
using Mivolix.Imaging.IO;
using LicenseUpdater;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Media;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Mivolix.DocumentCaptureCore.ImagingCore;
using ScanManager.View;


namespace ScanManager
{
	/// <summary>
	/// ActionSelectView.xaml の相互作用ロジック
	/// </summary>
	public partial class ActionSelectView : UserControl
	{
		private ScanController scanController;
		private SimpleModeUIViewModel viewModel;
		private const int RECOMMEND_ACTION_MAXCOUNT = 6;
		/// <summary>
		/// Compared case-insensitively with each action's type id in InitializeAction to find the
		/// action that may show the hint grid.
		/// </summary>
		private const string receiptId = "44BB540B-E5ED-4B95-B14D-6B7D3D69916F";
		private const string saveId = "10ef8ce2-ef9c-479e-8a2e-83ea3265cdfa";
		private const string OndDriveId = "33C31408-D895-4A14-B8C2-E70E41642854";
		public static readonly Guid MailTypeId = new Guid("317607E5-ACE0-4ae9-BEEB-9E92354FE17E");
		public static readonly Guid FolderTypeId = new Guid("10EF8CE2-EF9C-479e-8A2E-83EA3265CDFA");
		public static readonly Guid PrintTypeId = new Guid("4BC1135B-AFE0-483f-8B86-1F5DA1314D55");

		public EditMode EditMode { get; set; }
		private Guid selectedProfileId = Guid.Empty;
		/// <summary>
		/// Set to true only while a settings dialog opened from this view is modal, then back to
		/// false.
		/// </summary>
		public bool doSetting = false;
		/// <summary>
		/// Set to true just before navigating to an action page and reset to false when the window
		/// loads again.
		/// </summary>
		public bool doSaving = false;

        private const int WindowSizeThreshold = 100;

        public ActionSelectView()
		{
			InitializeComponent();

			ApplicationUtility.SetLayout(this);
			ProjectUtility.SetMessageBoxOptions(this);

			// If the stored id is missing or does not parse, TryParse leaves selectedProfileId at
			// Guid.Empty.
			Guid.TryParse(AppGlobalSettings.Instance.SelectedScanProfileId, out selectedProfileId);

			// The view stays on this placeholder, with IsBusy true, until SetScanController finds
			// a device.
			InitializeEmptyView();

			// The trial panel events are attached on Loaded and detached on Unloaded, so reloading
			// the view does not stack duplicate handlers.
			this.Loaded += new System.Windows.RoutedEventHandler(ActionSelectView_Loaded);
			this.Unloaded += new System.Windows.RoutedEventHandler(ActionSelectView_Unloaded);
		}

		private void ActionSelectView_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			trialReceiptManagement.GoBack += TrialWindow_GoBack;

			trialReceiptManagement.GoNext += TrialWindow_GoNext;
		}

		private void ActionSelectView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
		{
			trialReceiptManagement.GoBack -= TrialWindow_GoBack;
			trialReceiptManagement.GoNext -= TrialWindow_GoNext;
		}

		public ImageDatabase Database
		{
			get;
			set;
		}

		/// <summary>
		/// Database must be set here before any action runs, because InitializeAction and every
		/// action page read it.
		/// </summary>
		internal void SetScanController(ScanController scanController, ImageDatabase database)
		{
			this.scanController = scanController;
			this.Database = database;

			// Without a device the placeholder data context from InitializeEmptyView stays in
			// place and no actions are listed.
			if (scanController.ProjectManager?.Device != null)
			{
				InitializeViewModel();
			}
		}

		private void InitializeEmptyView()
		{
			//空データで初期化
			this.DataContext = new
			{
				IsConnected = false,
				ScannerName = AppGlobalSettings.Instance.LastSelectedScannerShowName,
				DeviceMessage = ScanManager.Properties.Resources.Message_LoadingDevice,
				IsBusy = true,
				UseGA = false,
				DocumentType = false,
				EditMode = false,
				CanApplicationSetting = !ApplicationUtility.IsJobProtected
			};
		}

		private void ToolBar_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			ApplicationUtility.HideToolBarOverflowGrip(sender);
		}

		private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			doSaving = false;
			System.Windows.Forms.Application.EnableVisualStyles();

			FocusToAction();
		}

		/// <summary>
		/// Each call replaces DataContext with a fresh view model, which is how the settings
		/// dialogs refresh the action list after a change.
		/// </summary>
		private void InitializeViewModel()
		{
			this.viewModel = new SimpleModeUIViewModel();
			this.DataContext = this.viewModel;
			this.InitializeAction();
		}

		private void InitializeAction()
		{
			if (this.scanController != null)
			{
				// The controller's actions are filtered first, so only actions allowed by license
				// and OCR support reach the view model.
				var actions = CreateActionCollection(this.scanController?.Actions);
				this.viewModel.SetActions(actions);

				var receiptProspection = false;
				DcpAction receiptProspectionAction = null;
				//showHint
				try
				{
					// Only the first image is measured, and any exception here, such as an empty
					// database, is swallowed and leaves the hint hidden.
					DcSize imgSize = Database.GetImageSize(0);
					// Converts pixel width to millimetres through the horizontal resolution; for
					// example 945 px at 300 dpi gives 945 * 25.4 / 300 = 80.01, rounded to 80,
					// which falls in the 78 to 82 range.
					int widthMM = (int)Math.Round(imgSize.Width * 25.4f / Database.GetResolutionX(0));
					if( (56 <= widthMM && widthMM <= 60) ||
						(78 <= widthMM && widthMM <= 82))
					{
						receiptProspection = true;
					}
					foreach(var action in actions)
					{
						if(receiptId.Equals(action.ActionTypeId.ToString(), StringComparison.OrdinalIgnoreCase)) 
						{
							receiptProspectionAction = action;
							break;
						}
					}
				}
				catch { }

				// The hint is collapsed only when the action is absent; when the action exists but
				// the width is outside both ranges, the grid keeps whatever visibility it already
				// had.
				if(receiptProspectionAction != null)
				{
					if(receiptProspection)
					{
						HintGrid.Visibility = Visibility.Visible;
						
					}
					receiptProspectionAction.IsTrial = LicenseManager.Instance.IsReceiptShowTrialInfo;
				}
				else
				{
					HintGrid.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Loads the saved settings when the settings file exists and falls back to a default
		/// SaveSetting otherwise.
		/// </summary>
		private static SaveSetting CreateTransferSaveSetting()
		{
			string path = ApplicationUtility.GetSaveSettingPath();
			SaveSetting setting = null;

			if (File.Exists(path))
			{
				setting = new SaveSetting(path);
			}
			else
			{
				setting = new SaveSetting();
			}
			return setting;
		}

		/// <summary>
		/// Each call points TargetFolder at a new random subfolder of the temp path, so separate
		/// transfers do not write into the same folder.
		/// </summary>
		private static SaveSetting CreateReceiptTransferSaveSetting()
		{
			SaveSetting setting = new SaveSetting
			{
				Format = SaveFormat.JPEG,
				TargetFolderIndex = TargetFolderIndex.Custom,
				TargetFolder = Path.Combine(Path.GetTempPath(), @"MIVOLIX\ScannedReceipt", Path.GetRandomFileName()),
				FileNamingScheme = new FileNamingScheme()
			};

			// スキャン日時の付加をしないように、明示的に保存名を設定
			setting.FileNamingScheme.Add(new FixedStringCharacterNamingItem("Receipt", false));
			// The counter item follows the fixed "Receipt" text, so the saved names come from
			// these two items alone.
			setting.FileNamingScheme.Add(new CounterCharacterNamingItem(4, 1));

			return setting;
		}

		private void actionButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			var button = sender as System.Windows.Controls.Button;
			var data = button?.Tag as DcpAction;

			// The button's Tag is expected to hold the DcpAction bound to that list entry.
			this.ShowActionView(data.ActionTypeId);
		}

		public event EventHandler GoBack;

		private void helpButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Photo mode support counts as false when the controller, project manager or device
			// capabilities are null.
			ApplicationUtility.ShowHelpOnBrowser(scanController?.ProjectManager?.DevCap?.IsSupportPhotoMode ?? false);
		}

		private void Back_Button_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			GoBack?.Invoke(sender, e);
		}

		private void Arrange_Action_Clicked(object sender, System.Windows.RoutedEventArgs e)
		{
			doSetting = true;
			var view = new AppSettingView(this.scanController, false);
			view.Owner = System.Windows.Window.GetWindow(this);
			// The same flow as settingsButton_Click, except that the dialog opens on the
			// destination settings tab.
			view.SetDestinationSettingTabSelected();
			var ret = view.ShowDialog();
			// Actions are reloaded on the controller before the view model is rebuilt, so the new
			// list comes from the updated settings; a cancelled dialog leaves the list unchanged.
			if (ret == true)
			{
				this.scanController.InitializeAction();
				this.InitializeViewModel();
			}
			doSetting = false;
		}

		private void settingsButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			doSetting = true;
			var view = new AppSettingView(this.scanController, false);
			view.Owner = System.Windows.Window.GetWindow(this);
			var ret = view.ShowDialog();
			if (ret == true)
			{
				this.scanController.InitializeAction();
				this.InitializeViewModel();
			}
			doSetting = false;
		}

		private void receiptButton_Click(object sender, RoutedEventArgs e)
		{
			this.ShowActionView(TransferReceiptAction.ReceiptID);
		}

		/// <summary>
		/// Returns -1 when the license path stops the send, otherwise the result of
		/// SendtoReceiptManager after the main window has been closed silently.
		/// </summary>
		internal async Task<int> SendtoReceiptManagerWithActivate()//Activate App When Send receiptToReceipt
		{
				if (LicenseManager.Instance.IsReceiptShowTrialInfo)//show Receiptinfo 
				{
					//LicStart
					if (LicenseManager.Instance.CanReceiptTrialStart)//TrialStartLic
					{
						var isLicenseStart = false;
						// The trial start dialog is shown modally through the dispatcher, and
						// isLicenseStart is read only after Invoke returns.
						Application.Current.Dispatcher.Invoke(() =>
						{
							ScanManager.View.StartTrialReceiptManager s = new ScanManager.View.StartTrialReceiptManager();
							s.Owner = Window.GetWindow(this);
							var ret = s.ShowDialog();
							if (ret == true)
							{
								//Licenseスタートボタンが押下された
								isLicenseStart = true;
							}
						});

						// If the user declines to start the trial, control falls through to the
						// final return of -1.
						if (isLicenseStart)
						{
							int ret = await SendtoReceiptManager();
							((App.Current.MainWindow as ScanManagerNavigationWindow)).SilentClose();
							return ret;
						}
					}
					else
					{
						// This path does not send anything itself; the trial panel's GoNext event
						// later calls SendtoReceiptManager through TrialWindow_GoNext, and GoBack
						// hides the panels again.
						TrialReceiptManagementpanel.Visibility = Visibility.Visible;
						disablePanel.Visibility = Visibility.Visible;
						return -1;
					}
				}
				else
				{
					if (LicenseManager.Instance.ReceiptLicenseStatus == LicenseState.Invalidated)//无效
					{
						// The send goes on only when the message box call returns true; the
						// activate-limited and unknown states follow the same rule below.
						if (!LicenseManager.Instance.ShowInvalidatedErrorMessage(Window.GetWindow(this), false))
						{
							return -1;
						}
					}
					else if (LicenseManager.Instance.ReceiptLicenseStatus == LicenseState.ActivateLimited ||
						LicenseManager.Instance.ReceiptLicenseStatus == LicenseState.Unknown)
					{
						if (!LicenseManager.Instance.ShowActivateLimitedErrorMessage(Window.GetWindow(this), false))
						{
							return -1;
						}
					}

					int ret = await SendtoReceiptManager();
					((App.Current.MainWindow as ScanManagerNavigationWindow)).SilentClose();
					return ret;
				}
				return -1;
		}

		private void TrialWindow_GoBack(object sender, EventArgs e)
		{
			TrialReceiptManagementpanel.Visibility = Visibility.Collapsed;
			disablePanel.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// This is an async void event handler, so any exception from the send is not returned to
		/// the trial panel.
		/// </summary>
		private async void TrialWindow_GoNext(object sender, EventArgs e)
		{
			await SendtoReceiptManager();
			((App.Current.MainWindow as ScanManagerNavigationWindow)).SilentClose();
		}

		internal async Task<int> SendtoReceiptManager()
		{
			List<TargetFileInfo> targetFiles = new List<TargetFileInfo>();
			TransferReceiptAction action = new TransferReceiptAction();
			// File moves run on a worker thread, and targetFiles is read only after this task has
			// been awaited.
			await Task.Run(() =>
			{
				SaveController.RotateBeforeSave(this.Database);
				string outputPath = Path.Combine(Path.GetTempPath(), @"MIVOLIX\ScannedReceipt", Path.GetRandomFileName());
				// Each send writes into its own random folder under the temp path.
				Directory.CreateDirectory(outputPath);

				for (var i = 0; i < this.Database.ItemCount; ++i)
				{
					var file = this.Database.GetImageFile(i);

					// Files are renamed by the loop index, so the first front image becomes
					// Image00000 plus its extension.
					string newfileName = "Image" + i.ToString("00000");
					string newFileExt = GetCurrentExtension(file.FileName, Database.images[i].OriginalFileName);
					if (String.IsNullOrEmpty(newFileExt))
						newFileExt = ".png";

					string filenamepng = newfileName + newFileExt;
					FileInfo info = new FileInfo(file.FileName.ToString());
					// An IOException is retried at most three times with a 200 ms pause, and the
					// target path is added after the loop whether or not a move succeeded.
					for (int tryMoveTempFileCount = 0; tryMoveTempFileCount < 3; tryMoveTempFileCount++)
					{
						try
						{
							info.MoveTo(outputPath + @"\" + filenamepng);
						}
						catch (IOException)
						{
							// IOException で失敗した場合は施行リトライ
							Thread.Sleep(200);
							continue;
						}
						break;
					}

					targetFiles.Add(new TargetFileInfo(outputPath + @"\" + filenamepng));

					var tempFile = Database.GetImageProperty(i, "GrayImagePath") as String;
					if (!String.IsNullOrEmpty(tempFile))
					{
						FileInfo infoGray = new FileInfo(tempFile.ToString());
						string filenameGray = newfileName + "_g" + Path.GetExtension(tempFile);
						// The gray image is copied rather than moved, and it gets the same base
						// name with an _g suffix.
						infoGray.CopyTo(outputPath + @"\" + filenameGray);
						targetFiles.Add(new TargetFileInfo(outputPath + @"\" + filenameGray));
					}

					// 対応する裏面ファイルの処理
					var paperIndex = Database.GetImageProperty(i, "PaperIndex");
					// Looks only at later items for the first one with the same PaperIndex and
					// treats it as the back side of item i.
					for (int j = i + 1; j < this.Database.ItemCount; j++)
					{
						var propertyPaperIndex = Database.GetImageProperty(j, "PaperIndex");
						if ((int)paperIndex == (int)propertyPaperIndex)
						{
							var file2 = this.Database.GetImageFile(j);

							FileInfo info2 = new FileInfo(file2.FileName.ToString());

							string fileExtBack = GetCurrentExtension(file2.FileName, Database.images[j].OriginalFileName);
							if (string.IsNullOrEmpty(fileExtBack))
								fileExtBack = ".png";

							string filename = newfileName + "_b" + fileExtBack;
							info2.MoveTo(outputPath + @"\" + filename);
							targetFiles.Add(new TargetFileInfo(outputPath + @"\" + filename));
							// Removing item j lowers ItemCount, so the outer loop never visits the
							// back side; for items A and A's back, then B and B's back, the output
							// is Image00000, Image00000_b, Image00001, Image00001_b.
							Database.RemoveAt(j);
							break;
						}
					}
				}
			});

			// Transfer
			using (TransferController controller = new TransferController(Application.Current.MainWindow, this.Database, scanController.ProjectManager, CreateReceiptTransferSaveSetting()))
			{
				return await controller.FileTransfertoReceiptManager(Application.Current.MainWindow, action, viewModel, targetFiles);
			}
		}

		/// <summary>
		/// Keeps the file's own extension only when FileName equals OriginalFileName exactly; for
		/// example, "a.jpg" against "a.jpg" gives ".jpg", while any difference gives ".png".
		/// </summary>
		private string GetCurrentExtension(string FileName, String OriginalFileName)
		{
			var fileExt = String.Empty;
			if (string.Equals(FileName, OriginalFileName))
			{
				fileExt = Path.GetExtension(FileName);
			}
			else
			{
				fileExt = ".png";
			}
			return fileExt;
		}

		/// <summary>
		/// This is async void, so the finally block restores the cursor only after the awaited
		/// receipt send has finished.
		/// </summary>
		internal async void ShowActionView(Guid actionTypeId)
		{
			try
			{
				Cursor = Cursors.Wait;

				// The id is stored before any checks, so FocusToAction selects this action next
				// time even when the branch below stops early.
				AppGlobalSettings.Instance.DefaultTransferActionId = actionTypeId.ToString();

				// An id that matches none of the branches leaves actionView null and nothing is
				// navigated.
				Page actionView = null;
				if (MailTypeId == actionTypeId)
				{
					actionView = new MailView(Database, scanController.ProjectManager, actionTypeId, EditMode);
				}
				else if (FolderTypeId == actionTypeId)
				{
					actionView = new SaveFolderView(Database, actionTypeId, scanController.ProjectManager, EditMode);
				}
				else if (PrintTypeId == actionTypeId)
				{
					try
					{
						actionView = new PrintView(Database, actionTypeId, scanController.ProjectManager, EditMode);
						var view = actionView as PrintView;
						// The null-conditional check reaches the install message only when the
						// page exists and reports the action as not enabled.
						if (view?.IsEnableAction() == false)
						{
							view.ShowInstallMessage(Window.GetWindow(this));
							return;
						}
					}
					catch (Exception ex)
					{
						App.WriteLogToFile("fali to create control:" + ex.ToString());
						return;
					}
				}
				else if (TransferReceiptAction.ReceiptID == actionTypeId)
				{
					// Any nonzero result, including -1 from a license path, leads to the analytics
					// event below.
					if (await SendtoReceiptManagerWithActivate() != 0)
					{
						App.GA_LabelScanner = AppGlobalSettings.Instance.LastSelectedScannerDSName ?? GALabel.SCANNER_UNKNOWN;
						try
						{
							// If the stored address is null, Equals throws and the catch records
							// the connection as unknown.
							if (AppGlobalSettings.Instance.LastSelectedScannerAddress.Equals("USB"))
							{
								App.GA_LabelConnection = GALabel.CONNECTION_USB;
							}
							else if (AppGlobalSettings.Instance.IsLastSelectedScannerAddedByIPAddress)
							{
								App.GA_LabelConnection = GALabel.CONNECTION_WIFI_IPADDR;
							}
							else
							{
								App.GA_LabelConnection = GALabel.CONNECTION_WIFI;
							}
						}
						catch (Exception)
						{
							App.GA_LabelConnection = GALabel.CONNECTION_UNKNOWN;
						}
						try
						{
							string destinationType = GALabel.DESTINATION_RECEIPTMANAGER;
							//ここでレシートプロスペクションプレビュー試用中のライセンス判定をおこなう
							if (LicenseManager.Instance.AppSelectedScannerReceiptLicense.IsInTrial)
							{
								destinationType += "-Trial";
							}

							AnalyticsDestinationInfo info = new AnalyticsDestinationInfo()
							{
								Model = App.GA_LabelScanner,
								Connection = App.GA_LabelConnection,
								DestinationType = destinationType,
								FileType = "",
								SettingType = "",
								DestinationCount = this.Database.ItemCount
							};
							GoogleAnalytics4Manager.GetInstance().SendDestination(info, true);
						}
						catch { }
					}
					return;
				}
				else if (DropBoxView.dropboxActionGuid == actionTypeId)
				{
					actionView = new DropBoxView(Database, scanController.ProjectManager, EditMode);
				}
				else if (GoogledriveView.GoogleDriveActionGUID == actionTypeId)
				{
					actionView = new GoogledriveView(Database, scanController.ProjectManager, EditMode);
				}
				else if (GmailView.GmailActionGUID == actionTypeId)
				{
					actionView = new GmailView(Database, scanController.ProjectManager, EditMode);
				}
				else if (EvernoteView.evernoteActionGuid == actionTypeId)
				{
					actionView = new EvernoteView(Database, scanController.ProjectManager, EditMode);
					var view = actionView as EvernoteView;
					if (view?.IsEnableAction() == false)
					{
						MessageBox.Show(
						System.Windows.Window.GetWindow(this),
						ScanManager.Properties.Resources.MESSAGE_INSTALL_EVERNOTE,
						ScanManager.Properties.Resources.String_AppName,
						MessageBoxButton.OK,
						MessageBoxImage.Information,
						MessageBoxResult.OK,
						ProjectUtility.GetMessageBoxOptions());
						return;
					}
				}
				else if (OCRView.ExcelTypeId == actionTypeId)
				{
					// When the office OCR support flag is false, the user must accept the download
					// prompt before the OCR page opens; the three branches below repeat this
					// check.
					if (!OcrEngineConfiguration.Instance.IsNuanceOfficeSupported && 
							!scanController.ShowDownloadConfirmation(Window.GetWindow(this)))
					{
						return;
					}
					actionView = new OCRView(Database, OCRView.OCRMode.ocrExcel, actionTypeId, scanController.ProjectManager, EditMode);
				}
				else if (OCRView.WordTypeId == actionTypeId)
				{
					if (!OcrEngineConfiguration.Instance.IsNuanceOfficeSupported && 
							!scanController.ShowDownloadConfirmation(Window.GetWindow(this)))
					{
						return;
					}
					actionView = new OCRView(Database, OCRView.OCRMode.ocrWord, actionTypeId, scanController.ProjectManager, EditMode);
				}
				else if (OCRView.PowerPointTypeId == actionTypeId)
				{
					if (!OcrEngineConfiguration.Instance.IsNuanceOfficeSupported && 
							!scanController.ShowDownloadConfirmation(Window.GetWindow(this)))
					{
						return;
					}
					actionView = new OCRView(Database, OCRView.OCRMode.ocrPowerPoint, actionTypeId, scanController.ProjectManager, EditMode);
				}
				else if (OCRView.SearchablePDFTypeId == actionTypeId)
				{
					if (!OcrEngineConfiguration.Instance.IsNuanceOfficeSupported && 
							!scanController.ShowDownloadConfirmation(Window.GetWindow(this)))
					{
						return;
					}
					actionView = new OCRView(Database, OCRView.OCRMode.ocrSearchablePDF, actionTypeId, scanController.ProjectManager, EditMode);
				}
				else if (OneDriveView.OneDriveActionGuid == actionTypeId)
				{
					actionView = new OneDriveView(Database, scanController.ProjectManager, EditMode);
				}

				// 画面遷移
				if (actionView != null)
				{
					// doSaving is set before navigation so the flag is already true when the
					// action page takes over.
					this.doSaving = true;
					(System.Windows.Application.Current.MainWindow as ScanManagerNavigationWindow)?.NavigationService.Navigate(actionView);
				}
			}
			finally
			{
				this.Cursor = null;
			}
		}

        private void SimpleActionList_KeyDown(object sender, KeyEventArgs e)
        {
			// Enter on the list opens the selected action, the same as clicking its button.
			if(e.Key == Key.Return)
            {
				var action = SimpleActionList.SelectedItem as DcpAction;
				if(action != null)
                {
					ShowActionView(action.ActionTypeId);
                }
            }
        }

		public void FocusToAction()
        {
			if(SimpleActionList.HasItems)
            {
				// The first item is the fallback when no item matches the stored default action
				// id.
				var action = SimpleActionList.Items.GetItemAt(0) as DcpAction;
				var defaultActionId = AppGlobalSettings.Instance.DefaultTransferActionId;
				foreach (var item in SimpleActionList.Items)
                {
					var tempAction = item as DcpAction;
					// The match ignores case because the stored id is a string and the type id is
					// formatted with Guid.ToString.
					if (defaultActionId.Equals(tempAction.ActionTypeId.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
						action = tempAction;
						break;
                    }
                }
				// ContainerFromItem returns null until the list has generated the item's
				// container, and then nothing is selected or focused.
				var presenter = SimpleActionList.ItemContainerGenerator.ContainerFromItem(action) as ListBoxItem;
				if(presenter != null)
                {
					presenter.IsSelected = true;
					presenter.Focus();
                }
			}
        }

		private ObservableCollection<DcpAction> CreateActionCollection(IEnumerable<DcpAction> actions)
		{
			var availableActions = new ObservableCollection<DcpAction>();

			var ocrSupported = OcrEngineConfiguration.Instance.IsNuanceOcrSupported;

			foreach (var orgAction in actions)
			{
				// The receipt action is dropped whenever the receipt function is not available
				// under the current license.
				if (!LicenseManager.Instance.IsReceiptFunctionAvailable &&
					(TransferReceiptAction.ReceiptID == orgAction.ActionTypeId))
				{//unavailable Receipt Action
					continue;
				}

				if (!ocrSupported)
				{
					// Only the Excel, Word and PowerPoint actions are hidden here; the searchable
					// PDF action stays in the list and is checked in ShowActionView.
					if ((OCRView.ExcelTypeId == orgAction.ActionTypeId) ||
						(OCRView.WordTypeId == orgAction.ActionTypeId) ||
						(OCRView.PowerPointTypeId == orgAction.ActionTypeId)
						)
					{
						continue;
					}
				}

				// Actions that pass both checks keep the order in which the controller supplied
				// them.
				availableActions.Add(orgAction);
			}

			return availableActions;
		}

		static bool IsOfficePluginConfirmationRequired()
		{
			return true;
		}
	}
}
