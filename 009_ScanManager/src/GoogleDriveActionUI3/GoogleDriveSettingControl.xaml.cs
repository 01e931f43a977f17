/*
 * Settings panel for the Google Drive upload action, acting as its own binding source. Login state
 * comes from the action's IsLoggedIn, and cancellation goes through a CancellationTokenSource that
 * is replaced before each login. On load with a stored token, a credential file holding an old
 * scope is deleted and loading stops; otherwise the control logs in silently and loads the album
 * list. The login button tells missing scope apart from plain failure, and logout deletes the
 * Google Drive settings file.
 */
using Mivolix.DocumentCapture.Action;
using ScanManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Properties = ScanManager.Properties;

namespace GoogleDriveActionUI3
{
    /// <summary>
    /// GoogleDriveSettingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class GoogleDriveSettingControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The action being configured; created with an empty folder and replaceable through
        /// Action.
        /// </summary>
        private GoogleDriveActionImpl action;
        /// <summary>
        /// キャンセル処理用のTokenSource
        /// </summary>
        private CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Folder entries from the action library kept in a plain List, so changes reach bindings
        /// only through PropertyChanged for Folders.
        /// </summary>
        public List<Mivolix.DocumentCapture.Action.DirectoryInfo> Folders { get; set; } = new List<Mivolix.DocumentCapture.Action.DirectoryInfo>();

        public event EventHandler SettingsValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public GoogleDriveSettingControl()
        {
            this.InitializeComponent();
            action = new GoogleDriveActionImpl();
            action.Folder = string.Empty;
            this.DataContext = this;
        }

        public IProgressInfo ProgressInfo { get; set; }

