/*
 * Lets the user pick the folder that saved files go to, and writes the choice into the view
 * model's TargetFolder. The control's DataContext is its view model. The Browse button opens a
 * folder picker. Leaving the folder combo box while the value is empty asks the view model to
 * refresh its target folder.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Dialogs;
using ReceiptDB;
using ReceiptDB.Model;
using DralaNia.ViewModel;

namespace DralaNia.View
{
    /// <summary>
    /// 保存先ディレクトリ設定
    /// </summary>
    [SuppressMessage("MicrosoftCodeQualityRules", "CA1001", Justification = "<保留中>")]
    public partial class DirectorySettingControl : UserControl
    {
        /// <summary>
        /// ディレクトリ設定で保存先の値を取得・セットする
        /// </summary>
        public DirectorySettingControlViewModel ViewModel
        {
            get
            {
                // The as-cast yields null when DataContext holds anything else, so both handlers
                // check for null before acting.
                return this.DataContext as DirectorySettingControlViewModel;
            }

            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// コントロール初期化処理
        /// </summary>
        public DirectorySettingControl()
        {
            this.InitializeComponent();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a view model there is nowhere to store the choice, so the click does
            // nothing.
            if (this.ViewModel != null)
            {
                // フォルダ選択ダイアログを表示する
                using (var dialog = new CommonOpenFileDialog() { IsFolderPicker = true, EnsureReadOnly = false, AllowNonFileSystemItems = false /*Libraryは無しにする*/ })
                {
                    // 既存のファイルがある時は、そのディレクトリにしておく
                    if (Directory.Exists(this.ViewModel.TargetFolder))
                    {
                        // A folder that does not exist is skipped, and the dialog opens at its own
                        // default location.
                        dialog.InitialDirectory = this.ViewModel.TargetFolder;
                    }

                    // 参考
                    // http://stackoverflow.com/questions/2221365/attaching-a-wpf-ribbon-window-to-commonopenfiledialog
                    var hWnd = new WindowInteropHelper(Window.GetWindow(this)).Handle;
                    // Passing the host window's handle makes that window the dialog's owner.
                    // TargetFolder changes only on OK, so cancelling keeps the old value.
                    if (dialog.ShowDialog(hWnd) == CommonFileDialogResult.Ok)
                    {
                        // 選択したフォルダ名を描画ファイル名入力欄に登録する。
                        this.ViewModel.TargetFolder = dialog.FileName;
                    }
                }
            }
        }

        /// <summary>
        /// ディレクトリ設定のコンボボックスがロストフォーカスした時のイベント先
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        /// <param name="e">イベント引数</param>
        private void DirCombo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null && string.IsNullOrEmpty(this.ViewModel.TargetFolder))
            {
                this.ViewModel.RefreshTargetFolder();
            }
        }
    }
}
