/*
 * Holds the progress, busy and action-list state that the simple-mode UI binds to, and serves as
 * an IProgressInfo sink for long operations. IsBusy and Progress interact: setting IsBusy resets
 * Progress to 0 and makes the bar indeterminate while busy. Any later Progress value switches the
 * bar to determinate. The save, action and prefilter progress handlers all feed the same Progress
 * value. Two commands let the UI ask to cancel, through the CancelRequested delegate, or close the
 * progress display by clearing IsBusy.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Mivolix.Action;
using System.Collections.ObjectModel;

namespace ScanManager
{
    class SimpleModeUIViewModel : INotifyPropertyChanged, IProgressInfo
    {
        private bool showCancelButton;

        private string progressTitle;

        private string progressText;

        private ImageSource progressIcon;
        private ImageSource progressImage;

        private int progress;

        /// <summary>
        /// Backing field of IsIndeterminateProgress.
        /// </summary>
        private bool isIntermediateProgress;
        private bool isBusy;

        private bool showCloseButton;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Read once at construction, so a later change to job protection is not reflected.
        /// </summary>
        public bool IsJobSettingsAllowed { get; set; } = !ApplicationUtility.IsJobProtected;
        /// <summary>
        /// Replaced by SetActions, which raises the change. RecommendActions and AvailableProjects
        /// raise nothing when replaced.
        /// </summary>
        public ObservableCollection<DcpAction> AvailableActions { get; set; } = new ObservableCollection<DcpAction>();
        public ObservableCollection<DcpAction> RecommendActions { get; set; } = new ObservableCollection<DcpAction>();
        public ObservableCollection<JobMenuItemViewModel> AvailableProjects { get; set; } = new ObservableCollection<JobMenuItemViewModel>();

        public SimpleModeUIViewModel()
        {
            // An exception thrown by the cancel handler is swallowed, so the command never fails
            // back into the UI. It can always execute.
            ProgressCancellationCommand = new DelegateCommand((_) =>
            {
                try
                {
                    CancelRequested?.Invoke(this, EventArgs.Empty);
                }
                catch { }
            },
                () => { return true; });
            // Closing only clears IsBusy, which also resets progress to 0 and turns the
            // indeterminate state off.
            ProgressCloseCommand = new DelegateCommand((_) =>
            {
                IsBusy = false;
            },
                () => { return true; });
        }

        public ICommand ProgressCancellationCommand { get; private set; }
        public ICommand ProgressCloseCommand { get; private set; }

        public bool ShowCloseButton
        {
            get { return showCloseButton; }
            set
            {
                showCloseButton = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowCloseButton"));
            }
        }

        public ImageSource ProgressImage
        {
            get
            {
                return progressImage;
            }
            set
            {
                progressImage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressImage"));
                // HasProgressImage is computed from ProgressImage, so its change is raised here as
                // well.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasProgressImage"));
            }
        }

        public bool HasProgressImage => ProgressImage != null;

        /// <summary>
        /// This is a settable delegate, not an event, so assigning it replaces any earlier handler.
        /// </summary>
        public EventHandler CancelRequested { get; set; }

        public int Progress
        {
            get
            {
                return progress;
            }
            set
            {
                // Any write switches the bar out of indeterminate mode. The value is stored as
                // given, without a range check.
                if (IsIndeterminateProgress)
                {
                    IsIndeterminateProgress = false;
                }

                progress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Progress"));
            }
        }

        public bool ShowCancelButton
        {
            get { return showCancelButton; }
            set
            {
                showCancelButton = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowCancelButton"));
            }
        }

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                // The order matters. Setting Progress to 0 turns indeterminate off, and the next
                // line turns it back on when busy. So true gives an indeterminate bar at 0, and
                // false gives a determinate bar at 0.
                isBusy = value;
                Progress = 0;
                IsIndeterminateProgress = isBusy;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBusy"));
            }
        }

        public ImageSource ProgressIcon
        {
            get
            {
                return progressIcon;
            }
            set
            {
                progressIcon = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressIcon"));
            }
        }

        public string ProgressText
        {
            get
            {
                return progressText;
            }
            set
            {
                progressText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressText"));
            }
        }

        public string ProgressTitle
        {
            get
            {
                return progressTitle;
            }
            set
            {
                progressTitle = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressTitle"));
            }
        }

        public bool IsIndeterminateProgress
        {
            get
            {
                return isIntermediateProgress;
            }
            set
            {
                isIntermediateProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsIndeterminateProgress"));
            }
        }

        /// <summary>
        /// The save, action and prefilter handlers all return the same OnProgressChanged method, so
        /// all three drive one progress bar.
        /// </summary>
        public System.ComponentModel.ProgressChangedEventHandler SaveProgressChangedEvent
        {
            get { return OnProgressChanged; }
        }

        public System.ComponentModel.ProgressChangedEventHandler ActionProgressChangedEvent
        {
            get { return OnProgressChanged; }
        }

        public System.ComponentModel.ProgressChangedEventHandler PrefilterProgressChangedEvent
        {
            get { return OnProgressChanged; }
        }

        /// <summary>
        /// Turns literal backslash-n sequences in the resource text into real line breaks.
        /// </summary>
        public string ActionDescription => Properties.Resources.ACTION_DESC.Replace("\\n", Environment.NewLine);

        /// <summary>
        /// The percentage goes straight to Progress. For example, e.ProgressPercentage 40 sets
        /// Progress to 40 with a determinate bar.
        /// </summary>
        private void OnProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            IsIndeterminateProgress = false;
            Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// Replaces the collection instance rather than its items, so a change notification is
        /// needed for the binding to pick it up.
        /// </summary>
        internal void SetActions(ObservableCollection<DcpAction> observableCollection)
        {
            AvailableActions = observableCollection;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AvailableActions"));
        }

        /// <summary>
        /// True only when the receipt asks for trial info and the license is not in a trial or
        /// limited state. It is evaluated on each read and raises no change notification.
        /// </summary>
        public bool IsShowTrialInformation
        {
            get
            {
                if (LicenseManager.Instance.IsReceiptShowTrialInfo && !LicenseManager.Instance.IsInReceiptTrialorLimited)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
