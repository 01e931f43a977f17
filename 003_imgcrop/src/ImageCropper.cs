using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

// The control's look (Themes/Generic.xaml) is in this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace imgcrop
{
    /// <summary>
    /// Shows a picture turned by quarter turns (Rotation) and by a small straightening angle
    /// (Angle), with a crop frame the user drags by its corners or moves as a whole. The frame
    /// can keep a ratio (KeepAspect, AspectRatio = height / width in the picture's own pixels,
    /// 0 = free). GetCroppedParameter gives the frame in the picture's pixels.
    /// The picture is CropImage; its default style binds it to the DataContext's CropImage.
    /// </summary>
    [TemplatePart(Name = "PART_Canvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_Image", Type = typeof(Image))]
    [TemplatePart(Name = "PART_Shade", Type = typeof(Path))]
    [TemplatePart(Name = "PART_Frame", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Move", Type = typeof(Thumb))]
    public class ImageCropper : Control
    {
        private const double MinFrameSize = 8; // on screen
        private const double MaxAngle = 45;

        private Canvas canvas;
        private Image image;
        private Path shade;
        private FrameworkElement frameElement;
        private readonly Thumb[] corners = new Thumb[4]; // top left, top right, bottom right, bottom left

        /// <summary>
        /// The frame in the picture turned by Rotation (box of RotatedWidth x RotatedHeight
        /// picture pixels); the straightening angle turns the picture inside this box.
        /// </summary>
        private Rect frame = Rect.Empty;
        private double scale = 1;
        private Point boxOrigin;

        static ImageCropper()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageCropper), new FrameworkPropertyMetadata(typeof(ImageCropper)));
        }

        public static readonly DependencyProperty CropImageProperty = DependencyProperty.Register(
            nameof(CropImage), typeof(CropImage), typeof(ImageCropper),
            new FrameworkPropertyMetadata(null, (d, e) => ((ImageCropper)d).Reset()));

        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register(
            nameof(Rotation), typeof(Rotation), typeof(ImageCropper),
            new FrameworkPropertyMetadata(Rotation.Rotate0, (d, e) => ((ImageCropper)d).ResetFrame()));

        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register(
            nameof(Angle), typeof(double), typeof(ImageCropper),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ImageCropper)d).Arrange(), (d, v) => Math.Max(-MaxAngle, Math.Min(MaxAngle, (double)v))));

        public static readonly DependencyProperty KeepAspectProperty = DependencyProperty.Register(
            nameof(KeepAspect), typeof(bool), typeof(ImageCropper),
            new FrameworkPropertyMetadata(false, (d, e) => ((ImageCropper)d).ApplyAspect()));

        public static readonly DependencyProperty AspectRatioProperty = DependencyProperty.Register(
            nameof(AspectRatio), typeof(double), typeof(ImageCropper),
            new FrameworkPropertyMetadata(0.0, (d, e) => ((ImageCropper)d).ApplyAspect()));

        public CropImage CropImage
        {
            get { return (CropImage)GetValue(CropImageProperty); }
            set { SetValue(CropImageProperty, value); }
        }

        /// <summary>Quarter turns of the picture, clockwise.</summary>
        public Rotation Rotation
        {
            get { return (Rotation)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }

        /// <summary>Straightening angle in degrees, clockwise, from -45 to 45.</summary>
        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public bool KeepAspect
        {
            get { return (bool)GetValue(KeepAspectProperty); }
            set { SetValue(KeepAspectProperty, value); }
        }

        /// <summary>Height / width of the frame in the picture's pixels; 0 leaves it free.</summary>
        public double AspectRatio
        {
            get { return (double)GetValue(AspectRatioProperty); }
            set { SetValue(AspectRatioProperty, value); }
        }

        private double PixelWidth => CropImage?.PixelWidth ?? 0;
        private double PixelHeight => CropImage?.PixelHeight ?? 0;
        private bool IsQuarterTurned => Rotation == Rotation.Rotate90 || Rotation == Rotation.Rotate270;
        private double RotatedWidth => IsQuarterTurned ? PixelHeight : PixelWidth;
        private double RotatedHeight => IsQuarterTurned ? PixelWidth : PixelHeight;

        private static double Degrees(Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Rotate90: return 90;
                case Rotation.Rotate180: return 180;
                case Rotation.Rotate270: return 270;
                default: return 0;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (canvas != null)
            {
                canvas.SizeChanged -= Canvas_SizeChanged;
            }
            canvas = GetTemplateChild("PART_Canvas") as Canvas;
            image = GetTemplateChild("PART_Image") as Image;
            shade = GetTemplateChild("PART_Shade") as Path;
            frameElement = GetTemplateChild("PART_Frame") as FrameworkElement;
            if (canvas != null)
            {
                canvas.SizeChanged += Canvas_SizeChanged;
            }
            if (GetTemplateChild("PART_Move") is Thumb move)
            {
                move.DragDelta += (s, e) => MoveFrame(e.HorizontalChange / scale, e.VerticalChange / scale);
            }
            string[] names = { "PART_TopLeft", "PART_TopRight", "PART_BottomRight", "PART_BottomLeft" };
            for (int i = 0; i < corners.Length; i++)
            {
                int corner = i;
                corners[i] = GetTemplateChild(names[i]) as Thumb;
                if (corners[i] != null)
                {
                    corners[i].DragDelta += (s, e) => DragCorner(corner, e.HorizontalChange / scale, e.VerticalChange / scale);
                }
            }
            Arrange();
        }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Arrange();
        }

        /// <summary>Back to the whole picture, not straightened.</summary>
        public void Reset()
        {
            SetCurrentValue(AngleProperty, 0.0);
            ResetFrame();
        }

        private void ResetFrame()
        {
            frame = CropImage == null ? Rect.Empty : new Rect(0, 0, RotatedWidth, RotatedHeight);
            ApplyAspect();
        }

        /// <summary>
        /// The frame in the picture's pixels (not turned: the rectangle around the frame's
        /// centre that becomes the result), the quarter turns and the straightening angle. False
        /// when there is no picture.
        /// </summary>
        public bool GetCroppedParameter(ref Rect rect, ref Rotation rotation, ref double angle)
        {
            if (CropImage == null || frame.IsEmpty || frame.Width <= 0 || frame.Height <= 0)
            {
                return false;
            }
            // The frame centre, from the box centre, turned back into the picture.
            var fromCenter = new Vector(frame.X + frame.Width / 2 - RotatedWidth / 2, frame.Y + frame.Height / 2 - RotatedHeight / 2);
            var back = new Matrix();
            back.Rotate(-(Degrees(Rotation) + Angle));
            var center = back.Transform(fromCenter) + new Vector(PixelWidth / 2, PixelHeight / 2);
            double width = IsQuarterTurned ? frame.Height : frame.Width;
            double height = IsQuarterTurned ? frame.Width : frame.Height;
            rect = new Rect(center.X - width / 2, center.Y - height / 2, width, height);
            rotation = Rotation;
            angle = Angle;
            return true;
        }

        /// <summary>
        /// The bounds of rect turned by angle degrees (clockwise) about center.
        /// </summary>
        public static Rect RectRotationBoundsRect(Rect rect, double angle, Point center)
        {
            var turn = new Matrix();
            turn.RotateAt(angle, center.X, center.Y);
            var bounds = Rect.Empty;
            foreach (var corner in new[] { rect.TopLeft, rect.TopRight, rect.BottomRight, rect.BottomLeft })
            {
                bounds.Union(turn.Transform(corner));
            }
            return bounds;
        }

        /// <summary>The frame's height / width on screen, 0 when free.</summary>
        private double ShownRatio
        {
            get
            {
                if (!KeepAspect || AspectRatio <= 0)
                {
                    return 0;
                }
                return IsQuarterTurned ? 1 / AspectRatio : AspectRatio;
            }
        }

        /// <summary>
        /// With a kept ratio, the largest frame of that ratio inside the picture, centred on the
        /// current frame.
        /// </summary>
        private void ApplyAspect()
        {
            double ratio = ShownRatio;
            if (ratio > 0 && !frame.IsEmpty)
            {
                double width = Math.Min(RotatedWidth, RotatedHeight / ratio);
                double height = width * ratio;
                var center = new Point(frame.X + frame.Width / 2, frame.Y + frame.Height / 2);
                frame = Clamp(new Rect(center.X - width / 2, center.Y - height / 2, width, height));
            }
            Arrange();
        }

        /// <summary>Moves the frame to lie inside the picture, keeping its size.</summary>
        private Rect Clamp(Rect r)
        {
            double x = Math.Max(0, Math.Min(r.X, RotatedWidth - r.Width));
            double y = Math.Max(0, Math.Min(r.Y, RotatedHeight - r.Height));
            return new Rect(x, y, r.Width, r.Height);
        }

        private void MoveFrame(double dx, double dy)
        {
            if (frame.IsEmpty)
            {
                return;
            }
            frame = Clamp(new Rect(frame.X + dx, frame.Y + dy, frame.Width, frame.Height));
            Arrange();
        }

        /// <summary>Drags one corner; the opposite corner stays.</summary>
        private void DragCorner(int corner, double dx, double dy)
        {
            if (frame.IsEmpty)
            {
                return;
            }
            bool left = corner == 0 || corner == 3;
            bool top = corner == 0 || corner == 1;
            double minSize = MinFrameSize / scale;
            // The fixed corner and the room from it to the picture's edge.
            double fixedX = left ? frame.Right : frame.Left;
            double fixedY = top ? frame.Bottom : frame.Top;
            double roomX = left ? fixedX : RotatedWidth - fixedX;
            double roomY = top ? fixedY : RotatedHeight - fixedY;
            double width = Math.Max(minSize, Math.Min(roomX, frame.Width + (left ? -dx : dx)));
            double height = Math.Max(minSize, Math.Min(roomY, frame.Height + (top ? -dy : dy)));
            double ratio = ShownRatio;
            if (ratio > 0)
            {
                height = width * ratio;
                if (height > roomY)
                {
                    height = roomY;
                    width = height / ratio;
                }
            }
            frame = new Rect(left ? fixedX - width : fixedX, top ? fixedY - height : fixedY, width, height);
            Arrange();
        }

        /// <summary>Places the picture, the shade and the frame for the canvas size.</summary>
        private void Arrange()
        {
            if (canvas == null || image == null)
            {
                return;
            }
            var cropImage = CropImage;
            image.Source = cropImage?.Source;
            bool shown = cropImage != null && RotatedWidth > 0 && RotatedHeight > 0 && !frame.IsEmpty;
            var visibility = shown ? Visibility.Visible : Visibility.Collapsed;
            image.Visibility = visibility;
            if (shade != null) shade.Visibility = visibility;
            if (frameElement != null) frameElement.Visibility = visibility;
            foreach (var thumb in corners)
            {
                if (thumb != null) thumb.Visibility = visibility;
            }
            if (!shown)
            {
                return;
            }

            double areaWidth = canvas.ActualWidth;
            double areaHeight = canvas.ActualHeight;
            scale = Math.Max(1e-6, Math.Min(areaWidth / RotatedWidth, areaHeight / RotatedHeight));
            boxOrigin = new Point((areaWidth - RotatedWidth * scale) / 2, (areaHeight - RotatedHeight * scale) / 2);
            var boxCenter = new Point(areaWidth / 2, areaHeight / 2);

            image.Width = PixelWidth * scale;
            image.Height = PixelHeight * scale;
            image.Stretch = Stretch.Fill;
            Canvas.SetLeft(image, boxCenter.X - image.Width / 2);
            Canvas.SetTop(image, boxCenter.Y - image.Height / 2);
            image.RenderTransformOrigin = new Point(0.5, 0.5);
            image.RenderTransform = new RotateTransform(Degrees(Rotation) + Angle);

            var shownFrame = new Rect(boxOrigin.X + frame.X * scale, boxOrigin.Y + frame.Y * scale, frame.Width * scale, frame.Height * scale);
            if (shade != null)
            {
                shade.Data = new CombinedGeometry(GeometryCombineMode.Exclude,
                    new RectangleGeometry(new Rect(0, 0, areaWidth, areaHeight)), new RectangleGeometry(shownFrame));
            }
            if (frameElement != null)
            {
                Canvas.SetLeft(frameElement, shownFrame.X);
                Canvas.SetTop(frameElement, shownFrame.Y);
                frameElement.Width = shownFrame.Width;
                frameElement.Height = shownFrame.Height;
            }
            Point[] points = { shownFrame.TopLeft, shownFrame.TopRight, shownFrame.BottomRight, shownFrame.BottomLeft };
            for (int i = 0; i < corners.Length; i++)
            {
                if (corners[i] != null)
                {
                    Canvas.SetLeft(corners[i], points[i].X - corners[i].Width / 2);
                    Canvas.SetTop(corners[i], points[i].Y - corners[i].Height / 2);
                }
            }
        }
    }
}
