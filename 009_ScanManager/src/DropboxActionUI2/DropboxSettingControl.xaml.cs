/*
 * Settings panel for the Dropbox upload action, acting as its own binding source. FolderName,
 * UserName and OverwriteFile read and write the wrapped DropboxActionImpl, and edits that change
 * settings raise SettingsValueChanged for the host. On load and after login the control checks the
 * stored access token, then fetches the account name before the folder list. Meanwhile a
 * host-supplied IProgressInfo shows a busy overlay whose cancel callback stops the action. Logout
 * clears the token, name and folders and deletes the Dropbox settings file; a bool-to-Visibility
 * converter sits alongside.
 */
using Mivolix.DropboxAction2;
using ScanManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Properties = ScanManager.Properties;

namespace DropboxActionUI2
{
    /// <summary>
    /// DropboxSettingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class DropboxSettingControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The action being configured; the constructor creates one with an empty target folder,
        /// and the Action setter may replace it.
        /// </summary>
        private DropboxActionImpl action;

        /// <summary>
        /// A plain List, so bindings see changes only when PropertyChanged for Folders is raised
        /// after each refill or clear.
        /// </summary>
        public List<string> Folders { get; set; } = new List<string>();

        /// <summary>
        /// Raised after the folder, the overwrite flag, a login or a logout changes, so the host
        /// can persist the action's settings.
        /// </summary>
        public event EventHandler SettingsValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public DropboxSettingControl()
        {
            this.InitializeComponent();
            this.action = new DropboxActionImpl();
            this.action.TargetFolder = string.Empty;
            this.DataContext = this;
        }

        /// <summary>
        /// Overlay supplied by the host; when it is null, Loaded runs without showing progress.
        /// </summary>
        public IProgressInfo ProgressInfo { get; set; }

        public DropboxActionImpl Action
        {
            get
            {
                return action;
            }
            set
            {
                // Bindings re-read FolderName, UserName and OverwriteFile from the new action;
                // LoggedIn and Folders are not re-announced.
                action = value;

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderName)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserName)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OverwriteFile)));
            }
        }

        public bool LoggedIn
        {
            get
            {
                // Recomputed on every read by loading the stored token: true only when its access
                // token is non-empty, so changes to LoggedIn must be announced by hand after login
                // and logout.
                return !(string.IsNullOrEmpty(this.action?.LoadToken().AccessToken));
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
                if (this.action != null)
                {
                    this.action.TargetFolder = value;
                }
                // Both events fire even when no action is set, in which case the value is dropped.
                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderName)));
            }
        }

        public string UserName
        {
            get
            {
                return this.action?.UserName ?? String.Empty;
            }
        }

        /// <summary>
        /// Defaults to false with no action; the setter raises SettingsValueChanged but no
        /// PropertyChanged.
        /// </summary>
        public bool OverwriteFile
        {
            get
            {
                return this.action?.OverwriteFile ?? false;
            }
            set
            {
                if (this.action != null)
                {
                    this.action.OverwriteFile = value;
                }
                this.SettingsValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Restores state for an already authorised account. The user name is fetched before the
        /// folders, and each step is skipped when no token is stored. Any failure is swallowed, and
        /// finally clears the busy flag.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.ProgressInfo != null)
                {
                    this.ProgressInfo.IsBusy = true;
                    this.ProgressInfo.ShowCancelButton = true;

                    this.ProgressInfo.ProgressText = Properties.Resources.Processing_Label;
                    this.ProgressInfo.ProgressTitle = "Dropbox";
                    // Cancelling during load also logs out, clearing the token and deleting the
                    // settings file, unlike the login button's cancel.
                    this.ProgressInfo.CancelRequested = (object o, EventArgs e2) =>
                    {
                        try
                        {
                            this.action.Cancel();
                            this.logoutButton_Click(null, null);
                            this.ProgressInfo.ProgressText = Properties.Resources.String_Canceling;
                        }
                        catch { }
                    };
                }
                await LoadUserName();
                await this.LoadFolders();

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoggedIn)));
            }
            catch
            {
                // do nothing
            }
            finally
            {
                if (this.ProgressInfo != null)
                {
                    this.ProgressInfo.IsBusy = false;
                }

            }
        }

        private async Task LoadFolders()
        {
            // Without a token the existing list is left untouched; otherwise it is replaced by the
            // action's folder names.
            if (!string.IsNullOrEmpty(this.action.LoadToken().AccessToken))
            {
                this.Folders.Clear();
                this.Folders.AddRange(await this.action.ListFolders());
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Folders)));
            }
        }

        private async Task LoadUserName()
        {
            if (!string.IsNullOrEmpty(this.action.LoadToken().AccessToken))
            {
                // Stored on the action so the UserName getter returns it.
                this.action.UserName = await this.action.GetUserName();

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserName)));
            }
        }
        /// <summary>
        /// Polls every 100 ms until the overlay stops being busy, normally when the user presses
        /// close. count runs from 0 to 300, so it gives up after at most 301 waits, about 30.1
        /// seconds.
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
        /// <summary>
        /// Runs the interactive login, announces LoggedIn, then loads the name and folders. On
        /// error the overlay shows the message and a close button. Finally resets the cancel
        /// handler and buttons, and then SettingsValueChanged is raised.
        /// </summary>
        private async void loginButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ProgressInfo != null)
            {
                this.ProgressInfo.IsBusy = true;
                this.ProgressInfo.ShowCancelButton = true;

                this.ProgressInfo.ProgressText = Properties.Resources.Processing_Label;
                this.ProgressInfo.ProgressTitle = "Dropbox";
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
            try
            {
                await this.action?.Login();
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoggedIn)));

                await this.LoadUserName();
                await this.LoadFolders();
            }
            catch (Exception ex)
            {
                // Joins the localized failure text and the exception message on separate lines,
                // then marks progress complete and swaps cancel for close.
                this.ProgressInfo.ProgressText = Properties.Resources.String_LoginFailed + Environment.NewLine + ex.Message;

                this.ProgressInfo.Progress = 100;
                this.ProgressInfo.ShowCancelButton = false;
                this.ProgressInfo.ShowCloseButton = true;
                await WaitConfirmation(this.ProgressInfo);
            }
            finally
            {
                this.ProgressInfo.CancelRequested = null;
                this.ProgressInfo.IsBusy = false;
                this.ProgressInfo.ShowCancelButton = false;
                this.ProgressInfo.ShowCloseButton = false;
            }
            this.SettingsValueChanged?.Invoke(this, EventArgs.Empty);
            if (this.ProgressInfo != null)
            {
                this.ProgressInfo.IsBusy = false;
            }
        }

        private void logoutButton_Click(object sender, RoutedEventArgs e)
        {
            // The token is reset before LoggedIn is announced, because LoggedIn is recomputed from
            // the stored token on each read.
            this.action.ResetToken();

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoggedIn)));

            this.action.UserName = string.Empty;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserName)));

            this.Folders.Clear();
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Folders)));

            this.SettingsValueChanged?.Invoke(this, EventArgs.Empty);

            // Removes the persisted Dropbox settings file when present; also reached from the load
            // cancel callback with null arguments.
            if (File.Exists(ScanManager.SpecialPath.DropboxActionSettingPath()))
            {
                File.Delete(ScanManager.SpecialPath.DropboxActionSettingPath());
            }
        }
    }

    /// <summary>
    /// One-way converter: true gives Visible; false, null or any non-bool value gives Collapsed,
    /// since the failed cast is caught. ConvertBack is not supported.
    /// </summary>
    public sealed class BooleanToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if ((bool)value == true)
                {
                    return Visibility.Visible;

                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            catch
            {
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
