/*
 * A WPF dialog that picks a MYOB company file and the transaction type to send, Bill or
 * CreditNote. It follows the same login, load and confirm flow as the company selection dialog. On
 * OK it also stores the chosen type in AppGlobalSettings.Myob_Target. Companies flagged
 * IsOldEssentials are limited to Bill: the TargetExpenceTransaction getter coerces CreditNote to
 * Bill for them, and canSpendMoney exposes the same condition to bindings. Selection changes raise
 * TargetExpenceTransaction and canSpendMoney so bound controls re-read these derived values.
 * LockUI disables the window while async work runs, and MyobViewModel adds an icon path with
 * change notification.
 */
using Newtonsoft.Json;
using DralaNia.MYOB;
using DralaNia.ViewModel;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Markup;

namespace DralaNia.View
{
    public partial class MyobSendWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The numeric values match the int kept in AppGlobalSettings.Myob_Target, which is cast to
        /// this enum in the constructor and back to int in OK_Click.
        /// </summary>
        public enum SendTarget
        {
            Bill = 0,
            CreditNote=1,
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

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

        public MyobSendWindow()
        {
            InitializeComponent();
            // The saved int is cast directly. C# allows this for any int, so a stored value other
            // than 0 or 1 gives an enum value with no named member.
            TargetExpenceTransaction = (SendTarget)AppGlobalSettings.Instance.Myob_Target;
            this.DataContext = this;

            this.Progress = new ProgressViewModel() { IsIndeterminateProgress = true, ShowCancelButton = true, ProgressTitle = "processing..." };
            
        }
        private MyobViewModel viewModel = new MyobViewModel();

        
        private List<MyObUploadHelper.CompanyInfo> companyName;
        public List<MyObUploadHelper.CompanyInfo> CompanyName
        {
            get { return companyName; }
            set 
            { 
                // SelectedCompany is raised too, so a bound selector re-checks its selection
                // against the new list.
                companyName = value; 
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedCompany"));
            }
        }


        private MyObUploadHelper.CompanyInfo selectedCompany;
        public MyObUploadHelper.CompanyInfo SelectedCompany
        {
            get { return selectedCompany; }
            set { 
                // canSpendMoney depends on the selected company's IsOldEssentials flag, so it is
                // raised along with the selection.
                selectedCompany = value; 
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedCompany"));
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("canSpendMoney"));
            }
        }

