/*
 * Runs the mail send page. The constructor uses the caller's action ID, and it hides only the
 * directory icon, so filename and filetype stay visible. Unlike the Dropbox and OneDrive views, it
 * reads no settings file. Each click builds a new MailActionImpl with a fresh account setting,
 * manual sending and an empty body, then runs it through a TransferController. DidAction is called
 * with the pre-transfer format when DoAction returns zero.
 */
using Mivolix.Action;
using Mivolix.Mail;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ScanManager
{
	/// <summary>
	/// MailView interaction logic
	/// </summary>
    public partial class MailView : ActionViewBase
    {
        MailViewModel viewModel = new MailViewModel();
        ProjectManager projectMgr = null;

        /// <summary>
        /// The action ID comes from the caller rather than a fixed factory GUID, and InitializeView
        /// is passed true where the Dropbox and OneDrive views pass false.
        /// </summary>
        internal MailView(ImageDatabase database, ProjectManager projectManager, Guid actionID, EditMode editmode)
        {
            projectMgr = projectManager;

            InitializeComponent();

            this.InitializeView(viewModel, database, previewControl, actionID, true, editmode, projectManager.DevCap?.IsSupportPhotoMode ?? false);

            this.DataContext = viewModel;
            this.ViewModel.saveSettingsViewModel.ShowDirectoryIcon = System.Windows.Visibility.Collapsed;
            saveSettingsControl.ViewModel = this.ViewModel.saveSettingsViewModel;
            this.saveSettingDirectory.ViewModel = this.ViewModel.saveSettingsViewModel;
        }

        public MailViewModel ViewModel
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
            sendButton.IsEnabled = false;

            // DoActionを実行してから保存されずにクリアされてしまう可能性があるため保存設定のフォーマットを保持しておきます
            SaveFormat cacheSaveFormat = this.ViewModel.saveSettingsViewModel.SaveSettings.Format;

            if (!this.WillSave(this.ViewModel.saveSettingsViewModel.SaveSettings, viewModel.IsNeedSave))
            {
                // ユーザーがCancelした場合
                sendButton.IsEnabled = true;
                return;
            }

            int res = 0;
            MailActionImpl action;

            action = new MailActionImpl();

            // Every send starts from a new, default account setting, and nothing here is saved
            // back, so no mail configuration carries over between clicks.
            action.Setting = new MailAccountSetting();
            // Force to use MAPI only mode.
            action.UseManualSending = true;
            action.Body = string.Empty;

            if (action != null)
            {
                using (var tc = new TransferController(Window.GetWindow(this), viewModel.Database, this.projectMgr, this.ViewModel.saveSettingsViewModel.SaveSettings))
                {
                    // DoAction functions execute action save images.
                    res = await tc.DoAction(Window.GetWindow(this), action, viewModel, this.ViewModel.saveSettingsViewModel.SaveSettings, viewModel.IsNeedSave);
                }
            }

            // Only a zero result from DoAction counts as success and triggers DidAction; the
            // button is re-enabled either way.
            if (res == 0)
            {
                this.DidAction(cacheSaveFormat, viewModel.IsNeedSave);
            }
            sendButton.IsEnabled = true;
        }

        #endregion
    }
}
