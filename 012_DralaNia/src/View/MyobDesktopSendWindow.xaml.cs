/*
 * Collects the send target and import option for a MYOB desktop send, checking the connection
 * first. The constructor restores the saved target, and on load the company name comes from
 * MyObConfig unless AppGlobalSettings holds one. Connect runs OS, install and SQL Compact checks
 * before a modal login, and OK fetches the account list as a connection test. Failures are
 * reported, then the window logs out and clears the company. Success stores the target and import
 * option in AppGlobalSettings and closes with DialogResult true. IsLogin reads settings directly,
 * so IsLogin and CompanyName notifications are raised after every change.
 */
using Newtonsoft.Json.Linq;
using DralaNia.MYOB;
using DralaNia.Properties;
using DralaNia.ViewModel;
using System;
using System.Windows;

namespace DralaNia.View
{
    public partial class MyobDesktopSendWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The numeric values matter: the constructor casts the stored MyobDesktop_Target int back
        /// to this enum, so 0 restores Bill and 1 restores SpendMoney.
        /// </summary>
        public enum SendTarget
        {
            Bill,
            SpendMoney
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public DralaNia.ViewModel.ProgressViewModel Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Progress"));
            }
        }
        private DralaNia.ViewModel.ProgressViewModel _progress = new DralaNia.ViewModel.ProgressViewModel();
        SendTarget expenceTransaction;
        /// <summary>
        /// Read from settings at construction and saved back only after a successful OK.
        /// </summary>
        public bool ImportAfterSend { get; set; } = AppGlobalSettings.Instance.MyobDesktop_ImportAfterSend;

        public MyobDesktopSendWindow()
        {
            InitializeComponent();
            // The setter raises TargetExpenceTransaction before DataContext is assigned, which is
            // harmless because bindings read the value when DataContext is set.
            TargetExpenceTransaction = (SendTarget)AppGlobalSettings.Instance.MyobDesktop_Target;
            this.DataContext = this;
        }

        public SendTarget TargetExpenceTransaction
        {
            get { return expenceTransaction; }
            set
            {
                expenceTransaction = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("TargetExpenceTransaction"));
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Start spinner
            Progress = new ViewModel.ProgressViewModel()
            {
                IsIndeterminateProgress = true,
                ShowCancelButton = true
            };
            // The new ProgressViewModel above was assigned through the property, so its
            // notification fires and the busy state is set on the instance the view now binds.
            Progress.ProgressTitle = "Processing...";
            Progress.IsBusy = true;
            // The MyObConfig name is only a starting value: LoadSetting replaces it when
            // AppGlobalSettings holds a non-empty company name, and leaves it otherwise.
            CompanyName = MyObConfig.Instance.CompName;

            await LockUI(async () =>
            {
                // LoadSetting is synchronous, so the lock covers just this call, and whether
                // settings were cleared is ignored.
                LoadSetting();
            });

            // End spinner
            Progress.IsBusy = false;
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
        }

        private async System.Threading.Tasks.Task LockUI(Func<System.Threading.Tasks.Task> act)
        {
            // The first visual child is disabled while act runs. Its earlier IsEnabled comes back
            // in finally even after an exception, while the cursor always returns to Arrow.
            UIElement topElm = (UIElement)System.Windows.Media.VisualTreeHelper.GetChild(this, 0);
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
        /// Returns false when a stored company name is shown. It returns true after DeleteSettings
        /// has wiped the connection fields, whether because the name was empty or because reading
        /// it threw.
        /// </summary>
        internal bool LoadSetting()
        {
            try
            {
                if (!string.IsNullOrEmpty(AppGlobalSettings.Instance.MyobDesktopCompanyName))
                {
                    CompanyName = AppGlobalSettings.Instance.MyobDesktopCompanyName;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
                    return false;
                }
                else
                {
                    DeleteSettings();
                    return true;
                }
            }
            catch (Exception)
            {
                DeleteSettings();
            }
            return true;
        }

        private void LogoutOnlineButtonClick_AccountRight(object sender, RoutedEventArgs e)
        {
            using (var sendController = new MyobSendController())
            {
                sendController.Logout();

                TextBox_CompanyName.Text = string.Empty;
                // Unlike the text box alone, clearing CompanyName also empties the bound property,
                // so both views of the name agree after logout.
                CompanyName = string.Empty;

                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
            }
        }

        public bool IsLogin
        {
            // The setter is empty, so the value depends only on the stored company name, and every
            // change needs an explicit IsLogin notification.
            get { return AppGlobalSettings.Instance.MyobDesktopCompanyName != string.Empty; }
            set { }
        }

        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Check whether OS type
            if (IsAvailableOS() == false)
            {
                MessageBox.Show("This program does not support the current operating system.",
                    Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                ConnectButton.IsEnabled = false;
                return;
            }

            // Checks stop at the first failure. An unsupported OS or missing MYOB disables
            // Connect, while missing SQL Compact 3.5 for AccountRight 2020.2 or 2020.3 returns
            // silently with Connect enabled.
            MyobDesktopUtility MyobDesktop = new MyobDesktopUtility();
            if (await MyobDesktop.IsExistMyobAsync() == false)
            {
                MessageBox.Show(Properties.Resources.ErrorMessage_Export_MyobDesktop_NotInstalled, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                ConnectButton.IsEnabled = false;
                return;
            }
            // Check whether Install SQL compact 3.5 when install AR 2020.2.
            if (MyobDesktop.IsInstalledRequiredObject("MYOB AccountRight 2020.2") || MyobDesktop.IsInstalledRequiredObject("MYOB AccountRight 2020.3"))
            {
                var instSQLCompact35 = MyobDesktop.IsInstalledSQLCompact35();
                if (instSQLCompact35 == false)
                {
                    ConnectButton.IsEnabled = true;
                    return;
                }
            }

            MyobDesktopLoginWindow loginWindow = new MyobDesktopLoginWindow()
            {
                Owner = Application.Current.MainWindow,
            };
            // The login result is not inspected; whatever company name AppGlobalSettings holds
            // after the dialog closes is shown, including an empty one.
            loginWindow.ShowDialog();
            CompanyName = AppGlobalSettings.Instance.MyobDesktopCompanyName;
            TextBox_CompanyName.Text = CompanyName;
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
        }

        private async void OK_Click(object sender, RoutedEventArgs e)
        {
            // OK is disabled before the await, so further clicks are ignored while the account
            // list request is pending.
            OKButton.IsEnabled = false;
            using (var sendController = new MyobSendController())
            {
                try
                {
                    await sendController.GetAccountListAsync();
                }
                catch (Exception ex)
                {
                    // The full exception, including its stack trace, goes to console output before
                    // the user sees a shorter message.
                    Console.WriteLine(ex.ToString());
                    if (ex.Message.Contains("Access denied"))
                    {
                        MessageBox.Show("Log in failed. Enter the correct User ID and Password.", "Result",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (!string.IsNullOrEmpty(ex.Message))
                    {
                        JObject errorJson = null;
                        try
                        {
                            errorJson = JObject.Parse(ex.Message);
                        }
                        catch (Newtonsoft.Json.JsonReaderException)
                        {
                        }
                        JToken errors = errorJson?["Errors"];
                        if (errors != null)
                        {
                            foreach (var error in errors)
                            {
                                // The comparison is exact, so Severity Warning or a missing
                                // Severity shows no box, and a response with no Error entries
                                // produces no message at all.
                                if ((error["Severity"] ?? "").ToString() == "Error")
                                {
                                    MessageBox.Show(error["Name"] + " " + error["Message"], Properties.Resources.MainWindowTitle,
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show(ex.Message, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                    else
                    {
                        // An empty exception message falls back to the inner exception's message,
                        // then to the connection error resource when there is no inner exception.
                        MessageBox.Show(ex.InnerException?.Message ?? Properties.Resources.MESSAGE_LICENSE_CONNECTION_ERR, 
                            Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    // Logout runs after the message boxes close. The early return still disposes
                    // the controller through the using block.
                    sendController.Logout();


                    TextBox_CompanyName.Text = string.Empty;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
                    return;
                }
                // The target and import option are persisted only after the account list loads,
                // and the enum is written as an int, so Bill becomes 0.
                AppGlobalSettings.Instance.MyobDesktop_Target = (int)TargetExpenceTransaction;
                AppGlobalSettings.Instance.MyobDesktop_ImportAfterSend = ImportAfterSend;
                // DialogResult true closes the window when it was opened with ShowDialog and tells
                // the caller to continue.
                DialogResult = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        string companyName;
        public string CompanyName
        {
            get { return companyName; }
            set
            {
                companyName = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
            }
        }

        /// <summary>
        /// Check whether is OS for using this application.
        /// Windows 7 and earlier are not available.
        /// </summary>
        /// <returns></returns>
        private bool IsAvailableOS()
        {
            var os = Environment.OSVersion;
            // Only NT versions with major 6 or lower reach the minor check, so 6.0 and 6.1 return
            // false while 6.2, 6.3 and 10.0 pass.
            if (os.Platform == PlatformID.Win32NT && os.Version.Major <= 6)
            {
                if (os.Version.Minor <= 1)
                {
                    return false;
                }
            }
            return true;
        }

        private void DeleteSettings()
        {
            // Resetting the company name to an empty string is what makes IsLogin report false.
            AppGlobalSettings.Instance.MyobDesktopCompanyName = string.Empty;
            AppGlobalSettings.Instance.MyobDesktopCompanyURI = string.Empty;
            AppGlobalSettings.Instance.MyobDesktop_Username = string.Empty;
            AppGlobalSettings.Instance.MyobDesktop_Password = string.Empty;
        }
    }
}
