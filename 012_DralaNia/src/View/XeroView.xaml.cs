/*
 * Code-behind for a Xero send-settings window that connects to Xero, lets the user pick an
 * organisation, and chooses whether documents go out as bills or credit notes and whether to
 * import after sending. The window is its own DataContext. On load it reloads the saved
 * configuration, refreshes the token and fetches organisations while LockUI disables the content.
 * Login and logout use XeroUploadController. The login-related properties read XeroConfig directly
 * and are refreshed by explicit change notifications after each step. OK persists the tenant, the
 * send target and the import flag; Cancel persists nothing.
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
    /// Interaction logic for XeroSendWindow.xaml
    /// </summary>
    public partial class XeroView : Window, INotifyPropertyChanged
    {
        public string Xero_Connect_IconPath
        {
            get { return "../../../../Resources/xero_connect-blue.png"; }
        }

        public string Xero_DisConnect_IconPath
        {
            get { return "../../../../Resources/xero_disconnect-blue.png"; }
        }

        /// <summary>
        /// Stored as an int in the global settings, so these numeric values must stay stable: a
        /// stored 1 reads back as CreditNote.
        /// </summary>
        public enum SendTarget
        {
            Bill = 0,
            CreditNote = 1,
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public ProgressViewModel Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Progress)));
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

        ProgressViewModel _progress = new ProgressViewModel();
        public bool ImportAfterSend { get; set; }
            = AppGlobalSettings.Instance.Xero_ImportAfterSend;

        /// <summary>
        /// Backing field for the chosen send target, initialised from the settings in the
        /// constructor and written back only on OK.
        /// </summary>
        XeroView.SendTarget expenceTransaction;
        public XeroView.SendTarget TargetExpenceTransaction
        {
            get { return expenceTransaction; }
            set
            {
                expenceTransaction = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetExpenceTransaction)));
            }
        }

        public XeroView()
        {
            InitializeComponent();
            // Casts the stored int directly to the enum; set before DataContext so the first
            // binding pass already sees the saved target.
            this.TargetExpenceTransaction = (XeroView.SendTarget)AppGlobalSettings.Instance.Xero_Target;
            DataContext = this;
            // This initial progress object is replaced on load and on each login, so the Progress
            // setter must notify.
            Progress = new ProgressViewModel { IsIndeterminateProgress = true, ShowCancelButton = true, ProgressTitle = "processing..." };
        }

        public bool IsLogin {
            get
            {
                return !string.IsNullOrEmpty(XeroConfig.Instance.AccessToken);
            }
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
            Progress.IsBusy = false;
            // Raised after loading because IsLogin, CompanyName and LoginStatus are not notified
            // inside LoadSetting.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoginStatus)));
        }
        /// <summary>
        /// Loads the XML configuration, refreshes the token, then fetches organisations with the
        /// decrypted access token; any failure or an empty list resets the configuration.
        /// </summary>
        internal async Task LoadSetting()
        {
            XeroConfig.LoadFromXmlFile();
            try
            {
                await XeroUploadController.RefreshToken();
                var cl = await XEROUploadHelper.GetCompanyInfosAsync(XeroConfig.DecryptString(XeroConfig.Instance.AccessToken));
                if (cl != null && cl.Count > 0)
                {
                    CompanyName = cl;
                    var tenant = XeroConfig.DecryptString(XeroConfig.Instance.TenantId);
                    // The saved tenant wins when present, else the first organisation: for a saved
                    // "B" and a list [A, B], B is chosen.
                    SelectedCompany = cl.FirstOrDefault(a => a.TenantID == tenant) ?? CompanyName[0];
                }
                else
                {
                    XeroConfig.Instance.ResetSetting();
                }
            }
            catch (Exception)
            {
                XeroConfig.Instance.ResetSetting();
                // ignored
            }
        }

        // 処理中はボタンを押させない
        private async Task LockUI(Func<Task> act)
        {
            // this のすぐ下の要素を排除し、カーソルを変更
            var topElm = VisualTreeHelper.GetChild(this, 0) as UIElement;
            // The prior enabled state is kept so it can be restored as it was, not forced on.
            bool oldEnabled = topElm.IsEnabled;
            this.Cursor = Cursors.Wait;
            try
            {
                topElm.IsEnabled = false;
                await act();
            }
            finally
            {
                // Runs in finally, so the cursor and the content come back even if the action
                // throws.
                this.Cursor = Cursors.Arrow;
                topElm.IsEnabled = oldEnabled;
            }
        }

        // ログインボタン
        private async void LoginOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Progress = new ProgressViewModel { IsIndeterminateProgress = true, ShowCancelButton = true };
                Progress.ProgressTitle = "Processing...";
                Progress.IsBusy = true;
                using (var ctrl = new XeroUploadController())
                {
                    // The cancel token comes from the Progress object created just above, so its
                    // cancel button can stop the login.
                    await ctrl.LoginAsync(Progress.CancelToken.Token);
                    CompanyName = XeroConfig.Instance.CompList;
                    // An existing selection is kept across a new login; only when none exists is
                    // the first organisation chosen, and an empty list is treated as a
                    // cancellation.
                    if (SelectedCompany == null)
                    {
                        if (CompanyName == null || CompanyName.Count == 0) 
                            throw new OperationCanceledException();
                        SelectedCompany = CompanyName[0];
                    }
                }
                
            }
            catch (OperationCanceledException)
            {
                XeroConfig.Instance.ResetSetting();
            }
            // These run after the catch, so the UI refreshes on both the success path and the
            // cancelled path.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoginStatus)));
            Progress.IsBusy = false;
        }
        // ログアウトボタン
        private async void LogoutOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            using (var ctrl = new XeroUploadController())
            {
                await ctrl.Logout();
                // Clears the visible organisation choice once the controller has logged out.
                ComboBox_CompanyName.SelectedIndex = -1;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoginStatus)));
            }
        }       

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Encrypted to match the decryption used when the tenant is read back in LoadSetting.
            XeroConfig.Instance.TenantId = XeroConfig.EncryptString(SelectedCompany.TenantID);
            XeroConfig.SaveToXmlFile();
            // The enum is saved as its int value, the same form the constructor casts back.
            AppGlobalSettings.Instance.Xero_Target = (int)TargetExpenceTransaction;
            AppGlobalSettings.Instance.Xero_ImportAfterSend = ImportAfterSend;
            // Setting DialogResult closes the window and returns true to ShowDialog.
            this.DialogResult = true;

        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
