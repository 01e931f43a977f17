/*
 * Code-behind for the receipt grid, plus the comparers it uses for custom column sorting. The
 * grid's column layout is kept in the application-wide settings. It is restored when the view
 * loads and saved when the host window closes. On Loaded the view model receives delegates to load
 * or save that layout and to reach the grid. Grid events are forwarded to the view model: the
 * selection in list order, search text, and edit-mode toggling. The view also changes how row
 * headers select rows and gives the expense-type, terms and tip columns their own sort order.
 */
using System.Security.Cryptography.X509Certificates;
using DralaNia.ViewModel;
using DralaNia.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ReceiptDB.Model;
using System.Windows.Data;

namespace DralaNia.View
{
    /// <summary>
    /// ReceiptDataView.xaml の相互作用ロジック
    /// </summary>
    public partial class ReceiptDataView : UserControl
    {
        /// <summary>
        /// Null whenever DataContext is not a MainViewModel, which is why the handlers below check
        /// it before use.
        /// </summary>
        MainViewModel ViewModel
        {
            get { return DataContext as MainViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Any exception is swallowed, so a failed capture leaves the previously stored layout in
        /// place.
        /// </summary>
        public void SaveDataGridStatus()
        {
            try
            {
                AppGlobalSettings.Instance.DataGridColumnInfos = DataGridStatus.GetColumnInfo(receiptDataGrid);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A stored layout wins; without one, the grid's current columns become the baseline and
        /// the defaults below are applied to them.
        /// </summary>
        public void LoadDataGridStatus()
        {
            try
            {
                var columnInfos = AppGlobalSettings.Instance.DataGridColumnInfos;
                if (columnInfos != null)
                {
                    DataGridStatus.SetColumnInfo(receiptDataGrid, columnInfos);
                }
                else
                {
                    columnInfos = DataGridStatus.GetColumnInfo(receiptDataGrid);

                    // Outside a CAD default currency, the GST, HST, PST, QST and other-tax columns
                    // are hidden. Each is matched by its localized display name, and a name not
                    // found in the list is simply skipped.
                    if(AppGlobalSettings.DefaultDefaultCurrency() != "CAD")
                    {
                        var gstColumnInfo = columnInfos.Where(a => a.DisplayName == Properties.Resources.ItemLabel_Tax_GST).FirstOrDefault();
                        if (gstColumnInfo != null)
                        {
                            gstColumnInfo.IsVisible = false;
                        }
                        var hstColumnInfo = columnInfos.Where(a => a.DisplayName == Properties.Resources.ItemLabel_Tax_HST).FirstOrDefault();
                        if (hstColumnInfo != null)
                        {
                            hstColumnInfo.IsVisible = false;
                        }
                        var pstColumnInfo = columnInfos.Where(a => a.DisplayName == Properties.Resources.ItemLabel_Tax_PST).FirstOrDefault();
                        if (pstColumnInfo != null)
                        {
                            pstColumnInfo.IsVisible = false;
                        }
                        var qstColumnInfo = columnInfos.Where(a => a.DisplayName == Properties.Resources.ItemLabel_Tax_QST).FirstOrDefault();
                        if (qstColumnInfo != null)
                        {
                            qstColumnInfo.IsVisible = false;
                        }
                        var otherColumnInfo = columnInfos.Where(a => a.DisplayName == Properties.Resources.ItemLabel_Tax_Other).FirstOrDefault();
                        if (otherColumnInfo != null)
                        {
                            otherColumnInfo.IsVisible = false;
                        }
                    }
                    // The adjusted layout is applied and then read back from the grid into
                    // settings. Later loads therefore take the stored-layout branch, and this
                    // default hiding does not override what the user changes afterwards.
                    DataGridStatus.SetColumnInfo(receiptDataGrid, columnInfos);
                    AppGlobalSettings.Instance.DataGridColumnInfos = DataGridStatus.GetColumnInfo(receiptDataGrid);
                }
            }
            catch
            {
            }
        }

        public ReceiptDataView()
        {
            InitializeComponent();
            // Hookup waits for Loaded because the host window and the DataContext are only
            // reliably available once the control is in the visual tree.
            this.Loaded += ReceiptDataView_Loaded;
        }

        private void ReceiptDataView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = Window.GetWindow(this);
                // Tying the save to the host window's Closing event writes the layout when the
                // window closes.
                window.Closing += ReceiptDataView_Closing;                
                LoadDataGridStatus();

                if(ViewModel != null)
                {
                    // The view model gets delegates rather than this view, so it can trigger
                    // layout load and save and reach the grid through them.
                    ViewModel.LoadDataGridStatus = LoadDataGridStatus;
                    ViewModel.SaveDataGridStatus = SaveDataGridStatus;
                    ViewModel.ReceiptDataGrid = () => { return receiptDataGrid; };
                }
            }
            catch
            {
            }
        }

        private void ReceiptDataView_Closing(object sender, CancelEventArgs e)
        {
            SaveDataGridStatus();
        }

        /// <summary>
        /// Double-click toggles edit mode: in MainView mode it enters edit mode, in any other mode
        /// it leaves it. Each command runs only if CanExecute allows it.
        /// </summary>
        private void ReceiptDataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(ViewModel?.ViewMode == MainViewModel.ViewModeType.MainView)
            {
                if (ViewModel?.EnterEditModeCommand?.CanExecute(null) == true)
                {
                    ViewModel.EnterEditModeCommand.Execute(null);
                }
            }
            else
            {
                if (ViewModel?.LeaveEditModeCommand?.CanExecute(null) == true)
                {
                    ViewModel.LeaveEditModeCommand.Execute(null);
                }
            }
        }
        /// <summary>
        /// SelectedItems follows the order of selection. Array.Sort(keys, items) sorts the copied
        /// index array and reorders selRecepts in place to match, so the view model gets receipts
        /// in ItemsSource order. Example: items [A,B,C], user picks C then A; selRecepts [C,A],
        /// indices [2,0], result [A,C].
        /// </summary>
        private void ReceiptData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dg && ViewModel != null)
            {                
                var indices = new List<int>();
                var receiptList = dg.ItemsSource.Cast<ReceiptInfo>().ToList();               
                var  selRecepts = dg.SelectedItems.Cast<ReceiptInfo>().ToArray();
                foreach (ReceiptInfo selectedItem in selRecepts)
                {
                    indices.Add(receiptList.IndexOf(selectedItem));
                }
                Array.Sort(indices.ToArray(), selRecepts);
                ViewModel.SelectedReceipts = selRecepts.ToList();
            }
        }

