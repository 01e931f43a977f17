/*
 * Holds a pager's state as dependency properties and works out which navigation and editing
 * buttons may be used. CurrentPage is coerced into a range capped at MaxPage. Each change to
 * CurrentPage, and each pulse of Refresh to true, runs one routine that reads CurrentPage,
 * PageCount and MaxPage and writes the previous, next, delete, insert and append flags. Initialize
 * resets to the first page and tells the page combo box which page to offer, and it runs whenever
 * that combo box raises Loaded. The command and support properties are stored values with no logic
 * in this class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EPPlus.UI
{
    /// <summary>
    /// PagerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PagerControl : UserControl
    {
        public int CurrentPage
        {
            get
            {
                return (int)GetValue(CurrentPageProperty);
            }
            set
            {
                SetValue(CurrentPageProperty, value);
            }
        }
        /// <summary>
        /// Defaults to 1 and carries both a change callback and CoercePageNumber. Any value set is
        /// clamped first, and the button flags are recomputed only when the clamped value differs
        /// from the old one.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(int), typeof(PagerControl), new FrameworkPropertyMetadata(1, new PropertyChangedCallback(PagerControl.OnCurrentPagePropertyChanged), new CoerceValueCallback(PagerControl.CoercePageNumber)));

        public int MaxPage
        {
            get
            {
                return (int)GetValue(MaxPageProperty);
            }
            set
            {
                SetValue(MaxPageProperty, value);
            }
        }
        /// <summary>
        /// Upper bound for CurrentPage coercion and for the insert and append checks. It has no
        /// change callback, so lowering it neither re-clamps CurrentPage nor refreshes the flags
        /// until CurrentPage or Refresh changes.
        /// </summary>
        public static readonly DependencyProperty MaxPageProperty = DependencyProperty.Register("MaxPage", typeof(int), typeof(PagerControl), new FrameworkPropertyMetadata(int.MaxValue));

        public int PageCount
        {
            get
            {
                return (int)GetValue(PageCountProperty);
            }
            set
            {
                SetValue(PageCountProperty, value);
            }
        }
        /// <summary>
        /// Defaults to 1 and has no change callback either, so a new page count only shows in the
        /// flags after CurrentPage changes or Refresh is set to true.
        /// </summary>
        public static readonly DependencyProperty PageCountProperty = DependencyProperty.Register("PageCount", typeof(int), typeof(PagerControl), new FrameworkPropertyMetadata(1));

        public bool IsPreviousButtonEnabled
        {
            get
            {
                return (bool)GetValue(IsPreviousButtonEnabledProperty);
            }
            set
            {
                SetValue(IsPreviousButtonEnabledProperty, value);
            }
        }
        public static readonly DependencyProperty IsPreviousButtonEnabledProperty = DependencyProperty.Register("IsPreviousButtonEnabled", typeof(bool), typeof(PagerControl), new FrameworkPropertyMetadata(false));

        public bool IsNextButtonEnabled
        {
            get
            {
                return (bool)GetValue(IsNextButtonEnabledProperty);
            }
            set
            {
                SetValue(IsNextButtonEnabledProperty, value);
            }
        }
        public static readonly DependencyProperty IsNextButtonEnabledProperty = DependencyProperty.Register("IsNextButtonEnabled", typeof(bool), typeof(PagerControl), new FrameworkPropertyMetadata(false));

        public ICommand PreviousButtonCommand
        {
            get
            {
                return (ICommand)GetValue(PreviousButtonCommandProperty);
            }
            set
            {
                SetValue(PreviousButtonCommandProperty, value);
            }
        }
        public static readonly DependencyProperty PreviousButtonCommandProperty = DependencyProperty.Register("PreviousButtonCommand", typeof(ICommand), typeof(PagerControl), new FrameworkPropertyMetadata(null));

        public ICommand NextButtonCommand
        {
            get
            {
                return (ICommand)GetValue(NextButtonCommandProperty);
            }
            set
            {
                SetValue(NextButtonCommandProperty, value);
            }
        }
        public static readonly DependencyProperty NextButtonCommandProperty = DependencyProperty.Register("NextButtonCommand", typeof(ICommand), typeof(PagerControl), new FrameworkPropertyMetadata(null));

        public bool IsDeletable
        {
            get
            {
                return (bool)GetValue(IsDeletableProperty);
            }
            set
            {
                SetValue(IsDeletableProperty, value);
            }
        }
        public static readonly DependencyProperty IsDeletableProperty = DependencyProperty.Register("IsDeletable", typeof(bool), typeof(PagerControl), new FrameworkPropertyMetadata(false));

        public bool IsDeletePageSupport
        {
            get
            {
                return (bool)GetValue(IsDeletePageSupportProperty);
            }
            set
            {
                SetValue(IsDeletePageSupportProperty, value);
            }
        }
        public static readonly DependencyProperty IsDeletePageSupportProperty = DependencyProperty.Register("IsDeletePageSupport", typeof(bool), typeof(PagerControl), new FrameworkPropertyMetadata(false));

        public bool IsInsertable
        {
            get
            {
                return (bool)GetValue(IsInsertableProperty);
            }
            set
            {
                SetValue(IsInsertableProperty, value);
            }
        }
        public static readonly DependencyProperty IsInsertableProperty = DependencyProperty.Register("IsInsertable", typeof(bool), typeof(PagerControl), new FrameworkPropertyMetadata(false));

        public bool IsAppendable
        {
            get
            {
                return (bool)GetValue(IsAppendableProperty);
            }
            set
            {
                SetValue(IsAppendableProperty, value);
            }
        }
        public static readonly DependencyProperty IsAppendableProperty = DependencyProperty.Register("IsAppendable", typeof(bool), typeof(PagerControl), new FrameworkPropertyMetadata(false));

        public bool IsAppendPageSupport
        {
            get
            {
                return (bool)GetValue(IsAppendPageSupportProperty);
            }
            set
            {
                SetValue(IsAppendPageSupportProperty, value);
            }
        }
        public static readonly DependencyProperty IsAppendPageSupportProperty = DependencyProperty.Register("IsAppendPageSupport", typeof(bool), typeof(PagerControl), new FrameworkPropertyMetadata(false));

        public bool Refresh
        {
            get
            {
                return (bool)GetValue(RefreshProperty);
            }
            set
            {
                SetValue(RefreshProperty, value);
            }
        }
        /// <summary>
        /// Works as a trigger: setting it to true recomputes the flags and then resets it to false
        /// at once, so it can be set to true again for the next refresh.
        /// </summary>
        public static readonly DependencyProperty RefreshProperty = DependencyProperty.Register("Refresh", typeof(bool), typeof(PagerControl), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnRefreshPropertyChanged)));

        private static void OnCurrentPagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CurrentPagePropertyChanged(d, e);
        }

        private static void OnRefreshPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Resetting to false re-enters this callback with the value false, which takes the
            // early return, so only the switch to true causes a recompute.
            if ((bool)d.GetValue(RefreshProperty))
            {
                d.SetValue(RefreshProperty, false);
            }
            else
            {
                return;
            }

            // The Refresh event arguments are passed along, but the routine ignores them and reads
            // the current property values instead.
            CurrentPagePropertyChanged(d, e);
        }

        private static object CoercePageNumber(DependencyObject d, object baseValue)
        {
            int value = (int)baseValue;

            // Negative pages become 0 and anything above MaxPage becomes MaxPage, while 0 itself
            // is kept. Example: with MaxPage 10, 12 becomes 10 and -3 becomes 0.
            if (value < 0)
            {
                value = 0;
            }
            else if (value > (int)d.GetValue(MaxPageProperty))
            {
                value = (int)d.GetValue(MaxPageProperty);
            }

            return value;
        }

        private static void CurrentPagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Reads the coerced page. Previous is disabled only when the page is exactly 1, so a
            // page 0 produced by coercion leaves Previous enabled.
            int current = (int)d.GetValue(CurrentPageProperty);

            // Setting Previous button
            if (current == 1)
            {
                d.SetValue(IsPreviousButtonEnabledProperty, false);
            }
            else
            {
                d.SetValue(IsPreviousButtonEnabledProperty, true);
            }

            // Setting Next button
            if (current == (int)d.GetValue(MaxPageProperty))
            {
                d.SetValue(IsNextButtonEnabledProperty, false);
            }
            else
            {
                d.SetValue(IsNextButtonEnabledProperty, true);
            }

            // The PageCount check below overwrites the Next flag just set from MaxPage. The final
            // rule is that Next is enabled exactly when the current page is below PageCount.
            // Example: current 3 and PageCount 3 leave Next disabled even when MaxPage is 10.
            int pageCount = (int)d.GetValue(PageCountProperty);
            if (current >= pageCount)
            {
                d.SetValue(IsNextButtonEnabledProperty, false);
            }
            else
            {
                d.SetValue(IsNextButtonEnabledProperty, true);
            }

            // Delete needs more than one page, and insert and append both need PageCount below
            // MaxPage. Example: PageCount 3 and MaxPage 3 give Deletable true, and Insertable and
            // Appendable false.
            int maxPage = (int)d.GetValue(MaxPageProperty);

            // Setting Delete button
            if (pageCount <= 1)
            {
                d.SetValue(IsDeletableProperty, false);
            }
            else
            {
                d.SetValue(IsDeletableProperty, true);
            }

            // Setting Insert button
            if (pageCount >= maxPage)
            {
                d.SetValue(IsInsertableProperty, false);
            }
            else
            {
                d.SetValue(IsInsertableProperty, true);
            }

            // Setting Append button
            if (pageCount >= maxPage)
            {
                d.SetValue(IsAppendableProperty, false);
            }
            else
            {
                d.SetValue(IsAppendableProperty, true);
            }
        }

        public double PagerPanelCenterPositionOffset
        {
            get
            {
                // ActualWidth is 0 until the panel has been laid out, so this returns 0 before the
                // first layout pass.
                return (this.PagerPanel.ActualWidth / 2);
            }
        }

        public PagerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set first page.
        /// </summary>
        public void Initialize()
        {
            // If CurrentPage already equals 1, no change callback fires, so the flags keep their
            // previous values. With MaxPage below 1, coercion stores MaxPage instead of 1.
            this.CurrentPage = 1;

            // The combo box is given page 1 directly rather than CurrentPage, and the two may
            // differ after coercion.
            this.CurrentPageComboBox.UpdateSelectablePages(1);
        }

        public void UpdateSelectablePages()
        {
            // Passes the current, already coerced page to the combo box.
            this.CurrentPageComboBox.UpdateSelectablePages(CurrentPage);
        }

        private void CurrentPageComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example when the control is removed from the
            // tree and added again. Each time it fires, the pager resets to page 1.
            this.Initialize();
        }
    }
}
