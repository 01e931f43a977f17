/*
 * A WPF control for editing a Gmail send action's settings: the To, Cc and Bcc addresses, the
 * subject, the body and a save flag. Each bound property reads and writes a GmailActionImpl and
 * raises PropertyChanged and SettingsValueChanged. On load and on the login button it logs in
 * through that action, showing progress through IProgressInfo; cancel and logout share one
 * CancellationTokenSource field. The address boxes accept only ASCII input. As the user types they
 * show a popup of history entries or matching contacts, and a picked entry replaces the partial
 * address before the caret.
 */
using Mivolix.DocumentCapture.Action;
using ScanManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GmailActionUI3
{
    public partial class GmailSettingControl : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Holds the settings being edited; the constructor creates it, and the Action setter can
        /// swap it. Getters fall back to null or false when it is null, and setters then skip the
        /// write.
        /// </summary>
        private GmailActionImpl action;
        /// <summary>
        /// Shared by login, load and logout. It is replaced before each login so an earlier
        /// cancellation does not cancel the new attempt. The cancel lambdas read the field when
        /// invoked, so they always cancel the attempt in progress.
        /// </summary>
        private CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

        public bool isSaveSetting;
        /// <summary>
        /// Filtered subsets that the popup methods compute for the popup lists. Writing these
        /// public fields directly raises no change notification, unlike writing the matching
        /// properties.
        /// </summary>
        public List<string> displayHistory;
        public List<string> displayContacts;
        public bool isShowContacts;
        public bool isShowHistory;
        public bool isStaysOpen;

        public GmailSettingControl()
        {
            InitializeComponent();

            action = new GmailActionImpl();
            // Makes the XAML bindings resolve against this control's own properties.
            this.DataContext = this;
            // Only the three address boxes get the ASCII paste filter; subject and body paste
            // unchanged.
            DataObject.AddPastingHandler(ToTextBox, new DataObjectPastingEventHandler(OnPaste));
            DataObject.AddPastingHandler(CcTextBox, new DataObjectPastingEventHandler(OnPaste));
            DataObject.AddPastingHandler(BccTextBox, new DataObjectPastingEventHandler(OnPaste));
        }

        /// <summary>
        /// Starts as a detached TextBox so the list handlers can read Name, Text and CaretIndex
        /// before any address box has had focus. ShowPopup replaces it with the real sender.
        /// </summary>
        public TextBox FocusedTextBox { get; set; } = new TextBox();
        public event EventHandler SettingsValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public IProgressInfo ProgressInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Replacing the action re-notifies the proxied properties so bindings re-read from the new
        /// object. It does not raise SettingsValueChanged or refresh LoggedIn and AnnounceText.
        /// </summary>
        public GmailActionImpl Action
        {
            get { return action; }
            set
            {
                action = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Address_To"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Address_Cc"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Address_Bcc"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Subject"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Body"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveSetting"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));
            }
        }

        public bool LoggedIn { get { return action?.IsLoggedIn ?? false; } }

        /// <summary>
        /// Same pattern as the other proxied setters: write through when action exists, then raise
        /// SettingsValueChanged before PropertyChanged. Both are raised even when the value is
        /// unchanged or action is null.
        /// </summary>
        public string Address_To
        {
            get { return action?.Address_To; }
            set
            {
                if (action != null)
                {
                    action.Address_To = value;
                }

                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Address_To"));
            }
        }

        public string Address_Cc
        {
            get { return action?.Address_Cc; }
            set
            {
                if (action != null)
                {
                    action.Address_Cc = value;
                }

                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Address_Cc"));
            }
        }

        public string Address_Bcc
        {
            get { return action?.Address_Bcc; }
            set
            {
                if (action != null)
                {
                    action.Address_Bcc = value;
                }

                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Address_Bcc"));
            }
        }

        public string Subject
        {
            get { return action?.Subject; }
            set
            {
                if (action != null)
                {
                    action.Subject = value;
                }

                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Subject"));
            }
        }

        public string Body
        {
            get { return action?.Body; }
            set
            {
                if (action != null)
                {
                    action.Body = value;
                }

                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Body"));
            }
        }

        public bool IsSaveSetting
        {
            get { return action?.IsSaveSetting ?? false; }
            set
            {
                if (action != null)
                {
                    action.IsSaveSetting = value;
                }
                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveSetting"));
            }
        }

        public string UserName
        {
            get
            {
                return action?.Username ?? string.Empty;
            }
        }

        /// <summary>
        /// Computed on each read with no backing field, so login and logout raise its change
        /// explicitly. When logged in with an empty user name it yields an empty string, not the
        /// label alone.
        /// </summary>
        public string AnnounceText
        {
            get
            {
                if (LoggedIn)
                {
                    return !string.IsNullOrEmpty(UserName) ? ScanManager.Properties.Resources.ACTION_GMAIL_ACCOUNTLABEL + UserName : string.Empty;
                }
                else
                {
                    return ScanManager.Properties.Resources.ACTION_GOOGLE_LOGIN;
                }
            }
        }

        /// <summary>
        /// Returns the action's own list rather than a copy. ShowPopup reads its Count, so it must
        /// not be null while the address boxes are in use.
        /// </summary>
        public List<string> History
        {
            get { return action?.History; }
            set
            {
                if (action != null)
                {
                    action.History = value;
                }

                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("History"));
            }
        }

        /// <summary>
        /// Setting it also raises SettingsValueChanged, although it only changes what the popup
        /// shows.
        /// </summary>
        public List<string> DisplayHistory
        {
            get { return displayHistory; }
            set
            {
                displayHistory = value;
                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayHistory"));
            }
        }

        public List<string> Contacts
        {
            get { return action?.Contacts; }
            set
            {
                if (action != null)
                {
                    action.Contacts = value;
                }

                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Contacts"));
            }
        }

        public List<string> DisplayContacts
        {
            get { return displayContacts; }
            set
            {
                displayContacts = value;
                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayContacts"));
            }
        }

        /// <summary>
        /// The popup methods always set this and IsShowHistory to opposite values to pick which
        /// list the popup displays.
        /// </summary>
        public bool IsShowContacts
        {
            get { return isShowContacts; }
            set
            {
                isShowContacts = value;
                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsShowContacts"));
            }
        }

        public bool IsShowHistory
        {
            get { return isShowHistory; }
            set
            {
                isShowHistory = value;
                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsShowHistory"));
            }
        }

        /// <summary>
        /// Set true whenever a popup opens, and cleared by a mouse-down on the control or by an
        /// address box losing focus.
        /// </summary>
        public bool IsStaysOpen
        {
            get { return isStaysOpen; }
            set
            {
                isStaysOpen = value;
                SettingsValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsStaysOpen"));
            }
        }

        /// <summary>
        /// Tries a silent login when the action already holds an access token. Every exception is
        /// swallowed, and the finally block clears the busy state even if login throws or is
        /// cancelled.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.ProgressInfo != null)
                {
                    this.ProgressInfo.IsBusy = true;
                    this.ProgressInfo.ShowCancelButton = true;
                    this.ProgressInfo.ProgressText = ScanManager.Properties.Resources.Processing_Label;
                    this.ProgressInfo.ProgressTitle = "Gmail";
                    // Cancelling here both cancels the token and logs out, passing null sender and
                    // args. Errors are swallowed so the progress dialog cannot crash the handler.
                    this.ProgressInfo.CancelRequested = new EventHandler((o, e2) =>
                    {
                        try
                        {
                            cancelTokenSource.Cancel();
                            logoutButton_Click(null, null);
                            this.ProgressInfo.ProgressText = ScanManager.Properties.Resources.String_Canceling;
                        }
                        catch
                        {
                        }
                    });
                }

                if (action.HasAccessToken)
                {
                    cancelTokenSource = new CancellationTokenSource();
                    var result = await action.LoginAsync(cancelTokenSource.Token);
                    if (result)
                    {
                        // The profile and address list are fetched only after a successful login.
                        // A failed login still refreshes the state properties below.
                        action.GetUserProfile();
                        action.GetAddressList();
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoggedIn"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AnnounceText"));
                }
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

            // Raised whether or not a login happened, so the bindings pick up values loaded into
            // the action before the control appeared.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Address_To"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Address_Cc"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Address_Bcc"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Subject"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Body"));
        }

        /// <summary>
        /// Polls every 100 ms until the progress UI stops being busy. Because count runs from 0 and
        /// the loop continues while it is at most 300, the wait ends after at most 301 delays,
        /// about 30.1 seconds.
        /// </summary>
        private static async Task WaitConfirmation(IProgressInfo progress)
        {
            var count = 0;
            do
            {
                await Task.Delay(100);

                if (!progress.IsBusy)
                {
                    break;
                }

                count++;
            }
            while (count <= 300);
        }

        /// <summary>
        /// Unlike the load path, cancelling here only cancels the token and does not log out. Login
        /// exceptions are swallowed, so the result is read afterwards from Action.IsLoggedIn.
        /// </summary>
        private async void loginButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProgressInfo != null)
            {
                ProgressInfo.IsBusy = true;
                ProgressInfo.ShowCancelButton = true;
                ProgressInfo.ProgressText = ScanManager.Properties.Resources.Processing_Label;
                ProgressInfo.ProgressTitle = "Gmail";
                ProgressInfo.CancelRequested = new EventHandler((o, e2) =>
                {
                    try
                    {
                        cancelTokenSource.Cancel();
                        ProgressInfo.ProgressText = ScanManager.Properties.Resources.String_Canceling;
                    }
                    catch
                    {
                    }
                });
            }

            try
            {
                cancelTokenSource = new CancellationTokenSource();
                await action.LoginAsync(cancelTokenSource.Token);
            }
            catch
            {
            }

            try
            {
                if (Action.IsLoggedIn == false)
                {
                    // When IsNeedScopeGranted is false the failure is reported as missing
                    // permissions, with the app name formatted into the message. Any other failure
                    // gets the generic login-failed text.
                    if (Action.IsNeedScopeGranted == false)
                    {
                        ProgressInfo.ProgressText = string.Format(CultureInfo.CurrentCulture, ScanManager.Properties.Resources.MESSAGE_ERROR_INSUFFICIENT_SCOPE, ScanManager.Properties.Resources.String_AppName);
                    }
                    else
                    {
                        ProgressInfo.ProgressText = ScanManager.Properties.Resources.String_LoginFailed;
                    }
                    // Turns the dialog into a finished state with a close button instead of
                    // cancel, so the user can read the message.
                    ProgressInfo.Progress = 100;
                    ProgressInfo.ShowCancelButton = false;
                    ProgressInfo.ShowCloseButton = true;
                    // Blocks until the user closes the dialog or the 30-second poll runs out, then
                    // resets the dialog state.
                    await WaitConfirmation(ProgressInfo);
                    ProgressInfo.CancelRequested = null;
                    ProgressInfo.IsBusy = false;
                    ProgressInfo.ShowCancelButton = false;
                    ProgressInfo.ShowCloseButton = false;
                }
                else
                {
                    action.GetUserProfile();
                    action.GetAddressList();
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoggedIn"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AnnounceText"));
            }
            catch
            {
            }

            // Raised after every attempt, whether it succeeded or failed.
            SettingsValueChanged?.Invoke(this, EventArgs.Empty);
            if (ProgressInfo != null)
            {
                ProgressInfo.IsBusy = false;
            }
        }

        /// <summary>
        /// Awaits logout with the current token and refreshes the login-state bindings. It then
        /// deletes the settings file if present, so a later load finds no saved settings. The
        /// load-time cancel handler also calls this.
        /// </summary>
        private async void logoutButton_Click(object sender, RoutedEventArgs e)
        {
            await action.Logout(cancelTokenSource.Token);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoggedIn"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AnnounceText"));

            SettingsValueChanged?.Invoke(this, EventArgs.Empty);

            if (File.Exists(SpecialPath.GmailActionSettingPath()))
            {
                File.Delete(SpecialPath.GmailActionSettingPath());
            }
        }

        /// <summary>
        /// Any click on the control releases the popup's stay-open state.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsStaysOpen = false;
        }

        /// <summary>
        /// Selection, focus and text changes all go to ShowPopup, so the popup follows the caret
        /// and the content as the user edits.
        /// </summary>
        private void AddressTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ShowPopup(sender);
        }

        private void AddressTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ShowPopup(sender);
        }

        private void AddressTextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            ShowPopup(sender);
        }

        /// <summary>
        /// Closes the popup explicitly as well as clearing the stay-open flag.
        /// </summary>
        private void AddressTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            IsStaysOpen = false;
            SuggestPopup.IsOpen = false;
        }

        /// <summary>
        /// Enter moves focus to the next control instead of reaching the box; Handled stops further
        /// key processing.
        /// </summary>
        private void SubjectTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                this.MoveFocus(request);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs only when the clipboard offers Unicode text, directly or by conversion; other
        /// pastes pass through untouched. Characters above 127 are dropped, so "tarö@x" pastes as
        /// "tar@x". The filtered text replaces the pasted data object.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
                return;

            var result = new string((e.SourceDataObject.GetData(DataFormats.UnicodeText) as string).Where(c => c <= 127).ToArray());
            DataObject d = new DataObject();
            d.SetData(DataFormats.Text, result);
            e.DataObject = d;
        }

        /// <summary>
        /// Rejects any typed composition that contains a non-ASCII character; Handled keeps it out
        /// of the box.
        /// </summary>
        private void AddressTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!IsValidMailAddress(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only checks that every character lies in 0x00–0x7F, so an empty string passes and the
        /// address format is not checked.
        /// </summary>
        public static bool IsValidMailAddress(string address)
        {
            System.Text.RegularExpressions.Regex regex =
                new System.Text.RegularExpressions.Regex(@"^[\x00-\x7F]*$");
            return regex.IsMatch(address);
        }

        /// <summary>
        /// Appends the picked contact to whichever address property matches the focused box's name,
        /// then moves the caret to the end and closes the popup.
        /// </summary>
        private void ContactsListBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ListBox listbox = sender as ListBox;
            if (listbox?.SelectedItem != null)
            {
                if (FocusedTextBox.Name.Equals("ToTextBox"))
                {
                    Address_To = GetTextAddedSelectedAddress(Address_To, listbox?.SelectedItem.ToString());
                }
                if (FocusedTextBox.Name.Equals("CcTextBox"))
                {
                    Address_Cc = GetTextAddedSelectedAddress(Address_Cc, listbox?.SelectedItem.ToString());
                }
                if (FocusedTextBox.Name.Equals("BccTextBox"))
                {
                    Address_Bcc = GetTextAddedSelectedAddress(Address_Bcc, listbox?.SelectedItem.ToString());
                }
            }

            // After insertion the text ends with ';', so the next ShowPopup sees a ';' before the
            // caret and offers history.
            FocusedTextBox.CaretIndex = FocusedTextBox.Text.Length;
            // Clearing the selection lets the same item be picked again. It also raises
            // SelectionChanged with a null item, which the null check turns into a no-op insert.
            ContactsListBox.SelectedItem = null;
            SuggestPopup.IsOpen = false;
        }

        /// <summary>
        /// Same flow as the contacts handler, applied to a history entry.
        /// </summary>
        private void HistoryListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ListBox listbox = sender as ListBox;
            if (listbox?.SelectedItem != null)
            {
                if (FocusedTextBox.Name.Equals("ToTextBox"))
                {
                    Address_To = GetTextAddedSelectedAddress(Address_To, listbox?.SelectedItem.ToString());
                }
                if (FocusedTextBox.Name.Equals("CcTextBox"))
                {
                    Address_Cc = GetTextAddedSelectedAddress(Address_Cc, listbox?.SelectedItem.ToString());
                }
                if (FocusedTextBox.Name.Equals("BccTextBox"))
                {
                    Address_Bcc = GetTextAddedSelectedAddress(Address_Bcc, listbox?.SelectedItem.ToString());
                }
            }

            FocusedTextBox.CaretIndex = FocusedTextBox.Text.Length;
            HistoryListBox.SelectedItem = null;
            SuggestPopup.IsOpen = false;
        }

        /// <summary>
        /// Keeps the text up to and including the last ';' at or before caret-1, then appends the
        /// selection and ';'. Example: "a@x;jo" with caret 6 finds ';' at 3 and yields
        /// "a@x;john@y;". With no ';', lastIndex is -1 and the whole text is replaced; text after
        /// the caret is always dropped.
        /// </summary>
        private string GetTextAddedSelectedAddress(string address, string selectedAddress)
        {
            var lastIndex = address.LastIndexOf(';', FocusedTextBox.CaretIndex - 1);
            return address.Substring(0, lastIndex + 1) + selectedAddress + ";";
        }

        /// <summary>
        /// Chooses the popup from the character just before the caret. An empty box or a preceding
        /// ';' offers history; any other character offers contacts filtered by the partial address.
        /// </summary>
        private void ShowPopup(object sender)
        {
            FocusedTextBox = sender as TextBox;

            // Clamped at 0, so carets 0 and 1 both test the first character. For example, "a@x;"
            // with caret 4 tests index 3, finds ';' and shows history.
            int iCaretIndex = 0;
            if (FocusedTextBox.CaretIndex - 1 > 0)
            {
                iCaretIndex = FocusedTextBox.CaretIndex - 1;
            }

            if (string.IsNullOrEmpty(FocusedTextBox.Text))
            {
                if (this.History.Count > 0)
                {
                    this.ShowHistoryPopup(FocusedTextBox);
                    this.IsStaysOpen = true;
                }
            }
            else if (FocusedTextBox.Text.Substring(iCaretIndex, 1) == ";")
            {
                if (this.History.Count > 0)
                {
                    this.ShowHistoryPopup(FocusedTextBox);
                    this.IsStaysOpen = true;
                }
            }
            else
            {
                if (this.Contacts.Count > 0)
                {
                    this.ShowContactsPopup(FocusedTextBox);
                    this.IsStaysOpen = true;
                }
            }
        }

        /// <summary>
        /// Splits the box into addresses after stripping newlines and spaces, and drops empty
        /// pieces. It then removes history entries already present, ignoring case, sorts the rest
        /// case-insensitively and caps the count.
        /// </summary>
        private void ShowHistoryPopup(TextBox textbox)
        {
            List<string> address = new List<string>(textbox.Text.Replace(Environment.NewLine, "").Replace("\n", "").Replace(" ", "").Split(';'));
            address.RemoveAll(item => string.IsNullOrEmpty(item));
            StringComparer cmp = StringComparer.OrdinalIgnoreCase;
            List<string> resultHistory = History.ToList();

            // remove unanted address in history.
            resultHistory.RemoveAll(item1 => address.Any(item2 => cmp.Compare(item1, item2) == 0));
            // maxDisplayItemNum limits how many entries the popup lists.
            DisplayHistory = resultHistory.OrderBy(item => item, cmp).Take(action.maxDisplayItemNum).ToList();

            if (DisplayHistory?.Count > 0)
            {
                IsShowContacts = false;
                IsShowHistory = true;
                SuggestPopup.PlacementTarget = textbox;
                SuggestPopup.IsOpen = true;
            }
            else
            {
                SuggestPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// The query runs from just after the last ';' before the caret to the end of the text, not
        /// to the caret. For "a@x;jo" with caret 6 the start is 4 and the query is "jo". Contacts
        /// already present are excluded, ignoring case, before the prefix match.
        /// </summary>
        private void ShowContactsPopup(TextBox textbox)
        {
            try
            {
                int iStartIndex = 0;
                if (textbox.Text.Contains(";"))
                {
                    iStartIndex = textbox.Text.LastIndexOf(';', (textbox.CaretIndex - 1)) + 1;
                }

                if (iStartIndex >= 0)
                {
                    string query = textbox.Text.Substring(iStartIndex, textbox.Text.Length - iStartIndex);

                    if (!string.IsNullOrEmpty(query))
                    {
                        List<string> address = new List<string>(textbox.Text.Replace(Environment.NewLine, "").Replace("\n", "").Replace(" ", "").Split(';'));
                        address.RemoveAll(item => string.IsNullOrEmpty(item));
                        StringComparer cmp = StringComparer.OrdinalIgnoreCase;
                        List<string> resultContacts = Contacts.ToList();

                        // remove unanted address in contacts.
                        resultContacts.RemoveAll(item1 => address.Any(item2 => cmp.Compare(item1, item2) == 0));
                        // The prefix test uses plain StartsWith, which is case-sensitive, while
                        // duplicate removal and sorting ignore case.
                        DisplayContacts = resultContacts.Where(item => item.StartsWith(query)).OrderBy(item => item, cmp).Take(action.maxDisplayItemNum).ToList();
                    }
                }
            }
            catch
            {
            }

            // When the query is empty or an exception was swallowed, DisplayContacts keeps its
            // previous value, and this check decides from that.
            if (DisplayContacts?.Count > 0)
            {
                IsShowContacts = true;
                IsShowHistory = false;
                SuggestPopup.PlacementTarget = textbox;
                SuggestPopup.IsOpen = true;
            }
            else
            {
                SuggestPopup.IsOpen = false;
            }
        }
    }
}
