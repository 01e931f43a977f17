/*
 * Shows a message window whose text is a resource string with its literal backslash-n sequences
 * turned into real line breaks; the window binds to itself and closes when its close button is
 * pressed.
 */
using ScanManager.Properties;
using System.Windows;
using System.Windows.Controls;


namespace ScanManager
{
    /// <summary>
    /// PushScanMessage.xaml の相互作用ロジック
    /// </summary>
    public partial class PushScanMessage : Window
    {
        public PushScanMessage()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            // The window is its own binding source, so the XAML can bind directly to Message.
            DataContext = this;
        }

        // [x] ボタン押下
        private void closeWindowButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Replaces the two-character sequence backslash-n with the platform newline, so a resource
        /// value "A\nB" shows as two lines.
        /// </summary>
        public string Message { get { return Properties.Resources.MESSAGE_FIRST_PUSH_SCN_FOR_DCP.Replace("\\n", System.Environment.NewLine); }  }
    }
}
