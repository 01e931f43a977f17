/*
 * Saves receipt images from the receipt database to files. A controller loads the stored save
 * settings, wraps their naming scheme in FileNamingScheme2 and sets the format to BMP. SaveImage
 * builds an image database for the chosen receipts and shows the save dialog. If the dialog is
 * confirmed, it calls Save, which writes through SaveController2 either one batch per receipt or a
 * single batch for all images. Progress goes to the IProgress passed to SaveImage; the controller
 * keeps it only until that call finishes.
 */
namespace DralaNia
{
	using ReceiptDB;

	using ScanManager;

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows;

	using static DralaNia.View.SaveImageDialog;

	using ProgressInfo = DralaNia.ViewModel.ProgressInfo;

	public class ReceiptSaveController
	{
		public static string SaveSettingPath => ScanManager.ApplicationUtility.GetSaveSettingPath();
		public static ScanManager.SaveSetting CreateSaveSetting()
		{
			ScanManager.SaveSetting? ss = null;
			if (File.Exists(SaveSettingPath))
			{
				ss = new( SaveSettingPath);
			}
			else
			{
				ss = new();
			}
			return ss;
		}

		/// <summary>
		/// Loads every image of one receipt and applies its stored rotation. It also tags the image
		/// with the receipt under the "Receipt" property. An image whose AddImage returns false is
		/// skipped and gets neither rotation nor tag.
		/// </summary>
		public static ImageDatabase CreateImageDatabase(ReceiptDataBase dataBase, ReceiptDB.Model.ReceiptInfo receiptInfo)
		{
			var imageDatabase = new ImageDatabase();
			var imageInfos = dataBase.EnumReceiptImages(receiptInfo.Id);
			foreach (var imageInfo in imageInfos)
			{
				if (imageDatabase.AddImage(ReceiptUtility.ImageFilePath(imageInfo)))
				{
					var angle = ReceiptUtility.ConvertRotationDBtoAngle(imageInfo.RotateType);
					if (angle != 0)
					{
						// ItemCount - 1 is used as the index of the image just added.
						imageDatabase.DoImageTransform(imageDatabase.ItemCount - 1, new RotateCommandImpl(angle));
					}
					imageDatabase.SetImageProperty(imageDatabase.ItemCount - 1, "Receipt", receiptInfo);
				}
			}
			return imageDatabase;
		}
		/// <summary>
		/// Works like the single-receipt version but over a list of receipts. When setPropertyValue
		/// is given, every image is tagged with that value instead of its own receipt; Save passes
		/// the first receipt when writing a single batch.
		/// </summary>
		public static ImageDatabase CreateImageDatabase(ReceiptDataBase dataBase, List<ReceiptDB.Model.ReceiptInfo> receiptInfos, object setPropertyValue = null)
		{
			var imageDatabase = new ImageDatabase();
			foreach (var receiptInfo in receiptInfos)
			{
				var imageInfos = dataBase.EnumReceiptImages(receiptInfo.Id);
				foreach (var imageInfo in imageInfos)
				{
					if (imageDatabase.AddImage(ReceiptUtility.ImageFilePath(imageInfo)))
					{
						var angle = ReceiptUtility.ConvertRotationDBtoAngle(imageInfo.RotateType);
						if (angle != 0)
						{
							imageDatabase.DoImageTransform(imageDatabase.ItemCount - 1, new RotateCommandImpl(angle));
						}
						imageDatabase.SetImageProperty(imageDatabase.ItemCount - 1, "Receipt", setPropertyValue ?? receiptInfo);
					}
				}
			}
			return imageDatabase;
		}
		/// <summary>
		/// Returns true for null settings and for any non-PDF format. For PDF it returns the
		/// negation of CreateAll, which defaults to "true", so PDF gives false unless CreateAll is
		/// false. A value that does not parse leaves the result true.
		/// </summary>
		public static bool IsMultiPage(ScanManager.SaveSetting saveSetting)
		{
			var isMultiPage = true;
			if (saveSetting != null && saveSetting.Format == ScanManager.SaveFormat.PDF)
			{
				if (bool.TryParse(saveSetting.FileFormatSettings.GetData(ScanManager.SaveFormat.PDF, "CreateAll", "true"), out var createAll))
				{
					isMultiPage = !createAll;
				}
			}
			return isMultiPage;
		}


		public ScanManager.SaveSetting SaveSetting { get; protected set; }
		public System.Windows.Window Parent { get; protected set; }

		private ReceiptDataBase DataBase { get; set; }
		private ScanManager.FileNamingScheme OriginalFileNameScheme { get; set; }

		private IProgress<ProgressInfo> Progress { get; set; }

		private bool IsOpenFolderAfterSaving { get; set; }

		public ReceiptSaveController(Window parent, ReceiptDataBase dataBase)
		{
			this.Parent = parent;
			this.DataBase = dataBase;
			this.InitializeSaveSettingForThis();
			// If loading the global settings fails, the error is ignored and
			// IsOpenFolderAfterSaving stays false.
			try
			{
				DocumentCaptureCore.AppGlobalSettings.LoadFromXmlFile();
				this.IsOpenFolderAfterSaving = DocumentCaptureCore.AppGlobalSettings.Instance.OpenFolderAfterSaving;
			}
			catch { }
		}

		private void InitializeSaveSettingForThis()
		{
			this.SaveSetting = CreateSaveSetting();
			this.OriginalFileNameScheme = this.SaveSetting.FileNamingScheme;
			this.SaveSetting.FileNamingScheme = new FileNamingScheme2(this.OriginalFileNameScheme);
			// The format is set to BMP whatever format the saved settings held.
			this.SaveSetting.Format = ScanManager.SaveFormat.BMP;
		}