        public GoogleDriveActionImpl Action
        {
            get
            {
                return action;
            }
            set
            {
                // Only FolderName and UserName are re-announced for the new action; LoggedIn and
                // Folders are not.
                action = value;

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderName)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserName)));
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
                return action?.Folder;
            }
            set
            {
                if (action != null)
                {
                    action.Folder = value;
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
        /// Restores a saved session: with a stored token it logs in using a fresh cancellation
        /// source and loads albums. Folders and LoggedIn are announced whether or not login
        /// succeeded. Failures are swallowed, and finally clears the busy flag.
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
                    this.ProgressInfo.ProgressTitle = "Google Drive";
                    this.ProgressInfo.CancelRequested = (object o, EventArgs e2) =>
                    {
                        try
                        {
                            // Cancelling during load cancels the token and then logs out, which
                            // removes the saved settings file.
                            this.cancelTokenSource.Cancel();
                            this.logoutButton_Click(null, null);
                            this.ProgressInfo.ProgressText = Properties.Resources.String_Canceling;
                        }
                        catch { }
                    };
                }

                if (this.action.HasAccessToken == true)
                {
                    // A credential file granted under an older scope is deleted and loading stops,
                    // so the user has to sign in again through the login button; finally still
                    // clears the busy flag.
                    if (await this.action.ContainOldScopeInCredentialFile() == true)
                    {
                        await this.action.DeleteCredentialFile();
                        return;
                    }
                    // A source that has been cancelled stays cancelled, so each login gets a new
                    // one.
                    cancelTokenSource = new CancellationTokenSource();
                    if (await this.action.Login(cancelTokenSource.Token))
                    {
                        await this.LoadFolders();
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Folders)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoggedIn)));
                }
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
            // Runs only when logged in; the list is cleared before awaiting GetAlbumList, so a
            // failing fetch leaves it empty.
            if (this.LoggedIn == true)
            {
                this.Folders.Clear();

                //遅いため、Progressで待機させる
                this.Folders.AddRange(await this.action.GetAlbumList());

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Folders)));
            }
        }
        /// <summary>
        /// Polls every 100 ms until the overlay stops being busy; count runs from 0 to 300, so it
        /// gives up after at most 301 waits, about 30.1 seconds.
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
        /// Interactive login whose exceptions are ignored. Success is judged afterwards from
        /// IsLoggedIn, and only the successful path replaces the album list.
        /// </summary>
        private async void loginButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ProgressInfo != null)
            {
                this.ProgressInfo.IsBusy = true;
                this.ProgressInfo.ShowCancelButton = true;

                this.ProgressInfo.ProgressText = Properties.Resources.Processing_Label;
                this.ProgressInfo.ProgressTitle = "Google Drive";
                this.ProgressInfo.CancelRequested = (object o, EventArgs e2) =>
                {
                    try
                    {
                        this.cancelTokenSource.Cancel();
                        this.ProgressInfo.ProgressText = Properties.Resources.String_Canceling;
                    }
                    catch { }
                };
            }
            try
            {
                this.cancelTokenSource = new CancellationTokenSource();
                await Action.Login(cancelTokenSource.Token);
            }
            catch
            {
                // do nothing
            }

            try
            {
                if (this.action.IsLoggedIn == false)
                {
                    // When the required scope was not granted, the message names the app through
                    // the localized format string; any other failure gets the generic login-failed
                    // text.
                    if (this.action.IsNeedScopeGranted == false)
                    {
                        this.ProgressInfo.ProgressText = string.Format(System.Globalization.CultureInfo.CurrentCulture, (Properties.Resources.MESSAGE_ERROR_INSUFFICIENT_SCOPE), (Properties.Resources.String_AppName));
                    }
                    else
                    {
                        this.ProgressInfo.ProgressText = Properties.Resources.String_LoginFailed;
                    }

                    // Error path: complete the progress, offer close instead of cancel, wait for
                    // dismissal, reset the overlay and return without raising
                    // SettingsValueChanged.
                    this.ProgressInfo.Progress = 100;
                    this.ProgressInfo.ShowCancelButton = false;
                    this.ProgressInfo.ShowCloseButton = true;
                    await WaitConfirmation(this.ProgressInfo);
                    this.ProgressInfo.CancelRequested = null;
                    this.ProgressInfo.IsBusy = false;
                    this.ProgressInfo.ShowCancelButton = false;
                    this.ProgressInfo.ShowCloseButton = false;
                    return;
                }

                //遅いため、Progressで待機させる
                var folders = await this.Action.GetAlbumList();

                // The albums are fetched before this clear, so a failed fetch keeps the previous
                // list.
                this.Folders.Clear();
                this.Folders.AddRange(folders);

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Folders)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoggedIn)));

            }
            catch
            {
                // do nothing
            }
            // Reached after a successful login, or after an exception while loading albums.
            this.SettingsValueChanged?.Invoke(this, EventArgs.Empty);
            if (this.ProgressInfo != null)
            {
                this.ProgressInfo.IsBusy = false;
            }
        }

        private async void logoutButton_Click(object sender, RoutedEventArgs e)
        {
            // Logs out with the current token source, then announces LoggedIn, UserName and
            // Folders so bindings re-read them.
            await this.action.Logout(cancelTokenSource.Token);

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoggedIn)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserName)));

            this.Folders.Clear();
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Folders)));

            this.SettingsValueChanged?.Invoke(this, EventArgs.Empty);

            // Removes the persisted Google Drive settings file when present.
            if (File.Exists(ScanManager.SpecialPath.GoogleDriveActionSettingPath()))
            {
                File.Delete(ScanManager.SpecialPath.GoogleDriveActionSettingPath());
            }
        }

        /// <summary>
        /// Returns the handle given to its constructor through IWin32Window, for Windows Forms
        /// calls that take an owner window.
        /// </summary>
        private class DummyWindow : System.Windows.Forms.IWin32Window
        {
            /// <summary>
            /// thisが自身のWindowのハンドルを保持している事から、
            /// このハンドルをそのまま渡すと自身のWindow(OwnerのWindow)にModalが掛けられてしまうので、
            /// その回避用。
            /// </summary>
            private IntPtr wndhandle;
            public DummyWindow(IntPtr wnd)
            {
                this.wndhandle = wnd;
            }

            public IntPtr Handle
            {
                get
                {
                    return this.wndhandle;
                }
            }
        }
    }
}
