/*
 * Settings window that hosts several tab controls and uses itself as the data context for its
 * bindings. It passes the export and import databases through to the collection tab. Whenever
 * Progress is set, it hands one progress model to the collection, item-management, Xero and MYOB
 * controls. On load it connects sibling tabs: a currency change toggles Canadian columns, a
 * database change reloads the item list, and an item edit sets IsListModified. The same file
 * defines a combo-box account item and two selectors that draw separator entries differently and
 * keep them from being clicked.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ScanManager;
using DralaNia.ViewModel;

namespace DralaNia.View
{
    /// <summary>
    /// Combo-box entry that is displayed and sorted by AccountName. IsSeparator marks entries that
    /// the selectors below draw with the separator template and make unclickable.
    /// </summary>
    public class QuickenAccount : ISeparatComboItem, System.IComparable
    {
        public bool IsSeparator { get; set; }

        public string AccountName { get; set; } = string.Empty;

        public string AccountType { get; set; } = string.Empty;

        public bool IsUseAccount { get; set; } = false;

        public System.Action DoSelectionAction { get; set; }

        public override string ToString()
        {
            return this.AccountName;
        }

        /// <summary>
        /// Compares the ToString() text of both objects, so two accounts order by name with
        /// culture-sensitive string.Compare; for example, "Bank" sorts before "Cash".
        /// </summary>
        public int CompareTo(object obj)
        {
            return string.Compare(this.ToString(), obj.ToString());
        }
    }

    public class SeparatStyleSelecter : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Separators get IsHitTestVisible false, so mouse clicks pass through them and they
            // cannot be picked. A new Style is built on every call.
            bool isHitTestVisible = ! (item as ISeparatComboItem).IsSeparator;

            Style itemStyle = new Style(typeof(ComboBoxItem));
            itemStyle.Setters.Add(new Setter(UIElement.IsHitTestVisibleProperty, isHitTestVisible));

            return itemStyle;
        }
    }

    public class SeparatTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SeparatorTemplate { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Null items, and items that do not implement ISeparatComboItem, make the
            // null-conditional yield null rather than true, so they fall through to ItemTemplate.
            if ((item as ISeparatComboItem)?.IsSeparator == true)
            {
                return this.SeparatorTemplate;
            }
            else
            {
                return this.ItemTemplate;
            }
        }
    }

    /// <summary>
    /// AppSettingView.xaml の相互作用ロジック
    /// </summary>
    public partial class AppSettingView : Window, INotifyPropertyChanged
    {
        #region Binding properties

        /// <summary>
        /// Nothing is stored here; the value lives only in the collection tab control.
        /// </summary>
        public ExportDataBase ExportDataBase
        {
            get
            {
                return this.collectionTabCtrl.ExportDataBase;
            }
            set
            {
                this.collectionTabCtrl.ExportDataBase = value;
            }
        }

        public ImportDataBase ImportDataBase
        {
            get
            {
                return this.collectionTabCtrl.ImportDataBase;
            }
            set
            {
                this.collectionTabCtrl.ImportDataBase = value;
            }
        }

        public ProgressViewModel _progress = new ProgressViewModel();
        /// <summary>
        /// The setter gives the same model to each child in a different shape. The collection tab
        /// gets ProgressInterface, which is null when the value is null. ManageItemCtrl gets the
        /// model cast to IResetableProgress, which is null if the model does not implement it. Xero
        /// and MYOB get the model itself. PropertyChanged is raised last so that bindings refresh.
        /// </summary>
        public ProgressViewModel Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;

                var iface = _progress as IResetableProgress;
                this.collectionTabCtrl.Progress = _progress?.ProgressInterface;
                this.ManageItemCtrl.Progress = iface;
                this.XeroCtrl.Progress = _progress;
                this.MyobCtrl.Progress = _progress;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Progress"));
            }
        }

        /// <summary>
        /// Set to true by ManageItemCtrl.OnModified and never reset here, so a caller can read it
        /// after the dialog closes.
        /// </summary>
        public bool IsListModified { get; set; }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public AppSettingView()
        {
            this.InitializeComponent();
            // Self as DataContext lets the XAML bind directly to properties of this window, such
            // as Progress and IsAustralia.
            this.DataContext = this;

            // Assigned through the property, not the field, so the child controls receive the
            // model too. This must come after InitializeComponent because the setter uses the
            // named controls.
            this.Progress = new ProgressViewModel(){
                IsIndeterminateProgress = true,
                ShowCancelButton = true,
                ProgressTitle= "processing...",
            };
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // These subscriptions let sibling tabs react to each other through this window rather
            // than referencing each other directly.
            laungageCurrencyTabCtrl.CurrencyCombo.SelectionChanged += this.CurrencyCombo_SelectionChanged;
            this.collectionTabCtrl.DataBaseChanged += () =>
            {
                this.ManageItemCtrl.LoadInfomations();
            };
            this.ManageItemCtrl.OnModified += () =>
            {
                this.IsListModified = true;
            };
        }

        /// <summary>
        /// Reads the license manager singleton on every get; no change notification is raised for
        /// this property.
        /// </summary>
        public bool IsShowLicenseManagementTab
        {
            get
            {
                return ScanManager.LicenseManager.Instance.IsShowLicenseManagementTab;
            }
        }

        // 言語、通過変更時イベント
        private void CurrencyCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // CAD always shows the Canadian columns. Any other currency hides them only when no
            // Canadian receipt exists; otherwise they stay as they are. For example, switching
            // from CAD to USD while Canadian receipts exist keeps the columns visible.
            if (laungageCurrencyTabCtrl.SelectedCurrency == "CAD")
            {
                displayColumnsTabCtrl.SetCanadianColumnVisible(true);
                return;
            }
            else if (!laungageCurrencyTabCtrl.IsCanadianReceiptExist)
            {
                displayColumnsTabCtrl.SetCanadianColumnVisible(false);
            }
        }


        private void DisplayColumnsTabCtrl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// True for either the Australia region or the New Zealand region.
        /// </summary>
        public bool IsAustralia { get => App.IsAustraliaRegion || App.IsNewZealandRegion; }
    }
}
