/*
 * Lets the user connect to QuickBooks Online and choose which transaction type to send and whether
 * to import after sending. On load, LockUI disables the window while LoadSetting reads the stored
 * connection from QuickBooksConfig, refreshes the token and asks the service for the company name.
 * Afterwards IsLogin and CompanyName are announced again so the bindings show the current state.
 * Login and logout go through QBUploadController, and both properties read the shared
 * QuickBooksConfig.Instance. OK saves the target and the import flag to AppGlobalSettings.
 */
using DralaNia.QuickBooks;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DralaNia.Properties;

namespace DralaNia.View
{
    public partial class QBOSendWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Saved as an int in AppGlobalSettings.QBO_Target, so the member order fixes how stored
        /// values map back.
        /// </summary>
        public enum SendTarget
        {
            Bill,               // // 請求書（品目単位で転記するか否かは自動判別）
            Expence,            // // 経費
            Check,              // // 小切手
            VendorCredit,       // // ベンダークレジット（ベンダー返金）
        }

        private SendTarget expenceTransaction;

        /// <summary>
        /// Relative path built from a resource string that names the icon.
        /// </summary>
        public string QBO_Connect_IconPath => "../../../Resources/" + Properties.Resources.QBO_Connect_IconName;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ImportAfterSend { get; set; } = AppGlobalSettings.Instance.QBO_ImportAfterSend;

        public QBOSendWindow()
        {
            InitializeComponent();

            this.TargetExpenceTransaction = (SendTarget)AppGlobalSettings.Instance.QBO_Target;

            this.DataContext = this;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The UI stays disabled until LoadSetting finishes, including while its network calls
            // run.
            await LockUI(async () =>
            {
                await LoadSetting();
            });

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
        }

        /// <summary>
        /// Returns false only when a non-empty company name comes back. It returns true when no
        /// name is stored, when the service returns an empty name, or after an exception, and any
        /// exception also calls DeleteSettingFile.
        /// </summary>
        internal async Task<bool> LoadSetting() // 保存している情報の確認
        {
            QuickBooksConfig.LoadFromXmlFile();

            try
            {
                if (!string.IsNullOrEmpty(QuickBooksConfig.Instance.CompName))
                {
                    // The token is refreshed before the stored realm id and access token are
                    // decrypted and used.
                    await QBUploadController.RefreshToken();

                    var comp = await new QBUploadHelper(QuickBooksConfig.DecryptString(QuickBooksConfig.Instance.RealmId),
                        QuickBooksConfig.DecryptString(QuickBooksConfig.Instance.AccessToken))
                        .GetCompanyName();
                    return string.IsNullOrEmpty(comp);
                }
            }
            catch (Exception)
            {
                QuickBooksConfig.DeleteSettingFile();
            }
            return true;
        }

        async Task LockUI(Func<Task> act)
        {
            // Disables the window's first visual child rather than the window itself, and later
            // restores that child's previous enabled state.
            var topElm = (UIElement)VisualTreeHelper.GetChild(this, 0);
            var oldEnabled = topElm.IsEnabled;
            Cursor = System.Windows.Input.Cursors.Wait;
            try
            {
                topElm.IsEnabled = false;
                await act();
            }
            finally
            {
                // Runs even if the action throws, so the cursor and the enabled state are always
                // restored.
                Cursor = System.Windows.Input.Cursors.Arrow;
                topElm.IsEnabled = oldEnabled;
            }
        }

        /// <summary>
        /// True when an access token is stored; the setter ignores values, so this state changes
        /// only through QuickBooksConfig.
        /// </summary>
        public bool IsLogin
        {
            get => !string.IsNullOrEmpty(QuickBooksConfig.Instance.AccessToken);
            set { }
        }

        private void LoginOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            using var helper = new QuickBooks.QBUploadController();
            helper.Login();
            // Login updates the shared config, so both dependent properties are announced again.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
        }

        private void LogoutOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            using var helper = new QuickBooks.QBUploadController();
            helper.Logout();
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
        }

        /// <summary>
        /// Read straight from the shared config; the empty setter discards any bound value.
        /// </summary>
        public string CompanyName
        {
            get => QuickBooksConfig.Instance.CompName;
            set
            {
            }
        }

        public SendTarget TargetExpenceTransaction
        {
            get { return expenceTransaction; }
            set
            {
                expenceTransaction = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetExpenceTransaction)));
            }
        }

        //----  Ok / Cancel
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The connection is not touched here; only the target and the import flag are saved.
            AppGlobalSettings.Instance.QBO_Target = (int)TargetExpenceTransaction;
            AppGlobalSettings.Instance.QBO_ImportAfterSend = ImportAfterSend;

            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
