/*
 * Lets the user connect to a MYOB desktop company and choose the send target and import option. On
 * load it checks AppGlobalSettings for a stored company name and wipes the stored connection
 * fields when there is none. Connect runs environment checks, then a modal login window, and
 * afterwards re-reads the company name from the same settings. OK proves the connection by
 * fetching the account list. On failure it reports the errors and logs out; on success it saves
 * the options and closes with DialogResult true. IsLogin and CompanyName notifications are raised
 * by hand after each step so bindings refresh.
 */
using Newtonsoft.Json.Linq;
using DralaNia.MYOB;
using DralaNia.Properties;
using DralaNia.ViewModel;
using System;
using System.Windows;

namespace DralaNia.View
{
    public partial class MyobDesktopSelectWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The target is stored in AppGlobalSettings as its int value, so Bill is 0 and SpendMoney
        /// is 1, and reordering the members changes what saved values mean.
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
        /// <summary>
        /// This window never reads MyobDesktop_Target, so the target starts at Bill, the enum
        /// default.
        /// </summary>
        SendTarget expenceTransaction;
        /// <summary>
        /// The option is seeded from settings when the window is built and written back only when
        /// OK succeeds.
        /// </summary>
        public bool ImportAfterSend { get; set; } = AppGlobalSettings.Instance.MyobDesktop_ImportAfterSend;

        public MyobDesktopSelectWindow()
        {
            InitializeComponent();

            CompanyName = AppGlobalSettings.Instance.MyobDesktopCompanyName;

            this.DataContext = this;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Start spinner
            Progress = new ViewModel.ProgressViewModel()
            {
                IsIndeterminateProgress = true,
                ShowCancelButton = true
            };
            // Assigning a new ProgressViewModel above raises the Progress notification, so
            // bindings follow the new instance before IsBusy is switched on.
            Progress.ProgressTitle = "Processing...";
            Progress.IsBusy = true;

            // LoadSetting runs synchronously inside the lambda, so the UI is disabled only for its
            // duration, and its return value is discarded.
            await LockUI(async () =>
            {
                LoadSetting();
            });

            // End spinner
            Progress.IsBusy = false;
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
        }

        private async System.Threading.Tasks.Task LockUI(Func<System.Threading.Tasks.Task> act)
        {
            // The window's first visual child is disabled rather than the window itself. Its prior
            // IsEnabled is restored in finally even if act throws, and the cursor is reset to
            // Arrow, not to its earlier value.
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
        /// Returns false when a company name is stored and true when the settings were cleared,
        /// including after an exception; for example, an empty MyobDesktopCompanyName calls
        /// DeleteSettings and yields true.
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

        public SendTarget TargetExpenceTransaction
        {
            get { return expenceTransaction; }
            set
            {
                expenceTransaction = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("TargetExpenceTransaction"));
            }
        }

        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Check whether OS type
            if (IsAvailableOS() == false)
            {
                // Once IsAvailableOS fails, Connect is disabled and no path in this window enables
                // it again.
                MessageBox.Show("This program does not support the current operating system.",
                    Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                ConnectButton.IsEnabled = false;
                return;
            }

            // The checks run in order: OS version, then whether MYOB is installed, then SQL
            // Compact 3.5 only for AccountRight 2020.2 or 2020.3. The first failure returns before
            // the login window opens.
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
                    // No message is shown on this path, and Connect stays enabled so it can be
                    // clicked again.
                    ConnectButton.IsEnabled = true;
                    return;
                }
            }

            MyobDesktopLoginWindow loginWindow = new MyobDesktopLoginWindow()
            {
                Owner = Application.Current.MainWindow,
            };
            // The dialog's result is ignored. The company name is taken from AppGlobalSettings
            // afterwards, so an empty name there leaves the window showing as logged out.
            loginWindow.ShowDialog();
            CompanyName = AppGlobalSettings.Instance.MyobDesktopCompanyName;
            TextBox_CompanyName.Text = CompanyName;
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
        }

        private async void OK_Click(object sender, RoutedEventArgs e)
        {
            OKButton.IsEnabled = false;
            using (var sendController = new MyobSendController())
            {
                try
                {
                    // Fetching the account list is the connection test; any exception goes to the
                    // catch below and the window stays open.
                    await sendController.GetAccountListAsync();
                }
                catch (Exception ex)
                {                    
                    // Messages are sorted in order. Any message containing Access denied gets a
                    // fixed login warning, other non-empty ones are tried as JSON, and an empty
                    // message falls back to the inner exception's message or a resource string.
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
                            // Text that is not JSON throws JsonReaderException, which is
                            // swallowed; errorJson stays null and the raw message is shown below.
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
                                // Only entries whose Severity is exactly Error get a box, one
                                // each. A missing Severity becomes an empty string, so an Errors
                                // array holding only warnings shows nothing at all.
                                if ((error["Severity"] ?? "").ToString() == "Error")
                                {
                                    MessageBox.Show(error["Name"] + " " + error["Message"], string.Empty,
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show(ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                    else
                    {                        
                        MessageBox.Show(ex.InnerException?.Message ?? Properties.Resources.MESSAGE_LICENSE_CONNECTION_ERR, 
                            Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    // Every failure path logs out and clears the company text box. Returning
                    // inside the using block still disposes the controller.
                    sendController.Logout();


                    TextBox_CompanyName.Text = string.Empty;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
                    return;
                }
                // Settings are saved only after the account list loads; the enum is stored as its
                // int value, so SpendMoney is saved as 1.
                AppGlobalSettings.Instance.MyobDesktop_Target = (int)TargetExpenceTransaction;
                AppGlobalSettings.Instance.MyobDesktop_ImportAfterSend = ImportAfterSend;

                DialogResult = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void LogoutButtonClick_AccountRight(object sender, RoutedEventArgs e)
        {
            using (var sendController = new MyobSendController())
            {
                // Only the text box is cleared here, and the CompanyName property keeps its value.
                // IsLogin is re-read from settings when notified.
                sendController.Logout();

                TextBox_CompanyName.Text = string.Empty;

                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
            }
        }

        public bool IsLogin
        {
            // Derived from the stored company name, so it changes only with AppGlobalSettings and
            // relies on the manual notifications raised elsewhere; the empty setter discards any
            // assignment.
            get { return AppGlobalSettings.Instance.MyobDesktopCompanyName != string.Empty; }
            set { }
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
            // Windows NT versions up to 6.1 are rejected. For example, 6.1 returns false, 6.2
            // passes because its minor is 2, and 10.0 skips the inner check because its major
            // exceeds 6.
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
            // Clears the stored company, URI and credentials together, so IsLogin reads false at
            // the next notification.
            AppGlobalSettings.Instance.MyobDesktopCompanyName = string.Empty;
            AppGlobalSettings.Instance.MyobDesktopCompanyURI = string.Empty;
            AppGlobalSettings.Instance.MyobDesktop_Username = string.Empty;
            AppGlobalSettings.Instance.MyobDesktop_Password = string.Empty;
        }
    }
}