        private void SearchTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Search text reaches the view model only on Return or when the box loses focus, not on
        /// every keystroke.
        /// </summary>
        private void SearchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox textBox && e.Key == Key.Return && ViewModel != null)
            {
                ViewModel.SearchText = textBox.Text;
            }
        }

        private void SearchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox && ViewModel != null)
            {
                ViewModel.SearchText = textBox.Text;
            }
        }

        /// <summary>
        /// Clicking a row header toggles that row within a multi-selection instead of replacing the
        /// selection. A selected row is removed only while more than one row is selected, so the
        /// last selected row stays. If it was the current item, the first remaining selected
        /// receipt becomes current. Marking the event handled keeps the grid's own header-click
        /// selection from also running.
        /// </summary>
        private void DataGridRowHeader_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGridRowHeader rowHeader && rowHeader.DataContext != null)
            {
                if (rowHeader.IsRowSelected == true)
                {
                    if (receiptDataGrid.SelectedItems.Count > 1)
                    {
                        bool isCurent = object.Equals(receiptDataGrid.CurrentItem, rowHeader.DataContext);

                        receiptDataGrid.SelectedItems.Remove(rowHeader.DataContext);
                        if (isCurent == true)
                        {
                            receiptDataGrid.CurrentItem = receiptDataGrid.SelectedItems.Cast<ReceiptInfo>().FirstOrDefault();
                        }
                    }
                }
                else
                {
                    receiptDataGrid.SelectedItems.Add(rowHeader.DataContext);
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Three columns get a comparer on the default view of Receipts. The expense-type column is
        /// identified by SortMemberPath; terms and tip are identified by header text equal to their
        /// localized labels. Marking those cases handled stops the grid's built-in sort.
        /// </summary>
        private void ReceiptDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (ViewModel == null)
                return;

            var column = e.Column;
            var listView = (ListCollectionView)CollectionViewSource.GetDefaultView(ViewModel.Receipts);
            if (column.SortMemberPath == "ExpenseType")
            {
                e.Handled = true;
                // Direction toggles: Ascending becomes Descending, and either no direction or
                // Descending becomes Ascending. So the first click on an unsorted column sorts
                // ascending.
                ListSortDirection direction = (column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                column.SortDirection = direction;
                listView.CustomSort = new ReceiptInfoComparer(column.SortMemberPath, direction);
            }
            else if(string.Compare(column.Header.ToString(), Properties.Resources.ItemLabel_Terms) == 0)
            {
                e.Handled = true;
                ListSortDirection direction = (column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                column.SortDirection = direction;
                listView.CustomSort = new TermsComparer(direction);
            }
            else if (string.Compare(column.Header.ToString(), Properties.Resources.ItemLabel_Tip) == 0)
            {
                e.Handled = true;
                ListSortDirection direction = (column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                column.SortDirection = direction;
                listView.CustomSort = new TipComparer(direction);
            }
            else
            {
                // Clearing the comparer matters because a CustomSort left from an earlier click
                // would otherwise override the grid's default sort of this column.
                listView.CustomSort = null;
            }
        }
    }
    /// <summary>
    /// Sorts receipts by the text form of the property named in the sort path, read by reflection
    /// from both items. Text is compared with string.Compare and the arguments are swapped for
    /// descending.
    /// </summary>
    public class ReceiptInfoComparer : IComparer
    {
        ListSortDirection _direction;
        string _sortMemberPath;
        public ReceiptInfoComparer(string sortMemberPath, ListSortDirection direction)
        {
            _sortMemberPath = sortMemberPath;
            _direction = direction;
        }
        /// <summary>
        /// Chosen at runtime through the dynamic call in Compare when the property value is an
        /// ExpenseType, so that column sorts by ReceiptUtility's text for it rather than the raw
        /// value.
        /// </summary>
        private string GetString(ExpenseType value)
        {
            return ReceiptUtility.GetExpenseTypeString(value);
        }
        private string GetString(object value)
        {
            return value.ToString();
        }
        public int Compare(object a, object b)
        {
            try
            {
                // When the path names no ReceiptInfo property, or any step throws, every pair
                // compares as equal (0).
                if (typeof(ReceiptInfo).GetProperty(_sortMemberPath) != null)
                {
                    var avalue = typeof(ReceiptInfo).GetProperty(_sortMemberPath)?.GetValue(a);
                    var bvalue = typeof(ReceiptInfo).GetProperty(_sortMemberPath)?.GetValue(b);
                    string atype = GetString((dynamic)avalue);
                    string btype = GetString((dynamic)bvalue);
                    return (int)_direction == (int)ListSortDirection.Ascending ? string.Compare(atype, btype) : string.Compare(btype, atype);
                }
            }
            catch
            {
            }
            return 0;
        }
    }

    /// <summary>
    /// Orders invoices by Terms, with non-invoice documents kept together as one block. In
    /// ascending order that block comes first, and in descending order it comes last. Two
    /// non-invoices compare equal, as do non-ReceiptInfo items or any pair whose comparison throws.
    /// </summary>
    public class TermsComparer : IComparer
    {
        ListSortDirection _direction;
        public TermsComparer(ListSortDirection direction)
        {
            _direction = direction;
        }
        public int Compare(object a, object b)
        {
            try
            {
                if (a is ReceiptInfo ra)
                {
                    if (b is ReceiptInfo rb)
                    {
                        decimal aterm = (decimal)ra.Terms;
                        decimal bterm = (decimal)rb.Terms;
                        if(ra.DocumentType == AccountingDocumentType.Invoice && rb.DocumentType == AccountingDocumentType.Invoice)
                        {
                            // Math.Sign reduces the decimal difference to -1, 0 or 1. Example:
                            // terms 30 vs 15 ascending gives sign(15) = 1, so the 30-day invoice
                            // sorts after the 15-day one.
                            return Math.Sign((int)_direction == (int)ListSortDirection.Ascending ? aterm - bterm : bterm - aterm);
                        }
                        else if (ra.DocumentType == AccountingDocumentType.Invoice)
                        {
                            // Only a is an invoice: ascending places it after the non-invoice b.
                            return (int)_direction == (int)ListSortDirection.Ascending ? 1 : -1;
                        }
                        else if (rb.DocumentType == AccountingDocumentType.Invoice)
                        {
                            return (int)_direction == (int)ListSortDirection.Ascending ? -1 : 1;
                        }

                    }   
                }
            }
            catch
            {
            }
            return 0;
        }
    }

    /// <summary>
    /// Same scheme as TermsComparer, but it orders documents of type Receipt by Tip. All other
    /// document types form the block placed first when ascending and last when descending.
    /// </summary>
    public class TipComparer : IComparer
    {
        ListSortDirection _direction;
        public TipComparer(ListSortDirection direction)
        {
            _direction = direction;
        }
        public int Compare(object a, object b)
        {
            try
            {
                if (a is ReceiptInfo ra)
                {
                    if (b is ReceiptInfo rb)
                    {
                        decimal aterm = ra.Tip;
                        decimal bterm = rb.Tip;
                        if (ra.DocumentType == AccountingDocumentType.Receipt && rb.DocumentType == AccountingDocumentType.Receipt)
                        {
                            // Example: tips 2.50 and 4.00 descending give sign(4.00 - 2.50) = 1,
                            // so the larger tip sorts first.
                            return Math.Sign((int)_direction == (int)ListSortDirection.Ascending ? aterm - bterm : bterm - aterm);
                        }
                        else if (ra.DocumentType == AccountingDocumentType.Receipt)
                        {
                            return (int)_direction == (int)ListSortDirection.Ascending ? 1 : -1;
                        }
                        else if (rb.DocumentType == AccountingDocumentType.Receipt)
                        {
                            return (int)_direction == (int)ListSortDirection.Ascending ? -1 : 1;
                        }

                    }
                }
            }
            catch
            {
            }
            return 0;
        }
    }
}
