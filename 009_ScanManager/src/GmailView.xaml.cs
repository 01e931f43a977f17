/*
 * Sends the scanned pages of an image database with the Gmail action. The constructor wires one
 * view model to the preview and to both save-settings controls, loads any saved Gmail settings
 * into the settings control, and gives that control the view model for progress. A send runs
 * through TransferController only when the save settings allow it, and only a zero result is
 * recorded with DidAction.
 */
using Mivolix.DocumentCapture.Action;
using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace ScanManager
{
    /// <summary>
    /// Sends the scanned pages with Gmail. The Gmail settings (recipients, subject, kept
    /// addresses) are read from gmail.config; the Gmail action writes them back after a send.
    /// </summary>
    public partial class GmailView : ActionViewBase
    {
        /// <summary>
        /// Computed once, when the type is first used, by creating one action object just to read
        /// its type id.
        /// </summary>
        public static readonly Guid GmailActionGUID = new GmailActionImpl().TypeId;

        private readonly ActionViewModelBase viewModel = new ActionViewModelBase();
        private readonly ProjectManager projectMgr;

        internal GmailView(ImageDatabase database, ProjectManager projectManager, EditMode editmode)
        {
            projectMgr = projectManager;
            // Must come before InitializeView, which is handed previewControl, a field that only
            // the markup fills in.
            InitializeComponent();
            InitializeView(viewModel, database, previewControl, GmailActionGUID, false, editmode, projectManager.DevCap?.IsSupportPhotoMode ?? false);
            DataContext = viewModel;

            viewModel.saveSettingsViewModel.ShowDirectoryIcon = Visibility.Collapsed;
            // Both save controls get the same settings view model, so a change made in one shows
            // in the other.
            saveSettingsControl.ViewModel = viewModel.saveSettingsViewModel;
            saveSettingDirectory.ViewModel = viewModel.saveSettingsViewModel;

            var settingPath = SpecialPath.GmailActionSettingPath();
            if (File.Exists(settingPath))
            {
                try
                {
                    using (var reader = new StreamReader(settingPath))
                    {
                        GmailSettingControl.Action = (GmailActionImpl)new XmlSerializer(typeof(GmailActionImpl)).Deserialize(reader);
                    }
                }
                catch (Exception e)
                {
                    // A settings file that cannot be read leaves the empty settings of a first send.
                    App.WriteLogToFile("fail to read gmail.config " + e.Message);
                }
            }

            var actionManager = projectMgr.ActionDataStore?.GetActionManager(GmailActionGUID);
            if (actionManager != null)
            {
                viewModel.SetActionIcon(actionManager);
            }
            GmailSettingControl.ProgressInfo = viewModel;
        }

        private async void sendButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first so a second click cannot start another send while the await below is
            // pending. The format is read before the send so DidAction gets the value chosen at
            // the click.
            sendButton.IsEnabled = false;
            var saveSettings = viewModel.saveSettingsViewModel.SaveSettings;
            SaveFormat cacheSaveFormat = saveSettings.Format;
            if (WillSave(saveSettings, viewModel.IsNeedSave))
            {
                using (var tc = new TransferController(Window.GetWindow(this), viewModel.Database, projectMgr, saveSettings))
                {
                    var result = await tc.DoAction(Window.GetWindow(this), GmailSettingControl.Action, viewModel, saveSettings, viewModel.IsNeedSave);
                    // Zero is the only result treated as success; any other value skips DidAction.
                    if (result == 0)
                    {
                        DidAction(cacheSaveFormat, viewModel.IsNeedSave);
                    }
                }
            }
            // Also reached when WillSave declines, so the button comes back after a skipped send
            // too.
            sendButton.IsEnabled = true;
        }
    }
}
