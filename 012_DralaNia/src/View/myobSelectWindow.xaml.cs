/*
 * A WPF dialog in which the user signs in to MYOB online, picks a company file from the account's
 * list and confirms it. On load, LoadSetting reloads the saved MYOB configuration, refreshes the
 * token, fetches the company list and preselects the company saved earlier. Any failure there
 * clears the access token and deletes the settings file, so IsLogin reads false. The login and
 * logout buttons change that token state and raise PropertyChanged so bindings re-read IsLogin and
 * CompanyName. OK checks whether the stored credentials still reach the chosen file, asks for them
 * in a second dialog if not, then saves the choice and closes; LockUI disables the window around
 * each async step.
 */
using DralaNia.MYOB;
using DralaNia.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace DralaNia.View
{
    public partial class MyobSelectWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public enum SendTarget
        {
            Bill = 0,
            CreditNote = 1,
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The whole ProgressViewModel is replaced before each operation rather than reset, so the
        /// setter raises a change and the bound progress display follows the new instance.
        /// </summary>
        public ProgressViewModel Progress
        {
            get { return _progress; }
            set { _progress = value; this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Progress")); }
        }
        private ProgressViewModel _progress = new ProgressViewModel();
        

        /// <summary>
        /// 常に取り込みしているかのフラグ
        /// </summary>
        public bool ImportAfterSend { get; set; } = AppGlobalSettings.Instance.Myob_ImportAfterSend;

        public MyobSelectWindow()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window's own properties.
            this.DataContext = this;

            this.Progress = new ProgressViewModel() { IsIndeterminateProgress = true, ShowCancelButton = true, ProgressTitle = "processing..." };
            
        }

        /// <summary>
        /// IsLogin and CompanyName are raised after loading because LoadSetting may have cleared
        /// the token or replaced the company list.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Progress = new ProgressViewModel() { IsIndeterminateProgress = true, ShowCancelButton = true };
            Progress.ProgressTitle = "Processing...";
            Progress.IsBusy = true;

            await LockUI(async () =>
            {
                await LoadSetting();
            });

            Progress.IsBusy = false;

            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
        }

        /// <summary>
        /// Returns false once companies are loaded and one is selected, and true whenever the token
        /// had to be cleared, whether from an empty list or an exception.
        /// </summary>
        internal async Task<bool> LoadSetting()
        {
            MyObConfig.LoadFromXmlFile();
            try
            {
                await MyobUploadController.RefreshToken();
                var companyInfo = await MyObUploadHelper.GetCompanyInfoAsync(MyObConfig.DecryptString(MyObConfig.Instance.AccessToken));
                if (companyInfo != null && companyInfo.Count > 0)
                {
                    this.CompanyName = companyInfo;

                    var tenant = MyObConfig.Instance.CompanyFile_URI;
                    // Example: with three companies whose second URL equals the saved
                    // CompanyFile_URI, the second is selected; if none matches, the first is used.
                    SelectedCompany = companyInfo.FirstOrDefault(a => a.CompanyURL == tenant) ?? CompanyName[0];
                    return false;
                }
                else
                {
                    // An empty company list is handled like a failure, so the window falls back to
                    // the logged-out state.
                    MyObConfig.Instance.AccessToken = string.Empty;
                    MyObConfig.DeleteSettingFile();
                }
                return true;
            }
            catch (Exception)
            {
                MyObConfig.Instance.AccessToken = string.Empty;
                MyObConfig.DeleteSettingFile();
            }
            return true;
        }

        /// <summary>
        /// Disables the window's first visual child, the root of its content, for the duration of
        /// the action. The earlier enabled state and the arrow cursor are restored in finally, so
        /// an exception from the action still re-enables the UI.
        /// </summary>
        private async Task LockUI(Func<Task> act)
        {
            var topElm = VisualTreeHelper.GetChild(this, 0) as UIElement;
            var oldEnabled = topElm.IsEnabled;
            this.Cursor = System.Windows.Input.Cursors.Wait;
            try
            {
                topElm.IsEnabled = false;
                await act();
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                topElm.IsEnabled = oldEnabled;
            }
        }
        /// <summary>
        /// ログイン済みであるかどうか？
        /// </summary>
        public bool IsLogin
        {
            get
            {
                // Login state comes only from whether a stored access token exists; the setter
                // discards its value.
                return !string.IsNullOrEmpty(MyObConfig.Instance.AccessToken);
            }
            set
            {
            }
        }
        /// <summary>
        /// The progress view's cancel token is passed to the login, so its cancel button can abort
        /// it. An empty company list is turned into a cancellation, so both cases clear the token
        /// and delete the settings. Other exceptions are ignored, and IsBusy is reset on every path
        /// because both catch blocks fall through.
        /// </summary>
        async private void LoginOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Progress = new ProgressViewModel() { IsIndeterminateProgress = true, ShowCancelButton = true };
                Progress.ProgressTitle = "Processing...";
                MyobUploadController ctl = new MyobUploadController();
                Progress.IsBusy = true;
                await ctl.LoginAsync(Progress.CancelToken.Token);
                this.CompanyName = MyObConfig.Instance.CompanyNameList;
                if (CompanyName == null || CompanyName.Count == 0)
                {
                    throw new OperationCanceledException();
                }
                SelectedCompany = CompanyName[0];
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedCompany"));
            }
            catch (OperationCanceledException)
            {
                MyObConfig.Instance.AccessToken = string.Empty;
                MyObConfig.DeleteSettingFile();
            }
            catch (Exception)
            {

            }
            Progress.IsBusy = false;

        }
        /// <summary>
        /// ログアウトボタンが押されたときの動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogoutOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            MyobUploadController.Logout();
            // Clears the combo box selection so no company stays selected after logout.
            ComboBox_CompanyName.SelectedIndex = -1;
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
        }

        private List<MyObUploadHelper.CompanyInfo> companyName;
        public List<MyObUploadHelper.CompanyInfo> CompanyName
        {
            get { return companyName; }
            set { companyName = value; this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName")); }
        }


        private MyObUploadHelper.CompanyInfo selectedCompany;
        public MyObUploadHelper.CompanyInfo SelectedCompany
        {
            get { return selectedCompany; }
            set { selectedCompany = value; this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedCompany")); }
        }

        /// <summary>
        /// OKボタンが押された時の動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OK_Click(object sender, RoutedEventArgs e)
        {
            await LockUI(async () => {
                string companyFileInfo = SelectedCompany.CompanyURL;
                // The stored username and password belong to the previous company file, so they
                // are blanked and saved when the selection changes.
                if (companyFileInfo != MyObConfig.Instance.CompanyFile_URI)
                {
                    //企業ファイルが切り替わったらID/パスワードをリセットする。
                    MyObConfig.Instance.Username = string.Empty;
                    MyObConfig.Instance.Password = string.Empty;
                    MyObConfig.SaveToXmlFile();
                }
                //Essentialsなら認証の必要はない。
                if (!selectedCompany.IsOldEssentials)
                {
                    // Access is checked with the decrypted token, the company URL and the stored
                    // credentials, which are empty strings right after a company switch.
                    if (!await MyObUploadHelper.CanAccessPreviousCftoken(MyObConfig.DecryptString(MyObConfig.Instance.AccessToken), companyFileInfo, MyObConfig.DecryptString(MyObConfig.Instance.Username), MyObConfig.DecryptString(MyObConfig.Instance.Password)))
                    {
                        //ユーザID/パスワードが必要であることを伝えて認証を求める。
                        var loginwindow = new MyobAccountRightLoginWindow(SelectedCompany.CompanyName);
                        loginwindow.Owner = this;
                        // Only an explicit false from the login dialog aborts. The window then
                        // stays open, and nothing beyond the credential reset has been saved.
                        if (loginwindow.ShowDialog() == false)
                        {
                            //キャンセルした
                            return;
                        }
                    }
                }

                // The company choice is saved only after the authentication step has passed.
                MyObConfig.Instance.CompanyFile_URI = companyFileInfo;
                MyObConfig.Instance.IsOldEssentials = selectedCompany.IsOldEssentials;
                MyObConfig.SaveToXmlFile();
                AppGlobalSettings.Instance.Myob_ImportAfterSend = this.ImportAfterSend;

                // Setting DialogResult closes the modal window and returns true to the caller.
                this.DialogResult = true;
            });
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
