/*
 * Keeps the save-folder entry of a settings control. Assigning a SaveSetting loads the stored
 * folder history from AppGlobalSettings into a grouped ListCollectionView for the combo box. It
 * then seeds the target folder from the first history entry, or from the user's Personal folder
 * when there is none. TargetFolder reads and writes straight through to that SaveSetting. Save
 * moves the current folder to the front of the history, trims it and writes it back. SaveSetting
 * must be assigned first, because the history list is only created while loading.
 */
using ScanManager;
using DralaNia.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;

namespace DralaNia.View
{
    /// <summary>
    /// DirectorySettingControlViewModel
    /// </summary>
    public class DirectorySettingControlViewModel : ViewModelBase, ISaveableSetting
    {
        #region Public property
        /// <summary>
        /// 指定フォルダ欄のヒストリー表示ラベル
        /// </summary>

        public string HistoryResourceString
        {
            // The resource text is read once and cached. LoadHistory uses it as the group key of
            // every history item.
            get
            {
                if (_historyName == null)
                {
                    _historyName = Properties.Resources.Text_History;
                }
                return _historyName;
            }
        }

        
        /// <summary>
        /// Group label for suggestion entries. ClearSuggest compares each item's group against this
        /// text to decide what to remove.
        /// </summary>
        public string SuggestResourceString
        {
            get
            {
                if (_suggestName == null)
                {
                    _suggestName = Properties.Resources.Text_Suggest;
                }
                return _suggestName;
            }
        }


        /// <summary>
        /// ヒストリーの最大数
        /// </summary>
        public List<TextSearchableComboBox.MaxDisplay> MaxDisplaySetting
        {
            get
            {
                // Holds a single entry that limits the History group to MaxDisplayHistory (4)
                // visible items.
                return _maxDisplaySetting;
            }
        }

        /// <summary>
        /// このControlで設定を管理するSaveSettingクラスのインスタンス
        /// </summary>
        public ScanManager.SaveSetting SaveSetting
        {
            get
            {
                return _saveSetting;
            }
            set
            {
                // SetProperty returns true only when the reference changes. Reassigning the same
                // SaveSetting therefore neither reloads history nor overwrites its folder.
                // Assigning null leaves the previous combo items in place.
                if (SetProperty(ref _saveSetting, value))
                {
                    // History must load first, because InitializeTargetFolder picks its value from
                    // the combo items that LoadHistory builds. Since it goes through the
                    // TargetFolder setter, the incoming SaveSetting always ends with
                    // TargetFolderIndex set to Custom.
                    if (value != null)
                    {
                        //ヒストリーを読み込む
                        LoadHistory();
                       //保存先フォルダを初期化する
                        InitializeTargetFolder();
                    }
                }
            }
        }

        public ListCollectionView DirectoryComboItems
        {
            get { return _directoryComboItems; }
            set { SetProperty(ref _directoryComboItems, value); }
        }

        public string TargetFolder
        {
            get
            {
                // A null result makes CanSave in SaveImageDialogViewModel report that saving is
                // not possible.
                if (SaveSetting == null)
                {
                    return null;
                }
                else
                {
                    return SaveSetting.TargetFolder;
                }

            }
            set
            {
                // Without a SaveSetting the write is silently dropped.
                if (SaveSetting != null)
                {
                    // The write also happens when the text is unchanged but an index choice is
                    // active, so that a typed path always switches the setting back to Custom.
                    if (SaveSetting.TargetFolder != value ||
                        SaveSetting.TargetFolderIndex != ScanManager.TargetFolderIndex.Custom)
                    {
                        //フォルダ指定に変えて入力時削除
                        SaveSetting.TargetFolderIndex = ScanManager.TargetFolderIndex.Custom;
                        SaveSetting.TargetFolder = value;
                        // SaveImageDialogViewModel listens for this notification to re-evaluate
                        // CanSave.
                        this.RaisePropertyChanged(nameof(TargetFolder));
                    }
                }
            }
        }
        #endregion Public property

