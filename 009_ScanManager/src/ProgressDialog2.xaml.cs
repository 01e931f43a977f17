using System;
using System.Threading.Tasks;
using System.Windows;

namespace ScanManager
{
    /// <summary>
    /// Runs a download (action) off the UI thread and shows how much of it arrived; the download
    /// reads IsCanceled and stops. True when the action ended (also when cancelled), false when
    /// it threw.
    /// </summary>
    public partial class ProgressDialog2 : Window, IProgressDialog2
    {
        private long downloadedSize;

        public ProgressDialog2()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        public Action action { get; set; }

        public long TotalSize { get; set; }

        public long DownloadedSize
        {
            get { return downloadedSize; }
            set
            {
                downloadedSize = value;
                if (TotalSize > 0)
                {
                    double percent = 100.0 * value / TotalSize;
                    Dispatcher.BeginInvoke((Action)(() => progressBar.Value = percent));
                }
            }
        }

        public bool IsCanceled { get; private set; }

        private bool running;

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            running = true;
            bool done;
            try
            {
                await Task.Run(action);
                done = true;
            }
            catch (Exception ex)
            {
                App.WriteLogToFile("ProgressDialog2: {0}", ex.Message);
                done = false;
            }
            running = false;
            DialogResult = done;
        }

        /// <summary>The window stays until the work has ended.</summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = running;
            IsCanceled |= running;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsCanceled = true;
        }
    }
}
