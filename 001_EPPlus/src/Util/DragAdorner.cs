/*
 * Draws a half-transparent picture over an ImageEditView while it is dragged. The constructor
 * finds the adorner layer of the given visual and adds itself at once. Callers move the picture by
 * setting CurrentPoint, and because both dependency properties are registered with AffectsRender,
 * each change runs OnRender again. Detach takes it off the layer, and the isAttached flag means
 * repeated Attach or Detach calls do nothing.
 */
using EPPlus.UI;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EPPlus.Util
{
    internal class DragAdorner : Adorner
    {
        /// <summary>
        /// Pointer position, added to Offset in OnRender; AffectsRender makes every assignment
        /// schedule a redraw.
        /// </summary>
        public static readonly DependencyProperty CurrentPointProperty =
            DependencyProperty.Register(
                "CurrentPoint",
                typeof(Point),
                typeof(DragAdorner),
                new FrameworkPropertyMetadata(default(Point), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register(
                "Offset",
                typeof(Point),
                typeof(DragAdorner),
                new FrameworkPropertyMetadata(default(Point), FrameworkPropertyMetadataOptions.AffectsRender));

        private AdornerLayer layer;
        private bool isAttached;
        private ImageBrush imageBrush = new ImageBrush();

        public DragAdorner(System.Windows.Media.Visual visual,
            UIElement adornedElement, Point point, Point offset)
            : base(adornedElement)
        {
            // GetAdornerLayer returns null when no adorner layer exists above the visual; Attach
            // and Detach then do nothing.
            this.layer = AdornerLayer.GetAdornerLayer(visual);
            this.CurrentPoint = point;
            this.Offset = offset;

            this.Attach();
        }

        public Point CurrentPoint
        {
            get { return (Point)GetValue(CurrentPointProperty); }
            set { SetValue(CurrentPointProperty, value); }
        }

        public Point Offset
        {
            get { return (Point)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public void Attach()
        {
            if (layer != null && !isAttached)
            {
                this.layer.Add(this);
                this.isAttached = true;
            }
        }

        public void Detach()
        {
            if (this.layer != null && this.isAttached)
            {
                this.layer.Remove(this);
                this.isAttached = false;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Point currentPoint = new Point(this.CurrentPoint.X + this.Offset.X,
                                           this.CurrentPoint.Y + this.Offset.Y);

            // Drawing happens only when the adorned element is an ImageEditView whose
            // TemplatePhoto has an image path; in every other case the render is empty.
            var temp = this.AdornedElement as ImageEditView;

            if (temp?.TemplatePhoto?.imagepath == null) return;
            var minSize = temp.IMAGE_SCALE_MIN;

            // The rectangle's top-left lies half the element's size beyond the offset pointer, and
            // the view's MinItemSize gives its size. For example, pointer (10,20), offset (0,0)
            // and a 200x100 element put the corner at (110,70).
            Rect rectangle = new Rect(currentPoint.X + AdornedElement.RenderSize.Width / 2,
                                      currentPoint.Y + AdornedElement.RenderSize.Height / 2,
                                      temp.MinItemSize.Width, temp.MinItemSize.Height);

            // The bitmap is loaded on the first render and reused after that. The path must be
            // absolute for the Uri constructor to accept it.
            if (imageBrush.ImageSource == null)
            {
                imageBrush.ImageSource = new BitmapImage(new Uri(temp.TemplatePhoto.imagepath, UriKind.Absolute));
                imageBrush.Opacity = 0.5d;
            }

            drawingContext.DrawRectangle(imageBrush, null, rectangle);
        }
    }
}
