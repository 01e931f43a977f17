using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ScanManager
{
    /// <summary>
    /// Half-transparent ghost that follows the cursor over an ItemsControl while pages are dragged:
    /// either a copy of the dragged item, or an icon with a text (the number of selected pages).
    /// The caller adds it to the adorner layer and moves it through LeftOffset and TopOffset.
    /// </summary>
    public class DragAdorner : Adorner
    {
        private readonly UIElement ghost;
        private readonly Point offset;
        private double left;
        private double top;

        /// <summary>
        /// Ghost of an icon and a text; offset is where the pointer grabbed the item.
        /// </summary>
        public DragAdorner(ItemsControl owner, BitmapImage image, string text, double opacity, Point offset)
            : base(owner)
        {
            var panel = new Grid();
            panel.Children.Add(new Image { Source = image, Stretch = Stretch.None });
            panel.Children.Add(new TextBlock { Text = text, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center });
            ghost = panel;
            Init(opacity);
            this.offset = offset;
        }

        /// <summary>
        /// Ghost of the dragged item, painted from the item itself.
        /// </summary>
        public DragAdorner(ItemsControl owner, ListBoxItem item, double opacity, Point offset)
            : base(owner)
        {
            ghost = new Rectangle
            {
                Width = item.RenderSize.Width,
                Height = item.RenderSize.Height,
                Fill = new VisualBrush(item),
            };
            Init(opacity);
            this.offset = offset;
        }

        private void Init(double opacity)
        {
            ghost.Opacity = opacity;
            IsHitTestVisible = false;
            AddVisualChild(ghost);
        }

        public double LeftOffset
        {
            get { return left; }
            set { left = value - offset.X; UpdatePosition(); }
        }

        public double TopOffset
        {
            get { return top; }
            set { top = value - offset.Y; UpdatePosition(); }
        }

        private void UpdatePosition()
        {
            (Parent as AdornerLayer)?.Update(AdornedElement);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return ghost;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            ghost.Measure(constraint);
            return ghost.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            ghost.Arrange(new Rect(ghost.DesiredSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(left, top));
            return result;
        }
    }
}
