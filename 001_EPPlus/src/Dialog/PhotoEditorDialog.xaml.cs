/*
 * Shows the photo upright at preview size and lets the user drag out a crop rectangle over it. The
 * crop lives in _cropRect in preview pixels. It is converted from the passed crop by dividing by
 * _pixelScale, and back to full-size pixels on OK by multiplying. Mouse down starts a drag and
 * captures the mouse, move redraws the rectangle, and up ends the drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using EPPlus.Data;
using EPPlus.Util;

namespace EPPlus.Dialog
{
    /// <summary>
    /// Crops a photo: the user drags the part of the upright photo to keep and picks the crop
    /// shape. Result holds the crop (in pixels of the full-size upright photo) when DialogResult
    /// is true.
    /// </summary>
    public partial class PhotoEditorDialog : Window
    {
        /// <summary>
        /// This is the width requested for the preview bitmap. _pixelScale is taken from the bitmap
        /// actually returned.
        /// </summary>
        private const int PreviewWidth = 1024;

        // Full-size pixels per preview pixel.
        private readonly double _pixelScale = 1.0;
        private Point _dragStart;
        private bool _isDragging;
        /// <summary>
        /// The crop in ImageGrid coordinates. Rect built from two points orders them, so dragging
        /// up or to the left still gives a positive width and height.
        /// </summary>
        private Rect _cropRect;

        public TemplatePhotoCrop Result { get; private set; }

        public PhotoEditorDialog(string filePath, TemplatePhotoCrop crop)
        {
            InitializeComponent();
            Title = Properties.Resources.IDS_CROP;

            ushort orientation = ImageUtil.GetImageOrientation(filePath);
            Size orgSize, rotatedSize;
            BitmapImage bitmap = ImageUtil.GetBitmapImage(filePath, orientation, PreviewWidth);
            if (bitmap != null && ImageUtil.GetImageSize(filePath, orientation, out orgSize, out rotatedSize))
            {
                PhotoImage.Source = bitmap;
                ImageGrid.Width = bitmap.PixelWidth;
                ImageGrid.Height = bitmap.PixelHeight;
                // For example, an upright photo 4000 pixels wide shown in a 1024-pixel preview
                // gives 3.90625 full pixels per preview pixel. If loading fails, the scale stays
                // 1.
                _pixelScale = rotatedSize.Width / bitmap.PixelWidth;
            }

            CropTypeComboBox.ItemsSource = Enum.GetValues(typeof(TemplatePhotoCrop.CropType));
            // A missing or invalid crop falls back to Rectangle.
            CropTypeComboBox.SelectedItem = (crop != null && crop.IsValid)
                ? (TemplatePhotoCrop.CropType)crop.type : TemplatePhotoCrop.CropType.Rectangle;

            // A stored crop with no width selects the whole photo. With the scale above, a stored
            // X of 2000 becomes 512 preview pixels.
            _cropRect = (crop != null && !crop.Rect.IsEmpty && crop.Rect.Width > 0)
                ? new Rect(crop.Rect.X / _pixelScale, crop.Rect.Y / _pixelScale, crop.Rect.Width / _pixelScale, crop.Rect.Height / _pixelScale)
                : new Rect(0, 0, ImageGrid.Width, ImageGrid.Height);
            ShowCropRect();
        }

        private void ShowCropRect()
        {
            Canvas.SetLeft(CropRectangle, _cropRect.X);
            Canvas.SetTop(CropRectangle, _cropRect.Y);
            CropRectangle.Width = _cropRect.Width;
            CropRectangle.Height = _cropRect.Height;
        }

        /// <summary>
        /// The point, kept inside the photo.
        /// </summary>
        private Point GetImagePoint(MouseEventArgs e)
        {
            Point p = e.GetPosition(ImageGrid);
            // Clamping to the grid keeps the crop inside the photo, even when the captured mouse
            // moves past its edge.
            return new Point(Math.Max(0, Math.Min(p.X, ImageGrid.Width)), Math.Max(0, Math.Min(p.Y, ImageGrid.Height)));
        }

        private void ImageGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = GetImagePoint(e);
            _isDragging = true;
            // Capturing the mouse keeps move and up events arriving while the pointer is outside
            // the grid, so the drag ends where the button is released.
            ImageGrid.CaptureMouse();
        }

        private void ImageGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                _cropRect = new Rect(_dragStart, GetImagePoint(e));
                ShowCropRect();
            }
        }

        private void ImageGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            ImageGrid.ReleaseMouseCapture();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Values are truncated to int. The minimum of 1 keeps a drag of zero width or height
            // from giving an empty crop.
            Result = new TemplatePhotoCrop
            {
                type = (int)(TemplatePhotoCrop.CropType)CropTypeComboBox.SelectedItem,
                Rect = new Int32Rect((int)(_cropRect.X * _pixelScale), (int)(_cropRect.Y * _pixelScale),
                                     Math.Max(1, (int)(_cropRect.Width * _pixelScale)), Math.Max(1, (int)(_cropRect.Height * _pixelScale))),
            };
            DialogResult = true;
        }
    }
}
