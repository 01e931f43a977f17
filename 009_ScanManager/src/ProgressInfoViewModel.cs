/*
 * Holds the bindable progress state a view model shows while pages come in, are saved or are
 * transferred: title, text, icon, optional image, bar mode and value, and which buttons appear.
 * IsBusy drives the bar. It resets Progress to 0 and sets the indeterminate mode to match before
 * it changes its own flag.
 */
using System;
using System.Windows.Media;

namespace ScanManager
{
    /// <summary>
    /// The progress state a view model shows while pages come in, are saved or are transferred.
    /// </summary>
    public class ProgressInfoViewModel : ViewModelBase, IProgressInfo
    {
        private bool isBusy;
        private string progressText;
        private string progressTitle;
        private ImageSource progressIcon;
        private ImageSource progressImage;
        private bool isIndeterminateProgress;
        private int progress;
        private bool showCancelButton;
        private bool showCloseButton;

        /// <summary>Setting it starts an indeterminate bar at 0; clearing it hides the bar.</summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // Progress and IsIndeterminateProgress are set before isBusy, so anything reacting
                // to IsBusy already sees the new bar state. True gives an indeterminate bar at 0,
                // and false a stopped bar at 0.
                Progress = 0;
                IsIndeterminateProgress = value;
                SetProperty(ref isBusy, value);
            }
        }

        public string ProgressText { get { return progressText; } set { SetProperty(ref progressText, value); } }

        public string ProgressTitle { get { return progressTitle; } set { SetProperty(ref progressTitle, value); } }

        public ImageSource ProgressIcon { get { return progressIcon; } set { SetProperty(ref progressIcon, value); } }

        public bool IsIndeterminateProgress { get { return isIndeterminateProgress; } set { SetProperty(ref isIndeterminateProgress, value); } }

        public int Progress { get { return progress; } set { SetProperty(ref progress, value); } }

        public virtual bool ShowCancelButton { get { return showCancelButton; } set { SetProperty(ref showCancelButton, value); } }

        public bool ShowCloseButton { get { return showCloseButton; } set { SetProperty(ref showCloseButton, value); } }

        /// <summary>
        /// This is a settable handler, not an event, so assigning it replaces any earlier handler.
        /// </summary>
        public EventHandler CancelRequested { get; set; }

        public bool HasProgressImage => ProgressImage != null;

        public ImageSource ProgressImage
        {
            get { return progressImage; }
            set
            {
                SetProperty(ref progressImage, value);
                // HasProgressImage is computed from ProgressImage, so its change is raised by hand
                // here. Otherwise anything bound to it would keep its old value.
                RaisePropertyChanged(nameof(HasProgressImage));
            }
        }
    }
}
