/*
 * Code-behind of a modal login window that lists company files and collects a user name and
 * password for one of them. The window is its own binding source: the list is first taken from the
 * shared MyObConfig list, then Window_Loaded refreshes it through LoadSetting while LockUI
 * disables the content. LoginButton_Click writes the chosen company and the encrypted credentials
 * into AppGlobalSettings, and they survive closing only after a GetAccountListAsync call has
 * succeeded. A failed load, Cancel, or closing without a true DialogResult clears them through
 * DeleteSettings.
 */
using DralaNia.MYOB;
using DralaNia.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace DralaNia.View
{
    /// <summary>
    /// ログイン画面のコードビハインド
    /// </summary>
    public partial class MyobDesktopLoginWindow : Window, INotifyPropertyChanged
    {
        private List<DralaNia.MYOB.MyObUploadHelper.CompanyInfo> companyName;
        private DralaNia.MYOB.MyObUploadHelper.CompanyInfo selectedCompany;

        /// <summary>
        /// 進捗バー
        /// </summary>
        private ProgressViewModel _progress = new ProgressViewModel();


        public MyobDesktopLoginWindow()
        {
            InitializeComponent();

            // Initial list, shown until the asynchronous load in Window_Loaded replaces it.
            CompanyName = DralaNia.MYOB.MyObConfig.Instance.CompanyNameList;
            this.DataContext = this;

        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 画面読込完了
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Assigning through the Progress setter raises PropertyChanged, so bindings switch to
            // this new indeterminate, cancellable progress object.
            this.Progress = new ProgressViewModel()
            {
                IsIndeterminateProgress = true,
                ShowCancelButton = true
            };
            Progress.ProgressTitle = "Processing...";
            Progress.IsBusy = true;

            // The bool returned by LoadSetting is not used here. A failed load has already cleared
            // the stored connection settings inside LoadSetting.
            await this.LockUI(async () =>
            {
                await this.LoadSetting();
            });
            Progress.IsBusy = false;
            // Raised again after loading so that bindings reread the list and the selection once
            // the busy state has ended.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCompany)));
        }

        private async Task LockUI(Func<Task> act)
        {
            // Disables the window's root visual element rather than the window itself. Its
            // previous IsEnabled value is restored in finally, so an exception from act still
            // re-enables it. The cursor is always reset to the arrow.
            var topElm = (UIElement)VisualTreeHelper.GetChild(this, 0);
            var oldEnabled = topElm.IsEnabled;
            this.Cursor = Cursors.Wait;
            try
            {
                topElm.IsEnabled = false;
                await act.Invoke();
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
                topElm.IsEnabled = oldEnabled;
            }
        }

        /// <summary>
        /// 設定データ読み込み
        /// </summary>
        internal async Task<bool> LoadSetting()
        {
            // Returns false when at least one company was fetched. Returns true when the fetch
            // threw or gave null or an empty list, after the saved connection settings have been
            // cleared.
            try
            {
                using (var sendController = new DralaNia.MYOB.MyobSendController())
                {
                    var result = await sendController.GetCompanyInfoAsync();
                    if (result != null && result.Count > 0)
                    {
                        DralaNia.MYOB.MyObConfig.Instance.CompanyNameList_Desktop = result;
                        this.CompanyName = result;
                        // An existing selection is kept. Otherwise the first company is selected
                        // and its name is stored as the desktop company name.
                        if (this.SelectedCompany == null)
                        {
                            this.SelectedCompany = this.CompanyName[0];
                            AppGlobalSettings.Instance.MyobDesktopCompanyName = this.SelectedCompany.CompanyName;
                        }
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }
            //接続情報の削除
            DeleteSettings();

            return true;
        }

        /// <summary>
        /// ログインボタンが押下されたとき
        /// </summary>
        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            DralaNia.MYOB.MyobSendController sendController = new DralaNia.MYOB.MyobSendController();
            try
            {
                // These settings are written before the account-list call and are not rolled back
                // here if it fails. Cancel, or closing without a true DialogResult, clears them
                // later.
                AppGlobalSettings.Instance.MyobDesktopCompanyName = this.SelectedCompany.CompanyName;
                AppGlobalSettings.Instance.MyobDesktopCompanyURI = this.SelectedCompany.CompanyURL;
                AppGlobalSettings.Instance.MyobDesktop_Username = DralaNia.MYOB.MyObConfig.EncryptString(this.username.Text);
                AppGlobalSettings.Instance.MyobDesktop_Password = DralaNia.MYOB.MyObConfig.EncryptString(this.password.Password);
                
                await this.LockUI(async () =>
                {
                    await sendController.GetAccountListAsync();
                });
                // Reached only when GetAccountListAsync completed without throwing. Setting
                // DialogResult closes the dialog, and Window_Closing then keeps the settings.
                this.DialogResult = true;
            }
            catch (Exception err)
            {
                Console.WriteLine(err.ToString());
                // Errors whose message contains "Access denied" get a fixed credentials message.
                // Any other error, including one caused by having no selected company, shows its
                // own message.
                if (err.Message.Contains("Access denied"))
                {
                    MessageBox.Show("Log in failed. Enter the correct User ID and Password.", string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                } else {
                    MessageBox.Show(err.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// 閉じられたとき
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {

            if (DialogResult != true)
            {
                this.DeleteSettings();
            }
            // DeleteSettings only overwrites values with empty strings, so the second call when
            // Cancel leads here gives the same result.
            e.Cancel = false;
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteSettings();
            this.Close();
        }

        private void DeleteSettings()
        {
            AppGlobalSettings.Instance.MyobDesktopCompanyName = string.Empty;
            AppGlobalSettings.Instance.MyobDesktopCompanyURI = string.Empty;
            AppGlobalSettings.Instance.MyobDesktop_Username = string.Empty;
            AppGlobalSettings.Instance.MyobDesktop_Password = string.Empty;
        }

        public DralaNia.ViewModel.ProgressViewModel Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Progress"));
            }
        }

        public List<DralaNia.MYOB.MyObUploadHelper.CompanyInfo> CompanyName
        {
            get
            {
                return this.companyName;
            }
            set
            {
                this.companyName = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CompanyName"));
            }
        }

        public DralaNia.MYOB.MyObUploadHelper.CompanyInfo SelectedCompany
        {
            get
            {
                return this.selectedCompany;
            }
            set
            {
                this.selectedCompany = value; 
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedCompany"));
            }
        }

    }
}
