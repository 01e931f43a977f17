using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace EPPlus.UI
{
    /// <summary>
    /// Runs a long job (a download) once the dialog is shown, shows its progress and lets the user
    /// cancel it. The dialog closes when the job ends; ShowDialog returns the job's result, and
    /// false after a cancel or an error.
    /// </summary>
    public partial class CommonProgressDialog : Window
    {
        /// <summary>
        /// One progress report: the percentage done, and whether that percentage is known (false
        /// shows a running bar).
        /// </summary>
        public class ProgressInfo
        {
            public int Value { get; private set; }
            public bool IsDeterminate { get; private set; }

            public ProgressInfo(int value, bool isDeterminate)
            {
                Value = value;
                IsDeterminate = isDeterminate;
            }
        }

        /// <summary>
        /// Hands the job's reports to the dialog on its own thread.
        /// </summary>
        private class Progress : Port.IProgress<ProgressInfo>
        {
            private readonly CommonProgressDialog _dialog;

            public Progress(CommonProgressDialog dialog)
            {
                _dialog = dialog;
            }

            public void Report(ProgressInfo value)
            {
                _dialog.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _dialog.ProgressBar.IsIndeterminate = !value.IsDeterminate;
                    _dialog.ProgressBar.Value = value.Value;
                }));
            }
        }

        private readonly Func<Port.IProgress<ProgressInfo>, CancellationToken, Task<bool>> _job;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public string Message
        {
            get { return MessageTextBlock.Text; }
            set { MessageTextBlock.Text = value; }
        }

        public CommonProgressDialog(Func<Port.IProgress<ProgressInfo>, CancellationToken, Task<bool>> job)
        {
            InitializeComponent();
            _job = job;
            // Closing the window stops the job too.
            Closed += (sender, e) => _cancellationTokenSource.Cancel();
        }

        private async void CommonProgressDialog_Loaded(object sender, RoutedEventArgs e)
        {
            bool result;
            try
            {
                result = await _job(new Progress(this), _cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                result = false;
            }
            if (IsVisible)
            {
                DialogResult = result;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CancelButton.IsEnabled = false;
            _cancellationTokenSource.Cancel();
        }
    }
}
