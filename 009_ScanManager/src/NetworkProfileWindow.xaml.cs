/*
 * Asks whether to change the network profile before scanning, and acts through two delegates that
 * the caller must assign before a button is pressed. The yes path runs the change delegate on a
 * worker thread and closes with a true result only if it succeeds. The no path skips the change
 * and closes with true. Both paths call the disable delegate when ProfileChangeDisabled_checked is
 * set, and closing the window any other way records false.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace ScanManager
{
    /// <summary>
    /// NetworkProfileWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class NetworkProfileWindow : Window, INotifyPropertyChanged
    {
        // ネットワークプロファイル変更用のデリゲート
        public delegate bool DoChangeProfileAction();
        /// <summary>
        /// YES invokes this from a worker thread, so it runs off the UI thread; it must be set
        /// before Yes is clicked.
        /// </summary>
        public DoChangeProfileAction DoChangeProfileDelegate;

        // ネットワークプロファイル変更無効化用のデリゲート
        public delegate void DoDisableChangerAction();
        public DoDisableChangerAction DoDisableChangerDelegate;

        /// <summary>
        /// Backing field for ProfileChangeDisabled_checked; its setter raises no PropertyChanged.
        /// </summary>
        bool profileChangeDisabled_checked;

        public bool ProfileChangeDisabled_checked
        {
            get { return this.profileChangeDisabled_checked; }
            set { this.profileChangeDisabled_checked = value; }
        }


        // プロパティ変更通知 ---- >
        /// <summary>
        /// プロパティ変更アクション用のイベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        // < --- プロパティ変更通知

        public NetworkProfileWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        // ネットワークプロファイルの変更を行う
        private async void yesButton_click(object sender, RoutedEventArgs e)
        {
            // The delegate runs off the UI thread so the dialog stays responsive; after the await,
            // execution resumes on the UI thread, where DialogResult can be set.
            bool ret = await Task.Run(() => YES());

            // If a result was already recorded, for example by a close during the wait, it is not
            // overwritten; a false return from YES leaves the dialog open.
            if (!DialogResult.HasValue)
            {
                if (ret == true)
                {
                    DialogResult = true;
                }
            }
        }

        // ネットワークプロファイルを変更せずに、スキャンを続ける
        private void noButton_click(object sender, RoutedEventArgs e)
        {
            // Unlike the yes path, this runs synchronously on the UI thread.
            NO();

            if (!DialogResult.HasValue)
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// ネットワークプロファイルの確認中にキャンセルされた場合の処理
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any close that did not go through the buttons, such as the title bar, records false
            // so the caller sees a cancellation.
            if (!DialogResult.HasValue)
            {
                DialogResult = false;
            }
        }


        /// <summary>
        /// ネットワークプロファイルを変更し、スキャン続ける場合呼ばれる ---- >
        /// </summary>
        /// <returns>    true: ネットワークプロファイル変更が 完了した 
        ///       false: ネットワークプロファイル変更を行わず スキャンを終了する
        /// </returns>
        private bool YES()
        {
            bool ret;

            // ネットワークプロファイルを 開始する
            // プロファイル変更が スキャンが終るまで NetworkChanged イベントを行わないので 待たない

            // ネットワークプロファイルの変更を呼び出す
            ret = DoChangeProfileDelegate();
            // When the change fails, the disable request is skipped even if the flag is set.
            if (ret == false)
            {
                return false;
            }

            // ネットワークプロファイルの変更の機能を OFF にする指示が有れば登録する
            if (ProfileChangeDisabled_checked == true)
            {
                // This call also runs on the worker thread, because YES runs inside Task.Run.
                DoDisableChangerDelegate();
            }

            return true;
        }
        // < ---- ネットワークプロファイルを変更し、スキャン続ける場合呼ばれる



        /// <summary>
        /// ネットワークプロファイルを変更せず、スキャンを終了する場合呼ばれる ---- >
        /// </summary>
        private void NO()
        {
            // ネットワークプロファイルの変更の機能を OFF にする指示が有れば登録する
            if (ProfileChangeDisabled_checked == true)
            {
                DoDisableChangerDelegate();
            }
        }
        // < ---- ネットワークプロファイルを変更せず、スキャンを終了する場合呼ばれる

    }
}
