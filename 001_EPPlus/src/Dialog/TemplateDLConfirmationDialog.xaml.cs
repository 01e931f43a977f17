using System.Windows;

namespace EPPlus.Dialog
{
    /// <summary>
    /// Asks whether to download the new templates. Message1 is the question, Message2 lists what
    /// is new; DialogResult is true for yes.
    /// </summary>
    public partial class TemplateDLConfirmationDialog : Window
    {
        public TemplateDLConfirmationDialog()
        {
            InitializeComponent();
            Title = Properties.Resources.IDS_APP_TITLE;
            YesButton.Content = Properties.Resources.IDS_YES;
            NoButton.Content = Properties.Resources.IDS_NO;
        }

        public string Message1
        {
            get { return Message1TextBlock.Text; }
            set { Message1TextBlock.Text = value; }
        }

        public string Message2
        {
            get { return Message2TextBlock.Text; }
            set { Message2TextBlock.Text = value; }
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
