/*
 * Code-behind for a WPF dialog, bound to itself as its own DataContext, that edits one addressee's
 * postal address and names, or pages through several of them. Each field is a change-notifying
 * property, and the Address property packs them into a fresh DatabaseAddress2 or unpacks one back
 * into them. When AddressDatas is filled, changing AddressId first saves the current form into
 * UpdatedAddresses under the old id, then loads the new record, preferring any saved edit over the
 * original. A postcode lookup reads a local Shift_JIS CSV file to fill Address1, and the OK
 * command stores the current form before closing with a true result.
 */
namespace EPPlus.Dialog
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using CsvHelper;
    using EPPlus.Data;
    using EPPlus.Properties;
    using EPPlus.Util;
    using static System.Environment;

    /// <summary>
    ///     Interaction logic for SendeeEditDialog.xaml
    /// </summary>
    public partial class SendeeEditDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Choices for the honorific combo boxes. Index 0 is the empty string, which both honorific
        /// setters fall back to when a value is not in this list, and selected indexes elsewhere
        /// are positions in this list.
        /// </summary>
        public static List<string> Honorifics = new List<string>
        {
            "",
            "様",
            "殿",
            "御中",
            "先生",
            "君",
            "ちゃん",
            "くん",
            "さん",
            "さま",
            "宛",
            "行"
        };

        /// <summary>
        /// Starts at 1, so a new form selects the second list entry rather than the empty one.
        /// </summary>
        private int _sendeeHonorificSelectedIndex = 1;

        private string _postcode;
        private string _address1;
        private string _address2;
        private string _familyName;
        private string _firstName;
        private string _nameFurigana;
        private string _companyName;
        private string _departmentName;
        private string _positionName;

        /// <summary>
        /// Five joint-name slots, all blank at first; each pairs by position with an entry in
        /// _jointNameHonorificSelectedIndexs.
        /// </summary>
        private ObservableCollection<string> _jointNames =
            new ObservableCollection<string>
            {
                "",
                "",
                "",
                "",
                ""
            };

        /// <summary>
        /// Honorific list index for each joint-name slot, defaulting to 1 to match the main
        /// addressee's default.
        /// </summary>
        private ObservableCollection<int> _jointNameHonorificSelectedIndexs =
            new ObservableCollection<int>
            {
                1,
                1,
                1,
                1,
                1
            };

        private PrintLog _printLog;
        private int _addressId;
        private ObservableCollection<AddressData> _addressDatas = new ObservableCollection<AddressData>();
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event args are built once and reused for every notification, so raising PropertyChanged
        /// allocates nothing per change.
        /// </summary>
        private static readonly PropertyChangedEventArgs PostcodeChangedEventArgs =
            new PropertyChangedEventArgs(nameof(Postcode));

        private static readonly PropertyChangedEventArgs Address1ChangedEventArgs =
            new PropertyChangedEventArgs(nameof(Address1));

        private static readonly PropertyChangedEventArgs Address2ChangedEventArgs =
            new PropertyChangedEventArgs(nameof(Address2));

        private static readonly PropertyChangedEventArgs FamilyNameChangedEventArgs =
            new PropertyChangedEventArgs(nameof(FamilyName));

        private static readonly PropertyChangedEventArgs FirstNameChangedEventArgs =
            new PropertyChangedEventArgs(nameof(FirstName));

        private static readonly PropertyChangedEventArgs SendeeHonorificSelectedIndexChangedEventArgs =
            new PropertyChangedEventArgs(nameof(SendeeHonorificSelectedIndex));

        private static readonly PropertyChangedEventArgs NameFuriganaChangedEventArgs =
            new PropertyChangedEventArgs(nameof(NameFurigana));

        private static readonly PropertyChangedEventArgs CompanyNameChangedEventArgs =
            new PropertyChangedEventArgs(nameof(CompanyName));

        private static readonly PropertyChangedEventArgs DepartmentNameChangedEventArgs =
            new PropertyChangedEventArgs(nameof(DepartmentName));

        private static readonly PropertyChangedEventArgs PositionNameChangedEventArgs =
            new PropertyChangedEventArgs(nameof(PositionName));

        private static readonly PropertyChangedEventArgs JointNamesChangedEventArgs =
            new PropertyChangedEventArgs(nameof(JointNames));

        private static readonly PropertyChangedEventArgs JointNameHonorificSelectedIndexsChangedEventArgs =
            new PropertyChangedEventArgs(nameof(JointNameHonorificSelectedIndexs));

        private static readonly PropertyChangedEventArgs PrintLogChangedEventArgs =
            new PropertyChangedEventArgs(nameof(PrintLog));

        private static readonly PropertyChangedEventArgs CurrentPageIndexChangedEventArgs =
            new PropertyChangedEventArgs(nameof(CurrentPageIndex));

        private static readonly PropertyChangedEventArgs AddressIdChangedEventArgs =
            new PropertyChangedEventArgs(nameof(AddressId));

        private static readonly PropertyChangedEventArgs AddressDatasChangedEventArgs =
            new PropertyChangedEventArgs(nameof(AddressDatas));

        /// <summary>
        /// Edited snapshots keyed by DatabaseAddress2Id, written when paging away from a record and
        /// on OK; a caller can read it after the dialog closes to find which records changed.
        /// </summary>
        public Dictionary<int, DatabaseAddress2> UpdatedAddresses =
            new Dictionary<int, DatabaseAddress2>();

        public SendeeEditDialog()
        {
            InitializeComponent();

            DataContext = this;

            // Postcode is still null here, so the null-conditional test gives null != 7 and the
            // search button always starts disabled; the Postcode setter re-enables it later.
            if (!File.Exists(Path.Combine(GetUpdateInfoBaseDirPath(), "PostcodeList.csv"))
                || Postcode?.Length != 7)
            {
                SearchButton.IsEnabled = false;
                SearchButton.ToolTip = Properties.Resources.IDS_CURRENTLY_UNAVAILABLE_TT;
            }
        }

        public string Postcode
        {
            get => _postcode;
            set
            {
                if (_postcode != value)
                {
                    _postcode = value;

                    PropertyChanged?.Invoke(this, PostcodeChangedEventArgs);

                    // The lookup is allowed only when the CSV file exists and the postcode is
                    // exactly 7 characters, e.g. "1000001" enables it, while "100-0001" (8
                    // characters) or null disables it.
                    SearchButton.IsEnabled = File.Exists(Path.Combine(GetUpdateInfoBaseDirPath(), "PostcodeList.csv"))
                                             && Postcode?.Length == 7;
                    SearchButton.ToolTip = SearchButton.IsEnabled
                                               ? Properties.Resources.IDS_SEARCH_POSTAL_CODE_TT
                                               : Properties.Resources.IDS_CURRENTLY_UNAVAILABLE_TT;
                }
            }
        }

        public string Address1
        {
            get => _address1;
            set
            {
                if (_address1 != value)
                {
                    _address1 = value;

                    PropertyChanged?.Invoke(this, Address1ChangedEventArgs);
                }
            }
        }

        public string Address2
        {
            get => _address2;
            set
            {
                if (_address2 != value)
                {
                    _address2 = value;

                    PropertyChanged?.Invoke(this, Address2ChangedEventArgs);
                }
            }
        }

        public string FamilyName
        {
            get => _familyName;
            set
            {
                if (_familyName != value)
                {
                    _familyName = value;

                    PropertyChanged?.Invoke(this, FamilyNameChangedEventArgs);
                }
            }
        }

        public string FirstName
        {
            get => _firstName;
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;

                    PropertyChanged?.Invoke(this, FirstNameChangedEventArgs);
                }
            }
        }

        public int SendeeHonorificSelectedIndex
        {
            get => _sendeeHonorificSelectedIndex;
            set
            {
                if (_sendeeHonorificSelectedIndex != value)
                {
                    _sendeeHonorificSelectedIndex = value;

                    PropertyChanged?.Invoke(this, SendeeHonorificSelectedIndexChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Exposes the selected index as its text for the Address snapshot. On set, a string not
        /// found in Honorifics, including null, selects index 0.
        /// </summary>
        public string SendeeHonorific
        {
            get => Honorifics[SendeeHonorificSelectedIndex];
            set
            {
                var selectedIndex = 0;
                if (Honorifics.Contains(value))
                {
                    selectedIndex = Honorifics.IndexOf(value);
                }

                if (SendeeHonorificSelectedIndex != selectedIndex)
                {
                    SendeeHonorificSelectedIndex = selectedIndex;

                    PropertyChanged?.Invoke(this, SendeeHonorificSelectedIndexChangedEventArgs);
                }
            }
        }

        public string NameFurigana
        {
            get => _nameFurigana;
            set
            {
                if (_nameFurigana != value)
                {
                    _nameFurigana = value;

                    PropertyChanged?.Invoke(this, NameFuriganaChangedEventArgs);
                }
            }
        }

        public string CompanyName
        {
            get => _companyName;
            set
            {
                if (_companyName != value)
                {
                    _companyName = value;

                    PropertyChanged?.Invoke(this, CompanyNameChangedEventArgs);
                }
            }
        }

        public string DepartmentName
        {
            get => _departmentName;
            set
            {
                if (_departmentName != value)
                {
                    _departmentName = value;

                    PropertyChanged?.Invoke(this, DepartmentNameChangedEventArgs);
                }
            }
        }

        public string PositionName
        {
            get => _positionName;
            set
            {
                if (_positionName != value)
                {
                    _positionName = value;

                    PropertyChanged?.Invoke(this, PositionNameChangedEventArgs);
                }
            }
        }

        public ObservableCollection<string> JointNames
        {
            get => _jointNames;
            set
            {
                if (_jointNames != value)
                {
                    _jointNames = value;

                    PropertyChanged?.Invoke(this, JointNamesChangedEventArgs);
                }
            }
        }

        public ObservableCollection<int> JointNameHonorificSelectedIndexs
        {
            get => _jointNameHonorificSelectedIndexs;
            set
            {
                if (_jointNameHonorificSelectedIndexs != value)
                {
                    _jointNameHonorificSelectedIndexs = value;

                    PropertyChanged?.Invoke(this, JointNameHonorificSelectedIndexsChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Reads as the honorific text of each joint-name slot; an index outside Honorifics makes
        /// enumeration throw. The setter replaces the whole index collection, mapping unknown texts
        /// to 0, and always raises the index-collection notification.
        /// </summary>
        public IEnumerable<string> JointNameHonorifics
        {
            get =>
                from index in JointNameHonorificSelectedIndexs
                select Honorifics[index];
            set
            {
                JointNameHonorificSelectedIndexs =
                    new ObservableCollection<int>(
                        from honorific in value
                        let selectedIndex = Honorifics.Contains(honorific) ? Honorifics.IndexOf(honorific) : 0
                        select selectedIndex);

                PropertyChanged?.Invoke(this, JointNameHonorificSelectedIndexsChangedEventArgs);
            }
        }

        public PrintLog PrintLog
        {
            get => _printLog;
            set
            {
                if (_printLog != value)
                {
                    _printLog = value;

                    PropertyChanged?.Invoke(this, PrintLogChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// One page per entry in AddressDatas, so zero pages when the dialog edits a single
        /// address.
        /// </summary>
        public int PageCount => AddressDatas.Count();

        /// <summary>
        /// One-based page numbers for the pager, e.g. three addresses give 1, 2, 3.
        /// </summary>
        public IEnumerable<int> PagerItemsSource
        {
            get
            {
                for (var i = 0; i < PageCount; i++)
                {
                    yield return i + 1;
                }
            }
        }

        /// <summary>
        /// Position of the current AddressId inside AddressDatas, or -1 when no entry has that id.
        /// Setting it moves to that entry through AddressId, so an out-of-range value throws from
        /// the indexer.
        /// </summary>
        public int CurrentPageIndex
        {
            get =>
                (from addressData in AddressDatas
                 select addressData.Address.DatabaseAddress2Id).ToList().IndexOf(AddressId);
            set
            {
                AddressId = AddressDatas[value].Address.DatabaseAddress2Id;

                PropertyChanged?.Invoke(this, CurrentPageIndexChangedEventArgs);
            }
        }

        public int AddressId
        {
            get => _addressId;
            set
            {
                // Equal ids do nothing, which also stops the Address setter's own AddressId
                // assignment from re-entering this block.
                if (_addressId != value)
                {
                    if (AddressDatas.Any())
                    {
                        // Snapshot the form under the outgoing id, but only when that id belongs
                        // to a paged record, so the default id 0 of an empty form is not stored.
                        if (AddressDatas.Any(data => data.Address.DatabaseAddress2Id == _addressId))
                        {
                            UpdatedAddresses[_addressId] = Address;
                        }
                        // The new id is stored before Address is assigned; the Address setter then
                        // sets AddressId to the same value and the equality check above skips it.
                        _addressId = value;
                        if (UpdatedAddresses.ContainsKey(value))
                        {
                            Address = UpdatedAddresses[value];
                        }
                        else
                        {
                            // Single throws when no entry, or more than one, has the requested id.
                            Address = AddressDatas.Single(data => data.Address.DatabaseAddress2Id == value).Address;
                        }
                    }
                    else
                    {
                        _addressId = value;
                    }

                    PropertyChanged?.Invoke(this, AddressIdChangedEventArgs);
                }
            }
        }

        public Visibility PagerVisibility
        {
            get
            {
                if (AddressDatas.Any())
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public DatabaseAddress2 Address
        {
            // Builds a new object from the current field values on every read, so the result is a
            // detached snapshot. Zip stops at the shorter sequence, so with five names and three
            // honorifics only three joint names are kept.
            get =>
                new DatabaseAddress2
                {
                    DatabaseAddress2Id = AddressId,
                    Address1 = Address1,
                    Address2 = Address2,
                    Postcode = Postcode,
                    Sendee = new DatabaseSendee
                    {
                        FamilyName = FamilyName,
                        FirstName = FirstName,
                        NameFurigana = NameFurigana,
                        Honorific = SendeeHonorific,
                        CompanyName = CompanyName,
                        DepartmentName = DepartmentName,
                        PositionName = PositionName
                    },
                    JointNames =
                        JointNames.Zip(JointNameHonorifics,
                            (name, honorific) => new DatabaseJointName {Name = name, Honorific = honorific}).ToList(),
                    PrintLog = PrintLog
                };
            set
            {
                // A null value is ignored and leaves the form unchanged. Otherwise value.Sendee
                // must not be null, and both joint-name collections are rebuilt from
                // value.JointNames.
                if (value != null)
                {
                    // Assigned first so AddressId matches before the other fields change; when
                    // called from the AddressId setter this is a no-op.
                    AddressId = value.DatabaseAddress2Id;
                    Address1 = value.Address1;
                    Address2 = value.Address2;
                    // Setting Postcode also re-evaluates the search button's enabled state and
                    // tooltip.
                    Postcode = value.Postcode;
                    FamilyName = value.Sendee.FamilyName;
                    FirstName = value.Sendee.FirstName;
                    NameFurigana = value.Sendee.NameFurigana;
                    SendeeHonorific = value.Sendee.Honorific;
                    CompanyName = value.Sendee.CompanyName;
                    DepartmentName = value.Sendee.DepartmentName;
                    PositionName = value.Sendee.PositionName;
                    JointNames = new ObservableCollection<string>(from jointName in value.JointNames
                                                                   select jointName.Name);
                    JointNameHonorifics = from jointName in value.JointNames
                                          select jointName.Honorific;
                    PrintLog = value.PrintLog;
                }
            }
        }

        public ObservableCollection<AddressData> AddressDatas
        {
            get => _addressDatas;
            set
            {
                if (_addressDatas != value)
                {
                    _addressDatas = value;

                    PropertyChanged?.Invoke(this, AddressDatasChangedEventArgs);
                }
            }
        }

        private void OkCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Saves the visible form into UpdatedAddresses only when paging through records; a
            // single-address edit leaves the dictionary untouched and the caller reads the fields
            // directly.
            if (AddressDatas.Any(data => data.Address.DatabaseAddress2Id == _addressId))
            {
                UpdatedAddresses[_addressId] = Address;
            }
            DialogResult = true;

            Close();
        }

        /// <summary>
        /// Scans the CSV until the first row whose third column, left-padded with zeros to 7
        /// digits, equals Postcode, e.g. "600000" becomes "0600000". Any exception while reading is
        /// swallowed, and the finally block still restores the cursor and either fills Address1 or
        /// shows the not-found alert.
        /// </summary>
        private void SearchPostcode(object sender, ExecutedRoutedEventArgs e)
        {
            string row = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                using (var sr =
                    new StreamReader(Path.Combine(GetUpdateInfoBaseDirPath(), "PostcodeList.csv"),
                        Encoding.GetEncoding("shift_jis")))
                {
                    using (var csv = new CsvReader(sr))
                    {
                        while (csv.Read())
                        {
                            // The raw record is cast to a string array and read by index, so a row
                            // with fewer than 9 columns throws and ends the search with the alert.
                            var recordDatas = (string[])csv.Context.Record;
                            var postcode = recordDatas[2];
                            if (postcode != null)
                            {
                                postcode = postcode.PadLeft(7, '0');
                            }
                            if (postcode == Postcode)
                            {
                                // Column 8 is appended only when it is non-blank, does not contain
                                // the fixed phrase, and the joined text of columns 6, 7 and 8 is
                                // at most 30 characters; otherwise only columns 6 and 7 are used.
                                if (!string.IsNullOrWhiteSpace(recordDatas[8]) &&
                                    !recordDatas[8].Contains("以下に掲載がない場合") &&
                                    (recordDatas[6] + recordDatas[7] + recordDatas[8]).Length <= 30)
                                {
                                    row = recordDatas[6] + recordDatas[7] + recordDatas[8];
                                    break;
                                }

                                // The first matching row always ends the scan, whether or not
                                // column 8 was usable.
                                row = recordDatas[6] + recordDatas[7];
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Mouse.OverrideCursor = null;

                // row stays null when nothing matched or reading failed, so both cases show the
                // same alert and leave Address1 as it was.
                if (row != null)
                {
                    Address1 = row;
                }
                else
                {
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_NOT_EXIST);
                }
            }
        }

        /// <summary>
        /// Folder under the user's local application data that holds PostcodeList.csv; the
        /// constructor, the Postcode setter and the lookup all combine it with that file name.
        /// </summary>
        private string GetUpdateInfoBaseDirPath() =>
            Path.Combine(GetFolderPath(SpecialFolder.LocalApplicationData),
                Path.Combine("Ixvomex_Mivolix_Corporation", "PhotoPlus"));

        private void OkCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // OK is allowed once either name part is non-empty, e.g. a family name alone is
            // enough.
            e.CanExecute = !string.IsNullOrEmpty(FamilyName) || !string.IsNullOrEmpty(FirstName);
        }

        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void NextPageCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // From index -1 (no matching id) this moves to page 0; otherwise it advances one
            // record through the AddressId setter, which saves the current edits first.
            CurrentPageIndex++;
        }

        private void NextPageCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // True while another page follows, e.g. with 3 pages index 1 gives 2 < 3 (true) and
            // index 2 gives 3 < 3 (false); with no pages it is always false.
            e.CanExecute = CurrentPageIndex + 1 < PageCount;
        }

        private void PreviousPageCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentPageIndex--;
        }

        private void PreviousPageCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // True only when the current index is 1 or more, so the first page and the no-match
            // value -1 both block moving back.
            e.CanExecute = CurrentPageIndex + 1 > 1;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // OnSourceInitialized runs once the window's native handle exists, which is when the
            // caption buttons can be changed.
            base.OnSourceInitialized(e);

            WindowHelper.HideMinimizeButton(this);
        }
    }
}
