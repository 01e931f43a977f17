/*
 * Shows one page image at a time from a bound list of items, with page navigation, zoom, fit
 * modes, rotation, highlight rectangles and mouse-drag panning. Dependency property change
 * callbacks route to the OnXxxChanged handlers. Selecting an item sets the image and calls
 * SetCanvas, which resizes the canvas and refits zoom through InitializeZoomRatio and
 * UpdateZoomRatio. Zoom state lives in shared private fields: a window-fit base, a width-fit base
 * and the current magnification, cached until reset. ZoomRatio maps linearly from
 * MinZoomRatio..MaxZoomRatio onto magnifications from the window-fit base up to MaxZoomRatio times
 * the width-fit base. The _zoomInitializing counter stops the slider from feeding the code's own
 * changes back as user input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DralaNia.View
{
    public partial class PreviewControl : UserControl
    {
        /// <summary>
        /// Receives the calling member's name through CallerMemberName; the change handlers and
        /// zoom routines call it first, with no argument.
        /// </summary>
        protected void WriteTrace( [CallerMemberName] string caller = null )
        {
        }

        #region Private Value
        /// <summary>
        /// Magnification that fits the whole rotated canvas into the viewport with a 10% margin.
        /// Null means "not computed yet", and the next UpdateZoomRatio call then recomputes every
        /// base value.
        /// </summary>
        private double? _windowBaseMagnification = null;
        /// <summary>
        /// Viewport width, minus the vertical scroll bar, divided by the smaller canvas side.
        /// Multiplied by MaxZoomRatio, it gives the top of the Ratio zoom range.
        /// </summary>
        private double? _widthBaseMagnification = null;
        /// <summary>
        /// Scale currently applied to scaleTransform. It is also used to convert scroll offsets
        /// back to canvas units, so the view centre is kept when the zoom changes.
        /// </summary>
        private double? _magnification = null;
        /// <summary>
        /// Unscaled canvas size of the selected item, set by SetCanvas. A zero side makes
        /// GetMagnification return null for Window and Width fits, and makes ScrollIntoView do
        /// nothing.
        /// </summary>
        private double _canvasOriginalWidth = 0;
        private double _canvasOriginalHeight = 0;
        #endregion Private Value

        #region Private Control Value
        /// <summary>
        /// Counter rather than flag because these sections nest: InitializeZoomRatio can set Fit,
        /// which enters OnFitTypeChanged and raises it again. While it is above zero,
        /// ZoomSlider_ValueChanged ignores slider changes.
        /// </summary>
        private int _zoomInitializing = 0;
        #endregion Private Control Value

        #region Public Types
        /// <summary>
        /// Ratio takes its magnification from ZoomRatio, Window fits the whole rotated page inside
        /// the viewport, and Width scales the page to the viewport width with vertical scrolling.
        /// </summary>
        public enum FitType
        {
            Ratio = 0,
            Window = 1,
            Width = 2,
        }

        /// <summary>
        /// Contract for elements of ItemsSource. The source is cast to this type everywhere, so
        /// every element must implement it or enumeration of the cast throws.
        /// </summary>
        public interface IImagePreviewItem
        {
            int PixelWidth { get; }
            int PixelHeight { get; }
            BitmapSource BitmapSource { get; }
        }
        #endregion Public Types

        #region Public Value
        /// <summary>
        /// Page feed control
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.RegisterAttached(
        "ItemsSource", typeof(IEnumerable), typeof(PreviewControl),
                new UIPropertyMetadata(null, (d, e) =>
                {
                    (d as PreviewControl)
                        .OnItemsSourceChanged(e.OldValue as IEnumerable,
                                              e.NewValue as IEnumerable);
                }));
        /// <summary>
        /// Current page; changes go to OnSelectionChanged, which syncs the index, the image and the
        /// canvas.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.RegisterAttached(
        "SelectedItem", typeof(IImagePreviewItem), typeof(PreviewControl),
                new UIPropertyMetadata(null, (d, e) =>
                {
                    (d as PreviewControl)
                        .OnSelectionChanged(e.OldValue as IImagePreviewItem,
                                            e.NewValue as IImagePreviewItem);
                }));

        /// <summary>
        /// Zoom ratio of preview image
        /// </summary>
        public static readonly DependencyProperty ZoomRatioProperty =
            DependencyProperty.RegisterAttached(
        "ZoomRatio", typeof(double), typeof(PreviewControl),
                new UIPropertyMetadata(0.0, (d, e) =>
                {
                    (d as PreviewControl)
                        .OnZoomRatioChanged((double)e.OldValue, (double)e.NewValue);
                }));

        /// <summary>
        /// Fit mode, defaulting to Ratio; changes go to OnFitTypeChanged.
        /// </summary>
        public static readonly DependencyProperty FitTypeProperty =
            DependencyProperty.RegisterAttached(
        "FitType", typeof(FitType), typeof(PreviewControl),
                new UIPropertyMetadata(FitType.Ratio, (d, e) =>
                {
                    (d as PreviewControl)
                        .OnFitTypeChanged((FitType)e.OldValue, (FitType)e.NewValue);
                }));

        /// <summary>
        /// Rotation of Preview Image
        /// </summary>
        public static readonly DependencyProperty RotationProperty =
            DependencyProperty.RegisterAttached(
        "Rotation", typeof(Rotation), typeof(PreviewControl),
                new UIPropertyMetadata(Rotation.Rotate0, (d, e) =>
                {
                    (d as PreviewControl)
                        .OnRotationChanged((Rotation)e.OldValue, (Rotation)e.NewValue);
                }));

        /// <summary>
        /// Highlight area
        /// </summary>
        public static readonly DependencyProperty HightlightAreasProperty =
            DependencyProperty.RegisterAttached(
        "HightlightAreas", typeof(List<Rect>), typeof(PreviewControl),
                new UIPropertyMetadata(null, (d, e) =>
                {
                    (d as PreviewControl)
                        .OnHightlightAreasChanged(e.OldValue as List<Rect>, e.NewValue as List<Rect>);
                }));

        /// <summary>
        /// Display the page feed control
        /// </summary>
        public static readonly DependencyProperty IsShowPageFeedProperty =
            DependencyProperty.RegisterAttached(
        "IsShowPageFeed", typeof(bool), typeof(PreviewControl),
                new UIPropertyMetadata(true, (d, e) =>
                {
                    (d as PreviewControl)
                        .OnIsShowPageFeedChanged((bool)e.OldValue, (bool)e.NewValue);
                }));

        /// <summary>
        /// Display the rotation button
        /// </summary>
        public static readonly DependencyProperty IsShowRotationProperty =
            DependencyProperty.RegisterAttached(
        "IsShowRotation", typeof(bool), typeof(PreviewControl),
                new UIPropertyMetadata(true, (d, e) =>
                {
                    (d as PreviewControl)
                        .OnIsShowRotationChanged((bool)e.OldValue, (bool)e.NewValue);
                }));

        /// <summary>
        /// Display the delete button
        /// </summary>
        public static readonly DependencyProperty IsShowDeletePageProperty =
            DependencyProperty.RegisterAttached(
        "IsShowDeletePage", typeof(bool), typeof(PreviewControl),
                new UIPropertyMetadata(true, (d, e) =>
                {
                    (d as PreviewControl)
                        .OnIsShowDeletePageChanged((bool)e.OldValue, (bool)e.NewValue);
                }));
        #endregion Public Value

        #region Public Event
        /// <summary>
        /// Payload shared by SelectionChanged, RotationChanged and RemovePageImageClicked.
        /// RotationChanged carries boxed Rotation values, and the others carry IImagePreviewItem or
        /// null.
        /// </summary>
        public class PreviewControlEventArgs : EventArgs
        {
            public object OldValue { get; set; }
            public object NewValue { get; set; }
        }
        /// <summary>
        /// Names the item whose bitmap has been refreshed, for OnUpdateImageSource.
        /// </summary>
        public class UpdateImageSourceEventArgs : EventArgs
        {
            public IImagePreviewItem Item { get; set; }
        }
        public delegate void PreviewControlEventHandler( object sender, PreviewControlEventArgs e );
        public event PreviewControlEventHandler SelectionChanged;
        public event PreviewControlEventHandler RotationChanged;
        public event PreviewControlEventHandler RemovePageImageClicked;
        /// <summary>
        /// Its signature matches OnUpdateImageSource, so that method can be attached as a handler.
        /// </summary>
        public delegate void UpdateImageSourceEventHandler( UpdateImageSourceEventArgs e );

        /// <summary>
        /// Converts the WPF Rotation value to degrees for rotateTransform; any value outside the
        /// four cases gives 0.
        /// </summary>
        public double RotationToAngle(Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Rotate0:
                    return 0;
                case Rotation.Rotate90:
                    return 90;
                case Rotation.Rotate180:
                    return 180;
                case Rotation.Rotate270:
                    return 270;
            }
            return 0;
        }
        /// <summary>
        /// Swaps in the new bitmap only when the updated item is the current selection. == on an
        /// interface type compares references, so an equal but distinct object is ignored. The
        /// image size is not changed here.
        /// </summary>
        public void OnUpdateImageSource( UpdateImageSourceEventArgs e )
        {
            if ( e.Item == this.SelectedItem )
            {
                this.image.Source = this.SelectedItem?.BitmapSource;
            }
        }
        #endregion Public Event

        #region Public Properties
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue( ItemsSourceProperty ); }
            set { SetValue( ItemsSourceProperty, value ); }
        }
        /// <summary>
        /// Enumerates the whole source on every call and gives 0 when ItemsSource is null. It
        /// bounds the page numbers accepted by typing and pasting.
        /// </summary>
        public int ItemsCount
        {
            get
            {
                return ItemsSource?.Cast<IImagePreviewItem>()?.Count() ?? 0;
            }
        }
        public IImagePreviewItem SelectedItem
        {
            get { return (IImagePreviewItem)GetValue( SelectedItemProperty ); }
            set { SetValue( SelectedItemProperty, value ); }
        }
        /// <summary>
        /// Setter checks the index against the items. An out-of-range value leaves _selectedIndex
        /// and SelectedItem unchanged, but still clears the page box and disables both navigation
        /// buttons.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                bool prevBtnIsEnable = false;
                bool nextBtnIsEnable = false;
                bool hasValidImage = false;
                if ( ItemsSource != null )
                {
                    var items = ItemsSource.Cast<IImagePreviewItem>();
                    if ( items != null && value >= 0 && value < items.Count() )
                    {
                        // Setting SelectedItem runs OnSelectionChanged, which sets SelectedIndex
                        // again with the same index. That nested set assigns the same item, so the
                        // property does not change and the recursion stops there.
                        SelectedItem = items.ElementAt( value );
                        _selectedIndex = value;
                        hasValidImage = true;

                        // With 3 items, index 0 enables only Next, index 2 only Prev, and index 1
                        // both.
                        if ( _selectedIndex != 0 )
                        {
                            prevBtnIsEnable = true;
                        }
                        if ( _selectedIndex != items.Count() - 1 )
                        {
                            nextBtnIsEnable = true;
                        }
                    }
                }
                if (!hasValidImage)
                {
                    currentPageTextBox.Text = string.Empty;
                }
                else
                {
                    // Shows the 1-based page number. Setting Text raises TextChanged, which parses
                    // it back into the same SelectedIndex.
                    currentPageTextBox.Text = ( _selectedIndex + 1 ).ToString();
                }
                prevImageButton.IsEnabled = prevBtnIsEnable;
                nextImageButton.IsEnabled = nextBtnIsEnable;
            }
        }
        public double ZoomRatio
        {
            get { return (double)GetValue( ZoomRatioProperty ); }
            set { SetValue( ZoomRatioProperty, value ); }
        }
        public FitType Fit
        {
            get { return (FitType)GetValue( FitTypeProperty ); }
            set { SetValue( FitTypeProperty, value ); }
        }

        public Rotation Rotation
        {
            get { return (Rotation)GetValue( RotationProperty ); }
            set { SetValue( RotationProperty, value ); }
        }
        public List<Rect> HightlightAreas
        {
            get { return (List<Rect>)GetValue( HightlightAreasProperty ); }
            set { SetValue( HightlightAreasProperty, value ); }
        }
        public bool IsShowPageFeed
        {
            get { return (bool)GetValue( IsShowPageFeedProperty ); }
            set { SetValue( IsShowPageFeedProperty, value ); }
        }
        public bool IsShowRotation
        {
            get { return (bool)GetValue( IsShowRotationProperty ); }
            set { SetValue( IsShowRotationProperty, value ); }
        }
        public bool IsShowDeletePage
        {
            get { return (bool)GetValue( IsShowDeletePageProperty ); }
            set { SetValue( IsShowDeletePageProperty, value ); }
        }

        /// <summary>
        /// With these limits, ratio 1.0 equals the window-fit magnification and 4.0 equals four
        /// times the width-fit magnification.
        /// </summary>
        public double MinZoomRatio => 1.0;
        public double MaxZoomRatio => 4.0;
        public double ZoomStep => 0.1;
        public double ZoomWheelStep => 0.1;
        #endregion Public Properties

        #region Event Handler
        public PreviewControl()
        {
            InitializeComponent();

            // The scroll viewer and paste hooks are attached on Loaded and removed on Unloaded.
            this.Loaded += PreviewControl_Loaded;
            this.Unloaded += PreviewControl_Unloaded;
        }
        private void PreviewControl_Loaded( object sender, RoutedEventArgs e )
        {
            // Counter raised while the slider's Minimum and Maximum are set, because that can
            // coerce Value and raise ValueChanged.
            _zoomInitializing++;

            zoomSlider.Minimum = MinZoomRatio;
            zoomSlider.Maximum = MaxZoomRatio;
            scrollViewer.SizeChanged += ScrollViewer_SizeChanged;
            DataObject.AddPastingHandler( currentPageTextBox,
                new DataObjectPastingEventHandler( CurrentPageTextBox_OnPastingEvnetHandler ) );

            _zoomInitializing--;

            // Once the template parts are hooked, fits the zoom to the current layout.
            InitializeZoomRatio();
        }
        private void PreviewControl_Unloaded( object sender, RoutedEventArgs e )
        {
            scrollViewer.SizeChanged -= ScrollViewer_SizeChanged;
            // Removing through a new delegate instance works because delegates with the same
            // target and method compare equal.
            DataObject.RemovePastingHandler( currentPageTextBox,
                new DataObjectPastingEventHandler( CurrentPageTextBox_OnPastingEvnetHandler ) );
        }
        private void ScrollViewer_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            // Any viewport resize discards the cached base magnifications and refits.
            InitializeZoomRatio();
        }

        protected virtual void OnItemsSourceChanged( IEnumerable oldValue, IEnumerable newValue )
        {
            WriteTrace();

            // object.Equals returns true for the same reference, so reassigning the same
            // collection does nothing.
            if ( object.Equals( oldValue, newValue ) )
            {
                return;
            }
            // Clearing the source clears the selection and the total page text; the page feed grid
            // visibility is left as it was.
            if ( newValue == null )
            {
                SelectedItem = null;
                totalPageText.Text = string.Empty;
                return;
            }
            try
            {
                var items = newValue?.Cast<IImagePreviewItem>();
                if ( items == null )
                {
                    SelectedItem = null;
                    totalPageText.Text = string.Empty;
                    return;
                }
                if ( items.Count() > 0 )
                {
                    // When a selection already exists and the search yields an index other than
                    // -1, that page is selected and the method returns early, skipping the total
                    // count and page feed updates below.
                    if ( SelectedItem != null )
                    {
                        var index = items.Select( ( a, i ) => object.Equals( a, newValue ) ? i : -1 ).Max();
                        if ( index != -1 )
                        {
                            SelectedIndex = index;
                            return;
                        }
                    }
                    // Otherwise the first page is selected. This raises OnSelectionChanged only if
                    // it is a different item.
                    SelectedItem = items.ElementAt( 0 );
                    totalPageText.Text = items.Count().ToString();

                    // The page feed appears only for more than one item. The delete menu item is
                    // enabled with it, and only when IsShowDeletePage is set.
                    if ( IsShowPageFeed )
                    {
                        if ( items.Count() > 1 )
                        {
                            pageFeedControlsGrid.Visibility = Visibility.Visible;
                            if ( IsShowDeletePage)
                            {
                                deletePageMenuItem.IsEnabled = true;
                            }
                        }
                        else
                        {
                            pageFeedControlsGrid.Visibility = Visibility.Collapsed;
                            if (IsShowDeletePage)
                            {
                                deletePageMenuItem.IsEnabled = false;
                            }
                        }
                    }
                }
                else
                {
                    SelectedItem = null;
                    totalPageText.Text = string.Empty;
                    pageFeedControlsGrid.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Keeps SelectedIndex, the image, the canvas and subscribers in step with SelectedItem.
        /// </summary>
        protected virtual void OnSelectionChanged( IImagePreviewItem oldValue, IImagePreviewItem newValue )
        {
            WriteTrace();

            if ( object.Equals( oldValue, newValue ) )
            {
                return;
            }

            int? index = null;
            if ( ItemsSource != null && ItemsSource.Cast<IImagePreviewItem>().Count() > 0 )
            {
                var items = ItemsSource.Cast<IImagePreviewItem>();
                if ( items != null )
                {
                    // Maps each item to its index on a match and to -1 otherwise; Max picks the
                    // last match. Example: items [A,B,A] with newValue A gives max(0,-1,2)=2.
                    var found = items.Select( ( a, i ) => object.Equals( a, newValue ) ? i : -1 ).Max();
                    if ( found != -1 )
                    {
                        index = found;
                    }
                }
            }
            // -1 when newValue is null or not in the list; the setter then clears the page box and
            // disables both buttons.
            SelectedIndex = index ?? -1;
            this.image.Source = newValue?.BitmapSource;
            // The image is sized to its pixel dimensions and stretched to fill it, so one canvas
            // unit is one pixel and all scaling comes from scaleTransform.
            this.image.Width = newValue?.PixelWidth ?? 0;
            this.image.Height = newValue?.PixelHeight ?? 0;
            this.image.Stretch = Stretch.Fill;

            // Uses the current Rotation; SetCanvas also refits the zoom for the new size.
            SetCanvas( newValue, Rotation );

            // Subscribers are notified only after the view has been updated.
            SelectionChanged?.Invoke( this, new PreviewControlEventArgs()
            {
                OldValue = oldValue,
                NewValue = newValue
            } );
        }

        protected virtual void OnRotationChanged( Rotation oldValue, Rotation newValue )
        {
            WriteTrace();

            if ( object.Equals( oldValue, newValue ) )
            {
                return;
            }
            // Refits the canvas, because Window and Width fits swap width and height at 90 and 270
            // degrees.
            SetCanvas( SelectedItem, newValue );

            RotationChanged?.Invoke( this, new PreviewControlEventArgs()
            {
                OldValue = oldValue,
                NewValue = newValue
            } );
        }

        protected virtual void OnZoomRatioChanged( double oldValue, double newValue )
        {
            WriteTrace();

            if ( oldValue == newValue )
            {
                return;
            }
            // Infinity is rejected by restoring the old value, which re-enters this handler with a
            // finite one.
            if ( double.IsInfinity( newValue ) )
            {
                ZoomRatio = oldValue;
                return;
            }
            // UpdateZoomRatio may set ZoomRatio again; for example, Window fit forces
            // MinZoomRatio. That re-enters this handler, and the equality check above ends the
            // loop once the value is stable.
            UpdateZoomRatio( Fit, newValue );

            // At the minimum ratio the magnification equals window fit, so the mode switches to
            // Window unless the width-fit button is checked.
            if ( newValue <= MinZoomRatio )
            {
                if ( fixWidthButton.IsChecked != true )
                {
                    fixWindowButton.IsChecked = true;
                    Fit = FitType.Window;
                }
            }
            // Mirrors the value in the slider. ZoomSlider_ValueChanged then skips it because the
            // new value already equals ZoomRatio.
            zoomSlider.Value = newValue;
        }

        protected virtual void OnFitTypeChanged( FitType oldValue, FitType newValue )
        {
            WriteTrace();

            if ( oldValue == newValue )
            {
                return;
            }
            // Raised so that slider moves caused by UpdateZoomRatio are not treated as user input.
            _zoomInitializing++;

            UpdateZoomRatio( newValue, ZoomRatio );

            _zoomInitializing--;
            // Fit already holds newValue here, because this callback runs after the property
            // changed and UpdateZoomRatio only writes that same value.
            switch ( Fit )
            {
                case FitType.Window:
                    {
                        fixWindowButton.IsChecked = true;
                        fixWidthButton.IsChecked = false;

                        // Window fit shows the whole page, so both scroll bars are disabled; Width
                        // fit scrolls only vertically; Ratio scrolls both ways as needed.
                        scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                        scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    }
                    break;
                case FitType.Width:
                    {
                        fixWindowButton.IsChecked = false;
                        fixWidthButton.IsChecked = true;

                        scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                        scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    }
                    break;
                default:
                    {
                        fixWindowButton.IsChecked = false;
                        fixWidthButton.IsChecked = false;

                        scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                        scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    }
                    break;
            }
        }
        protected virtual void OnHightlightAreasChanged(List<Rect> oldValue, List<Rect> newValue)
        {
            WriteTrace();

            // Compares references, so changing the same list and assigning it again does not
            // refresh the display.
            if ( ReferenceEquals( oldValue, newValue ) )
            {
                return;
            }
            this.hightlightItems.ItemsSource = newValue;
            // The highlight layer is hidden when the list is null or empty.
            if ( newValue == null || newValue.Count <= 0 )
            {
                this.hightlightItems.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.hightlightItems.Visibility = Visibility.Visible;
            }
        }
        protected virtual void OnIsShowPageFeedChanged( bool oldValue, bool newValue )
        {
            // Shown only when the feature is on and the source has more than one item; counting
            // enumerates the whole source.
            bool isShowPageFeed = false;
            if ( newValue && ItemsSource != null )
            {
                var items = ItemsSource.Cast<IImagePreviewItem>();
                if ( items != null && items.Count() > 1 )
                {
                    isShowPageFeed = true;
                }
            }

            if ( isShowPageFeed )
            {
                pageFeedControlsGrid.Visibility = Visibility.Visible;
            }
            else
            {
                pageFeedControlsGrid.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// showMenuButton hosts both the rotation items and the delete item, so it is hidden only
        /// when both features are off.
        /// </summary>
        protected virtual void OnIsShowRotationChanged( bool oldValue, bool newValue )
        {
            if ( newValue )
            {
                rotateLeftMenuItem.Visibility = Visibility.Visible;
                rotateRightMenuItem.Visibility = Visibility.Visible;
                showMenuButton.Visibility = Visibility.Visible;
            }
            else
            {
                rotateLeftMenuItem.Visibility = Visibility.Collapsed;
                rotateRightMenuItem.Visibility = Visibility.Collapsed;
                if ( !IsShowDeletePage )
                {
                    showMenuButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Mirrors OnIsShowRotationChanged: the menu button stays visible while rotation is still
        /// shown.
        /// </summary>
        protected virtual void OnIsShowDeletePageChanged( bool oldValue, bool newValue )
        {
            if ( newValue )
            {
                deletePageMenuItem.Visibility = Visibility.Visible;
                showMenuButton.Visibility = Visibility.Visible;
            }
            else
            {
                deletePageMenuItem.Visibility = Visibility.Collapsed;
                if ( !IsShowRotation )
                {
                    showMenuButton.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion Event Handler

        #region Private method

        /// <summary>
        /// Set up the canvas to match the orientation。
        /// </summary>
        /// <param name="image">Image displayed in the Canvas</param>
        /// <param name="rotation">Image orientation</param>
        private void SetCanvas( IImagePreviewItem image, Rotation rotation )
        {
            // Also called when the selection or the rotation changes.
            WriteTrace();

            // setup the Canvas size
            canvas.Width = _canvasOriginalWidth = image != null ? image.PixelWidth : 0;
            // The canvas keeps its unrotated size; rotation comes only from rotateTransform, and
            // the stored size feeds the fit calculations.
            canvas.Height = _canvasOriginalHeight = image != null ? image.PixelHeight : 0;

            rotateTransform.Angle = RotationToAngle( rotation );

            // A new image size makes the cached magnifications stale, so they are reset and
            // recomputed.
            InitializeZoomRatio();
        }
        /// <summary>
        /// Move to the specified coordinates。
        /// </summary>
        /// <param name="rect">Coordinates you want to specify</param>
        public void ScrollIntoView( Rect rect )
        {
            // With no image there is nothing to scroll to.
            if ( _canvasOriginalWidth == 0 || _canvasOriginalHeight == 0 )
            {
                return;
            }

            // Converts the rect's centre from canvas coordinates to screen coordinates and then to
            // the scroll viewer, so the rotate and scale transforms are taken into account.
            var rc = canvas.PointToScreen( new Point(
                rect.Left + rect.Width / 2.0,
                rect.Top + rect.Height / 2.0 ) );
            var rc2 = scrollViewer.PointFromScreen( rc );

            // Adding the current offset and subtracting half the viewport puts the point at the
            // viewport centre. Example: point at x=500 in the viewer, offset 200, viewport 400
            // gives an offset of 500.
            scrollViewer.ScrollToHorizontalOffset( rc2.X + scrollViewer.HorizontalOffset - scrollViewer.ViewportWidth / 2.0 );
            scrollViewer.ScrollToVerticalOffset( rc2.Y + scrollViewer.VerticalOffset - scrollViewer.ViewportHeight / 2.0 );
        }

        private int _selectedIndex = -1;

        /// <summary>
        /// Clears the window-fit cache so that UpdateZoomRatio recomputes all base values for the
        /// current layout, with slider feedback suppressed.
        /// </summary>
        private void InitializeZoomRatio()
        {
            _zoomInitializing++;
            _windowBaseMagnification = null;
            UpdateZoomRatio( Fit, ZoomRatio );
            _zoomInitializing--;

        }
        /// <summary>
        /// Computes the magnification for the given fit and ratio, updates Fit and ZoomRatio,
        /// applies the scale and scrolls so the previous centre stays centred, except in Width fit.
        /// </summary>
        private void UpdateZoomRatio( FitType fit, double zoomRatio )
        {
            double offsetX = 0, offsetY = 0;
            // On the first call after a reset, the base magnifications are computed and the view
            // centres on the middle of the canvas.
            if ( _windowBaseMagnification == null )
            {
                _windowBaseMagnification = GetMagnification( FitType.Window, 0 );
                // Null when the canvas has no size; nothing is changed and the cache stays empty.
                if ( _windowBaseMagnification == null )
                {
                    return;
                }
                var w = scrollViewer.ActualWidth;
                // Subtracts the template's vertical scroll bar width, if the part exists, so width
                // fit leaves room for it.
                if ( scrollViewer.Template.FindName( "PART_VerticalScrollBar", scrollViewer ) is Control vs )
                {
                    w -= vs.Width;
                }
                if ( w <= 0.0 )
                {
                    _windowBaseMagnification = null;
                    return;
                }
                // Example: a viewport 820 wide with a 20-wide bar gives w=800; a 1000x1400 page
                // gives 800/1000=0.8.
                _widthBaseMagnification = w / Math.Min( _canvasOriginalWidth, _canvasOriginalHeight );
                if ( _widthBaseMagnification <= 0.0 )
                {
                    _windowBaseMagnification = null;
                    return;
                }
                // Starts from window fit so the centre computation and the fallback below have a
                // defined previous scale.
                _magnification = _windowBaseMagnification;
                offsetX = _canvasOriginalWidth / 2.0;
                offsetY = _canvasOriginalHeight / 2.0;
            }
            else
            {
                // Converts the current viewport centre from scaled scroll coordinates back to
                // canvas units. Example: offset 300, viewport 400 and magnification 2 give
                // (300+200)/2=250.
                offsetX = ( scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth / 2.0 ) / _magnification.Value;
                offsetY = ( scrollViewer.VerticalOffset + scrollViewer.ViewportHeight / 2.0 ) / _magnification.Value;
            }

            var oldValue = _magnification;
            _magnification = GetMagnification( fit, zoomRatio );
            // An invalid result restores the previous magnification and leaves Fit, ZoomRatio, the
            // transform and the scroll position untouched.
            if ( _magnification == null || _magnification.Value <= 0 || double.IsInfinity( _magnification.Value ) || double.IsNegativeInfinity( _magnification.Value ) )
            {
                _magnification = oldValue;
                return;
            }

            // Setting Fit can raise OnFitTypeChanged, which calls this method again with the same
            // fit.
            Fit = fit;

            if ( Fit == FitType.Width )
            {
                // The inverse of the Ratio mapping in GetMagnification, so the slider shows where
                // width fit lies in the range. Example: window 0.5, width 0.8 (top 3.2),
                // magnification 0.8 gives 0.3*3/2.7+1 ≈ 1.33.
                ZoomRatio = ( ( _magnification.Value - _windowBaseMagnification.Value ) *
                            ( MaxZoomRatio - MinZoomRatio ) / ( _widthBaseMagnification.Value * MaxZoomRatio - _windowBaseMagnification.Value ) + MinZoomRatio );
            }
            else if ( Fit == FitType.Window )
            {
                // Window fit is the bottom of the range by definition.
                ZoomRatio = MinZoomRatio;
            }
            else
            {
                ZoomRatio = zoomRatio;
            }

            // The same scale on both axes keeps the aspect ratio.
            scaleTransform.ScaleX = _magnification.Value;
            scaleTransform.ScaleY = _magnification.Value;


            // Width fit always starts at the top-left; the other modes put the previously centred
            // canvas point back at the viewport centre.
            if ( Fit == FitType.Width )
            {
                scrollViewer.ScrollToHorizontalOffset( 0.0 );
                scrollViewer.ScrollToVerticalOffset( 0.0 );
            }
            else
            {
                scrollViewer.ScrollToHorizontalOffset( offsetX * _magnification.Value - scrollViewer.ViewportWidth / 2.0 );
                scrollViewer.ScrollToVerticalOffset( offsetY * _magnification.Value - scrollViewer.ViewportHeight / 2.0 );
            }
        }
        /// <summary>
        /// Returns the scale for a fit mode, or null when Window or Width fit has no canvas size.
        /// </summary>
        private double? GetMagnification( FitType fit, double zoomRatio )
        {
            if ( fit == FitType.Ratio )
            {
                // Clamps the ratio to [Min, Max], then maps it linearly from the window-fit base
                // to the width-fit base times MaxZoomRatio. Example: window 0.5, width 0.8, ratio
                // 2 gives 1*(3.2-0.5)/3+0.5=1.4. Relies on both bases being set, which
                // UpdateZoomRatio ensures first.
                zoomRatio = Math.Min( Math.Max( zoomRatio, MinZoomRatio ), MaxZoomRatio );
                return ( zoomRatio -
                    MinZoomRatio ) * ( _widthBaseMagnification.Value * MaxZoomRatio - _windowBaseMagnification.Value ) / ( MaxZoomRatio - MinZoomRatio ) + _windowBaseMagnification.Value;
            }
            if ( _canvasOriginalWidth != 0 && _canvasOriginalHeight != 0 )
            {
                double ow, oh;
                // At quarter turns the displayed page has width and height swapped.
                if ( Rotation == Rotation.Rotate0 || Rotation == Rotation.Rotate180 )
                {
                    ow = _canvasOriginalWidth;
                    oh = _canvasOriginalHeight;
                }
                else
                {
                    ow = _canvasOriginalHeight;
                    oh = _canvasOriginalWidth;
                }

                if ( fit == FitType.Window )
                {
                    // Leaves a 10% margin. Example: a 1000x1400 page in an 800x700 viewport gives
                    // min(800/1100, 700/1540)=0.4545.
                    ow *= 1.1;
                    oh *= 1.1;
                    return Math.Min( scrollViewer.ActualWidth / ow, scrollViewer.ActualHeight / oh );
                }
                else
                {
                    // width
                    double vsw = 0;
                    // Cross-multiplying compares aspect ratios without division; the scroll bar
                    // width is subtracted only when the viewport is relatively wider than the
                    // unrotated canvas.
                    if ( scrollViewer.ActualWidth * _canvasOriginalHeight > scrollViewer.ActualHeight * _canvasOriginalWidth )
                    {
                        if ( scrollViewer.Template.FindName( "PART_VerticalScrollBar", scrollViewer ) is Control vs )
                        {
                            vsw = vs.Width;
                        }
                    }
                    return ( scrollViewer.ActualWidth - vsw ) / ow;
                }
            }
            return null;
        }

        #region Page feed control
        /// <summary>
        /// Stepping through SelectedIndex selects the item and updates the page box and buttons.
        /// </summary>
        private void PrevImageButton_Click( object sender, RoutedEventArgs e )
        {
            if ( SelectedIndex > 0 )
            {
                SelectedIndex--;
            }
        }
        /// <summary>
        /// Counts the source each time, so the last index is always current.
        /// </summary>
        private void NextImageButton_Click( object sender, RoutedEventArgs e )
        {
            if ( ItemsSource != null && SelectedIndex < ItemsSource.Cast<IImagePreviewItem>().Count() - 1 )
            {
                SelectedIndex++;
            }
        }
        #endregion Page feed control

        #region Move by mouse drag
        private void ScrollViewer_PreviewMouseWheel( object sender, MouseWheelEventArgs e )
        {
            // Each notch changes the ratio by one step whatever its Delta size, and forces Ratio
            // fit. Handled stops the scroll viewer's own wheel scrolling.
            var ratio = ZoomRatio + ( e.Delta > 0 ? ZoomWheelStep : -ZoomWheelStep );
            ratio = Math.Min( Math.Max( ratio, MinZoomRatio ), MaxZoomRatio );
            if ( ZoomRatio != ratio )
            {
                UpdateZoomRatio( FitType.Ratio, ratio );
            }
            e.Handled = true;
        }
        /// <summary>
        /// Last pointer position in scroll viewer coordinates, used as the drag anchor.
        /// </summary>
        private Point LastPoint { get; set; }
        /// <summary>
        /// Content follows the pointer: moving 10 px right lowers the offset by 10, clamped to the
        /// bar's range. Only enabled bars move.
        /// </summary>
        private void MoveScrollBar( Point lastPoint, Point newPoint )
        {
            if ( scrollViewer.Template.FindName( "PART_HorizontalScrollBar", scrollViewer ) is ScrollBar sb )
            {
                if ( sb != null && sb.IsEnabled )
                {
                    var n = lastPoint.X - newPoint.X;
                    scrollViewer.ScrollToHorizontalOffset( Math.Min( sb.Maximum, Math.Max( sb.Minimum, sb.Value + n ) ) );
                }
            }
            if ( scrollViewer.Template.FindName( "PART_VerticalScrollBar", scrollViewer ) is ScrollBar vb )
            {
                if ( vb != null && vb.IsEnabled )
                {
                    var n = lastPoint.Y - newPoint.Y;
                    scrollViewer.ScrollToVerticalOffset( Math.Min( vb.Maximum, Math.Max( vb.Minimum, vb.Value + n ) ) );
                }
            }
        }
        /// <summary>
        /// A drag starts only when at least one scroll bar is enabled and the pointer is over
        /// neither bar, so clicks on the bars keep working.
        /// </summary>
        private void ScrollViewer_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            bool doEvent = false;
            if ( scrollViewer.Template.FindName( "PART_VerticalScrollBar", scrollViewer ) is ScrollBar vb )
            {
                if ( vb != null && vb.IsEnabled )
                {
                    var vbIsCheck = VisualTreeHelper.HitTest( vb, Mouse.GetPosition( vb ) );
                    if ( vbIsCheck != null ) return;
                    doEvent = true;
                }
            }
            bool hasHScrollBar = false;
            if ( scrollViewer.Template.FindName( "PART_HorizontalScrollBar", scrollViewer ) is ScrollBar hb )
            {
                if ( hb != null && hb.IsEnabled )
                {
                    var hbIsCheck = VisualTreeHelper.HitTest( hb, Mouse.GetPosition( hb ) );
                    if ( hbIsCheck != null ) return;
                    hasHScrollBar = true;
                }
            }

            if ( !doEvent && !hasHScrollBar ) return;

            LastPoint = Mouse.GetPosition( scrollViewer );
            // Capturing keeps move and up events arriving after the pointer leaves the viewer; the
            // closed-hand cursor comes from a relative resource path.
            scrollViewer.CaptureMouse();
            Mouse.OverrideCursor = new System.Windows.Input.Cursor( Application.GetResourceStream( new Uri( "../../Resources/cur_hand_close.cur", UriKind.Relative ) ).Stream );
        }

        /// <summary>
        /// While captured, pans by the pointer delta. Otherwise it shows the open hand only when
        /// panning is possible and the pointer is off the bars.
        /// </summary>
        private void ScrollViewer_PreviewMouseMove( object sender, MouseEventArgs e )
        {
            if ( scrollViewer.IsMouseCaptured )
            {
                var lastPoint = Mouse.GetPosition( scrollViewer );
                MoveScrollBar( LastPoint, lastPoint );
                LastPoint = lastPoint;
            }
            else
            {
                bool doEvent = false;
                bool isCheckMouseCursor = false;
                if ( scrollViewer.Template.FindName( "PART_VerticalScrollBar", scrollViewer ) is ScrollBar vb )
                {
                    if ( vb != null && vb.IsEnabled )
                    {
                        var vbIsCheck = VisualTreeHelper.HitTest( vb, Mouse.GetPosition( vb ) );
                        if ( vbIsCheck != null )
                        {
                            isCheckMouseCursor = true;
                        }
                        doEvent = true;
                    }
                }
                bool hasHScrollBar = false;
                if ( scrollViewer.Template.FindName( "PART_HorizontalScrollBar", scrollViewer ) is ScrollBar hb )
                {
                    if ( hb != null && hb.IsEnabled )
                    {
                        var hbIsCheck = VisualTreeHelper.HitTest( hb, Mouse.GetPosition( hb ) );
                        if ( hbIsCheck != null )
                        {
                            isCheckMouseCursor = true;
                        }
                        hasHScrollBar = true;
                    }
                }

                if ( ( !doEvent && !hasHScrollBar ) || isCheckMouseCursor )
                {
                    Mouse.OverrideCursor = null;
                    return;
                }

                Mouse.OverrideCursor = new System.Windows.Input.Cursor( Application.GetResourceStream( new Uri( "../../Resources/cur_hand_open.cur", UriKind.Relative ) ).Stream );
            }
        }
        private void ScrollViewer_MouseLeave( object sender, MouseEventArgs e )
        {
            // Drops the cursor override when the pointer leaves the viewer.
            Mouse.OverrideCursor = null;
        }
        private void ScrollViewer_PreviewMouseUp( object sender, MouseButtonEventArgs e )
        {
            // Applies the last movement, then releases capture; capture is what the move handler
            // checks.
            if ( scrollViewer.IsMouseCaptured )
            {
                MoveScrollBar( LastPoint, Mouse.GetPosition( scrollViewer ) );

                LastPoint = new Point( 0, 0 );
                Mouse.OverrideCursor = null;
                scrollViewer.ReleaseMouseCapture();
            }
        }
        #endregion Move by mouse drag

        #region Magnification button control
        /// <summary>
        /// Unchecking while ZoomRatio is already at MinZoomRatio re-checks the button and keeps the
        /// current fit. At any other ratio it switches to Ratio fit.
        /// </summary>
        private void FixWindowButton_Click( object sender, RoutedEventArgs e )
        {
            if ( fixWindowButton?.IsChecked == true )
            {
                Fit = FitType.Window;
            }
            else
            {
                if ( ZoomRatio != MinZoomRatio )
                {
                    Fit = FitType.Ratio;
                }
                else
                {
                    if ( fixWindowButton != null )
                    {
                        fixWindowButton.IsChecked = true;
                    }
                }
            }
        }
        private void FixWidthButton_Click( object sender, RoutedEventArgs e )
        {
            // Unchecking always falls back to Ratio fit.
            if ( fixWidthButton?.IsChecked == true )
            {
                Fit = FitType.Width;
            }
            else
            {
                Fit = FitType.Ratio;
            }
        }
        private void ZoomOutButton_Click( object sender, RoutedEventArgs e )
        {
            // Clamps before comparing, so at the limit nothing happens. Example: ratio 1.05 minus
            // 0.1 clamps to 1.0.
            var ratio = ZoomRatio - ZoomStep;
            ratio = Math.Min( Math.Max( ratio, MinZoomRatio ), MaxZoomRatio );
            if ( ZoomRatio != ratio )
            {
                UpdateZoomRatio( FitType.Ratio, ratio );
            }
        }
        private void ZoomInButton_Click( object sender, RoutedEventArgs e )
        {
            // Same as zoom out, but capped at MaxZoomRatio.
            var ratio = ZoomRatio + ZoomStep;
            ratio = Math.Min( Math.Max( ratio, MinZoomRatio ), MaxZoomRatio );
            if ( ZoomRatio != ratio )
            {
                UpdateZoomRatio( FitType.Ratio, ratio );
            }
        }

        private void ZoomSlider_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
        {
            WriteTrace();

            // Ignored while the code itself is setting the slider, and when the value already
            // equals ZoomRatio, which is true for values mirrored from OnZoomRatioChanged.
            if ( this._zoomInitializing > 0 )
            {
                return;
            }
            if ( e.OldValue != e.NewValue && e.NewValue != ZoomRatio )
            {
                UpdateZoomRatio( FitType.Ratio, e.NewValue );
            }
        }
        #endregion Magnification button control

        #region Page designation textbox control
        /// <summary>
        /// Cleared on focus so a new number can be typed; LostFocus restores the page if the box
        /// stays empty.
        /// </summary>
        private void CurrentPageTextBox_GotFocus( object sender, RoutedEventArgs e )
        {
            ( sender as TextBox ).Text = "";
        }

        private void CurrentPageTextBox_LostFocus( object sender, RoutedEventArgs e )
        {
            var tb = sender as TextBox;
            if ( string.IsNullOrEmpty( tb.Text ) )
            {
                // With no selection SelectedIndex is -1, so this shows "0".
                tb.Text = ( SelectedIndex + 1 ).ToString();
            }
        }

        /// <summary>
        /// Builds the text that would result, removing the selection and inserting the typed text
        /// at the caret, then parses it. Non-numbers and values outside 1..ItemsCount are rejected.
        /// Example: 12 pages, text "1", typing "3" gives 13 and is rejected.
        /// </summary>
        private void CurrentPageTextBox_PreviewTextInput( object sender, TextCompositionEventArgs e )
        {
            var txtbox = sender as TextBox;
            bool isValid = false;
            int selectionStart = txtbox.SelectionStart;
            int selectionLength = txtbox.SelectionLength;
            int idx = txtbox.CaretIndex;

            string oldTextWithoutSelection = txtbox.Text.Substring( 0, selectionStart );
            oldTextWithoutSelection += txtbox.Text.Substring( selectionStart + selectionLength );
            int finalNumber;
            isValid = Int32.TryParse( oldTextWithoutSelection.Substring( 0, txtbox.CaretIndex )
                                      + e.Text + oldTextWithoutSelection.Substring( idx ),
                                      out finalNumber );
            if ( isValid )
            {
                if ( finalNumber <= 0 || finalNumber > this.ItemsCount )
                {
                    isValid = false;
                }
            }

            e.Handled = !isValid;
        }

        private void CurrentPageTextBox_TextChanged( object sender, TextChangedEventArgs e )
        {
            int number;
            // Converts the 1-based page number to an index; the setter ignores out-of-range
            // values.
            if ( Int32.TryParse( ( sender as TextBox ).Text, out number ) )
            {
                SelectedIndex = number - 1;
            }
        }

        private void CurrentPageTextBox_OnPastingEvnetHandler( object sender, DataObjectPastingEventArgs e )
        {
            var txtbox = sender as TextBox;
            if ( txtbox == null )
                return;

            // Pastes follow the same rule as typing. Non-string data gives null, which
            // concatenates as empty text.
            string pastedText = e.DataObject.GetData( typeof( string ) ) as string;
            bool isValid = false;
            int selectionStart = txtbox.SelectionStart;
            int selectionLength = txtbox.SelectionLength;
            int idx = txtbox.CaretIndex;

            string oldTextWithoutSelection = txtbox.Text.Substring( 0, selectionStart );
            oldTextWithoutSelection += txtbox.Text.Substring( selectionStart + selectionLength );
            int finalNumber;
            isValid = Int32.TryParse( oldTextWithoutSelection.Substring( 0, txtbox.CaretIndex )
                                      + pastedText + oldTextWithoutSelection.Substring( idx ),
                                      out finalNumber );
            if ( isValid )
            {
                if ( finalNumber <= 0 || finalNumber > this.ItemsCount )
                {
                    isValid = false;
                }
            }
            // Cancelling the command drops the paste entirely.
            if ( !isValid )
                e.CancelCommand();
        }
        #endregion Page designation textbox control

        #region Rotation button control
        /// <summary>
        /// Opens the context menu above the button, or closes it if it is already open.
        /// </summary>
        private void ShowMenuButton_Click( object sender, RoutedEventArgs e )
        {
            showMenuButton.ContextMenu.PlacementTarget = showMenuButton;
            showMenuButton.ContextMenu.Placement = PlacementMode.Top;
            showMenuButton.ContextMenu.IsOpen = !showMenuButton.ContextMenu.IsOpen;
        }

        private void RotateLeftMenuItem_Click( object sender, RoutedEventArgs e )
        {
            var rotation = Rotation;
            // Rotation values run 0..3, so stepping below Rotate0 gives -1 and wraps to Rotate270.
            rotation--;
            if ( rotation < 0 )
            {
                rotation = Rotation.Rotate270;
            }
            Rotation = rotation;
        }

        private void RotateRightMenuItem_Click( object sender, RoutedEventArgs e )
        {
            var rotation = Rotation;
            // Stepping past Rotate270 wraps to Rotate0; setting the property refits the canvas
            // through OnRotationChanged.
            rotation++;
            if ( rotation > Rotation.Rotate270 )
            {
                rotation = Rotation.Rotate0;
            }
            Rotation = rotation;
        }
        #endregion Rotation button control

        #region Delete button control
        private void DeletePageMenuItem_Click( object sender, RoutedEventArgs e )
        {
            // Only reports the selected item to subscribers; this method does not touch
            // ItemsSource.
            RemovePageImageClicked?.Invoke( this, new PreviewControlEventArgs()
            {
                OldValue = null,
                NewValue = this.SelectedItem
            } );
        }
        #endregion Delete button control
        #endregion Private method
    }
}
