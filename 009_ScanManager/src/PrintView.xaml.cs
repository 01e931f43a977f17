/*
 * Runs the print page. The constructor tolerates a NotSupportedException from InitializeComponent,
 * runs the shared ActionViewBase setup and hides every save-setting icon. It loads the print
 * action from its settings file, logging instead of throwing if the factory fails. On send, the
 * action's settings are written first. For PDF, images are saved separately if requested, and the
 * transfer is sent to a temporary BMP setting from CreatePrintSaveSetting. DidAction gets the
 * format and save flag captured before that switch, so it sees the user's choice rather than the
 * temporary one.
 */
using Mivolix.Action;
using Mivolix.Action.Print;
using PrintAction;
using PrintActionUI2;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;


namespace ScanManager
{
    /// <summary>
    /// PrintView.xaml の相互作用ロジック
    /// </summary>
    public partial class PrintView : ActionViewBase
    {
        PrintviewModel viewModel = new PrintviewModel();
        ProjectManager projectMgr = null;

        //プリント時の中間保存形式はBMP固定保存とする。
        //プリントアクション用に中間保存格納用ディレクトリを作成する。
        //グループ・プロジェクト保存設定プレビューのリストに含めないようにする
        //→プリントアクションで作成したサムネイルのDBへの登録を中止することで対応する
        static SaveSetting CreatePrintSaveSetting()
        {
            // GetRandomFileName gives each call a new folder name under the temp path, so separate
            // print jobs write into separate directories.
            var s = new SaveSetting
            {
                Format = SaveFormat.BMP,
                TargetFolderIndex = TargetFolderIndex.Custom,
                TargetFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"MIVOLIX\PrintDocument", System.IO.Path.GetRandomFileName()),
                FileNamingScheme = new FileNamingScheme()
            };

            // Output files are named from the fixed text "Doc" followed by a counter item.
            s.FileNamingScheme.Add(new FixedStringCharacterNamingItem("Doc", false));
            s.FileNamingScheme.Add(new CounterCharacterNamingItem(4, 1));

            return s;
        }

        internal PrintView(ImageDatabase database, Guid actionID, ProjectManager projectManager, EditMode editmode)
        {
            projectMgr = projectManager;

            try // Repair the Printer, XPS Document Writer is disabled and can't be loaded.
            {
                InitializeComponent();
            }
            catch (System.NotSupportedException)
            { }

            this.InitializeView(viewModel, database, previewControl, actionID, true, editmode, projectManager.DevCap?.IsSupportPhotoMode ?? false);

            this.DataContext = viewModel;

            //プリントの場合には保存設定は表示しない。
            this.ViewModel.saveSettingsViewModel.ShowDirectoryIcon = System.Windows.Visibility.Collapsed;
            this.ViewModel.saveSettingsViewModel.ShowFilenameIcon = System.Windows.Visibility.Collapsed;
            this.ViewModel.saveSettingsViewModel.ShowFiletypeIcon = System.Windows.Visibility.Collapsed;
            this.ViewModel.saveSettingsViewModel.languageIconVisibility = System.Windows.Visibility.Collapsed;


            saveSettingsControl.ViewModel = this.ViewModel.saveSettingsViewModel;
            this.saveSettingDirectory.ViewModel = this.ViewModel.saveSettingsViewModel;

            // Any factory failure is logged and swallowed, leaving PrintSettingControl.Action
            // unassigned here; the send handler then skips the transfer because Action is null.
            try
            {
                if (System.IO.File.Exists(SpecialPath.PrintActionSettingPath()))
                {

                    Mivolix.Action.IAction action = new Mivolix.Action.Print.ActionFactory().Create(actionID, SpecialPath.PrintActionSettingPath());
                    this.PrintSettingControl.Action = action as PrintActionImpl;
                }
            }
            catch (Exception e)
            {
                App.WriteLogToFile("fail to create action by factory" + e.ToString());
            }
        }

        /// <summary>
        /// The answer comes entirely from PrintSettingControl; ShowInstallMessage likewise only
        /// forwards to that control.
        /// </summary>
        public bool IsEnableAction()
        {
            return PrintSettingControl.IsEnablePrint();
        }

        public void ShowInstallMessage(Window owner)
        {
            PrintSettingControl.ShowInstalllMessage(owner);
        }

        public PrintviewModel ViewModel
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

            // プリントアクションの場合、「保存」チェックに関わらず、プリントを実行します。
            if (!this.WillSave(this.ViewModel.saveSettingsViewModel.SaveSettings, viewModel.IsNeedSave))
            {
                // ユーザーがCancelした場合
                sendButton.IsEnabled = true;
                return;
            }

            Mivolix.Action.Print.PrintActionImpl action = this.PrintSettingControl.Action;
            if (action != null)
            {
                // Unlike the Dropbox and OneDrive views, settings are written before the transfer,
                // so they are kept even if printing then fails or is cancelled.
                action.Save(SpecialPath.PrintActionSettingPath()); //print console　open　or not.

                // MODIFY BEGIN: For print pdf, just save images in temporary BMP format instead of PDF format.
                var saveSetting = this.ViewModel.saveSettingsViewModel.SaveSettings;
                // Cached because the PDF branch may clear IsNeedSave, while DidAction below must
                // still receive the user's original save choice.
                bool saveFlgCashe = viewModel.IsNeedSave;

                // Example: with PDF and IsNeedSave true, images are saved through viewModel.Save,
                // IsNeedSave becomes false before DoAction, and the transfer writes BMP files to
                // the temp folder. With PDF and IsNeedSave false, only the BMP step runs. Other
                // formats skip this branch and use the user's own setting.
                if (saveSetting.Format == SaveFormat.PDF)
                {
                    if (viewModel.IsNeedSave)
                    {
                        // プリントアクションの場合、「保存」チェックが入っていたら、editmodeに関わらず、画像を保存します。
                        await viewModel.Save();
                        viewModel.IsNeedSave = false;
                    }

                    saveSetting = CreatePrintSaveSetting();
                }
                // MODIFY END: For print pdf, just save images in temporary BMP format instead of PDF format.

                using (var tc = new TransferController(Window.GetWindow(this), viewModel.Database, projectMgr, saveSetting))
                {
                    // DoAction functions execute action save images.
                    var result = await tc.DoAction(Window.GetWindow(this), action, this.viewModel, saveSetting, viewModel.IsNeedSave);
                    if (result == 0)
                    {
                        // プリントアクションを途中でキャンセルしたケースは「保存失敗時の元に戻す処理」だと判断しています。
                        // ここでキャンセルによる除外をすると、プリントアクション独自の比較ロジック(ファイルパスがFromatで保存することになっているパスと同じなら
                        // 「保存してあるからちゃんとありますよ」と判断してしまう)で、sendAction中に該当ファイルを削除した際に元には戻らず削除されたままとなります。
                        this.DidAction(cacheSaveFormat, saveFlgCashe);
                    }
                }
            }

            // Re-enabled on every non-cancel path, whether or not an action was present or the
            // transfer succeeded.
            sendButton.IsEnabled = true;
        }

        #endregion
    }
}