		public async Task SaveImage(List<ReceiptDB.Model.ReceiptInfo> receiptInfos, IProgress<ProgressInfo> progress)
		{
			this.Progress = progress;
			// This database only feeds the dialog, and imageSum counts its images. Save later
			// builds its own databases from the receipts.
			var imageDatabase = CreateImageDatabase(this.DataBase, receiptInfos);
			var imageSum = imageDatabase.ItemCount;
			var saveImageDialog = new View.SaveImageDialog(this.SaveSetting, imageDatabase);
			if (this.Parent != null)
			{
				saveImageDialog.Owner = System.Windows.Window.GetWindow(this.Parent);
			}
			var ret = saveImageDialog.ShowDialog();

			imageDatabase.PurgeCache();

			if (ret == true)
			{
				// The dialog result is nullable, so only an explicit true starts saving.
				await this.Save(receiptInfos, imageSum);
			}
			imageDatabase.Dispose();

			this.Progress = null;
		}

		public static int MulDiv(int number,  int numerator, int denominator)
		{
			// Multiplies in 64 bits before dividing so the product cannot overflow int; MulDiv(3,
			// 100, 8) = 300 / 8 = 37, truncated. A zero denominator throws.
			return (int) ((long) number * numerator / denominator);
		}

		public async Task Save(List<ReceiptDB.Model.ReceiptInfo> receiptInfos, int imageSum)
		{
			// The save controller is owned by App.Current.MainWindow, not Parent, and gets its own
			// FileNamingScheme2 built from the current settings' scheme.
			var sc = new SaveController2(this.SaveSetting, App.Current.MainWindow);
			try
			{
				var orgProgressInfo = new ProgressInfo
				{
					IsBusy = true,
					IsIndeterminateProgress = false,
					ProgressTitle = Properties.Resources.Progress_Processing,
					ProgressIcon = "../../Resources/btn_Rec_settings_Collection_bk.png",
				};
				this.Progress?.Report(orgProgressInfo);

				// In this mode each receipt is saved by its own DoBatchSave call.
				if (IsMultiPage(this.SaveSetting))
				{
					this.Progress?.Report(new ProgressInfo
					{
						ProgressTitle = Properties.Resources.Progress_Saving,
						ProgressText = $"{0} / {imageSum}"
					});
					var imageDBs = receiptInfos.Select((x, index) => new { index, ReceiptInfo = x });
					foreach (var ii in imageDBs)
					{
						var imageDatabase = CreateImageDatabase(this.DataBase, ii.ReceiptInfo);
						// Only the call for the receipt equal to the last one in the list may open
						// the folder after saving.
						await sc.DoBatchSave(imageDatabase, receiptInfos.Last().Equals(ii.ReceiptInfo) ? this.IsOpenFolderAfterSaving : false);
						imageDatabase.PurgeCache();
						var newProgressInfo = new ProgressInfo
						{
							ProgressText = $"{ii.index + 1} / {imageSum}",
							ProgressValue = MulDiv(ii.index + 1, 100, imageSum),
						};
						this.Progress?.Report(newProgressInfo);
						imageDatabase.Dispose();
					}
					this.Progress?.Report(new ProgressInfo
					{
						ProgressValue = 100
					});
					// Waits about 100 ms after the final 100 report, before finally clears the
					// busy state.
					await Task.Run(() => Task.Delay(100));
				}
				else
				{
					// In single-batch mode, the save controller's own progress events are
					// forwarded through the handlers below.
					sc.PrefilterProgressChanged += this.PrefilterProgressChangedEvent;
					sc.SaveProgressChanged += this.SaveProgressChangedEvent;
					// Every image is tagged with the first receipt. An empty list makes First
					// throw, and the catch below swallows that.
					var imageDatabase = CreateImageDatabase(this.DataBase, receiptInfos, receiptInfos.First());
					await sc.DoBatchSave(imageDatabase, this.IsOpenFolderAfterSaving);
					imageDatabase.PurgeCache();
					this.Progress?.Report(new ProgressInfo
					{
						ProgressValue = 100
					});
					await Task.Run(() => Task.Delay(100));
					imageDatabase.Dispose();
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// A finally block always runs, so the busy state is cleared after success or after
				// an error swallowed by the empty catch.
				this.Progress?.Report(new ProgressInfo
				{
					IsBusy = false
				});
			}
		}

		/// <summary>
		/// Each access creates a new delegate bound to this controller.
		/// </summary>
		public ProgressChangedEventHandler PrefilterProgressChangedEvent => new ProgressChangedEventHandler(this.OnPrefilterProgressChanged);
		public ProgressChangedEventHandler SaveProgressChangedEvent => new ProgressChangedEventHandler(this.OnSaveProgressChanged);

		/// <summary>
		/// Sets the title to the analyzing text, then forwards the percentage.
		/// </summary>
		private void OnPrefilterProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			this.Progress?.Report(new ProgressInfo
			{
				ProgressTitle = Properties.Resources.Progress_Analyzing
			});
			this.OnProgressChanged(sender, e);
		}

		private void OnSaveProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			this.Progress?.Report(new ProgressInfo
			{
				ProgressTitle = Properties.Resources.Progress_Saving
			});
			this.OnProgressChanged(sender, e);
		}

		private void OnProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			// Passes the event's percentage through unchanged as ProgressValue.
			this.Progress?.Report(new ProgressInfo
			{
				IsIndeterminateProgress = false,
				ProgressValue = e.ProgressPercentage
			});
		}

	}
}
