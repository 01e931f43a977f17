/*
 * Lets the user pick one paper size and an orientation. A caller fills the list through
 * SetMediaCategories, which wraps each media category in an unchecked PaperSizeData. The selected
 * id and value are then read from whichever item is checked rather than stored. Orientation lives
 * in one integer, 0 or 1, from which both radio flags and the thumbnail rotation are derived.
 * Because those values are computed, setters and the radio handler re-raise PropertyChanged for
 * each dependent property so that bindings and the OK button stay current.
 */
using static EPPlus.Data.PrintManager;
using EPPlus.Properties;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EPPlus.Dialog
{
    /// <summary>
    /// Interaction logic for SelectPaperSizeDialog.xaml
    /// </summary>
    public partial class SelectPaperSizeDialog : Window , INotifyPropertyChanged
    {
        #region Constructors

        public SelectPaperSizeDialog()
        {
            InitializeComponent();
            DataContext = this;
        }
        #endregion Constructors



        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events



        #region Methods
        public void SetMediaCategories(IEnumerable<MediaCategory> mediaCategories)
        {
            // Replaces the whole collection and starts every item unchecked. Through the
            // PaperSizeDatas setter this announces the new list, a selected id of null and a
            // disabled OK button.
            PaperSizeDatas = new ObservableCollection<PaperSizeData>(mediaCategories.Select(mediaCategory => new PaperSizeData { Name = mediaCategory.Name, Id = mediaCategory.MediaId, Value = mediaCategory.Value, IsChecked = false }));
        }
        #endregion Methods


        #region Properties and backing fields
        private ObservableCollection<PaperSizeData> _paperSizeDatas;

        public ObservableCollection<PaperSizeData> PaperSizeDatas
        {
            get
            {
                return _paperSizeDatas;
            }
            set
            {
                // The check is by reference, so assigning the same collection raises nothing,
                // while any new collection does, even with equal contents.
                if (!ReferenceEquals(_paperSizeDatas, value))
                {
                    _paperSizeDatas = value;
                    PropertyChanged?.Invoke(this, PaperSizeDatasChangedEventArgs);
                    // SelectedPaperSizeId and IsOkButtonEnabled are derived from the items, so
                    // swapping the collection must announce them too.
                    PropertyChanged?.Invoke(this, SelectedPaperSizeIdChangedEventArgs);
                    PropertyChanged?.Invoke(this, IsOkButtonEnabledChangedEventArgs);
                }
            }
        }
        static readonly PropertyChangedEventArgs PaperSizeDatasChangedEventArgs = new PropertyChangedEventArgs(nameof(PaperSizeDatas));

        public string SelectedPaperSizeId
        {
            get
            {
                // Returns the id of the first checked item. It is null when no collection is set
                // or nothing is checked.
                return PaperSizeDatas?.FirstOrDefault(data => data.IsChecked)?.Id;
            }
            set
            {
                // Also enters when no item carries the value. For example, null with nothing
                // checked and no null ids still runs the clearing branch and notifies.
                if (SelectedPaperSizeId != value || !PaperSizeDatas.Any(data => data.Id == value))
                {
                    // Null means no selection, so every item is unchecked.
                    if (value == null)
                    {
                        foreach (var data in PaperSizeDatas)
                        {
                            data.IsChecked = false;
                        }
                    }
                    else if (PaperSizeDatas.FirstOrDefault(data => data.Id == value) is PaperSizeData paperSizeData)
                    {

                        // Checks the first item whose id matches. An id with no match changes no
                        // item but still raises both notifications below.
                        PaperSizeDatas.First(data => data.Id == value).IsChecked = true;
                    }
                    PropertyChanged?.Invoke(this, SelectedPaperSizeIdChangedEventArgs);
                    PropertyChanged?.Invoke(this, IsOkButtonEnabledChangedEventArgs);
                }
            }
        }
        static readonly PropertyChangedEventArgs SelectedPaperSizeIdChangedEventArgs = new PropertyChangedEventArgs(nameof(SelectedPaperSizeId));

        /// <summary>
        /// Read the same way as SelectedPaperSizeId, from the first checked item; null when nothing
        /// is checked or no list is loaded.
        /// </summary>
        public int? SelectedPaperSizeValue { get { return PaperSizeDatas?.FirstOrDefault(data => data.IsChecked)?.Value; }}

        public bool IsOkButtonEnabled
        {
            get
            {
                // OK is enabled exactly when some item is checked, since the selected id is null
                // otherwise.
                return SelectedPaperSizeId != null;
            }
        }
        static readonly PropertyChangedEventArgs IsOkButtonEnabledChangedEventArgs = new PropertyChangedEventArgs(nameof(IsOkButtonEnabled));

        public bool IsVerticalChecked
        {
            get
            {
                // True only for orientation 0. A value other than 0 or 1 would leave both radio
                // flags false.
                return SelectedOrientationId == 0;
            }
            set
            {
                if (IsVerticalChecked != value)
                {
                    // Setting true maps to 0 and false to 1. The orientation setter already
                    // notifies this property, so it is raised once more here.
                    SelectedOrientationId = value ? 0 : 1;
                    PropertyChanged?.Invoke(this, IsVerticalCheckedChangedEventArgs);
                }
            }
        }
        static readonly PropertyChangedEventArgs IsVerticalCheckedChangedEventArgs = new PropertyChangedEventArgs(nameof(IsVerticalChecked));

        public bool IsHorizontalChecked
        {
            get
            {
                return SelectedOrientationId == 1;
            }
            set
            {
                if (IsHorizontalChecked != value)
                {
                    // Mirror of the vertical flag: true maps to 1 and false to 0, so the two flags
                    // cannot both be true.
                    SelectedOrientationId = value ? 1 : 0;
                    PropertyChanged?.Invoke(this, IsHorizontalCheckedChangedEventArgs);
                }
            }
        }
        static readonly PropertyChangedEventArgs IsHorizontalCheckedChangedEventArgs = new PropertyChangedEventArgs(nameof(IsHorizontalChecked));

        private int _selectedOrientationId;

        public int SelectedOrientationId
        {
            get
            {
                return _selectedOrientationId;
            }
            set
            {
                if (_selectedOrientationId != value)
                {
                    _selectedOrientationId = value;
                    // Both radio flags and ThumbnailTransform are computed from this field, so
                    // each must be announced for the view to follow a change from either side.
                    PropertyChanged?.Invoke(this, SelectedOrientalIdChangedEventArgs);
                    PropertyChanged?.Invoke(this, IsVerticalCheckedChangedEventArgs);
                    PropertyChanged?.Invoke(this, IsHorizontalCheckedChangedEventArgs);
                    PropertyChanged?.Invoke(this, ThumbnailTransformChangedEventArgs);
                }
            }
        }
        static readonly PropertyChangedEventArgs SelectedOrientalIdChangedEventArgs = new PropertyChangedEventArgs(nameof(SelectedOrientationId));

        private bool _isOrientationRadioButtonEnabled;

        public bool IsOrientationRadioButtonEnabled
        {
            get
            {
                return _isOrientationRadioButtonEnabled;
            }
            set
            {
                if (_isOrientationRadioButtonEnabled != value)
                {
                    _isOrientationRadioButtonEnabled = value;
                    PropertyChanged?.Invoke(this, IsOrientationRadioButtonEnabledChangedEventArgs);
                }
            }
        }
        static readonly PropertyChangedEventArgs IsOrientationRadioButtonEnabledChangedEventArgs = new PropertyChangedEventArgs(nameof(IsOrientationRadioButtonEnabled));

        private Visibility _orientationRadioButtonVisibility;

        public Visibility OrientationRadioButtonVisibility
        {
            get
            {
                return _orientationRadioButtonVisibility;
            }
            set
            {
                if (_orientationRadioButtonVisibility != value)
                {
                    _orientationRadioButtonVisibility = value;
                    PropertyChanged?.Invoke(this, OrientationRadioButtonVisibilityChangedEventArgs);
                }
            }
        }
        static readonly PropertyChangedEventArgs OrientationRadioButtonVisibilityChangedEventArgs = new PropertyChangedEventArgs(nameof(OrientationRadioButtonVisibility));
        #endregion Properties and backing fields








        /// <summary>
        /// DialogResult tells the ShowDialog caller whether to use the chosen size and orientation;
        /// Cancel sets it to false.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Checking an item changes only that PaperSizeData, which does not notify the dialog's
        /// derived properties. This handler re-raises them so the selection and the OK button state
        /// are read again.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            PropertyChanged?.Invoke(this, SelectedPaperSizeIdChangedEventArgs);
            PropertyChanged?.Invoke(this, IsOkButtonEnabledChangedEventArgs);
        }



        private BitmapSource _thumbnailBitmap;

        public BitmapSource ThumbnailBitmap
        {
            get
            {
                return _thumbnailBitmap;
            }
            set
            {
                if (!ReferenceEquals(_thumbnailBitmap, value))
                {
                    _thumbnailBitmap = value;
                    PropertyChanged?.Invoke(this, ThumbnailBitmapChangedEventArgs);
                }
            }
        }
        static readonly PropertyChangedEventArgs ThumbnailBitmapChangedEventArgs = new PropertyChangedEventArgs(nameof(ThumbnailBitmap));

        /// <summary>
        /// A new transform is built on each read: 0 degrees for orientation 0 and 90 degrees for
        /// any other value, so a horizontal choice shows the thumbnail turned a quarter turn.
        /// </summary>
        public RotateTransform ThumbnailTransform
        {
            get
            {
                if(IsVerticalChecked)
                {
                    return new RotateTransform(0);
                }
                return new RotateTransform(90);
            }
        }
        /// <summary>
        /// Raised from the SelectedOrientationId setter, the only place where the rotation can
        /// change.
        /// </summary>
        static readonly PropertyChangedEventArgs ThumbnailTransformChangedEventArgs = new PropertyChangedEventArgs(nameof(ThumbnailTransform));




    }
}
