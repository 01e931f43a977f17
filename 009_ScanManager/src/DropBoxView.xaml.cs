/*
 * Runs the Dropbox send page. The constructor passes a DropBoxViewModel to the shared
 * ActionViewBase setup and hides the directory, filename, filetype and language icons of the save
 * settings. When a Dropbox settings file exists on disk, it builds the action from that file and
 * gives it to the settings control. The send button asks WillSave first, then runs the action
 * through a TransferController. Only on a zero result does it write the action's settings back to
 * the same path and call DidAction with the format captured before the transfer.
 */
using DropboxActionUI2;
using Mivolix.DropboxAction2;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ScanManager
{
	/// <summary>
	/// DropBoxView interaction logic
	/// </summary>
    public partial class DropBoxView : ActionViewBase
    {
        /// <summary>
        /// Created along with the view, so InitializeView and the bindings in the constructor
        /// always get an instance. Replacing it through the ViewModel setter rebinds DataContext
        /// only; the save-settings controls keep the instance bound in the constructor.
        /// </summary>
        DropBoxViewModel viewModel = new DropBoxViewModel();
        public static readonly Guid dropboxActionGuid = Mivolix.Action.Dropbox.ActionFactory.dropboxActionGuid;
        ProjectManager projectMgr = null;

        internal DropBoxView(ImageDatabase database, ProjectManager projectManager, EditMode editMode)
        {
            projectMgr = projectManager;
            InitializeComponent();

            this.InitializeView(viewModel, database, previewControl, dropboxActionGuid, false, editMode, projectManager.DevCap?.IsSupportPhotoMode ?? false);

            this.DataContext = viewModel;
            viewModel.saveSettingsViewModel.ShowDirectoryIcon = System.Windows.Visibility.Collapsed;
            viewModel.saveSettingsViewModel.ShowFilenameIcon = System.Windows.Visibility.Collapsed;
            viewModel.saveSettingsViewModel.ShowFiletypeIcon = System.Windows.Visibility.Collapsed;
            viewModel.saveSettingsViewModel.languageIconVisibility = System.Windows.Visibility.Collapsed;


            saveSettingsControl.ViewModel = viewModel.saveSettingsViewModel;
            this.saveSettingDirectory.ViewModel = viewModel.saveSettingsViewModel;

            // When there is no settings file, no action is assigned here, and the send handler
            // skips the transfer whenever the control's Action is null.
            if (System.IO.File.Exists(SpecialPath.DropboxActionSettingPath()))
            {
                Mivolix.Action.IAction action = new Mivolix.Action.Dropbox.ActionFactory().Create(dropboxActionGuid, SpecialPath.DropboxActionSettingPath());
                // The 'as' cast gives null if the factory returns an IAction of some other type.
                this.DropboxSettingControl.Action = action as Mivolix.DropboxAction2.DropboxActionImpl;
            }

            var dbAmgr = projectMgr.ActionDataStore.GetActionManager(Mivolix.Action.Dropbox.ActionFactory.dropboxActionGuid);
            {
                // Without a registered action manager, the icon path and action icon stay unset.
                if (dbAmgr != null)
                {
                    this.ViewModel.ActionIconImagePath = dbAmgr.Icon48File;

                    this.ViewModel.SetActionIcon(dbAmgr);
                }
            }

            // The view model is also the object the settings control reports progress to.
            this.DropboxSettingControl.ProgressInfo = viewModel;
        }

        public DropBoxViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
            set
            {
                viewModel = value;
                this.DataContext = viewModel;
            }
        }

        #region Event Handling

        private async void sendButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled for the whole await so a second click cannot start another transfer; both
            // the cancel return and the normal end turn it back on.
            sendButton.IsEnabled = false;

            // DoActionを実行してから保存されずにクリアされてしまう可能性があるため保存設定のフォーマットを保持しておきます
            SaveFormat cacheSaveFormat = this.viewModel.saveSettingsViewModel.SaveSettings.Format;

            if (!this.WillSave(this.viewModel.saveSettingsViewModel.SaveSettings, viewModel.IsNeedSave))
            {
                // ユーザーがCancelした場合
                sendButton.IsEnabled = true;
                return;
            }

            DropboxActionImpl action = this.DropboxSettingControl.Action;
            if (action != null)
            {
                using (var tc = new TransferController(Window.GetWindow(this), viewModel.Database, projectMgr, this.viewModel.saveSettingsViewModel.SaveSettings))
                {
                    var result = await tc.DoAction(Window.GetWindow(this), action, this.viewModel, this.viewModel.saveSettingsViewModel.SaveSettings, viewModel.IsNeedSave);
                    if (result == 0)
                    {
                        // Settings are written only after a transfer that returns 0, so a failed
                        // send leaves the file on disk unchanged.
                        action.Save(SpecialPath.DropboxActionSettingPath());
                        this.DidAction(cacheSaveFormat, viewModel.IsNeedSave);
                    }
                }
            }

            sendButton.IsEnabled = true;
        }

        #endregion
    }
}
