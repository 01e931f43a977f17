// Stand-in for CodePlex.VirtualizingWrapPanel (outside library, not served by a registry).
// An items-host panel that lays its items out left to right, wrapping into rows, and scrolls
// vertically (IScrollInfo, so ExtentHeight is the height of all rows). It realizes every item
// instead of only the visible ones.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CodePlex.VirtualizingWrapPanel
{
    /// <summary>
    /// Lays items out in rows: measure and arrange both measure each child at unbounded size and
    /// start a new row when a child would pass the width, so children 120 wide in a width of 300
    /// give rows of two. Measure creates containers only for items past the current child count,
    /// and any change to the items removes all children so the next measure rebuilds them. A
    /// TranslateTransform applies the vertical offset, clamped between zero and extent height minus
    /// viewport height. Horizontal moves do nothing, and MakeVisible returns the rectangle without
    /// scrolling.
    /// </summary>
    public class VirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
    {
        private Size _extent = new Size(0, 0);
        private Size _viewport = new Size(0, 0);
        private Point _offset;
        private readonly TranslateTransform _transform = new TranslateTransform();

        public VirtualizingWrapPanel()
        {
            RenderTransform = _transform;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var itemsControl = ItemsControl.GetItemsOwner(this);
            int count = itemsControl == null ? 0 : itemsControl.Items.Count;
            var generator = ItemContainerGenerator;
            if (generator != null && count > InternalChildren.Count)
            {
                var start = generator.GeneratorPositionFromIndex(InternalChildren.Count);
                using (generator.StartAt(start, GeneratorDirection.Forward, true))
                {
                    for (int i = InternalChildren.Count; i < count; i++)
                    {
                        bool isNew;
                        var child = (UIElement)generator.GenerateNext(out isNew);
                        AddInternalChild(child);
                        generator.PrepareItemContainer(child);
                    }
                }
            }

            double width = double.IsInfinity(availableSize.Width) ? double.MaxValue : availableSize.Width;
            double x = 0, y = 0, rowHeight = 0, maxWidth = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var size = child.DesiredSize;
                if (x > 0 && x + size.Width > width)
                {
                    y += rowHeight;
                    x = 0;
                    rowHeight = 0;
                }
                x += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
                maxWidth = Math.Max(maxWidth, x);
            }
            UpdateScrollInfo(new Size(maxWidth, y + rowHeight), availableSize);
            return new Size(double.IsInfinity(availableSize.Width) ? maxWidth : availableSize.Width,
                            double.IsInfinity(availableSize.Height) ? y + rowHeight : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0, y = 0, rowHeight = 0;
            foreach (UIElement child in InternalChildren)
            {
                var size = child.DesiredSize;
                if (x > 0 && x + size.Width > finalSize.Width)
                {
                    y += rowHeight;
                    x = 0;
                    rowHeight = 0;
                }
                child.Arrange(new Rect(new Point(x, y), size));
                x += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
            }
            UpdateScrollInfo(new Size(_extent.Width, y + rowHeight), finalSize);
            return finalSize;
        }

        protected override void OnItemsChanged(object sender, System.Windows.Controls.Primitives.ItemsChangedEventArgs args)
        {
            base.OnItemsChanged(sender, args);
            RemoveInternalChildRange(0, InternalChildren.Count);
            InvalidateMeasure();
        }

        private void UpdateScrollInfo(Size extent, Size viewport)
        {
            if (extent != _extent || viewport != _viewport)
            {
                _extent = extent;
                _viewport = viewport;
                SetVerticalOffset(_offset.Y);
                ScrollOwner?.InvalidateScrollInfo();
            }
        }

        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        public double ExtentWidth { get { return _extent.Width; } }
        public double ExtentHeight { get { return _extent.Height; } }
        public double ViewportWidth { get { return _viewport.Width; } }
        public double ViewportHeight { get { return _viewport.Height; } }
        public double HorizontalOffset { get { return _offset.X; } }
        public double VerticalOffset { get { return _offset.Y; } }
        public ScrollViewer ScrollOwner { get; set; }

        public void SetHorizontalOffset(double offset) { }

        public void SetVerticalOffset(double offset)
        {
            double max = Math.Max(0, _extent.Height - _viewport.Height);
            if (double.IsInfinity(max) || double.IsNaN(max))
            {
                max = 0;
            }
            _offset.Y = Math.Max(0, Math.Min(offset, max));
            _transform.Y = -_offset.Y;
            ScrollOwner?.InvalidateScrollInfo();
        }

        public void LineUp() { SetVerticalOffset(VerticalOffset - 16); }
        public void LineDown() { SetVerticalOffset(VerticalOffset + 16); }
        public void PageUp() { SetVerticalOffset(VerticalOffset - ViewportHeight); }
        public void PageDown() { SetVerticalOffset(VerticalOffset + ViewportHeight); }
        public void MouseWheelUp() { SetVerticalOffset(VerticalOffset - 48); }
        public void MouseWheelDown() { SetVerticalOffset(VerticalOffset + 48); }
        public void LineLeft() { }
        public void LineRight() { }
        public void PageLeft() { }
        public void PageRight() { }
        public void MouseWheelLeft() { }
        public void MouseWheelRight() { }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }
    }
}
