/*
 * Connects to or disconnects from QuickBooks Online and shows the connected company, without
 * choosing any send options. On load, LoadSetting runs with the window disabled, reads the stored
 * connection from QuickBooksConfig and asks the service for the company name using the decrypted
 * realm id and access token. Then IsLogin and CompanyName are announced again. Both properties
 * read the shared QuickBooksConfig.Instance, so login and logout through QBUploadController change
 * them without any local state.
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
    public partial class QBSelectWindow : Window, INotifyPropertyChanged
    {
        public string QBO_Connect_IconPath => "../../../Resources/" + Properties.Resources.QBO_Connect_IconName;


        public event PropertyChangedEventHandler PropertyChanged;

        public QBSelectWindow()
        {
            InitializeComponent();

            this.DataContext = this;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await LockUI(async () =>
            {
                await LoadSetting();
            });

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
        }

        /// <summary>
        /// No token refresh happens before the company name request. Returns false only when a
        /// non-empty name comes back; no stored name, an empty reply or an exception gives true,
        /// and an exception also calls DeleteSettingFile.
        /// </summary>
        internal async Task<bool> LoadSetting() // 保存している情報の確認
        {
            QuickBooksConfig.LoadFromXmlFile();

            try
            {
                if (!string.IsNullOrEmpty(QuickBooksConfig.Instance.CompName))
                {
                    var comp = await new QuickBooks.QBUploadHelper(QuickBooksConfig.DecryptString(QuickBooksConfig.Instance.RealmId),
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
            // Takes the window's first visual child, disables it during the action, and restores
            // its previous enabled state in finally.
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
                Cursor = System.Windows.Input.Cursors.Arrow;
                topElm.IsEnabled = oldEnabled;
            }
        }

        /// <summary>
        /// Read-only in effect: the empty setter discards bound values.
        /// </summary>
        public bool IsLogin
        {
            get => !string.IsNullOrEmpty(QuickBooksConfig.Instance.AccessToken);
            set { }
        }


        private void LoginOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            using var helper = new QuickBooks.QBUploadController();
            // Announced again after login, because both properties read the shared config.
            helper.Login();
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

        public string CompanyName
        {
            get => QuickBooksConfig.Instance.CompName;
            set
            {
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved here; the connection state lives in QuickBooksConfig.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