        #region Prirvate property
        private string DefaultFolder
        {
            get
            {
                // Personal is the user's Documents folder. It is used when there is no history and
                // as the "nothing chosen" value in SaveHistory.
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }
        #endregion Prirvate property

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public DirectorySettingControlViewModel()
        {
        }
        #endregion constructor

        #region ISaveableSettings members
        /// <summary>
        /// SaveSettingクラスに現在のControlの表示内容を書き込みます
        /// </summary>
        public void Save()
        {
            //履歴を保存する
            SaveHistory();
        }
        #endregion ISaveableSettings members

        #region Public method

        /// <summary>
        /// 保存先フォルダを最新の履歴フォルダに更新する。
        /// 履歴無しの場合はデフォルトフォルダに設定する。
        /// </summary>
        public void RefreshTargetFolder()
        {
            // Example: with history [D:/Scans, C:/Out] the target becomes D:/Scans. With an empty
            // history it becomes the Personal folder. _histories is null until LoadHistory has
            // run.
            if (_histories.Count == 0)
            {
                TargetFolder = DefaultFolder;
                return;
            }
            TargetFolder = _histories[0];
        }
        #endregion Public method

        #region Private method
        /// <summary>
        /// 今回入力したフォルダを履歴の先頭にします。
        /// 履歴に入力したフォルダがある時は履歴の先頭に移動します。
        /// </summary>
        private void SaveHistory()
        {
            //履歴がない(0個)で今回の保存フォルダがデフォルトの場合は何もせず戻る
            if ((_histories.Count == 0) && (string.Compare(TargetFolder, DefaultFolder) == 0))
            {
                // Skipping here keeps a first-time user who never changed the folder from storing
                // the default folder as history.
                return;
            }

            //指定したフォルダ名ががない場合登録、ある場合履歴の前に移動
            if (_histories.Any(folder => folder.Equals(TargetFolder, StringComparison.OrdinalIgnoreCase)) == false)
            {
                // Matching is ordinal and case-insensitive, so C:/Scans and c:/scans count as one
                // folder. A new folder goes to the front, and the oldest entries drop off the end
                // past MaxSaveHistory. For example, a full list of 64 plus a new folder loses its
                // last entry.
                _histories.Insert(0, TargetFolder);
                //最大数以上は削除する
                while (_histories.Count > MaxSaveHistory)
                {
                    _histories.RemoveAt(_histories.Count - 1);
                }
            }
            else
            {
                // Every case variant of the folder is removed and the current spelling is
                // reinserted at index 0. The count cannot grow on this path, so no trimming is
                // needed. The array copy then replaces the stored history.
                _histories.RemoveAll(folder => folder.Equals(TargetFolder, StringComparison.OrdinalIgnoreCase));
                _histories.Insert(0, TargetFolder);
            }
            //保存先履歴を保管
            AppGlobalSettings.Instance.SaveDirectoryHistory = _histories.ToArray();
        }

        /// <summary>
        /// ヒストリーを読み込む
        /// </summary>
        private void LoadHistory()
        {
            // Any exception is swallowed, so the fields keep whatever was assigned before the
            // failure.
            try
            {
                // A missing stored history becomes an empty list rather than null. Stored order is
                // kept, so the most recent folder stays first.
                _histories = AppGlobalSettings.Instance.SaveDirectoryHistory?.ToList() ?? new List<string>();
                List<DirectoryComboItem> tmp = _histories.Select(h =>
                new DirectoryComboItem(h, HistoryResourceString)).ToList();
                DirectoryComboItems = new ListCollectionView(tmp);
                // Grouping by HistoryOrSuggest lets the combo box show the entries under their
                // group label.
                DirectoryComboItems.GroupDescriptions.Add(new PropertyGroupDescription(nameof(DirectoryComboItem.HistoryOrSuggest)));
            }
            catch
            {
                //ファイルがない、パスが不正などの場合は何もしない
            }
        }

        /// <summary>
        /// サジェストを削除する。
        /// 
        /// </summary>
        private void ClearSuggest()
        {
            // Only items whose group label equals the suggestion label are removed; history items
            // stay.
            foreach (var item in DirectoryComboItems.SourceCollection)
            {
                if (item is DirectoryComboItem d)
                {
                    if (d.HistoryOrSuggest.Equals(SuggestResourceString))
                    {
                        DirectoryComboItems.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// パス入力欄の初期化
        /// </summary>
        private void InitializeTargetFolder()
        {
            // GetItemAt(0) follows the view's grouped order, which here is the first history
            // entry. Its ToString gives the bare path. An empty or failed history falls back to
            // the Personal folder.
            if (DirectoryComboItems != null && DirectoryComboItems.Count > 0)
            {
                TargetFolder = DirectoryComboItems.GetItemAt(0).ToString();
            }
            else
            {
                TargetFolder = DefaultFolder;
            }
        }
        #endregion Private method

        #region Fields
        /// <summary>
        /// 履歴とサジェスト（省略候補）の最大数
        /// </summary>
        private const int MaxDisplayHistory = 4;

        /// <summary>
        /// ヒストリーとして保存する数
        /// </summary>
        private const int MaxSaveHistory = 64;

        private string _historyName = null;
        private string _suggestName = null;
        /// <summary>
        /// Limits the History group in the combo box to four entries, although up to 64 are kept.
        /// </summary>
        private List<TextSearchableComboBox.MaxDisplay> _maxDisplaySetting
            = new List<TextSearchableComboBox.MaxDisplay>() { new TextSearchableComboBox.MaxDisplay { GroupName = Properties.Resources.Text_History, MaxCount = MaxDisplayHistory } };

        private ScanManager.SaveSetting _saveSetting = null;
        /// <summary>
        /// Most recent folder first. It stays null until LoadHistory runs.
        /// </summary>
        private List<string> _histories = null;
        private ListCollectionView _directoryComboItems = null;

        #endregion Fields




        #region direction control


        /// <summary>
        /// A combo entry pairing a folder path with the group label it is shown under. ToString
        /// yields the path, so the combo text and InitializeTargetFolder see the plain folder.
        /// </summary>
        public class DirectoryComboItem
        {
            public override string ToString()
            {
                return Value;
            }

            public string Value { get; set; }

            public string HistoryOrSuggest { get; set; }

            public DirectoryComboItem(string value, string group)
            {
                Value = value;
                HistoryOrSuggest = group;
            }

            /// <summary>
            /// Only the path is compared, with ordinal case-sensitive string equality. Two items
            /// with the same path in different groups are therefore equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                var other = (DirectoryComboItem)obj;
                return Value == other.Value;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        #endregion

    }
}
