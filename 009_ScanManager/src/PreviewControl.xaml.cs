/*
 * Shows one page at a time from a bound collection of preview items inside a scroll viewer, with
 * page navigation, rotation, zoom and drag-to-pan. Dependency property callbacks send changes of
 * items, selection, rotation, fit mode and zoom to handlers that update the child controls.
 * Selection and rotation go through SetCanvas, which sizes the canvas to the page's pixel size and
 * calls InitializeZoomRatio. Zoom changes end in UpdateZoomRatio, which asks GetMagnification for
 * a scale, applies it to scaleTransform and scrolls so the same canvas point stays centered. The
 * cached base magnifications are reset when the canvas or viewer size changes, and the
 * _zoomInitializing counter silences the zoom slider's handler during programmatic updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScanManager
{
    public partial class PreviewControl : UserControl
    {
        /// <summary>
        /// One page the control can show: its pixel size sets the unscaled canvas size and its
        /// BitmapSource becomes the image source.
        /// </summary>
        public interface IImagePreviewItem
        {
            int PixelWidth { get; }
            int PixelHeight { get; }
            BitmapSource BitmapSource { get; }
        }

        /// <summary>
        /// Ratio scales by ZoomRatio between the two base magnifications, Window fits the whole
        /// rotated page with a margin, and Width scales to the viewer width.
        /// </summary>
        public enum FitType
        {
            Ratio,
            Window,
            Width
        }

        /// <summary>
        /// Zero-based position of SelectedItem in ItemsSource; -1 until a valid index has been set.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Scale at which the rotated page fits the viewer with about 10% margin; it is the
        /// magnification for ZoomRatio 1. Null means the bases must be recomputed on the next
        /// UpdateZoomRatio.
        /// </summary>
        private double? _windowBaseMagnification = null;
        /// <summary>
        /// Viewer width, less the vertical scrollbar, divided by the smaller canvas side; ZoomRatio
        /// 4 maps to four times this value.
        /// </summary>
        private double? _widthBaseMagnification = null;
        /// <summary>
        /// Scale currently applied to scaleTransform. UpdateZoomRatio divides the scroll position
        /// by it to find the view center in unscaled canvas units.
        /// </summary>
        private double? _magnification = null;
        /// <summary>
        /// Unscaled, unrotated pixel size of the selected page; zero when nothing is selected,
        /// which makes GetMagnification and ScrollIntoView return early.
        /// </summary>
        private double _canvasOriginalWidth = 0;
        private double _canvasOriginalHeight = 0;
        /// <summary>
        /// Nesting counter rather than a flag, so nested Loaded, fit and initialize sections each
        /// add and remove their own level; ZoomSlider_ValueChanged ignores events while it is above
        /// zero.
        /// </summary>
        private int _zoomInitializing = 0;

        protected void WriteTrace([CallerMemberName] string caller = null)
        {
        }

        /// <summary>
        /// Any value other than the three quarter turns, including Rotate0, gives 0 degrees for
        /// rotateTransform.
        /// </summary>
        public double RotationToAngle(Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Rotate90:
                    return 90.0;
                case Rotation.Rotate180:
                    return 180.0;
                case Rotation.Rotate270:
                    return 270.0;
                case Rotation.Rotate0:
                default:
                    return 0.0;
            }
        }

        public event PreviewControlEventHandler SelectionChanged;
        public event PreviewControlEventHandler RotationChanged;

        /// <summary>
        /// Refreshes only the image source, and only when the event's item is the selected one;
        /// size, canvas and zoom are left unchanged.
        /// </summary>
        public void OnUpdateImageSource(UpdateImageSourceEventArgs e)
        {
            if (e.Item == SelectedItem)
            {
                image.Source = SelectedItem?.BitmapSource;
            }
        }

        #region DependencyProperty
        /// <summary>
        /// Each property callback forwards the old and new values, cast to the property's type, to
        /// the matching virtual handler on the owning PreviewControl.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.RegisterAttached("ItemsSource", typeof(IEnumerable), typeof(PreviewControl), new UIPropertyMetadata(null,
            (d, e) =>
            {
                ((PreviewControl)d).OnItemsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable);
            }));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.RegisterAttached("SelectedItem", typeof(IImagePreviewItem), typeof(PreviewControl), new UIPropertyMetadata(null,
            (d, e) =>
            {
                ((PreviewControl)d).OnSelectionChanged(e.OldValue as IImagePreviewItem, e.NewValue as IImagePreviewItem);
            }));
        /// <summary>
        /// Defaults to a light gray brush, and OnBackgroundColorChanged copies it onto the scroll
        /// viewer background.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.RegisterAttached("BackgroundColor", typeof(Brush), typeof(PreviewControl), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0xE4, 0xE4, 0xE4)), FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) =>
            {
                ((PreviewControl)d).OnBackgroundColorChanged(e.OldValue as Brush, e.NewValue as Brush);
            }));
        /// <summary>
        /// Defaults to 0.0, below MinZoomRatio; GetMagnification clamps Ratio input into 1–4, so
        /// the first layout still gets a valid scale.
        /// </summary>
        public static readonly DependencyProperty ZoomRatioProperty = DependencyProperty.RegisterAttached("ZoomRatio", typeof(double), typeof(PreviewControl), new UIPropertyMetadata(0.0,
            (d, e) =>
            {
                ((PreviewControl)d).OnZoomRatioChanged((double)e.OldValue, (double)e.NewValue);
            }));
        public static readonly DependencyProperty FitTypeProperty = DependencyProperty.RegisterAttached("FitType", typeof(FitType), typeof(PreviewControl), new UIPropertyMetadata(FitType.Ratio,
            (d, e) =>
            {
                ((PreviewControl)d).OnFitTypeChanged((FitType)e.OldValue, (FitType)e.NewValue);
            }));
        public static readonly DependencyProperty RotationProperty = DependencyProperty.RegisterAttached("Rotation", typeof(Rotation), typeof(PreviewControl), new UIPropertyMetadata(Rotation.Rotate0,
            (d, e) =>
            {
                ((PreviewControl)d).OnRotationChanged((Rotation)e.OldValue, (Rotation)e.NewValue);
            }));
        public static readonly DependencyProperty HightlightAreasProperty = DependencyProperty.RegisterAttached("HightlightAreas", typeof(List<Rect>), typeof(PreviewControl), new UIPropertyMetadata(null,
            (d, e) =>
            {
                ((PreviewControl)d).OnHightlightAreasChanged(e.OldValue as List<Rect>, e.NewValue as List<Rect>);
            }));
        /// <summary>
        /// Defaults to true; page controls then appear only when there is more than one item.
        /// </summary>
        public static readonly DependencyProperty IsShowPageFeedProperty = DependencyProperty.RegisterAttached("IsShowPageFeed", typeof(bool), typeof(PreviewControl), new UIPropertyMetadata(true,
            (d, e) =>
            {
                ((PreviewControl)d).OnIsShowPageFeedChanged((bool)e.OldValue, (bool)e.NewValue);
            }));
        public IEnumerable ItemsSource
        {
            set { SetValue(ItemsSourceProperty, value); }
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
        }
        /// <summary>
        /// Enumerates the whole source on every read and returns 0 when ItemsSource is null; the
        /// page text box checks typed and pasted numbers against it.
        /// </summary>
        public int ItemsCount
        {
            get
            {
                IEnumerable source = ItemsSource;
                int? _itemsCount = source?.Cast<IImagePreviewItem>().Count();
                return _itemsCount.HasValue ? _itemsCount.GetValueOrDefault() : 0;
            }
        }
        public IImagePreviewItem SelectedItem
        {
            set { SetValue(SelectedItemProperty, value); }
            get { return (IImagePreviewItem)GetValue(SelectedItemProperty); }
        }
        /// <summary>
        /// Setting an index out of range, or with no ItemsSource, leaves _selectedIndex unchanged
        /// but clears the page box and disables both buttons. Example with 3 items: 2 selects the
        /// third item, shows "3", enables Prev and disables Next.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                bool canClickPrevButton = false;
                bool canClickNextButton = false;
                bool hasPage = false;
                if (ItemsSource != null)
                {
                    IEnumerable<IImagePreviewItem> source = ItemsSource.Cast<IImagePreviewItem>();
                    if (source != null && value >= 0 && value < source.Count())
                    {
                        // Assigning SelectedItem raises OnSelectionChanged, which sets this
                        // property again with the same index; the nested pass does not set
                        // SelectedItem again.
                        SelectedItem = source.ElementAt(value);
                        _selectedIndex = value;
                        hasPage = true;
                        if (_selectedIndex != 0)
                        {
                            canClickPrevButton = true;
                        }
                        if (_selectedIndex != source.Count() - 1)
                        {
                            canClickNextButton = true;
                        }
                    }
                }
                if (!hasPage)
                {
                    currentPageTextBox.Text = string.Empty;
                }
                else
                {
                    currentPageTextBox.Text = (_selectedIndex + 1).ToString();
                }
                prevImageButton.IsEnabled = canClickPrevButton;
                nextImageButton.IsEnabled = canClickNextButton;
            }
        }
        public Brush BackgroundColor
        {
            set { SetValue(BackgroundColorProperty, value); }
            get { return (Brush)GetValue(BackgroundColorProperty); }
        }
        public double ZoomRatio
        {
            set { SetValue(ZoomRatioProperty, value); }
            get { return (double)GetValue(ZoomRatioProperty); }
        }
        public FitType Fit
        {
            set { SetValue(FitTypeProperty, value); }
            get { return (FitType)GetValue(FitTypeProperty); }
        }
        public Rotation Rotation
        {
            set { SetValue(RotationProperty, value); }
            get { return (Rotation)GetValue(RotationProperty); }
        }
        public List<Rect> HightlightAreas
        {
            set { SetValue(HightlightAreasProperty, value); }
            get { return (List<Rect>)GetValue(HightlightAreasProperty); }
        }
        public bool IsShowPageFeed
        {
            set { SetValue(IsShowPageFeedProperty, value); }
            get { return (bool)GetValue(IsShowPageFeedProperty); }
        }
        /// <summary>
        /// ZoomRatio is limited to 1–4: 1 maps to _windowBaseMagnification and 4 to four times
        /// _widthBaseMagnification.
        /// </summary>
        public double MinZoomRatio
        {
            get { return 1.0; }
        }
        public double MaxZoomRatio
        {
            get { return 4.0; }
        }
        public double ZoomStep
        {
            get { return 0.1; }
        }
        /// <summary>
        /// Each wheel notch moves the ratio by this fixed step, however large the wheel delta is.
        /// </summary>
        public double ZoomWheelStep
        {
            get { return 0.1; }
        }

        /// <summary>
        /// Resets the selection and page count for a null or empty source; otherwise selects the
        /// first item and shows the count. Page controls are shown only when IsShowPageFeed is on
        /// and there are at least two items.
        /// </summary>
        protected virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            WriteTrace();

            if (Object.Equals(oldValue, newValue))
            {
                return;
            }

            if (newValue == null)
            {
                SelectedItem = null;
                totalPageText.Text = string.Empty;
                return;
            }
            // The empty catch stops any exception from enumerating or casting the new source (for
            // example, an element that is not an IImagePreviewItem) from reaching the binding that
            // set ItemsSource.
            try
            {
                IEnumerable<IImagePreviewItem> items = newValue.Cast<IImagePreviewItem>();
                if (items == null)
                {
                    SelectedItem = null;
                    totalPageText.Text = string.Empty;
                    return;
                }
                if (items.Count() > 0)
                {
                    // 若原本就有選擇圖片，就繼續停留在原本的圖片上。新加入的圖片則顯示第一張。
                    if (SelectedItem != null)
                    {
                        int newIndex = items.Select((a, i) => Object.Equals(a, newValue) ? i : -1).Max();
                        if (newIndex != -1)
                        {
                            SelectedIndex = newIndex;
                            return;
                        }
                    }

                    SelectedItem = items.ElementAt(0);
                    totalPageText.Text = items.Count().ToString();

                    // When IsShowPageFeed is false the grid's visibility is left as it is;
                    // OnIsShowPageFeedChanged handles that case.
                    if (IsShowPageFeed)
                    {
                        if (items.Count() > 1)
                        {
                            pageFeedControlsGrid.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            pageFeedControlsGrid.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    SelectedItem = null;
                    totalPageText.Text = string.Empty;
                    pageFeedControlsGrid.Visibility = Visibility.Hidden;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Finds the new item's position, updates the page box and buttons, sizes the image to its
        /// pixels, rebuilds the canvas and zoom, then raises SelectionChanged.
        /// </summary>
        protected virtual void OnSelectionChanged(IImagePreviewItem oldValue, IImagePreviewItem newValue)
        {
            WriteTrace();

            if (Object.Equals(oldValue, newValue))
            {
                return;
            }

            int? index = null;
            if (ItemsSource != null && ItemsSource.Cast<IImagePreviewItem>().Count() > 0)
            {
                IEnumerable<IImagePreviewItem> items = ItemsSource.Cast<IImagePreviewItem>();
                if (items != null)
                {
                    // Each element maps to its index if it equals newValue and to -1 otherwise, so
                    // Max returns the last matching index, or -1 when the item is not in the
                    // source.
                    int i = items.Select((a, i2) => Object.Equals(a, newValue) ? i2 : -1).Max();
                    if (i != -1)
                    {
                        index = i;
                    }
                }
            }
            // An item not found in the source gives -1, which clears the page box and disables
            // navigation through the SelectedIndex setter.
            SelectedIndex = index.HasValue ? index.GetValueOrDefault() : -1;

            image.Source = newValue?.BitmapSource;
            // The image keeps the page's pixel size, and Fill stretches the bitmap to exactly that
            // size; all zooming comes from scaleTransform on the canvas, not from the image.
            image.Width = newValue?.PixelWidth ?? 0;
            image.Height = newValue?.PixelHeight ?? 0;

            image.Stretch = Stretch.Fill;

            SetCanvas(newValue, Rotation);

            SelectionChanged?.Invoke(this, new PreviewControlEventArgs
            {
                OldValue = oldValue,
                NewValue = newValue,
            });
        }
        /// <summary>
        /// Only the angle and the zoom change; the canvas keeps the unrotated pixel size, and
        /// GetMagnification swaps width and height for 90 and 270 degrees.
        /// </summary>
        protected virtual void OnRotationChanged(Rotation oldValue, Rotation newValue)
        {
            WriteTrace();

            if (Object.Equals(oldValue, newValue))
            {
                return;
            }

            SetCanvas(SelectedItem, newValue);

            // OldValue and NewValue carry boxed Rotation values here, while SelectionChanged
            // carries preview items.
            RotationChanged?.Invoke(this, new PreviewControlEventArgs()
            {
                OldValue = oldValue,
                NewValue = newValue,
            });
        }
        protected virtual void OnBackgroundColorChanged(Brush oldValue, Brush newValue)
        {
            scrollViewer.Background = newValue;
        }
        /// <summary>
        /// An infinite ratio is reverted to the old value. Otherwise the view is rescaled, and
        /// reaching the minimum outside Width mode switches to Window fit. The slider is synced
        /// last; its handler then sees NewValue equal to ZoomRatio and does nothing.
        /// </summary>
        protected virtual void OnZoomRatioChanged(double oldValue, double newValue)
        {
            WriteTrace();

            if (oldValue == newValue)
            {
                return;
            }

            if (Double.IsInfinity(newValue))
            {
                ZoomRatio = oldValue;
                return;
            }

            // In Window and Width modes GetMagnification ignores newValue, so only Ratio mode
            // scales from the given ratio.
            UpdateZoomRatio(Fit, newValue);
            if (newValue <= MinZoomRatio)
            {
                if (fixWidthButton.IsChecked != true)
                {
                    // 当完成画面缩放至最小值时，当前填充模式为(按比例)，则设为限制画面显示范围模式
                    fixWindowButton.IsChecked = true;
                    Fit = FitType.Window;
                }
            }
            zoomSlider.Value = newValue;
        }
        /// <summary>
        /// Rescales for the new mode with the slider muted, then syncs both toggle buttons and the
        /// scrollbars. Window turns off both scrollbars because the page fits; Width keeps only
        /// vertical scrolling.
        /// </summary>
        protected virtual void OnFitTypeChanged(FitType oldValue, FitType newValue)
        {
            WriteTrace();

            if (oldValue == newValue)
            {
                return;
            }

            _zoomInitializing++;
            UpdateZoomRatio(newValue, ZoomRatio);
            _zoomInitializing--;

            switch (Fit)
            {
                case FitType.Window:
                    fixWindowButton.IsChecked = true;
                    fixWidthButton.IsChecked = false;
                    scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    break;
                case FitType.Width:
                    fixWindowButton.IsChecked = false;
                    fixWidthButton.IsChecked = true;
                    scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    break;
                default:
                    fixWindowButton.IsChecked = false;
                    fixWidthButton.IsChecked = false;
                    scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    break;
            }
        }
        /// <summary>
        /// Binds the rectangles to the highlight ItemsControl and hides it for a null or empty
        /// list. Setting the same list instance again returns early and does not rebind.
        /// </summary>
        protected virtual void OnHightlightAreasChanged(List<Rect> oldValue, List<Rect> newValue)
        {
            WriteTrace();

            if (oldValue == newValue)
            {
                return;
            }

            hightlightItems.ItemsSource = newValue;

            if (newValue == null || newValue.Count <= 0)
            {
                hightlightItems.Visibility = Visibility.Hidden;
            }
            else
            {
                hightlightItems.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Recomputes page-control visibility from the flag and the current item count, so
        /// switching the flag on with one item still leaves the controls hidden.
        /// </summary>
        protected virtual void OnIsShowPageFeedChanged(bool oldValue, bool newValue)
        {
            bool show = false;
            if (newValue)
            {
                if (ItemsSource != null && ItemsSource.Cast<IImagePreviewItem>()?.Count() > 1)
                {
                    show = true;
                }
            }

            if (show)
            {
                pageFeedControlsGrid.Visibility = Visibility.Visible;
            }
            else
            {
                pageFeedControlsGrid.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        /// <summary>
        /// Handlers are attached on Loaded and detached on Unloaded, so each load and unload cycle
        /// adds and removes exactly one subscription.
        /// </summary>
        public PreviewControl()
        {
            InitializeComponent();
            Loaded += PreviewControl_Loaded;
            Unloaded += PreviewControl_Unloaded;
        }
        private void PreviewControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting the slider range can coerce and change its value; the raised counter makes
            // ZoomSlider_ValueChanged ignore that change.
            _zoomInitializing++;

            zoomSlider.Minimum = MinZoomRatio;
            zoomSlider.Maximum = MaxZoomRatio;

            scrollViewer.SizeChanged += ScrollViewer_SizeChanged;

            DataObject.AddPastingHandler(currentPageTextBox, CurrentPageTextBox_OnPastingEvnetHandler);

            _zoomInitializing--;

            // Runs after the template is applied, so the scroll viewer's size and scrollbar parts
            // are available for the first base computation.
            InitializeZoomRatio();
        }
        private void PreviewControl_Unloaded(object sender, RoutedEventArgs e)
        {
            scrollViewer.SizeChanged -= ScrollViewer_SizeChanged;

            DataObject.RemovePastingHandler(currentPageTextBox, CurrentPageTextBox_OnPastingEvnetHandler);
        }
        /// <summary>
        /// A resized viewer changes both base magnifications, so they are dropped and computed
        /// again.
        /// </summary>
        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InitializeZoomRatio();
        }

        /// <summary>
        /// Sets the canvas and the cached original size to the page's pixels (0 × 0 for null),
        /// applies the rotation angle and recomputes zoom for the new geometry.
        /// </summary>
        private void SetCanvas(IImagePreviewItem image, Rotation rotation)
        {
            WriteTrace();

            canvas.Width = _canvasOriginalWidth = image != null ? image.PixelWidth : 0;
            canvas.Height = _canvasOriginalHeight = image != null ? image.PixelHeight : 0;

            rotateTransform.Angle = RotationToAngle(rotation);

            InitializeZoomRatio();
        }

        /// <summary>
        /// Centers the viewport on the middle of rect, given in canvas coordinates. Converting
        /// through screen coordinates includes the canvas's scale and rotation transforms, so the
        /// control must be shown on screen when this is called.
        /// </summary>
        public void ScrollIntoView(Rect rect)
        {
            if (_canvasOriginalWidth == 0 || _canvasOriginalHeight == 0)
            {
                return;
            }

            Point togo = new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);

            Point ps1 = canvas.PointToScreen(togo);
            Point ps2 = scrollViewer.PointFromScreen(ps1);

            // ps2 is the target's position relative to the visible viewport; adding the current
            // offset gives its content position, and subtracting half the viewport puts it in the
            // middle.
            scrollViewer.ScrollToHorizontalOffset(ps2.X + scrollViewer.HorizontalOffset - scrollViewer.ViewportWidth / 2);
            scrollViewer.ScrollToVerticalOffset(ps2.Y + scrollViewer.VerticalOffset - scrollViewer.ViewportHeight / 2);
        }

        /// <summary>
        /// Clearing _windowBaseMagnification makes UpdateZoomRatio recompute both bases and
        /// recenter on the middle of the canvas instead of keeping the current view center.
        /// </summary>
        private void InitializeZoomRatio()
        {
            _zoomInitializing++;

            _windowBaseMagnification = null;
            UpdateZoomRatio(Fit, ZoomRatio);

            _zoomInitializing--;
        }
        /// <summary>
        /// Computes the magnification for a fit mode and ratio, stores it, writes back Fit and
        /// ZoomRatio, and scrolls. Setting those properties calls their change handlers, which can
        /// run this method again with the same values.
        /// </summary>
        private void UpdateZoomRatio(FitType fit, double zoomRatio)
        {
            double offsetX = 0;
            double offsetY = 0;
            // First pass after a reset: compute both bases and center on the middle of the canvas.
            // If the canvas has no size or the viewer has no width, the bases stay null and the
            // next call tries again.
            if (!_windowBaseMagnification.HasValue)
            {
                _windowBaseMagnification = GetMagnification(FitType.Window, 0);
                if (!_windowBaseMagnification.HasValue) // Window放不下
                {
                    return;
                }

                double width = scrollViewer.ActualWidth;
                Control barVertical = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as Control;
                if (barVertical != null)
                {
                    width -= barVertical.Width;
                }
                if (width <= 0) // Resize中
                {
                    _windowBaseMagnification = null;
                    return;
                }

                _widthBaseMagnification = width / Math.Min(_canvasOriginalWidth, _canvasOriginalHeight);
                if (_widthBaseMagnification <= 0) // Width已經放不下
                {
                    _windowBaseMagnification = null;
                    return;
                }
                _magnification = _windowBaseMagnification;
                offsetX = _canvasOriginalWidth / 2;
                offsetY = _canvasOriginalHeight / 2;
            }
            else
            {
                // Later passes: the viewport center divided by the old magnification gives the
                // point in unscaled canvas units. Example: offset 200, viewport 400 and
                // magnification 2 give (200 + 200) / 2 = 200.
                offsetX = (scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth / 2) / _magnification.Value;
                offsetY = (scrollViewer.VerticalOffset + scrollViewer.ViewportHeight / 2) / _magnification.Value;
            }
            // A missing, non-positive or infinite magnification restores the previous scale and
            // returns, so Fit, ZoomRatio and the transform stay unchanged.
            Double? oldMagnification = _magnification;
            _magnification = GetMagnification(fit, zoomRatio);
            if (!_magnification.HasValue || _magnification.Value <= 0 || Double.IsInfinity(_magnification.Value) || Double.IsNegativeInfinity(_magnification.Value))
            {
                _magnification = oldMagnification;
                return;
            }

            // Setting Fit calls OnFitTypeChanged only when the mode actually changes, for example
            // when the wheel or zoom buttons switch Window or Width back to Ratio.
            Fit = fit;
            if (Fit == FitType.Width)
            {
                // Inverse of the Ratio formula in GetMagnification. Example: window base 0.5,
                // width base 1.0 and magnification 1.0 give (0.5 × 3) / (4 − 0.5) + 1 ≈ 1.43.
                ZoomRatio = (_magnification.Value - _windowBaseMagnification.Value) * (MaxZoomRatio - MinZoomRatio) / (_widthBaseMagnification.Value * MaxZoomRatio - _windowBaseMagnification.Value) + MinZoomRatio;
            }
            else if (Fit == FitType.Window)
            {
                // Window fit always reports the minimum ratio, because it equals the window base
                // magnification.
                ZoomRatio = MinZoomRatio;
            }
            else
            {
                ZoomRatio = zoomRatio;
            }
            scaleTransform.ScaleX = _magnification.Value;
            scaleTransform.ScaleY = _magnification.Value;

            if (Fit == FitType.Width)
            {
                scrollViewer.ScrollToHorizontalOffset(0);
                scrollViewer.ScrollToVerticalOffset(0);
            }
            else
            {
                // Scrolls so the stored canvas point is centered again. Example: point 200 at new
                // magnification 3 in a 400-wide viewport gives 600 − 200 = 400.
                scrollViewer.ScrollToHorizontalOffset(offsetX * _magnification.Value - scrollViewer.ViewportWidth / 2);
                scrollViewer.ScrollToVerticalOffset(offsetY * _magnification.Value - scrollViewer.ViewportHeight / 2);
            }
        }
        /// <summary>
        /// Returns the scale for a mode; null when a fit mode has no canvas size. Ratio mode reads
        /// both cached bases, so it must run only after UpdateZoomRatio has set them.
        /// </summary>
        private double? GetMagnification(FitType fit, double zoomRatio)
        {
            if (fit == FitType.Ratio)
            {
                zoomRatio = Math.Min(Math.Max(zoomRatio, MinZoomRatio), MaxZoomRatio);

                // Linear map from ratio 1–4 onto window base up to four times the width base.
                // Example: window base 0.5, width base 1.0 and ratio 2.5 give 1.5 × 3.5 / 3 + 0.5
                // = 2.25.
                return (zoomRatio - MinZoomRatio) * (_widthBaseMagnification.Value * MaxZoomRatio - _windowBaseMagnification.Value) / (MaxZoomRatio - MinZoomRatio) + _windowBaseMagnification.Value;
            }
            else
            {
                if (_canvasOriginalWidth == 0 || _canvasOriginalHeight == 0)
                {
                    return null;
                }

                double w, h;
                // Quarter-turn rotations swap the sides, so fitting uses the size the page takes
                // on screen.
                if (Rotation == Rotation.Rotate0 || Rotation == Rotation.Rotate180)
                {
                    w = _canvasOriginalWidth;
                    h = _canvasOriginalHeight;
                }
                else
                {
                    w = _canvasOriginalHeight;
                    h = _canvasOriginalWidth;
                }

                if (fit == FitType.Window)
                {
                    // Adding 10% to each side leaves a margin. Example: an 800 × 600 viewer and a
                    // 1000 × 2000 page give min(800/1100, 600/2200) ≈ 0.27.
                    w *= 1.1;
                    h *= 1.1;

                    return Math.Min(scrollViewer.ActualWidth / w, scrollViewer.ActualHeight / h);
                }
                else
                {
                    double offset = 0;
                    // Compares aspect ratios without dividing: true when the viewer is wider than
                    // the page, and then the vertical scrollbar width is subtracted from the
                    // available width.
                    if (scrollViewer.ActualWidth * _canvasOriginalHeight > scrollViewer.ActualHeight * _canvasOriginalWidth)
                    {
                        Control barVertical = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as Control;
                        if (barVertical != null)
                        {
                            offset = barVertical.Width;
                        }
                    }
                    return (scrollViewer.ActualWidth - offset) / w;
                }
            }
        }

        /// <summary>
        /// Decrementing goes through the SelectedIndex setter, which selects the item and updates
        /// the buttons.
        /// </summary>
        private void PrevImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedIndex > 0)
            {
                SelectedIndex--;
            }
        }
        private void NextImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (ItemsSource != null && SelectedIndex < ItemsSource.Cast<IImagePreviewItem>().Count() - 1)
            {
                SelectedIndex++;
            }
        }

        /// <summary>
        /// Each notch adds or subtracts one step, clamped to 1–4, and always zooms in Ratio mode.
        /// Example: 3.95 + 0.1 = 4.05 clamps to 4.0. Marking the event handled stops the scroll
        /// viewer from also scrolling.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double zoomRatio = ZoomRatio + (e.Delta > 0 ? ZoomWheelStep : -ZoomWheelStep);
            zoomRatio = Math.Min(Math.Max(zoomRatio, MinZoomRatio), MaxZoomRatio);
            if (ZoomRatio != zoomRatio)
            {
                UpdateZoomRatio(FitType.Ratio, zoomRatio);
            }
            e.Handled = true;
        }

        private Point LastPoint { get; set; }

        /// <summary>
        /// Drag panning: the content follows the pointer, so the offset moves opposite to the
        /// mouse. Example: X going from 100 to 130 gives −30, scrolling 30 units left. Each offset
        /// is clamped to its scrollbar's range.
        /// </summary>
        private void MoveScrollBar(Point lastPoint, Point newPoint)
        {
            ScrollBar barHorizontal = scrollViewer.Template.FindName("PART_HorizontalScrollBar", scrollViewer) as ScrollBar;
            if (barHorizontal != null && barHorizontal.IsEnabled)
            {
                double x = lastPoint.X - newPoint.X;

                scrollViewer.ScrollToHorizontalOffset(Math.Min(barHorizontal.Maximum, Math.Max(barHorizontal.Minimum, barHorizontal.Value + x)));
            }

            ScrollBar barVertical = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
            if (barVertical != null && barVertical.IsEnabled)
            {
                double y = lastPoint.Y - newPoint.Y;
                scrollViewer.ScrollToVerticalOffset(Math.Min(barVertical.Maximum, Math.Max(barVertical.Minimum, barVertical.Value + y)));
            }
        }
        /// <summary>
        /// Starts a drag unless the press is on an enabled scrollbar, which then handles it itself.
        /// It needs at least one enabled scrollbar, then captures the mouse so moves outside the
        /// viewer still arrive, and shows the closed-hand cursor.
        /// </summary>
        private void ScrollViewer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            bool trans = false;
            ScrollBar barVertical = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
            if (barVertical != null && barVertical.IsEnabled)
            {
                if (VisualTreeHelper.HitTest(barVertical, Mouse.GetPosition(barVertical)) != null)
                {
                    return;
                }
                trans = true;
            }

            bool zoom = false;
            ScrollBar barHorizontal = scrollViewer.Template.FindName("PART_HorizontalScrollBar", scrollViewer) as ScrollBar;
            if (barHorizontal != null && barHorizontal.IsEnabled)
            {
                if (VisualTreeHelper.HitTest(barHorizontal, Mouse.GetPosition(barHorizontal)) != null)
                {
                    return;
                }
                zoom = true;
            }

            if (!trans && !zoom)
            {
                return;
            }

            LastPoint = Mouse.GetPosition(scrollViewer);
            scrollViewer.CaptureMouse();
            Mouse.OverrideCursor = new Cursor(Application.GetResourceStream(new Uri("../Resources/cur_hand_close.cur", UriKind.Relative)).Stream);
        }
        /// <summary>
        /// While dragging, pans by the movement since the last event. Otherwise it shows the
        /// open-hand cursor only when some scrollbar is enabled and the pointer is not over one.
        /// </summary>
        private void ScrollViewer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (scrollViewer.IsMouseCaptured)
            {
                Point v = Mouse.GetPosition(scrollViewer);

                MoveScrollBar(LastPoint, v);
                LastPoint = v;
            }
            else
            {
                bool trans = false;
                bool ontrans = false;
                ScrollBar barVertical = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
                if (barVertical != null && barVertical.IsEnabled)
                {
                    if (VisualTreeHelper.HitTest(barVertical, Mouse.GetPosition(barVertical)) != null)
                    {
                        ontrans = true;
                    }
                    trans = true;
                }

                bool zoom = false;
                bool onzoom = false;
                ScrollBar barHorizontal = scrollViewer.Template.FindName("PART_HorizontalScrollBar", scrollViewer) as ScrollBar;
                if (barHorizontal != null && barHorizontal.IsEnabled)
                {
                    if (VisualTreeHelper.HitTest(barHorizontal, Mouse.GetPosition(barHorizontal)) != null)
                    {
                        onzoom = true;
                    }
                    zoom = true;
                }

                if ((!trans && !zoom) || (ontrans || onzoom))
                {
                    Mouse.OverrideCursor = null;
                    return;
                }

                Mouse.OverrideCursor = new Cursor(Application.GetResourceStream(new Uri("../Resources/cur_hand_open.cur", UriKind.Relative)).Stream);
            }
        }
        /// <summary>
        /// OverrideCursor applies to the whole application, so it is cleared when the pointer
        /// leaves the viewer.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Applies the last bit of movement before ending the drag and releasing the capture taken
        /// in PreviewMouseDown.
        /// </summary>
        private void ScrollViewer_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (scrollViewer.IsMouseCaptured)
            {
                MoveScrollBar(LastPoint, Mouse.GetPosition(scrollViewer));
                LastPoint = new Point(0, 0);
                Mouse.OverrideCursor = null;
                scrollViewer.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Checking the button fits the window. Unchecking it returns to Ratio mode only when the
        /// zoom is above the minimum, because at the minimum OnZoomRatioChanged would switch
        /// straight back to Window.
        /// </summary>
        private void FixWindowButton_Click(object sender, RoutedEventArgs e)
        {
            if (fixWindowButton?.IsChecked == true)
            {
                Fit = FitType.Window;
                return;
            }

            if (this.ZoomRatio != this.MinZoomRatio)
            {
                Fit = FitType.Ratio;
                return;
            }

            if (this.fixWindowButton != null)
            {
                //已经是最小倍数时，无法改变填充模式，禁止操作
                this.fixWindowButton.IsChecked = true;
            }
        }
        private void FixWidthButton_Click(object sender, RoutedEventArgs e)
        {
            if (fixWidthButton?.IsChecked == true)
            {
                Fit = FitType.Width;
                return;
            }

            Fit = FitType.Ratio;
        }

        /// <summary>
        /// Zooms in Ratio mode by one step, clamped to 1–4; at a limit the clamped value equals the
        /// current one and nothing happens.
        /// </summary>
        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            double zoomRatio = ZoomRatio - ZoomStep;
            zoomRatio = Math.Min(Math.Max(zoomRatio, MinZoomRatio), MaxZoomRatio);
            if (ZoomRatio != zoomRatio)
            {
                UpdateZoomRatio(FitType.Ratio, zoomRatio);
            }
        }
        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            double zoomRatio = ZoomRatio + ZoomStep;
            zoomRatio = Math.Min(Math.Max(zoomRatio, MinZoomRatio), MaxZoomRatio);
            if (ZoomRatio != zoomRatio)
            {
                UpdateZoomRatio(FitType.Ratio, zoomRatio);
            }
        }
        /// <summary>
        /// Reacts only to user changes of the slider: changes during initialization, and changes
        /// where the slider already matches ZoomRatio (set by OnZoomRatioChanged), are ignored so
        /// they do not loop.
        /// </summary>
        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            WriteTrace();

            if (_zoomInitializing > 0)
            {
                return;
            }

            if (e.OldValue != e.NewValue && e.NewValue != ZoomRatio)
            {
                UpdateZoomRatio(FitType.Ratio, e.NewValue);
            }
        }

        /// <summary>
        /// Clearing the box on focus raises TextChanged with empty text; parsing fails, so the
        /// selection stays as it was.
        /// </summary>
        private void CurrentPageTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).Text = "";
        }
        /// <summary>
        /// Leaving the box empty restores the current page number, which is 0 when nothing has been
        /// selected.
        /// </summary>
        private void CurrentPageTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (string.IsNullOrEmpty(tb.Text))
            {
                tb.Text = (SelectedIndex + 1).ToString();
            }
        }
        /// <summary>
        /// Builds the text as it would be after typing: removes the selected span, then inserts the
        /// typed characters at the caret. Input is rejected unless the result parses to a page
        /// number from 1 to ItemsCount. Example with 12 pages: "1" followed by "3" gives 13 and is
        /// rejected.
        /// </summary>
        private void CurrentPageTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            bool normalizable = false;

            int selectionStart = textBox.SelectionStart;
            int selectionLength = textBox.SelectionLength;
            int caretIndex = textBox.CaretIndex;

            string text = textBox.Text.Substring(0, selectionStart);
            text = text + textBox.Text.Substring(selectionStart + selectionLength);

            int currentPageNumber = 0;
            normalizable = int.TryParse(text.Substring(0, textBox.CaretIndex) + e.Text + text.Substring(caretIndex), out currentPageNumber);
            if (normalizable)
            {
                if ((currentPageNumber <= 0) || (currentPageNumber > ItemsCount))
                {
                    normalizable = false;
                }
            }
            e.Handled = !normalizable;
        }
        /// <summary>
        /// Any parseable text jumps to that page; numbers outside the range just clear the box and
        /// disable navigation through the SelectedIndex setter.
        /// </summary>
        private void CurrentPageTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int input;
            if (int.TryParse((sender as TextBox).Text, out input))
            {
                SelectedIndex = input - 1;
            }
        }
        /// <summary>
        /// Applies the same page-number check as PreviewTextInput to pasted text and cancels the
        /// paste when it fails. Null clipboard text adds nothing to the concatenation.
        /// </summary>
        private void CurrentPageTextBox_OnPastingEvnetHandler(object sender, DataObjectPastingEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            string text = e.DataObject.GetData(typeof(string)) as string;
            bool normalizable = false;

            int selectionStart = textBox.SelectionStart;
            int selectionLength = textBox.SelectionLength;
            int caretIndex = textBox.CaretIndex;
            string str = textBox.Text.Substring(0, selectionStart);
            str = str + textBox.Text.Substring(selectionStart + selectionLength);

            int currentPageNumber = 0;
            normalizable = int.TryParse(str.Substring(0, textBox.CaretIndex) + text + str.Substring(caretIndex), out currentPageNumber);
            if (normalizable)
            {
                if ((currentPageNumber <= 0) || (currentPageNumber > ItemsCount))
                {
                    normalizable = false;
                }
            }

            if (!normalizable)
            {
                e.CancelCommand();
            }
        }

        #region Event
        public delegate void PreviewControlEventHandler(object sender, PreviewControlEventArgs e);
        /// <summary>
        /// OldValue and NewValue are typed as object so one argument type serves both
        /// SelectionChanged (preview items) and RotationChanged (Rotation values).
        /// </summary>
        public class PreviewControlEventArgs : EventArgs
        {
            public object OldValue { set; get; }
            public object NewValue { set; get; }
        }
        public delegate void UpdateImageSourceEventHandler(UpdateImageSourceEventArgs e);
        /// <summary>
        /// Argument for OnUpdateImageSource: names the item whose bitmap changed, so the image is
        /// refreshed only if that item is selected.
        /// </summary>
        public class UpdateImageSourceEventArgs : EventArgs
        {
            public IImagePreviewItem Item { set; get; }
        }
        #endregion
    }
}
