/*
 * Settings panel for the OneDrive upload action, acting as its own binding source. Folders is an
 * ObservableCollection registered for cross-thread binding and filled one entry at a time from the
 * action. Loaded does work only when the action already reports a login, refreshing folders under
 * a busy overlay whose cancel also logs out. The login button awaits the action's Login, then
 * either shows a failure until dismissed or reloads folders. Logout signs out, resets the token,
 * clears folders and deletes the OneDrive settings file.
 */
using Mivolix.OneDriveAction2;
using ScanManager;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static Mivolix.OneDriveAction2.OneDriveActionImpl;
using Properties = ScanManager.Properties;

namespace OneDriveActionUI3
{
    /// <summary>
    /// OneDriveSettingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class OneDriveSettingControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The action being configured; created with an empty target folder and replaceable through
        /// Action.
        /// </summary>
        private OneDriveActionImpl action;

        /// <summary>
        /// Each Add raises a collection change, and LoadFolders also raises PropertyChanged for
        /// Folders after refilling.
        /// </summary>
        public ObservableCollection<OneDriveDirectoryInfo> Folders { get; set; } = new ObservableCollection<OneDriveDirectoryInfo>();

        public event EventHandler SettingsValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public OneDriveSettingControl()
        {
            this.InitializeComponent();
            action = new OneDriveActionImpl();
            action.TargetFolder = string.Empty;
            this.DataContext = this;

            // Registers a fresh lock object so WPF accepts change notifications for this
            // collection raised off the UI thread.
            BindingOperations.EnableCollectionSynchronization(Folders, new object());
        }

        public IProgressInfo ProgressInfo { get; set; }

        public OneDriveActionImpl Action 
        {
            get
            {
                return action;
            }
            set
            {
                // Only FolderName and UserName are re-announced for the new action.
                action = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderName)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserName)));
            }
        }

        public bool LoggedIn
        {
            get
            {
                // False when no action is set.
                return action?.IsLoggedIn ?? false;
            }
        }

        public string FolderName 
        { 
            get
            {
                return action?.TargetFolder;
            }
            set
            {
                if(action != null)
                {
                    action.TargetFolder = value;
                }
                // Both events fire even without an action, in which case the value is dropped.
                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderName)));
            } 
        }

        public string UserName
        {
            get
            {
                return action?.Name ?? string.Empty;
            }
        }

        /// <summary>
        /// Without a current login nothing runs, so no overlay appears. Otherwise folders reload,
        /// failures are swallowed, and finally clears the busy flag.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.action.IsLoggedIn == true)
            {
                try
                {
                    if (this.ProgressInfo != null)
                    {
                        this.ProgressInfo.IsBusy = true;
                        this.ProgressInfo.ShowCancelButton = true;

                        this.ProgressInfo.ProgressText = Properties.Resources.Processing_Label;
                        this.ProgressInfo.ProgressTitle = "OneDrive";
                        this.ProgressInfo.CancelRequested = (object o, EventArgs e2) =>
                        {
                            try
                            {
                                // Cancel during load also logs out, which resets the token and
                                // deletes the settings file.
                                this.action.Cancel();
                                this.logoutButton_Click(null, null);
                                this.ProgressInfo.ProgressText = Properties.Resources.String_Canceling;
                            }
                            catch { }
                        };
                    }
                    await this.LoadFolders();
                }
                catch 
                { 
                }
                finally
                {
                    if (this.ProgressInfo != null)
                    {
                        this.ProgressInfo.IsBusy = false;
                    }
                }

            }
        }

        private async Task LoadFolders()
        {
            // The collection is cleared before the await, so a failing GetFolderListAsync leaves
            // it empty.
            if (this.action.IsLoggedIn == true)
            {
                this.Folders.Clear();
                foreach (var folder in await this.action.GetFolderListAsync())
                {
                    this.Folders.Add(folder);
                }
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Folders)));

            }
        }
        /// <summary>
        /// Polls every 100 ms until the overlay is no longer busy; count runs from 0 to 300, so it
        /// stops after at most 301 waits, about 30.1 seconds.
        /// </summary>
        private static async Task WaitConfirmation(IProgressInfo progress)
        {
            int count = 0;
            do
            {
                await Task.Delay(100);

                if (!progress.IsBusy)
                {
                    break;
                }
                count++;
            } while (count <= 300);
        }

        private async void loginButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ProgressInfo != null)
            {
                this.ProgressInfo.IsBusy = true;
                this.ProgressInfo.ShowCancelButton = true;

                this.ProgressInfo.ProgressText = Properties.Resources.Processing_Label;
                this.ProgressInfo.ProgressTitle = "OneDrive";
                this.ProgressInfo.CancelRequested = (object o, EventArgs e2) =>
                {
                    try
                    {
                        this.action.Cancel();
                        this.ProgressInfo.ProgressText = Properties.Resources.String_Canceling;
                    }
                    catch { }
                };
            }

            // Success is judged afterwards from IsLoggedIn rather than from a return value.
            await Action.Login();

            try
            {
                if (this.action.IsLoggedIn == false)
                {
                    // Failure path: complete the progress, offer close, wait for dismissal, then
                    // reset the overlay and return.
                    this.ProgressInfo.ProgressText = Properties.Resources.String_LoginFailed;

                    this.ProgressInfo.Progress = 100;
                    this.ProgressInfo.ShowCancelButton = false;
                    this.ProgressInfo.ShowCloseButton = true;
                    await WaitConfirmation(this.ProgressInfo);
                    this.ProgressInfo.CancelRequested = null;
                    this.ProgressInfo.IsBusy = false;
                    this.ProgressInfo.ShowCloseButton = false;
                    return;
                }

                await LoadFolders();

                // LoadFolders has already announced Folders; LoggedIn is announced here so
                // login-dependent bindings refresh.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Folders)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoggedIn)));

            }
            catch
            {
                // do nothing
            }

            if (this.ProgressInfo != null)
            {
                this.ProgressInfo.IsBusy = false;
            }

        }

        private void logoutButton_Click(object sender, RoutedEventArgs e)
        {
            // Signs out before the token reset; LoggedIn and UserName are announced afterwards so
            // bindings re-read them.
            this.action.Logout();
            this.action.ResetToken();

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoggedIn)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserName)));

            this.Folders.Clear();
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Folders)));

            this.SettingsValueChanged?.Invoke(this, EventArgs.Empty);

            // Removes the persisted OneDrive settings file when present.
            if (File.Exists(ScanManager.SpecialPath.OneDriveActionSettingPath()))
            {
                File.Delete(ScanManager.SpecialPath.OneDriveActionSettingPath());
            }
        }

    }
}
