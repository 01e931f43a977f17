/*
 * Shows the address rows stored through AddressContext2 in a WPF window and lets the user tick up
 * to MAX_SELECTED_COUNT of them, add, edit, delete, import, export or reset rows, and pick a font
 * and color. Every database change uses a short-lived AddressContext2 and is followed by
 * GetAddressDatas, which reloads all rows and re-applies ticks by id from
 * CurrentSelectedAddressIds. The window is its own DataContext, and the count and summary texts
 * are computed properties, so handlers must raise PropertyChanged for them by hand after ticks
 * change. Ticked ids live in the static StoredSelectedAddressIds, which the constructor reads and
 * which OK and the public select/clear methods write, so they carry from one instance to the next.
 * Two kinds of "selected" exist: rows highlighted in dataGrid, used by the commands, and the
 * IsSelected tick on each AddressData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using EPPlus.Data;
using EPPlus.Properties;
using EPPlus.UI;
using EPPlus.Util;
using Microsoft.Win32;
using PasswordZipLibrary;

namespace EPPlus.Dialog
{
    public partial class ManageSendeeDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Event args are created once and reused for every notification of the matching property
        /// name.
        /// </summary>
        private static readonly PropertyChangedEventArgs AddressDatasChangedEventArgs = new PropertyChangedEventArgs("AddressDatas");
        /// <summary>
        /// Cap on ticked rows, checked by the select command and the check box handler, and shown
        /// in PrintTargetString.
        /// </summary>
        private static readonly int MAX_SELECTED_COUNT = 100;
        private static readonly PropertyChangedEventArgs IsPrintAllSelectedChangedEventArgs = new PropertyChangedEventArgs("IsPrintAllSelected");
        private static readonly PropertyChangedEventArgs SelectedCountChangedEventArgs = new PropertyChangedEventArgs("SelectedCount");
        private static readonly PropertyChangedEventArgs TotalCountChangedEventArgs = new PropertyChangedEventArgs("TotalCount");
        private static readonly PropertyChangedEventArgs IsCancelButtonEnalbedChangedEventArgs = new PropertyChangedEventArgs("IsCancelButtonEnalbed");
        private static readonly PropertyChangedEventArgs PrintTargetStringChangedEventArgs = new PropertyChangedEventArgs("PrintTargetString");
        private static readonly PropertyChangedEventArgs TotalStringChangedEventArgs = new PropertyChangedEventArgs("TotalString");

        #region Properties

        /// <summary>
        /// 印刷ログの名称のみの読み取り専用ディクショナリを取得し、返します。
        /// </summary>
        public Dictionary<PrintLog, string> PrintLogs { get; } = new Dictionary<PrintLog, string>()
        {
            { PrintLog.None, "" },
            { PrintLog.Printed, Properties.Resources.IDS_PRINTED },
            { PrintLog.Mourning, Properties.Resources.IDS_MOURNING },
        };
        /// <summary>
        /// Static, so it outlives the window and is shared by all instances. When it is set from
        /// CurrentSelectedAddressIds it holds a deferred LINQ query over that instance's rows,
        /// evaluated whenever it is read.
        /// </summary>
        public static IEnumerable<int> StoredSelectedAddressIds { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 保存済みのアドレスを見比べて、現在アドレスデータリストを取得します
        /// </summary>
        /// <param name="selectedAddressIds">ダイアログ表示前に選択されていたIDリスト</param>
        /// <returns></returns>
        private static ObservableCollection<AddressData> GetAddressDatas(IEnumerable<int> selectedAddressIds)
        {
            // The context is only used to read; the rows are copied into AddressData wrappers
            // before it is disposed.
            using (AddressContext2 context = AddressContext2.Create())
            {
                var tempList = new List<AddressData>();
                foreach (DatabaseAddress2 address in context.GetAddresses())
                {
                    tempList.Add(
                        new AddressData
                        {
                            Address = address,
                            IsSelected = selectedAddressIds == null ? false : selectedAddressIds.Contains(address.DatabaseAddress2Id),
                        }
                    );
                }
                // Rows are sorted by NameFurigana, and those whose Initial is "#" are moved to the
                // end in their sorted order. For example, furigana "か", "あ" and a "#" row give あ,
                // か, then the "#" row.
                var orderByResult = tempList.OrderBy(data => data.NameFurigana);
                var results = orderByResult.Where(data => data.Initial == "#");
                // Except removes the "#" rows from the sorted sequence so that AddRange can append
                // them after the others.
                var retVal = new ObservableCollection<AddressData>(orderByResult.Except(results));
                retVal.AddRange(results);
                return retVal;
            }
        }

        /// <summary>
        /// アドレスデータリストを取得または設定します。
        /// </summary>
        public ObservableCollection<AddressData> AddressDatas
        {
            get
            {
                return this._addressDatas;
            }
            // Replacing the collection changes every derived value, so all the dependent names are
            // raised together; assigning the same instance raises nothing.
            set
            {
                if (this._addressDatas != value)
                {
                    this._addressDatas = value;
                    this.PropertyChanged?.Invoke(this, AddressDatasChangedEventArgs);
                    this.PropertyChanged?.Invoke(this, IsPrintAllSelectedChangedEventArgs);
                    this.PropertyChanged?.Invoke(this, SelectedCountChangedEventArgs);
                    this.PropertyChanged?.Invoke(this, PrintTargetStringChangedEventArgs);
                    this.PropertyChanged?.Invoke(this, TotalStringChangedEventArgs);
                }
            }
        }
        private ObservableCollection<AddressData> _addressDatas = new ObservableCollection<AddressData>();

        /// <summary>
        /// 印刷の状態を取得または設定します。
        /// </summary>
        public bool? IsPrintAllSelected
        {
            // Three-state for the header check box: true when every row is ticked, null when only
            // some are, and false when none are or the list is empty. With 3 rows and 2 ticked it
            // returns null.
            get
            {
                return this.AddressDatas.Any()
                    ? (this.AddressDatas.All(data => data.IsSelected)
                        ? true
                        : (this.AddressDatas.Any(data => data.IsSelected) ? null as bool? : false))
                    : false;
            }
            // Only true ticks everything; both false and null clear every row, so clicking out of
            // the mixed state unticks all rows.
            set
            {
                foreach (AddressData data in this.AddressDatas)
                {
                    data.IsSelected = value == true;
                }
                this.PropertyChanged?.Invoke(this, IsPrintAllSelectedChangedEventArgs);
                this.PropertyChanged?.Invoke(this, SelectedCountChangedEventArgs);
                this.PropertyChanged?.Invoke(this, PrintTargetStringChangedEventArgs);
                this.PropertyChanged?.Invoke(this, TotalStringChangedEventArgs);
            }
        }
        /// <summary>
        /// Pass-through to the font combo box, so it can only be used after InitializeComponent has
        /// created the control.
        /// </summary>
        public string FontName
        {
            get
            {
                return this.FontFamilyComboBox.SelectedFontFamilyName;
            }
            set
            {
                if (this.FontFamilyComboBox.SelectedFontFamilyName != value)
                {
                    this.FontFamilyComboBox.SelectedFontFamilyName = value;
                }
            }
        }
        /// <summary>
        /// Pass-through to the color picker; like FontName it needs InitializeComponent to have
        /// run.
        /// </summary>
        public Color FontColor
        {
            get
            {
                return this.ColorPicker.SelectedColor;
            }
            set
            {
                if (this.ColorPicker.SelectedColor != value)
                {
                    this.ColorPicker.SelectedColor = value;
                }
            }
        }
        public int SelectedCount => this.AddressDatas.Count(data => data.IsSelected);
        public int TotalCount => this.AddressDatas.Count();
        /// <summary>
        /// Ids of the ticked rows as a deferred query, evaluated anew each time it is enumerated.
        /// </summary>
        private IEnumerable<int> CurrentSelectedAddressIds => this.AddressDatas.Where(data => data.IsSelected).Select(data => data.Address.DatabaseAddress2Id);

        /// <summary>
        /// 編集画面を開いていない時はtrue、それ以外はfalseを取得します。
        /// </summary>
        public bool IsCancelButtonEnalbed
        {
            get
            {
                return this._isCancelButtonEnabled;
            }
            set
            {
                if (this._isCancelButtonEnabled != value)
                {
                    this._isCancelButtonEnabled = value;
                    this.PropertyChanged?.Invoke(this, IsCancelButtonEnalbedChangedEventArgs);
                }
            }
        }
        private bool _isCancelButtonEnabled = true;

        /// <summary>
        /// 作成ボタンの状態で表示される文字列
        /// </summary>
        public string PrintTargetString => String.Format(CultureInfo.InvariantCulture, Properties.Resources.IDS_TARGET_COLON, SelectedCount, MAX_SELECTED_COUNT);

        /// <summary>
        /// 登録件数として表示される文字列
        /// </summary>
        public string TotalString => String.Format(CultureInfo.InvariantCulture, Properties.Resources.IDS_REGISTERED_NUMBER, TotalCount);

        #endregion
        #region Constructors

        /// <summary>
        /// ManageSendeeDialogクラスの新しいインスタンスを初期化します。
        /// </summary>
        public ManageSendeeDialog()
        {
            // InitializeComponent has to run first because FontName and FontColor below write
            // straight to its controls.
            this.InitializeComponent();

            // Bindings in the XAML resolve against this window's own properties.
            this.DataContext = this;

            // Restores the ticks saved by the previous instance, matched by address id.
            this.AddressDatas = GetAddressDatas(StoredSelectedAddressIds);

            string storedFontName = Settings.Default.SendeeFontName;
            // A stored name that is null, empty or whitespace falls back to
            // FontUtil.DefaultFontFamilyName.
            this.FontName = string.IsNullOrWhiteSpace(storedFontName) ? FontUtil.DefaultFontFamilyName : storedFontName;
            this.FontColor = Settings.Default.SendeeFontColor;
        }

        #endregion

        #region Command Bindings

        private void NewCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new SendeeEditDialog
            {
                Owner = this,
            };
            // Only a confirmed edit dialog saves; the new row comes from dialog.Address.
            if (dialog.ShowDialog() == true)
            {
                using (var context = AddressContext2.Create())
                {
                    context.Addresses.Add(dialog.Address);
                    context.SaveChanges();
                }
                // The ids are read from the old rows while GetAddressDatas runs, before the setter
                // swaps in the new collection, so existing ticks survive the reload.
                this.AddressDatas = GetAddressDatas(this.CurrentSelectedAddressIds);

                // 新規作成時はキャンセルボタンを変更する必要は無いので、falseを格納
                this.IsCancelButtonEnalbed = false;
            }
        }
        private void DeleteCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only OK or Yes deletes; any other answer falls through the switch and nothing
            // changes.
            switch (MessageBoxUtil.ShowConfirmation(Properties.Resources.IDS_DELETE_THE_SELECTED_ADDRESS, Properties.Resources.IDS_DELETE, Properties.Resources.IDS_CANCEL))
            {
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    try
                    {
                        Mouse.OverrideCursor = Cursors.Wait;

                        // Deletes the rows highlighted in the grid, not the ticked ones.
                        var selectedAddressDatas = this.dataGrid.SelectedItems.Cast<AddressData>();
                        using (var context = AddressContext2.Create())
                        {
                            context.RemoveAddresses(selectedAddressDatas.Select(data => data.Address));
                            context.SaveChanges();
                        }
                        this.AddressDatas = GetAddressDatas(this.CurrentSelectedAddressIds);

                        // ないとは思うけど、編集後に削除した場合もあると思うので、IsCancelButtonEnabledを変更しておく。
                        this.IsCancelButtonEnalbed = false;
                    }
                    finally
                    {
                        // Restores the normal cursor even when the delete or the reload throws.
                        Mouse.OverrideCursor = null;
                    }
                    break;
            }
        }
        private void DeleteCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.dataGrid.SelectedIndex > -1;
        }

        private void SelectCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // 選択されているデータの内、未印刷かつ未選択のデータを取得
            var lockedSelectableDatas = this.dataGrid.SelectedItems.Cast<AddressData>().Where(data => !data.IsSelected
                                                                                           && data.Address.PrintLog != PrintLog.Printed
                                                                                           && data.Address.PrintLog != PrintLog.Mourning);
            // The alert appears before any row is ticked; the loop below still ticks rows until
            // the cap is reached. With 95 ticked and 8 eligible rows, the alert shows and 5 of
            // them get ticked.
            if (this.SelectedCount + lockedSelectableDatas.Count() > MAX_SELECTED_COUNT)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A30);
            }
            // SelectedCount is recounted on each pass, so the loop stops as soon as the cap is
            // hit, in grid selection order.
            foreach (AddressData data in lockedSelectableDatas)
            {
                // 100件を超えてしまう場合、制限値まで選択してループを抜ける
                if (this.SelectedCount >= MAX_SELECTED_COUNT)
                {
                    break;
                }

                data.IsSelected = true;
            }

            // Ticking a row does not change the collection, so the computed counts and texts are
            // refreshed here by hand.
            this.PropertyChanged?.Invoke(this, TotalCountChangedEventArgs);
            this.PropertyChanged?.Invoke(this, SelectedCountChangedEventArgs);
            this.PropertyChanged?.Invoke(this, PrintTargetStringChangedEventArgs);
            this.PropertyChanged?.Invoke(this, TotalStringChangedEventArgs);
        }
        private void SelectCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.dataGrid.SelectedIndex > -1;
        }

        private void UnselectCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Unticks every highlighted row whatever its print log; there is no limit check
            // because the count can only drop.
            foreach (AddressData data in this.dataGrid.SelectedItems.Cast<AddressData>())
            {
                data.IsSelected = false;
            }

            this.PropertyChanged?.Invoke(this, TotalCountChangedEventArgs);
            this.PropertyChanged?.Invoke(this, SelectedCountChangedEventArgs);
            this.PropertyChanged?.Invoke(this, PrintTargetStringChangedEventArgs);
            this.PropertyChanged?.Invoke(this, TotalStringChangedEventArgs);
        }
        private void UnselectCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.dataGrid.SelectedIndex > -1;
        }
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Takes the data of the element under the mouse; a double-click on a header or empty
            // space gives no AddressData, so EditSendee does nothing.
            var data = (e.MouseDevice.DirectlyOver as FrameworkElement)?.DataContext as AddressData;
            this.EditSendee(data);
        }

        /// <summary>
        /// 引数にnullを指定した場合は、何も行われません。
        /// </summary>
        /// <param name="addressData"></param>
        private void EditSendee(AddressData addressData)
        {
            if (addressData != null)
            {
                // The edit dialog gets the whole list and the id of the row to open, and returns
                // its changes in UpdatedAddresses.
                var dialog = new SendeeEditDialog
                {
                    Owner = this,
                    AddressDatas = this.AddressDatas,
                    AddressId = addressData.Address.DatabaseAddress2Id,
                };
                if (dialog.ShowDialog() == true)
                {
                    using (var context = AddressContext2.Create())
                    {
                        // Only the addresses the edit dialog reports as changed are written back.
                        context.UpdateAddresses(dialog.UpdatedAddresses.Values);
                        context.SaveChanges();
                    }
                    this.AddressDatas = GetAddressDatas(this.CurrentSelectedAddressIds);

                    // アドレスが編集された時も、falseを格納
                    this.IsCancelButtonEnalbed = false;
                }
            }
        }
        private void OkCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Saves the ticks for the next instance before closing, together with the font choice,
            // which is persisted through Settings.Save.
            StoredSelectedAddressIds = this.CurrentSelectedAddressIds;
            Settings.Default.SendeeFontName = this.FontName;
            Settings.Default.SendeeFontColor = this.FontColor;
            Settings.Default.Save();
            this.DialogResult = true;
            this.Close();
        }
        private void OkCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // OK is enabled only while at least one row is ticked.
            e.CanExecute = this.AddressDatas.Any(data => data.IsSelected);
        }
        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
        private void CloseCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.dataGrid.SelectedItems.Count > 0;
        }
        private void EditCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.EditSendee(this.dataGrid.SelectedItem as AddressData);
        }
        private void EditCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.dataGrid.SelectedItems.Count > 0;
        }
        #endregion

        /// <summary>
        /// IdのAddressDataを選択状態にします。
        /// </summary>
        /// <param name="addressIds"></param>
        public void SelectAddressDatas(IEnumerable<int> addressIds)
        {
            // Ticks every row whose id is in the list; ids with no matching row are ignored, and
            // the stored ids are refreshed afterwards.
            foreach (var addressData in this.AddressDatas.Where(data => addressIds.Contains(data.Address.DatabaseAddress2Id)))
            {
                addressData.IsSelected = true;
            }
            StoredSelectedAddressIds = this.CurrentSelectedAddressIds;
        }
        /// <summary>
        /// IdのAddressDataを選択状態にします。
        /// </summary>
        /// <param name="addressId"></param>
        public void SelectAddressData(int addressId)
        {
            // An id with no matching row leaves the ticks and StoredSelectedAddressIds untouched.
            var addressData = this.AddressDatas.Where(data => data.Address.DatabaseAddress2Id == addressId).FirstOrDefault();
            if (addressData != null)
            {
                addressData.IsSelected = true;
                StoredSelectedAddressIds = this.CurrentSelectedAddressIds;
            }
        }

        /// <summary>
        /// IdのAddressDataの選択状態をクリアします。
        /// </summary>
        /// <param name="addressIds"></param>
        public void ClearSelectAddressDatas(IEnumerable<int> addressIds)
        {
            // Unticks every row whose id is in the list, then refreshes the stored ids from what
            // is still ticked.
            foreach (var addressData in this.AddressDatas.Where(data => addressIds.Contains(data.Address.DatabaseAddress2Id)))
            {
                addressData.IsSelected = false;
            }
            StoredSelectedAddressIds = this.CurrentSelectedAddressIds;
        }
        /// <summary>
        /// IdのAddressDataの選択状態をクリアします。
        /// </summary>
        /// <param name="addressId"></param>
        public void ClearSelectAddressData(int addressId)
        {
            // An id with no matching row leaves the ticks and StoredSelectedAddressIds untouched.
            var addressData = this.AddressDatas.Where(data => data.Address.DatabaseAddress2Id == addressId).FirstOrDefault();
            if (addressData != null)
            {
                addressData.IsSelected = false;
                StoredSelectedAddressIds = this.CurrentSelectedAddressIds;
            }
        }

        /// <summary>
        /// Shows each Initial only on the first row of its group. GroupBy keeps first-appearance
        /// order and First is the earliest row, so rows あ, あ, か show the initial on the first あ and
        /// on か and hide it on the second あ.
        /// </summary>
        private void ChangeInitialVisibility()
        {
            /* 最初の文字のみ表示するよう修正 */
            foreach (var printAddressDatas in this.AddressDatas.GroupBy(addressData => addressData.Initial))
            {
                foreach (var printAddressData in printAddressDatas)
                {
                    printAddressData.InitialVisibility = Visibility.Hidden;
                }
                printAddressDatas.First().InitialVisibility = Visibility.Visible;
            }
        }

        #region override

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowHelper.HideMinimizeButton(this);
            WindowHelper.DeleteSystemMenu(this, 0xF060);
        }

        /// <summary>
        /// Runs when the grid's items change: it recomputes which rows show their initial and
        /// refreshes the counts, since a reload or delete changes both.
        /// </summary>
        private void dataGrid_ItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            this.ChangeInitialVisibility();

            this.PropertyChanged?.Invoke(this, TotalCountChangedEventArgs);
            this.PropertyChanged?.Invoke(this, SelectedCountChangedEventArgs);
            this.PropertyChanged?.Invoke(this, PrintTargetStringChangedEventArgs);
            this.PropertyChanged?.Invoke(this, TotalStringChangedEventArgs);
        }

        #endregion

        /// <summary>
        /// Unticking can never push the count past the cap, so it only refreshes the derived
        /// values, including the header check box state.
        /// </summary>
        private void printCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, IsPrintAllSelectedChangedEventArgs);
            this.PropertyChanged?.Invoke(this, SelectedCountChangedEventArgs);
            this.PropertyChanged?.Invoke(this, PrintTargetStringChangedEventArgs);
            this.PropertyChanged?.Invoke(this, TotalStringChangedEventArgs);
        }
        private void importExportButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ImportAndExportSendeeDialog
            {
                Owner = this,
            };
            if (dialog.ShowDialog() == true)
            {
                // ClickStateValue tells which action the user chose in the import/export dialog.
                switch (dialog.ClickStateValue)
                {
                    case ImportAndExportSendeeDialog.ClickState.Import:
                        var openFileDialog = new OpenFileDialog
                        {
                            Filter = Properties.Resources.IDS_ECN_FILE + " (*.ecn,*.csv)|*.ecn;*.csv",
                        };
                        if (openFileDialog.ShowDialog() == true)
                        {
                            var extension = System.IO.Path.GetExtension(openFileDialog.FileName);
                            // The comparison ignores case, so ".ECN" also matches; a file with any
                            // other extension does nothing.
                            if (string.Compare(extension, ".ecn", true, CultureInfo.InvariantCulture) == 0)
                            {
                                var cacheManager = new CacheManager();
                                try
                                {
                                    Mouse.OverrideCursor = Cursors.Wait;

                                    // Unpacks the archive into a temporary cache directory, and
                                    // every extracted file is then imported as CSV.
                                    PasswordZip.ExtractAll(openFileDialog.FileName, cacheManager.CacheDirPath);

                                    foreach (var filePath in Directory.EnumerateFiles(cacheManager.CacheDirPath))
                                    {
                                        EcnFileUtil.WriteDatabaseFromCsv(filePath);
                                    }

                                    this.AddressDatas = GetAddressDatas(this.CurrentSelectedAddressIds);

                                    // 読み込んだ場合、キャンセルボタンの状態を変更する必要があるので、falseを格納
                                    this.IsCancelButtonEnalbed = false;
                                }
                                catch (Exception)
                                {
                                    // Any failure in extracting, importing or reloading shows the
                                    // same IDS_A01 alert.
                                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A01);
                                }
                                finally
                                {
                                    // Deletes the cache directory whether the import succeeded or
                                    // not.
                                    cacheManager.DeleteCacheDir();
                                    Mouse.OverrideCursor = null;
                                }
                            }
                            else if (string.Compare(extension, ".csv", true, CultureInfo.InvariantCulture) == 0)
                            {
                                try
                                {
                                    Mouse.OverrideCursor = Cursors.Wait;

                                    // A false result means the import did not fully succeed; the
                                    // rows are still reloaded first, so whatever was written is
                                    // shown before the alert appears.
                                    var newDataInsertResult = EcnFileUtil.WriteDatabaseFromCsv(openFileDialog.FileName);

                                    // 取り敢えずインポートして、更に画面を更新してから、インポート失敗を通知する形で。
                                    this.AddressDatas = GetAddressDatas(this.CurrentSelectedAddressIds);

                                    if (newDataInsertResult)
                                    {
                                        // 読み込んだ場合、キャンセルボタンの状態を変更する必要があるので、falseを格納
                                        this.IsCancelButtonEnalbed = false;
                                    }
                                    else
                                    {
                                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A01);
                                    }
                                }
                                catch (Exception)
                                {
                                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A01);
                                }
                                finally
                                {
                                    Mouse.OverrideCursor = null;
                                }
                            }
                        }
                        break;
                    case ImportAndExportSendeeDialog.ClickState.Export:
                        // Export always produces a single .ecn archive; the default file name
                        // comes from the FileName set here.
                        var saveFileDialog = new SaveFileDialog
                        {
                            Filter = Properties.Resources.IDS_ECN_FILE + " (*.ecn)|*.ecn",
                            FileName = "epsonphotoplus.ecn",
                        };
                        if (saveFileDialog.ShowDialog() == true)
                        {
                            var cacheManager = new CacheManager();
                            try
                            {
                                Mouse.OverrideCursor = Cursors.Wait;

                                // Writes the whole database to a CSV in the cache directory, then
                                // packs it into the chosen file with PasswordZip.Save.
                                var csvPath = System.IO.Path.Combine(cacheManager.CacheDirPath, "epsonphotoplus.csv");
                                EcnFileUtil.WriteCsvFromDatabase(csvPath);

                                PasswordZip.Save(csvPath, saveFileDialog.FileName);
                            }
                            catch (Exception)
                            {
                                // Any failure in writing or packing shows IDS_A13, and the cache
                                // directory is removed in finally.
                                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A13);
                            }
                            finally
                            {
                                cacheManager.DeleteCacheDir();
                                Mouse.OverrideCursor = null;
                            }
                        }
                        break;
                    case ImportAndExportSendeeDialog.ClickState.Reset:
                        try
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            using (AddressContext2 context = AddressContext2.Create())
                            {
                                // Only rows that have a print log are passed to ClearPrintLog,
                                // then the list is reloaded so the cleared logs show.
                                var list = this.AddressDatas.Where(data => data.Address.PrintLog != PrintLog.None).ToList();
                                context.ClearPrintLog(list.Select(data => data.Address));
                                context.SaveChanges();
                            }
                            this.AddressDatas = GetAddressDatas(this.CurrentSelectedAddressIds);
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            Mouse.OverrideCursor = null;
                        }
                        break;
                }
            }
        }

        private void printCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // 選択済の未印刷データを変更した際に100件を超えていないかを確認
            if (this.SelectedCount > MAX_SELECTED_COUNT)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A30);
                (sender as System.Windows.Controls.CheckBox).IsChecked = false;
            }
            this.PropertyChanged?.Invoke(this, SelectedCountChangedEventArgs);
            this.PropertyChanged?.Invoke(this, PrintTargetStringChangedEventArgs);
            this.PropertyChanged?.Invoke(this, TotalStringChangedEventArgs);
        }

        private void ManageSendeeDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // This timestamp is saved at the end, so the next opening measures time since this
            // one.
            var now = DateTime.Now;
            // 保存済みデータに機能更新リリースで出現した印刷ログを持つデータが無いかを確認
            var hasPrintLogDatas = this.AddressDatas.Where(data => data.Address.PrintLog != PrintLog.None).ToList();

            DateTime lastLogin;
            // With no stored time, lastLogin is now, so the span is zero and the 180-day prompt
            // cannot appear on the first run.
            if (String.IsNullOrEmpty(Settings.Default.AddressLastBootTime))
            {
                lastLogin = now;
            }
            else
            {
                // Parsed with the invariant culture to match the invariant ToString used when it
                // is saved.
                lastLogin = DateTime.Parse(Settings.Default.AddressLastBootTime, CultureInfo.InvariantCulture);
            }
            var span = DateTime.Now - lastLogin;
            // An empty list offers to open the import/export dialog straight away;
            // importExportButton_Click is called directly because its arguments are not used.
            if (!this.AddressDatas.Any())
            {
                // データが0件の場合
                var result = MessageBoxUtil.ShowConfirmation(Properties.Resources.IDS_NO_ADDRESS, Properties.Resources.IDS_YES, Properties.Resources.IDS_NO);
                if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
                {
                    this.importExportButton_Click(this, null);
                }
            }
            else if (span.Days > 180 && hasPrintLogDatas.Count > 0)
            {
                // 保存データが有り、半年以上印刷履歴を持つデータが存在する時
                var result = MessageBoxUtil.ShowConfirmation(Properties.Resources.IDS_DELETE_HISTORY, Properties.Resources.IDS_YES, Properties.Resources.IDS_NO);
                if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
                {
                    this.importExportButton_Click(this, null);
                }
            }

            Settings.Default.AddressLastBootTime = now.ToString(CultureInfo.InvariantCulture);
            Settings.Default.Save();
        }

        private void DataGrid_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            // Row headers are 1-based: the row at index 0 shows "1".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            using (var context = AddressContext2.Create())
            {
                var addresses = context.GetAddresses();
                // Compares each shown row with its database row and keeps only those whose
                // PrintLog differs; Single requires exactly one database row per shown id.
                var differenceDatas = this.AddressDatas.Where(data => addresses.Single(address => address.DatabaseAddress2Id == data.Address.DatabaseAddress2Id).PrintLog != data.Address.PrintLog);
                // The deferred query runs here, while the context is still open, so only rows
                // whose print log was changed in the grid are saved.
                context.UpdateAddresses(differenceDatas.Select(data => data.Address));
                context.SaveChanges();
            }
        }
    }
}
