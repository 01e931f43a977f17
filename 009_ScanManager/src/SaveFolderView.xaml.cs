using System;
using System.Windows;

namespace ScanManager
{
    /// <summary>
    /// Saves the scanned pages to a folder on this computer, with the file name, type and folder
    /// of the save settings (which are kept for the next time).
    /// </summary>
    public partial class SaveFolderView : ActionViewBase
    {
        private readonly ActionViewModelBase viewModel = new ActionViewModelBase();

        internal SaveFolderView(ImageDatabase database, Guid actionID, ProjectManager projectManager, EditMode editmode)
        {
            InitializeComponent();
            InitializeView(viewModel, database, previewControl, actionID, true, editmode, projectManager.DevCap?.IsSupportPhotoMode ?? false);
            DataContext = viewModel;

            saveSettingsControl.ViewModel = viewModel.saveSettingsViewModel;
            saveSettingDirectory.ViewModel = viewModel.saveSettingsViewModel;

            var actionManager = projectManager.ActionDataStore?.GetActionManager(actionID);
            if (actionManager != null)
            {
                viewModel.SetActionIcon(actionManager);
            }
        }

        private async void saveButton_Click(object sender, RoutedEventArgs e)
        {
            saveButton.IsEnabled = false;
            var saveSettings = viewModel.saveSettingsViewModel.SaveSettings;
            // Kept before saving, as the other destinations do.
            SaveFormat cacheSaveFormat = saveSettings.Format;
            if (WillSave(saveSettings, true) && await viewModel.Save())
            {
                DidAction(cacheSaveFormat, true);
            }
            saveButton.IsEnabled = true;
        }
    }
}
