using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EPPlus.UI
{
    /// <summary>
    /// The handles of a selected edit view item: a frame, four resize thumbs (ResizeThumb_LT, _RT,
    /// _LB, _RB), a rotate thumb and the photo drag handle. The handles keep their screen size
    /// whatever the zoom: the adorner is laid out at the item's size on screen and turned with the
    /// item. The thumbs take the item's own styles (ResizeThumbStyle, RotateThumbStyle,
    /// DragThumbTemplate), whose handlers are the item's.
    /// </summary>
    public class CustomViewAdorner : Adorner
    {
        /// <summary>
        /// Set on an EditViewItemBase: true shows its handles, false removes them.
        /// </summary>
        public static readonly DependencyProperty IsShownProperty =
            DependencyProperty.RegisterAttached("IsShown", typeof(bool), typeof(CustomViewAdorner),
                new FrameworkPropertyMetadata(false, OnIsShownChanged));

        public static bool GetIsShown(DependencyObject element)
        {
            return (bool)element.GetValue(IsShownProperty);
        }

        public static void SetIsShown(DependencyObject element, bool value)
        {
            element.SetValue(IsShownProperty, value);
        }

        private const double ThumbSize = 10;
        private const double DragHandleSize = 24;

        private static readonly DependencyProperty AdornerProperty =
            DependencyProperty.RegisterAttached("Adorner", typeof(CustomViewAdorner), typeof(CustomViewAdorner));

        private readonly EditViewItemBase _item;
        private readonly Canvas _canvas = new Canvas();
        private readonly Rectangle _frame = new Rectangle { Stroke = Brushes.Gray, StrokeThickness = 1, IsHitTestVisible = false };
        private readonly Thumb[] _resizeThumbs;
        private readonly Thumb _rotateThumb;
        private readonly Line _rotateLine = new Line { Stroke = Brushes.Gray, StrokeThickness = 1, IsHitTestVisible = false };
        private readonly Control _dragHandle;

        /// <summary>
        /// The edit view item whose handle (or an element inside the handle's template) this is;
        /// null for any other element.
        /// </summary>
        public static UIElement GetAdornedElementFromTemplateChild(FrameworkElement templateChild)
        {
            DependencyObject current = templateChild;
            while (current != null && !(current is CustomViewAdorner))
            {
                current = VisualTreeHelper.GetParent(current);
            }
            return (current as CustomViewAdorner)?.AdornedElement;
        }

        private static void OnIsShownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as EditViewItemBase;
            if (item == null)
            {
                return;
            }
            var adorner = (CustomViewAdorner)item.GetValue(AdornerProperty);
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(item);
            if ((bool)e.NewValue && adorner == null && layer != null)
            {
                adorner = new CustomViewAdorner(item);
                layer.Add(adorner);
                item.SetValue(AdornerProperty, adorner);
            }
            else if (!(bool)e.NewValue && adorner != null)
            {
                adorner.Detach();
                AdornerLayer.GetAdornerLayer(item)?.Remove(adorner);
                item.ClearValue(AdornerProperty);
            }
        }

        private CustomViewAdorner(EditViewItemBase item) : base(item)
        {
            _item = item;

            _canvas.Children.Add(_frame);
            _canvas.Children.Add(_rotateLine);
            _resizeThumbs = new[]
            {
                CreateThumb("ResizeThumb_LT", "ResizeThumbStyle"),
                CreateThumb("ResizeThumb_RT", "ResizeThumbStyle"),
                CreateThumb("ResizeThumb_LB", "ResizeThumbStyle"),
                CreateThumb("ResizeThumb_RB", "ResizeThumbStyle"),
            };
            _rotateThumb = CreateThumb("RotateThumb", "RotateThumbStyle");
            _dragHandle = new Control { Template = item.Resources["DragThumbTemplate"] as ControlTemplate };
            _canvas.Children.Add(_dragHandle);
            AddVisualChild(_canvas);

            _item.AllowedActionChanged += Item_Changed;
            DependencyPropertyDescriptor.FromProperty(EditViewItemBase.DragThumbVisibilityProperty, typeof(EditViewItemBase))
                .AddValueChanged(_item, Item_Changed);
            UpdateHandles();
        }

        private Thumb CreateThumb(string name, string styleKey)
        {
            var face = new FrameworkElementFactory(typeof(Rectangle));
            face.SetValue(Shape.FillProperty, Brushes.White);
            face.SetValue(Shape.StrokeProperty, Brushes.Gray);
            var thumb = new Thumb
            {
                Name = name,
                Style = _item.Resources[styleKey] as Style,
                Template = new ControlTemplate(typeof(Thumb)) { VisualTree = face },
                Width = ThumbSize,
                Height = ThumbSize,
            };
            _canvas.Children.Add(thumb);
            return thumb;
        }

        private void Detach()
        {
            _item.AllowedActionChanged -= Item_Changed;
            DependencyPropertyDescriptor.FromProperty(EditViewItemBase.DragThumbVisibilityProperty, typeof(EditViewItemBase))
                .RemoveValueChanged(_item, Item_Changed);
        }

        private void Item_Changed(object sender, System.EventArgs e)
        {
            UpdateHandles();
        }

        private void UpdateHandles()
        {
            bool canResize = _item.ResizeThumbVisibility == Visibility.Visible && (_item.CanScaleUp || _item.CanScaleDown);
            foreach (Thumb thumb in _resizeThumbs)
            {
                thumb.Visibility = canResize ? Visibility.Visible : Visibility.Collapsed;
            }
            _rotateThumb.Visibility = _item.CanRotate ? Visibility.Visible : Visibility.Collapsed;
            _rotateLine.Visibility = _rotateThumb.Visibility;
            _dragHandle.Visibility = _item.DragThumbVisibility;
            InvalidateArrange();
        }

        /// <summary>
        /// The item's size on screen.
        /// </summary>
        private Size VisualSize
        {
            get
            {
                double scale = _item.GetVisualScaleForAdorner();
                return new Size(_item.ActualWidth * scale, _item.ActualHeight * scale);
            }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _canvas;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _canvas.Measure(VisualSize);
            return VisualSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = VisualSize;
            _frame.Width = size.Width;
            _frame.Height = size.Height;
            Place(_resizeThumbs[0], 0, 0);
            Place(_resizeThumbs[1], size.Width, 0);
            Place(_resizeThumbs[2], 0, size.Height);
            Place(_resizeThumbs[3], size.Width, size.Height);

            double lineTop = -_item.RotateLineHeight;
            Place(_rotateThumb, size.Width / 2, lineTop);
            _rotateLine.X1 = _rotateLine.X2 = size.Width / 2;
            _rotateLine.Y1 = lineTop;
            _rotateLine.Y2 = 0;

            _dragHandle.Width = DragHandleSize;
            _dragHandle.Height = DragHandleSize;
            Place(_dragHandle, size.Width / 2, size.Height / 2);

            _canvas.Arrange(new Rect(size));
            return size;
        }

        private static void Place(FrameworkElement element, double centerX, double centerY)
        {
            Canvas.SetLeft(element, centerX - element.Width / 2);
            Canvas.SetTop(element, centerY - element.Height / 2);
        }

        /// <summary>
        /// Places the adorner over the item's centre, turned by the item's angle but not scaled
        /// with the zoom.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            Size size = VisualSize;
            Point center = transform.Transform(new Point(_item.ActualWidth / 2, _item.ActualHeight / 2));
            var result = new TransformGroup();
            result.Children.Add(new TranslateTransform(-size.Width / 2, -size.Height / 2));
            result.Children.Add(new RotateTransform(_item.RotateAngle));
            result.Children.Add(new TranslateTransform(center.X, center.Y));
            return result;
        }
    }
}