        private SendTarget expenceTransaction;
        public SendTarget TargetExpenceTransaction
        {
            get {
                // For an old Essentials company, CreditNote is written back to the field as Bill,
                // so the choice stays Bill even after switching to another company. Example: saved
                // target 1 (CreditNote), a company with IsOldEssentials true is selected, and the
                // getter returns Bill and stores 0. The getter raises no change event;
                // ComboBox_CompanyName_SelectionChanged does that.
                if (SelectedCompany?.IsOldEssentials == true&& expenceTransaction == SendTarget.CreditNote)
                {
                    expenceTransaction = SendTarget.Bill;
                    return expenceTransaction;
                }
                return expenceTransaction;
            }
            set { expenceTransaction = value; this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("TargetExpenceTransaction")); }
        }

        /// <summary>
        /// ログイン済みであるかどうか？
        /// </summary>
        public bool IsLogin
        {
            get
            {
                return !string.IsNullOrEmpty(MyObConfig.Instance.AccessToken);
            }
            set
            {
            }
        }

        public bool canSpendMoney
        {
            get
            {
                    // True while nothing is selected or the selected company is not old
                    // Essentials.
                    return (SelectedCompany == null || SelectedCompany.IsOldEssentials == false);
                }

                set
            {
            }
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Progress = new ProgressViewModel() { IsIndeterminateProgress = true, ShowCancelButton = true};
            Progress.ProgressTitle = "Processing...";
            Progress.IsBusy = true;

            await LockUI(async () =>
            {
                // LoadSetting may clear the token or replace the company list, so IsLogin and
                // CompanyName are raised after it returns.
                await LoadSetting();
            });

            Progress.IsBusy = false;

            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
        }

        internal async Task<bool> LoadSetting()
        {
            MyObConfig.LoadFromXmlFile();
            try
            {
                // Same steps as in the selection dialog: refresh the token, fetch companies,
                // prefer the saved CompanyFile_URI, else take the first entry, and treat an empty
                // list or an exception as logged out.
                await MyobUploadController.RefreshToken();
                var companyInfo = await MyObUploadHelper.GetCompanyInfoAsync(MyObConfig.DecryptString(MyObConfig.Instance.AccessToken));
                if (companyInfo != null && companyInfo.Count > 0)
                {
                    this.CompanyName = companyInfo;

                    var tenant = MyObConfig.Instance.CompanyFile_URI;
                    SelectedCompany = companyInfo.FirstOrDefault(a => a.CompanyURL == tenant) ?? CompanyName[0];

                    return false;
                }
                else
                {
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

        private async Task LockUI(Func<Task> act)
        {
            // The first visual child is the window's content root. Its previous enabled state is
            // restored in finally, even if the action throws.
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

        async private void LoginOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Progress = new ProgressViewModel() { IsIndeterminateProgress = true, ShowCancelButton = true };
                Progress.ProgressTitle = "Processing...";
                MyobUploadController ctl = new MyobUploadController();
                Progress.IsBusy = true;
                // The progress view's cancel button cancels the login through this token.
                await ctl.LoginAsync(Progress.CancelToken.Token);
                this.CompanyName = MyObConfig.Instance.CompanyNameList;
                if (CompanyName == null || CompanyName.Count == 0)
                {
                    // An empty company list goes down the cancellation path, so the token is
                    // cleared and the settings file deleted. The SelectedCompany setter below
                    // raises its own change, so it is not raised again here.
                    throw new OperationCanceledException();
                }
                SelectedCompany = CompanyName[0];
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
            }
            catch (OperationCanceledException)
            {
                // Other exceptions are ignored, and IsBusy is reset afterwards in every case.
                MyObConfig.DeleteSettingFile();
                MyObConfig.Instance.AccessToken = string.Empty;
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
            // Clears the combo selection; the company list property itself is left unchanged.
            ComboBox_CompanyName.SelectedIndex = -1;
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogin"));
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CompanyName"));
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
                // A different company file means the saved credentials no longer apply, so they
                // are blanked and saved before the access check.
                if (companyFileInfo != MyObConfig.Instance.CompanyFile_URI)
                {
                    //企業ファイルが切り替わったらID/パスワードをリセットする。
                    MyObConfig.Instance.Username = string.Empty;
                    MyObConfig.Instance.Password = string.Empty;
                    MyObConfig.SaveToXmlFile();
                }
                //Essentialsなら認証の必要はない。
                if (! SelectedCompany.IsOldEssentials)
                {
                    // With blanked credentials the check runs with empty strings. If it fails, the
                    // login dialog asks for them, and only an explicit false aborts and leaves the
                    // window open.
                    if (! await MyObUploadHelper.CanAccessPreviousCftoken(MyObConfig.DecryptString(MyObConfig.Instance.AccessToken), companyFileInfo, MyObConfig.DecryptString(MyObConfig.Instance.Username), MyObConfig.DecryptString(MyObConfig.Instance.Password)))
                    {
                        //ユーザID/パスワードが必要であることを伝えて認証を求める。
                        var loginwindow = new MyobAccountRightLoginWindow(SelectedCompany.CompanyName);
                        loginwindow.Owner = this;
                        if(loginwindow.ShowDialog() == false)
                        {
                            //キャンセルした
                            return;
                        }
                    }
                }

                MyObConfig.Instance.CompanyFile_URI = companyFileInfo;
                MyObConfig.Instance.IsOldEssentials = SelectedCompany.IsOldEssentials;
                MyObConfig.SaveToXmlFile();
                // The getter's coerced value is stored, so an old Essentials company always saves
                // 0 (Bill).
                AppGlobalSettings.Instance.Myob_Target = (int)this.TargetExpenceTransaction;
                AppGlobalSettings.Instance.Myob_ImportAfterSend = this.ImportAfterSend;

                // Raised before closing so bindings pick up the confirmed company.
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedCompany"));
                this.DialogResult = true;
            });
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedCompany"));
            this.DialogResult = false;
        }

        /// <summary>
        /// Re-reading the target lets the getter apply the Bill coercion for the newly selected
        /// company.
        /// </summary>
        private void ComboBox_CompanyName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("TargetExpenceTransaction"));
        }
    }

    /// <summary>
    /// Holds an icon image path and notifies bindings through the base class's RaisePropertyChanged
    /// whenever it is set.
    /// </summary>
    public class MyobViewModel : ScanManager.ActionViewModelBase
    {

        private string iconpath;
        public MyobViewModel()
        {
        }
        public string ActionIconImagePath
        {
            set
            {
                iconpath = value;
                RaisePropertyChanged("ActionIconImagePath");
            }
            get
            {
                return iconpath;
            }
        }

    }


}
