/*
 * Dialog code-behind that connects to Xero, lets the user pick one of the returned organisations
 * and choose whether to import after sending. The window is its own DataContext, so the XAML binds
 * straight to its properties. On load it reads the saved configuration, refreshes the token and
 * fetches the organisation list while LockUI disables the content, then preselects the stored
 * tenant. Login and logout go through XeroUploadController. IsLogin and LoginStatus read
 * XeroConfig directly, so each step raises their change notifications by hand. OK writes the
 * chosen tenant and the import flag back to the settings and closes the dialog with a true result.
 */
using DralaNia.ViewModel;
using DralaNia.Xero;
using DralaNia.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Timers;

namespace DralaNia.View
{
    /// <summary>
    /// Interaction logic for XeroSelectWindow.xaml
    /// </summary>
    public partial class XeroSelectWindow : Window, INotifyPropertyChanged
    {
        public string Xero_Connect_IconPath
        {
            get { return "../../../../Resources/xero_connect-blue.png"; }
        }

        public string Xero_DisConnect_IconPath
        {
            get { return "../../../../Resources/xero_disconnect-blue.png"; }
        }

        public enum SendTarget
        {
            Bill = 0,
            CreditNote = 1,
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Replaced by a new instance on load and on login, so the setter must notify for the
        /// bindings to follow the new object.
        /// </summary>
        public ProgressViewModel Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Progress)));
            }
        }
        ProgressViewModel _progress = new ProgressViewModel();
        /// <summary>
        /// Seeded once from the global settings when the window is built; it is written back only
        /// in OK_Click, so Cancel discards any change.
        /// </summary>
        public bool ImportAfterSend { get; set; }
            = AppGlobalSettings.Instance.Xero_ImportAfterSend;


        public XeroSelectWindow()
        {
            InitializeComponent();
            // Binding to the window itself lets the XAML reach Progress, CompanyName,
            // SelectedCompany and the login properties without a separate view model.
            DataContext = this;
            Progress = new ProgressViewModel { IsIndeterminateProgress = true, ShowCancelButton = true, ProgressTitle = "processing..." };
        }

        // ログイン情報を読み込む
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Progress = new ProgressViewModel { IsIndeterminateProgress = true, ShowCancelButton = true };
            Progress.ProgressTitle = "Processing...";
            Progress.IsBusy = true;
            await LockUI(async () =>
            {
                await LoadSetting();
            });            
            // IsLogin, CompanyName and LoginStatus are raised again here because LoadSetting's
            // success path returns before it raises them itself.
            Progress.IsBusy = false;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoginStatus)));
        }
        /// <summary>
        /// Returns false only when a non-empty organisation list was loaded; an empty list or any
        /// exception resets the configuration and yields true.
        /// </summary>
        internal async Task<bool> LoadSetting()
        {
            XeroConfig.LoadFromXmlFile();
            try
            {
                await XeroUploadController.RefreshToken();
                // The access token is kept encrypted in XeroConfig and is decrypted only for the
                // request.
                var cl = await XEROUploadHelper.GetCompanyInfosAsync(XeroConfig.DecryptString(XeroConfig.Instance.AccessToken));
                if (cl != null && cl.Count > 0)
                {
                    CompanyName = cl;
                    var tenant = XeroConfig.DecryptString(XeroConfig.Instance.TenantId);
                    // Prefers the stored tenant, else the first entry: with a stored tenant "B"
                    // and a list [A, B], B is chosen; if "B" is absent, A is chosen.
                    SelectedCompany = cl.FirstOrDefault(a => a.TenantID == tenant) ?? CompanyName[0];
                    return false;
                }
                else
                {
                    XeroConfig.Instance.ResetSetting();
                    return true;
                }
            }
            catch (Exception)
            {
                // Every exception, including a failed token refresh, ends here, and the method
                // then falls through to the notifications and returns true.
                XeroConfig.Instance.ResetSetting();
                // ignored
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoginStatus)));
            return true;
        }

        // 処理中はボタンを押させない
        private async Task LockUI(Func<Task> act)
        {
            // this のすぐ下の要素を排除し、カーソルを変更
            var topElm = VisualTreeHelper.GetChild(this, 0) as UIElement;
            // The previous enabled state is restored rather than forced to true, so content that
            // was already disabled stays disabled.
            bool oldEnabled = topElm.IsEnabled;
            this.Cursor = Cursors.Wait;
            try
            {
                topElm.IsEnabled = false;
                await act();
            }
            finally
            {
                // Runs in finally, so the cursor and the content are restored even when the
                // awaited action throws.
                this.Cursor = Cursors.Arrow;
                topElm.IsEnabled = oldEnabled;
            }
        }
        public bool IsLogin {
            get
            {
                // Login state is derived only from whether a stored access token exists; there is
                // no separate flag to keep in sync.
                return !string.IsNullOrEmpty(XeroConfig.Instance.AccessToken);
            }
            // The empty setter ignores any assigned value, so a two-way binding cannot change the
            // login state.
            set { }
        }
        public string LoginStatus
        {
            get
            {
                return IsLogin ? Properties.Resources.Text_Connected : Properties.Resources.Text_Disconnected;
            }
            set { }
        }
        // ログインボタン
        private async void LoginOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Progress = new ProgressViewModel { IsIndeterminateProgress = true, ShowCancelButton = true };
                Progress.ProgressTitle = "Processing...";
                using (var ctrl = new XeroUploadController())
                {
                    Progress.IsBusy = true;
                    // The token source lives in the Progress instance created just above, so its
                    // cancel button can stop this login.
                    await ctrl.LoginAsync(Progress.CancelToken.Token);
                    CompanyName = XeroConfig.Instance.CompList;
                    // An empty organisation list after login is handled like a cancellation, so it
                    // reaches the same reset path as a user cancel.
                    if (CompanyName == null || CompanyName.Count == 0) 
                        throw new OperationCanceledException();
                    SelectedCompany = CompanyName[0];
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoginStatus)));
                }
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is caught here; on this path the login notifications are not
                // raised.
                XeroConfig.Instance.ResetSetting();
            }
            Progress.IsBusy = false;
        }
        // ログアウトボタン
        private async void LogoutOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            using (var ctrl = new XeroUploadController())
            {
                await ctrl.Logout();
                // Clearing the combo box index removes the visible selection after the logout.
                ComboBox_CompanyName.SelectedIndex = -1;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoginStatus)));
            }
        }

        List<XEROUploadHelper.CompanyInfo> companyName;
        /// <summary>
        /// 法人名リスト
        /// </summary>
        public List<XEROUploadHelper.CompanyInfo> CompanyName
        {
            get { return companyName; }
            set
            {
                companyName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
            }
        }
        XEROUploadHelper.CompanyInfo selectedCompany;
        /// <summary>
        /// 選択している法人名
        /// </summary>
        public XEROUploadHelper.CompanyInfo SelectedCompany
        {
            get { return selectedCompany; }
            set
            {
                selectedCompany = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCompany)));
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The tenant ID is encrypted before being saved, matching the decryption in
            // LoadSetting.
            XeroConfig.Instance.TenantId = XeroConfig.EncryptString(SelectedCompany.TenantID);
            XeroConfig.SaveToXmlFile();
            AppGlobalSettings.Instance.Xero_ImportAfterSend = ImportAfterSend;
            // Setting DialogResult closes the window and returns true to the caller of ShowDialog.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved on this path; the dialog simply closes with a false result.
            this.DialogResult = false;
        }
    }
}
