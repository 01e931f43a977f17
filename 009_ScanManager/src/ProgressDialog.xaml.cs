using System;
using System.Threading.Tasks;
using System.Windows;

namespace ScanManager
{
    /// <summary>
    /// Runs work off the UI thread while it shows progress: true when the work ended, false
    /// when it threw.
    /// </summary>
    public partial class ProgressDialog : Window
    {
        private readonly Action work;

        public ProgressDialog(Action work)
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            this.work = work;
        }

        private bool running;

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            running = true;
            bool done;
            try
            {
                await Task.Run(work);
                done = true;
            }
            catch (Exception ex)
            {
                App.WriteLogToFile("ProgressDialog: {0}", ex.Message);
                done = false;
            }
            running = false;
            DialogResult = done;
        }

        /// <summary>The window stays until the work has ended.</summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = running;
        }
    }
}
