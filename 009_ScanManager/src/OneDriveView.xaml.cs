/*
 * Runs the OneDrive send page and mirrors the Dropbox view step by step. The constructor sets up
 * the shared ActionViewBase with a OneDriveViewModel and hides all four save-setting icons. If a
 * OneDrive settings file exists, it loads the action from that file into the settings control, and
 * it takes the icon from the registered action manager. On send, WillSave must agree first. The
 * action then goes through a TransferController. Only a zero result saves the action's settings
 * back to disk and calls DidAction with the format cached beforehand.
 */
using Mivolix.OneDriveAction2;
using OneDriveActionUI3;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ScanManager
{
	/// <summary>
	/// OneDriveView interaction logic
	/// </summary>
    public partial class OneDriveView : ActionViewBase
    {
        OneDriveViewModel viewModel = new OneDriveViewModel();
        /// <summary>
        /// Fixed factory GUID used both to create the action from its settings file and to look up
        /// its action manager.
        /// </summary>
        public static readonly Guid OneDriveActionGuid = Mivolix.Action.OneDrive.ActionFactory.OneDriveActionGuid;
        ProjectManager projectMgr = null;

        internal OneDriveView(ImageDatabase database, ProjectManager projectManager, EditMode editmode)
        {
            projectMgr = projectManager;

            InitializeComponent();

            // Passes false for the flag that the mail and print views pass as true.
            this.InitializeView(viewModel, database, previewControl, OneDriveActionGuid, false, editmode, projectManager.DevCap?.IsSupportPhotoMode ?? false);

            this.DataContext = viewModel;
            this.ViewModel.saveSettingsViewModel.ShowDirectoryIcon = System.Windows.Visibility.Collapsed;
            this.ViewModel.saveSettingsViewModel.ShowFilenameIcon = System.Windows.Visibility.Collapsed;
            this.ViewModel.saveSettingsViewModel.ShowFiletypeIcon = System.Windows.Visibility.Collapsed;
            this.ViewModel.saveSettingsViewModel.languageIconVisibility = System.Windows.Visibility.Collapsed;

            saveSettingsControl.ViewModel = this.ViewModel.saveSettingsViewModel;
            this.saveSettingDirectory.ViewModel = this.ViewModel.saveSettingsViewModel;

            // Without this file the settings control gets no action here, and sending skips the
            // transfer while its Action stays null.
            if (System.IO.File.Exists(SpecialPath.OneDriveActionSettingPath()))
            {
                Mivolix.Action.IAction action = new Mivolix.Action.OneDrive.ActionFactory().Create(Mivolix.Action.OneDrive.ActionFactory.OneDriveActionGuid, SpecialPath.OneDriveActionSettingPath());
                // The 'as' cast leaves Action null if the factory returns a different IAction
                // type.
                this.OneDriveSettingControl.Action = action as Mivolix.OneDriveAction2.OneDriveActionImpl;
            }

            var oneAmgr = projectMgr.ActionDataStore.GetActionManager(Mivolix.Action.OneDrive.ActionFactory.OneDriveActionGuid);
            {
                // Both the icon path and SetActionIcon depend on the manager; when it is missing,
                // neither is set.
                if (oneAmgr != null)
                {
                    this.ViewModel.ActionIconImagePath = oneAmgr.Icon48File;

                    this.ViewModel.SetActionIcon(oneAmgr);
                }
            }

            // The settings control reports progress into the view model bound to this page.
            this.OneDriveSettingControl.ProgressInfo = viewModel;
        }

        public OneDriveViewModel ViewModel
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
            // Kept disabled across the await so repeated clicks cannot overlap transfers; the
            // cancel path and the normal end both re-enable it.
            sendButton.IsEnabled = false;

            // DoActionを実行してから保存されずにクリアされてしまう可能性があるため保存設定のフォーマットを保持しておきます
            SaveFormat cacheSaveFormat = this.ViewModel.saveSettingsViewModel.SaveSettings.Format;

            if (!this.WillSave(this.ViewModel.saveSettingsViewModel.SaveSettings, viewModel.IsNeedSave))
            {
                // ユーザーがCancelした場合
                sendButton.IsEnabled = true;
                return;
            }

            Mivolix.OneDriveAction2.OneDriveActionImpl action = this.OneDriveSettingControl.Action;
            if (action != null)
            {
                using (var tc = new TransferController(Window.GetWindow(this), viewModel.Database, projectMgr, this.ViewModel.saveSettingsViewModel.SaveSettings))
                {
                    var result = await tc.DoAction(Window.GetWindow(this), action, this.viewModel, this.ViewModel.saveSettingsViewModel.SaveSettings, viewModel.IsNeedSave);
                    if (result == 0)
                    {
                        // Settings are saved only after a successful transfer, so a failed or
                        // non-zero result leaves the stored file as it was.
                        action.Save(SpecialPath.OneDriveActionSettingPath());
                        this.DidAction(cacheSaveFormat, viewModel.IsNeedSave);
                    }
                }
            }

            sendButton.IsEnabled = true;
        }

        #endregion

    }
}
