using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ScanManager
{
    /// <summary>
    /// Shows an InsertionCursor bar on one edge of an item container while a page is dragged over
    /// it. The adorner adds itself to the container's adorner layer; Detach removes it.
    /// </summary>
    public class InsertionAdorner : Adorner
    {
        private readonly InsertionCursor cursor;
        private readonly AdornerLayer layer;

        public InsertionAdorner(FrameworkElement adornedElement, bool showAfter, Orientation orientation)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            cursor = new InsertionCursor(orientation, showAfter);
            AddVisualChild(cursor);
            layer = AdornerLayer.GetAdornerLayer(adornedElement);
            layer?.Add(this);
        }

        public void Detach()
        {
            layer?.Remove(this);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return cursor;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            cursor.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            cursor.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
