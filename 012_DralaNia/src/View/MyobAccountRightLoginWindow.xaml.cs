/*
 * Shows the stored AccountRight credentials for a company and saves edited ones. The constructor
 * decrypts the saved user name and password from MyObConfig.Instance, and the window binds to
 * itself. Login encrypts both values, writes the XML config and closes with DialogResult true,
 * while Cancel closes with false.
 */
using DralaNia.MYOB;
using DralaNia.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DralaNia.View
{
    public partial class MyobAccountRightLoginWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public string CompanyName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public MyobAccountRightLoginWindow(string companyName)
        {
            InitializeComponent();
            CompanyName = companyName;
            UserName = MyObConfig.DecryptString(MyObConfig.Instance.Username);
            // Password cannot reach the PasswordBox through binding, so Window_Loaded copies it
            // into the control once the visual tree exists.
            Password = MyObConfig.DecryptString(MyObConfig.Instance.Password);

            this.DataContext = this;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private async System.Threading.Tasks.Task LockUI(System.Func<System.Threading.Tasks.Task> act)
        {
            UIElement topElm = (UIElement)System.Windows.Media.VisualTreeHelper.GetChild(this, 0);
            // The top visual child is disabled while act runs, and finally restores its earlier
            // IsEnabled even when act throws.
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

        // -------------------------------- AccountRight Login --------------------------------
        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            MyObConfig.Instance.Username = MyObConfig.EncryptString(UserName);
            // The password is read from the control, not from the Password property, because
            // typing in a PasswordBox does not update that property.
            MyObConfig.Instance.Password = MyObConfig.EncryptString(this.password.Password);
            MyObConfig.SaveToXmlFile();
            DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.password.Password = this.Password;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
