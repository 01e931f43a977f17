/*
 * Shows the panel that sends scanned images to a Google Drive action, with a small view model for
 * its icon. Unlike the other action panels, the action itself is held by GoogleDriveActionControl
 * rather than by the view model. The constructor restores any saved action into that control and
 * gives the control the view model as its progress sink. The send button runs the transfer and
 * saves the action's settings only when the transfer returns 0.
 */
using DocumentCaptureCore;
using Mivolix.Action;
using Mivolix.Action.Googledrive;
using Mivolix.DocumentCapture.Action;
using GoogleDriveActionUI3;
using ScanManager.Properties;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ScanManager
{
    /// <summary>
    /// GoogleView.xaml の相互作用ロジック
    /// </summary>
    public partial class GoogledriveView : ActionViewBase
    {

        /// <summary>
        /// Taken from ActionFactory, so the view and the settings loader refer to the same action.
        /// </summary>
        public static readonly Guid GoogleDriveActionGUID = ActionFactory.gdActionGuid;

        private GoogledriveViewModel viewModel = new GoogledriveViewModel();
        private ProjectManager projectMgr;

        internal GoogledriveView(ImageDatabase database, ProjectManager projectManager, EditMode editmode)
        {
            projectMgr = projectManager;
            InitializeComponent();
            // Photo mode counts as unsupported when the device capability object is null.
            InitializeView(viewModel, database, previewControl, GoogleDriveActionGUID, false,editmode, projectManager.DevCap?.IsSupportPhotoMode ?? false);
            DataContext = viewModel;

            // Hides the directory, filename, file type and language icons in the shared
            // save-settings panel.
            ViewModel.saveSettingsViewModel.ShowDirectoryIcon = Visibility.Collapsed;
            ViewModel.saveSettingsViewModel.ShowFilenameIcon = Visibility.Collapsed;
            ViewModel.saveSettingsViewModel.ShowFiletypeIcon = Visibility.Collapsed;
            ViewModel.saveSettingsViewModel.languageIconVisibility = System.Windows.Visibility.Collapsed;

            // Both controls share one save-settings view model instance.
            saveSettingsControl.ViewModel = ViewModel.saveSettingsViewModel;
            saveSettingDirectory.ViewModel = ViewModel.saveSettingsViewModel;

            // A restored action goes into the control, not the view model. Without a settings
            // file, the control keeps whatever action it already has.
            if (System.IO.File.Exists(SpecialPath.GoogleDriveActionSettingPath()))
            {
                var action = new ActionFactory().Create(ActionFactory.gdActionGuid, SpecialPath.GoogleDriveActionSettingPath());
                GoogleDriveActionControl.Action = action as GoogleDriveActionImpl;
            }

            ActionManager actionManager = projectMgr.ActionDataStore.GetActionManager(ActionFactory.gdActionGuid);
            if (actionManager != null)
            {
                ViewModel.ActionIconImagePath = actionManager.Icon48File;
                ViewModel.SetActionIcon(actionManager);
            }

            // The control reports its progress through this view model.
            GoogleDriveActionControl.ProgressInfo = viewModel;
        }

        /// <summary>
        /// The setter resets DataContext, but GoogleDriveActionControl.ProgressInfo keeps the old
        /// instance.
        /// </summary>
        public GoogledriveViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                viewModel = value;
                DataContext = viewModel;
            }
        }

        /// <summary>
        /// The button is disabled for the whole send to block a second click while the transfer is
        /// awaited.
        /// </summary>
        private async void sendButton_Click(object sender, RoutedEventArgs e)
        {

            sendButton.IsEnabled = false;
            SaveFormat cacheSaveFormat = ViewModel.saveSettingsViewModel.SaveSettings.Format;
            if (!this.WillSave(ViewModel.saveSettingsViewModel.SaveSettings, viewModel.IsNeedSave))
            {
                sendButton.IsEnabled = true;
                return;
            }

            // The action is read from the control at click time. When it is null, nothing is sent
            // and the button is simply re-enabled.
            var action = GoogleDriveActionControl.Action;
            if (action != null)
            {
                using (var tc = new TransferController(Window.GetWindow(this), viewModel.Database, projectMgr, ViewModel.saveSettingsViewModel.SaveSettings))
                {
                    var result = await tc.DoAction(
                        Window.GetWindow(this),
                        action,
                        viewModel,
                        ViewModel.saveSettingsViewModel.SaveSettings,
                        viewModel.IsNeedSave);
                    // Only a result of 0 writes the settings file and calls DidAction with the
                    // format captured before the transfer.
                    if (result == 0)
                    {
                        action.Save(SpecialPath.GoogleDriveActionSettingPath());
                        DidAction(cacheSaveFormat, viewModel.IsNeedSave);
                    }
                }
            }
            sendButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Cloud用のViewModel
    /// </summary>
    public class GoogledriveViewModel : ActionViewModelBase
    {
        private string iconpath;

        /// <summary>
        /// Assigns no action, because the action lives in GoogleDriveActionControl.
        /// </summary>
        public GoogledriveViewModel()
        {
        }

        public string ActionIconImagePath
        {
            get
            {
                return iconpath;
            }
            set
            {
                iconpath = value;
                RaisePropertyChanged("ActionIconImagePath");
            }

        }
    };
}
