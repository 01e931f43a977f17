using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DocumentCaptureCore;

namespace ScanManager
{
    /// <summary>
    /// Base of the destination (action) view models: the scanned pages, the save settings shown
    /// with them, whether the pages are also saved on this computer, and the progress of the save
    /// or transfer.
    /// </summary>
    public class ActionViewModelBase : ProgressInfoViewModel
    {
        private bool isNeedSave;

        public SaveSettingsControlViewModel saveSettingsViewModel { get; } = new SaveSettingsControlViewModel();

        public ImageDatabase Database { get; set; }

        /// <summary>Also save the pages on this computer.</summary>
        public bool IsNeedSave { get { return isNeedSave; } set { SetProperty(ref isNeedSave, value); } }

        /// <summary>
        /// The default save settings of this computer; without a settings file, the defaults for
        /// documents or for photos.
        /// </summary>
        public static SaveSetting CreateSaveSetting(bool isForDocument)
        {
            var path = ApplicationUtility.GetSaveSettingPath();
            return File.Exists(path) ? new SaveSetting(path) : new SaveSetting(isForDocument);
        }

        /// <summary>The destination's icon, shown with the progress.</summary>
        public void SetActionIcon(ActionManager actionManager)
        {
            try
            {
                var icon = new BitmapImage(new Uri(actionManager.Icon32File));
                icon.Freeze();
                ProgressIcon = icon;
            }
            catch
            {
                // A missing icon only leaves the progress without one.
            }
        }

        /// <summary>
        /// Saves the pages with the save settings; true when files were written.
        /// </summary>
        public async Task<bool> Save()
        {
            IsBusy = true;
            ProgressText = Properties.Resources.MESSAGE_SAVE_IN_PROGRESS;
            var save = new SaveController(saveSettingsViewModel.SaveSettings, Application.Current.MainWindow);
            save.PrefilterProgressChanged += OnProgressChanged;
            save.SaveProgressChanged += OnProgressChanged;
            try
            {
                var files = await save.DoBatchSave(Database, AppGlobalSettings.Instance.OpenFolderAfterSaving);
                return files != null && files.Count > 0;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            IsIndeterminateProgress = false;
            Progress = e.ProgressPercentage;
        }
    }
}
