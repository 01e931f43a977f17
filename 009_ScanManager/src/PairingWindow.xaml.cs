using System;
using System.Threading.Tasks;
using System.Windows;

namespace ScanManager
{
    /// <summary>
    /// Pairs this computer with a network scanner (ScanManagerConfig /ADD): asks the scanner's
    /// pairing password when none was given, then runs DoPairingDelegate, which answers 0 when
    /// the scanner took this computer. After a failure the password is asked again.
    /// </summary>
    public partial class PairingWindow : Window
    {
        public delegate Task<int> DoPairingAction();

        /// <param name="isPairedWithOther">The scanner is paired with another computer.</param>
        public PairingWindow(bool isPairedWithOther)
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            descriptionText.Text = isPairedWithOther ? Properties.Resources.DEVICE_PAIR_FROM_OTHER_PC_DESC : Properties.Resources.DEVICE_PAIR_DESC;
        }

        /// <summary>The scanner's management information revision.</summary>
        public int MIBRevision { get; set; }

        /// <summary>Scanning to a computer: 1 on, 0 off on the scanner, -1 unknown.</summary>
        public int PushScanEnable { get; set; } = -1;

        public string Password { get; set; }

        public DoPairingAction DoPairingDelegate { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            scanToComputerText.Visibility = PushScanEnable == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void PairButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Password))
            {
                var passwordWindow = new PairingPasswordWindow { Owner = this };
                if (passwordWindow.ShowDialog() != true)
                {
                    return;
                }
                Password = passwordWindow.passwordTextBox.Password;
            }
            if (DoPairingDelegate == null)
            {
                return;
            }

            pairButton.IsEnabled = false;
            int result;
            try
            {
                result = await DoPairingDelegate();
            }
            catch (Exception ex)
            {
                App.WriteLogToFile("Pairing failed: {0}", ex.Message);
                result = -1;
            }
            pairButton.IsEnabled = true;

            if (result == 0)
            {
                DialogResult = true;
                return;
            }
            errorText.Visibility = Visibility.Visible;
            Password = null;
        }
    }
}
