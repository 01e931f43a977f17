using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ScanManager;

namespace DralaNia.ViewModel
{
    /// <summary>
    /// What the progress panel shows while a long job runs, and the token that cancels the job.
    /// Workers report through ProgressInterface, which applies each report on the thread that
    /// created this view model.
    /// </summary>
    public class ProgressViewModel : ViewModelBase, IResetableProgress, IDisposable
    {
        private string _progressTitle;
        private string _progressText;
        private ImageSource _progressIcon;
        private int _progressValue;
        private bool _isBusy;
        private bool _isIndeterminateProgress;
        private bool _showCancelButton;
        private bool _showCloseButton;

        public ProgressViewModel()
        {
            CancelToken = new CancellationTokenSource();
            ProgressInterface = new Progress<ProgressInfo>(Apply);
            CancelCommand = new DelegateCommand(v => CancelToken?.Cancel(), () => ShowCancelButton);
        }

        public string ProgressTitle { get { return _progressTitle; } set { SetProperty(ref _progressTitle, value); } }
        public string ProgressText { get { return _progressText; } set { SetProperty(ref _progressText, value); } }
        public ImageSource ProgressIcon { get { return _progressIcon; } set { SetProperty(ref _progressIcon, value); } }
        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public int ProgressValue { get { return _progressValue; } set { SetProperty(ref _progressValue, value); } }
        public bool IsBusy { get { return _isBusy; } set { SetProperty(ref _isBusy, value); } }
        public bool IsIndeterminateProgress { get { return _isIndeterminateProgress; } set { SetProperty(ref _isIndeterminateProgress, value); } }
        public bool ShowCancelButton { get { return _showCancelButton; } set { SetProperty(ref _showCancelButton, value); } }
        public bool ShowCloseButton { get { return _showCloseButton; } set { SetProperty(ref _showCloseButton, value); } }

        public CancellationTokenSource CancelToken { get; private set; }

        /// <summary>
        /// The cancel button: cancels CancelToken.
        /// </summary>
        public ICommand CancelCommand { get; }

        public IProgress<ProgressInfo> ProgressInterface { get; }

        /// <summary>
        /// A fresh token for the next job after one was cancelled.
        /// </summary>
        public void ResetCancelToken()
        {
            CancelToken?.Dispose();
            CancelToken = new CancellationTokenSource();
        }

        private void Apply(ProgressInfo info)
        {
            if (info == null) return;
            if (info.ProgressTitle != null) ProgressTitle = info.ProgressTitle;
            if (info.ProgressText != null) ProgressText = info.ProgressText;
            if (info.ProgressIcon != null) ProgressIcon = new BitmapImage(new Uri(info.ProgressIcon, UriKind.Relative));
            if (info.ProgressValue.HasValue) ProgressValue = info.ProgressValue.Value;
            if (info.IsIndeterminateProgress.HasValue) IsIndeterminateProgress = info.IsIndeterminateProgress.Value;
            if (info.ShowCancelButton.HasValue) ShowCancelButton = info.ShowCancelButton.Value;
            if (info.ShowCloseButton.HasValue) ShowCloseButton = info.ShowCloseButton.Value;
            if (info.IsBusy.HasValue) IsBusy = info.IsBusy.Value;
        }

        /// <summary>
        /// The job is over: the panel stops showing busy. The token stays usable for late checks.
        /// </summary>
        public void Dispose()
        {
            IsBusy = false;
        }
    }
}
