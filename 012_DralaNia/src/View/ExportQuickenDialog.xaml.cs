/*
 * Shows a dialog for choosing a Quicken account before export. The combo box lists either the
 * saved user accounts or a single preset cash account, followed by a separator and an import
 * entry. Picking the import entry runs its DoSelectionAction, which asks for a QIF file, reads
 * account names and types through QifReader and replaces the user accounts with them. The dialog
 * is its own binding source, and QuickenAccounts and SelectedAccount raise change notifications so
 * the combo box refreshes when the list is swapped. Continue writes the current user accounts back
 * through QuickenSettings, while Cancel leaves the saved file unchanged.
 */
using Microsoft.Win32;
using QifUtility;
using DralaNia.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace DralaNia.View
{
    public partial class ExportQuickenDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Fallback list, shown only when no user-defined accounts exist; it is never saved.
        /// </summary>
        private List<QuickenAccount> _prisetQuickenAccounts;
        /// <summary>
        /// User-defined accounts, filled from the settings file or a QIF import; this is the only
        /// list SaveUsersQuickenAccounts persists.
        /// </summary>
        private List<QuickenAccount> _userQuickenAccounts;
        /// <summary>
        /// Trailing entries appended after whichever account list is shown: a separator and the
        /// import entry.
        /// </summary>
        private List<QuickenAccount> _footerQuickenAccounts;

        /// <summary>
        /// Combined list currently bound to the view; it is replaced as a whole rather than
        /// modified, so the setter's notification fires.
        /// </summary>
        private List<QuickenAccount> _quickenAccounts;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Quickenの口座リスト
        /// </summary>
        public List<QuickenAccount> QuickenAccounts
        {
            get { return _quickenAccounts; }
            set
            {
                _quickenAccounts = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(QuickenAccounts)));
            }
        }

        private QuickenAccount _selectedAccount;

        /// <summary>
        /// 選択されているQuicken口座
        /// </summary>
        public QuickenAccount SelectedAccount
        {
            get { return _selectedAccount; }
            set
            {
                _selectedAccount = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedAccount)));
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ExportQuickenDialog()
        {
            InitializeComponent();

            // The window is its own binding source, so the XAML binds directly to QuickenAccounts
            // and SelectedAccount.
            this.DataContext = this;

            // プリセット勘定科目
            _prisetQuickenAccounts = new List<QuickenAccount>
          {
            new QuickenAccount
            {
              AccountName = Properties.Resources.Quicken_Account_Cash,
            },
          };

            // 利用者定義
            _userQuickenAccounts = new List<QuickenAccount>();
            // Must run after _userQuickenAccounts is created, because it adds to that list.
            LoadUsersQuickenAccounts();

            _footerQuickenAccounts = new List<QuickenAccount>();
            // 区切り線
            _footerQuickenAccounts.Add(new QuickenAccount() { IsSeparator = true });

            // インポート項目
            var importQickenItem = new QuickenAccount()
            {
                AccountName = Properties.Resources.SettingTab_Classification_ImportQuicken_Label,
            };
            // The import entry carries an action instead of an account; the selection handler runs
            // it and then restores the previous choice.
            importQickenItem.DoSelectionAction = () =>
            {
                ImportQuickenAccount();
            };
            _footerQuickenAccounts.Add(importQickenItem);

            var accounts = new List<QuickenAccount>();
            // Example: with no settings file the list becomes cash preset, separator, import
            // entry, and the cash preset is selected. With two saved accounts it becomes those
            // two, then the separator and the import entry.
            if (_userQuickenAccounts.Count <= 0)
            {
                accounts.AddRange(_prisetQuickenAccounts);
            }
            else
            {
                accounts.AddRange(_userQuickenAccounts);
            }
            accounts.AddRange(_footerQuickenAccounts);

            QuickenAccounts = accounts;

            // FirstOrDefault always finds an item here, because the two footer entries are always
            // present.
            this.SelectedAccount = accounts.FirstOrDefault();
        }

        /// <summary>
        /// 利用者定義済み口座の読み込み
        /// </summary>
        private void LoadUsersQuickenAccounts()
        {
            // Load returns null when the file is missing or unreadable, and the dialog then falls
            // back to the preset list.
            var setting = QuickenSettings.Load();
            if (setting == null || setting.Accounts.Count <= 0)
            {
                return;
            }
            foreach (var acount in setting.Accounts)
            {
                // Saved accounts are marked IsUseAccount, just like imported ones.
                _userQuickenAccounts.Add(new QuickenAccount()
                {
                    AccountName = acount.Name,
                    AccountType = acount.Type,
                    IsUseAccount = true
                });
            }
        }
        /// <summary>
        /// 利用者定義済み口座の保存
        /// </summary>
        private void SaveUsersQuickenAccounts()
        {
            // Builds a fresh settings object from the in-memory list; an empty user list still
            // writes a file with no accounts.
            var setting = new QuickenSettings()
            {
                Accounts = new List<QuickenSettings.Acount>()
            };

            if (_userQuickenAccounts.Count > 0)
            {
                foreach (var item in _userQuickenAccounts)
                {
                    setting.Accounts.Add(new QuickenSettings.Acount()
                    {
                        Name = item.AccountName,
                        Type = item.AccountType,
                    });
                }
            }

            setting.Save();
        }

        /// <summary>
        /// Quicken口座のインポート
        /// </summary>
        private void ImportQuickenAccount()
        {
            // インポートのダイアログのファイルを指定して表示する
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Quicken Interchange Format (*.qif)|*.qif";
            dlg.DefaultExt = "qif";

            var rt = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, so only an explicit OK proceeds; cancelling or
            // closing the dialog does nothing.
            if (rt == true)
            {
                var filepath = dlg.FileName;
                ImportQuickenAccount(filepath);
            }
        }

        /// <summary>
        /// ファイルからQuicken口座のインポート
        /// </summary>
        private void ImportQuickenAccount(string filepath)
        {
            List<string> fieldNames;
            List<Tuple<string, string>> typeNames;
            var reader = new QifReader();
            // QifReader fills typeNames with (name, type) pairs; fieldNames is not used here.
            reader.Read(filepath, out fieldNames, out typeNames);

            // QuickenAccountsに反映
            if (typeNames.Count > 0)
            {
                // A non-empty import replaces all earlier user accounts, and the preset cash
                // account is not added back.
                _userQuickenAccounts.Clear();
                foreach (var item in typeNames)
                {
                    _userQuickenAccounts.Add(new QuickenAccount()
                    {
                        AccountName = item.Item1,
                        AccountType = item.Item2,
                        IsUseAccount = true
                    });
                }

                var qaccounts = new List<QuickenAccount>();
                qaccounts.AddRange(_userQuickenAccounts);
                qaccounts.AddRange(_footerQuickenAccounts);

                // Assigning a new list raises the change notification, so the combo box rebinds.
                QuickenAccounts = qaccounts;
                this.SelectedAccount = qaccounts.FirstOrDefault();

                // Opens the drop-down so the newly imported accounts are shown right away.
                accountComboBox.IsDropDownOpen = true;
            }
            else
            {
                // An import that yields no account types leaves the current list unchanged and
                // only shows a notice.
                MessageBox.Show(Properties.Resources.ErrorMessage_Fails_ImportFile, Properties.Resources.MainWindowTitle,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// 続行ボタン
        /// </summary>
        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            // Accounts are persisted only here, so imported accounts are kept only when Continue
            // is pressed.
            SaveUsersQuickenAccounts();
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult and without saving.
            this.Close();
        }

        /// <summary>
        /// Turns picking an action entry into a command: the entry's action is run, and the combo
        /// box goes back to what was selected before.
        /// </summary>
        private void QuickenAccountComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (sender is ComboBox cmb)
                {
                    // An empty AddedItems makes this index throw; the empty catch below swallows
                    // that and any other exception.
                    if (e.AddedItems[0] is QuickenAccount selectedItem)
                    {
                        if (selectedItem is {DoSelectionAction: {}})
                        {
                            // BeginInvoke queues the action to run after this handler returns, so
                            // the selection can be reset first.
                            Application.Current.Dispatcher.BeginInvoke(selectedItem.DoSelectionAction);
                            QuickenAccount removedItem = null;
                            if (e.RemovedItems?.Count > 0)
                            {
                                removedItem = e.RemovedItems[0] as QuickenAccount;
                            }
                            // When there was no previous item, the action entry stays selected.
                            if (removedItem != null)
                            {
                                cmb.SelectedItem = removedItem;
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
