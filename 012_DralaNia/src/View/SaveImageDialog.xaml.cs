/*
 * Code-behind for the save dialog window. The constructor only stores the save settings and image
 * database. Once the window has loaded, it builds the SaveImageDialogViewModel, forwards that view
 * model's image updates to the preview control and passes preview size changes back to it. The
 * send button checks that the destination folder exists, or asks whether to create it. It then
 * lets the view model record the folder history and closes with DialogResult true; the back button
 * closes with false.
 */
using Mivolix.Imaging.IO;
using ReceiptDB.Model;
using ScanManager;
using DralaNia.Properties;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace DralaNia.View
{
    /// <summary>
    /// SaveImageDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SaveImageDialog : Window
    {
        public SaveImageDialogViewModel ViewModel
        {
            get => DataContext as SaveImageDialogViewModel;
            set => DataContext = value;
        }

        private SaveSetting SaveSetting { get; set; }
        private ImageDatabase ImageDatabase { get; set; }

        public SaveImageDialog(SaveSetting saveSetting, ImageDatabase imageDatabase)
        {
            SaveSetting = saveSetting;
            ImageDatabase = imageDatabase;
            InitializeComponent();

            // ViewModel stays null until Loaded runs. By then previewControl has real ActualWidth
            // and ActualHeight, which the view model uses for its preview size.
            Loaded += SaveImageDialog_Loaded;
        }

        private void SaveImageDialog_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel = new SaveImageDialogViewModel(SaveSetting, ImageDatabase, previewControl);
            ViewModel.ImageSourceChanged += previewControl.OnUpdateImageSource;
            // The null-conditional keeps size changes harmless if DataContext is cleared or
            // replaced with another type.
            previewControl.SizeChanged += (s, pe) => { ViewModel?.PreviewCtrl_SizeChanged(s, pe); };
        }


        #region HeaderArea
        /// <summary>
        /// ツールバー作成完了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            //ツールバーのオーバーフローボタンを削除
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }

        /// <summary>
        /// 戻るボタン押下処理
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Back_Button_Click(object sender, RoutedEventArgs e)
        {
            //保存画面を閉じる
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// 画像保存処理
        /// フォルダが存在しない場合は新規作成を聞く
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private bool WillSave(SaveSetting setting)
        {
            //フォルダがあろ場合はそのまま保存
            if (Directory.Exists(setting.GetSaveFolder()))
            {
                // An existing folder needs no prompt. Otherwise the user is asked with the folder
                // path in the message, and only Yes lets saving continue. This method never
                // creates the folder itself.
                return true;
            }

            //フォルダがない場合は新規作成の確認をして結果を返す。
            if (MessageBoxResult.Yes == MessageBox.Show(GetWindow(this), string.Format(
                CultureInfo.CurrentCulture,
                Properties.Resources.Message_Confirm_CreateNewFolder,
                setting.GetSaveFolder()),             // メッセージ
                Properties.Resources.MainWindowTitle,                 // ウィンドウ タイトル
                MessageBoxButton.YesNo,                    // ボタン YesNo
                MessageBoxImage.Question) )                 // アイコン Question
            {
                return true;
            }
            return false;
        }

        public void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // Before the window has loaded there is no view model, so the folder check is skipped
            // and the dialog still closes with true.
            if (ViewModel != null)
            {
                if (WillSave(ViewModel.SaveSetting) == false)
                {
                    //フォルダがない場合は保存しない
                    return;
                }
            }
            // Reached only when saving goes ahead. Answering No above returns without recording
            // the folder history.
            ViewModel?.OnOkClosing();
            DialogResult = true;
            Close();
        }

        internal void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to open the help resource is swallowed, leaving the dialog open.
                System.Diagnostics.Process.Start(Properties.Resources.HelpUrl);
            }
            catch
            {
            }
        }
        #endregion
    }
}
