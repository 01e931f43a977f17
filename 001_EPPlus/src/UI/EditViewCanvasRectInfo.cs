using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// Size, zoom and scroll position of the editor's canvas, the printable rectangles of the page
    /// and, for disc labels, the printable ring. The editor's canvases bind to Width, Height,
    /// Scale, PosX and PosY.
    /// </summary>
    public class EditViewCanvasRectInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Canvas of a disc label: a 120 mm square, the largest disc diameter.
        /// </summary>
        public static Rect DiskLabelRect { get; } = new Rect(0, 0, ScreenUtil.MM2PX(120), ScreenUtil.MM2PX(120));

        /// <summary>
        /// Canvas of a one-page disc jacket, 121 mm by 120 mm.
        /// </summary>
        public static Rect DiskJacketRect { get; } = new Rect(0, 0, ScreenUtil.MM2PX(121), ScreenUtil.MM2PX(120));

        public event PropertyChangedEventHandler PropertyChanged;

        private double _width;
        private double _height;
        private double _scale = 1;
        private double _posX;
        private double _posY;
        private bool _isEdgeless;
        private bool _isDiskLabel;
        private Rect _baseRect;
        private Rect _clipRect;
        private Geometry _clipEdge;
        private Point _center;
        private double _radius;
        private double _centerRadius;

        public EditViewCanvasRectInfo()
        {
            UpdateDiscDiameter();
        }

        public double Width { get { return _width; } set { SetProperty(ref _width, value); } }
        public double Height { get { return _height; } set { SetProperty(ref _height, value); } }
        public double Scale { get { return _scale; } set { SetProperty(ref _scale, value); } }
        public double PosX { get { return _posX; } set { SetProperty(ref _posX, value); } }
        public double PosY { get { return _posY; } set { SetProperty(ref _posY, value); } }
        public bool IsEdgeless { get { return _isEdgeless; } set { SetProperty(ref _isEdgeless, value); } }
        public bool IsDiskLabel { get { return _isDiskLabel; } set { SetProperty(ref _isDiskLabel, value); } }

        /// <summary>
        /// The whole paper.
        /// </summary>
        public Rect BaseRect { get { return _baseRect; } set { SetProperty(ref _baseRect, value); } }

        /// <summary>
        /// The part of the paper the printer prints with margins.
        /// </summary>
        public Rect ClipRect { get { return _clipRect; } set { SetProperty(ref _clipRect, value); } }
        public Geometry ClipEdge { get { return _clipEdge; } set { SetProperty(ref _clipEdge, value); } }

        /// <summary>
        /// Centre of the disc on the disc label canvas.
        /// </summary>
        public Point Center { get { return _center; } private set { SetProperty(ref _center, value); } }

        /// <summary>
        /// Radius of the disc's outside edge.
        /// </summary>
        public double Radius { get { return _radius; } private set { SetProperty(ref _radius, value); } }

        /// <summary>
        /// Radius of the disc's centre hole.
        /// </summary>
        public double CenterRadius { get { return _centerRadius; } private set { SetProperty(ref _centerRadius, value); } }

        /// <summary>
        /// The square around the disc.
        /// </summary>
        public Rect DiskBaseRect
        {
            get { return new Rect(Center.X - Radius, Center.Y - Radius, Radius * 2, Radius * 2); }
        }

        public void ResetScale()
        {
            Scale = 1;
            PosX = 0;
            PosY = 0;
        }

        /// <summary>
        /// Reads the disc diameters (millimetres) from the settings again. For example, 116 mm and
        /// 43 mm give radii of 58 mm and 21.5 mm in canvas units.
        /// </summary>
        public void UpdateDiscDiameter()
        {
            Center = new Point(DiskLabelRect.Width / 2, DiskLabelRect.Height / 2);
            Radius = ScreenUtil.MM2PX(AppConfig.GetDiscOutsideDiameter() / 2.0);
            CenterRadius = ScreenUtil.MM2PX(AppConfig.GetDiscInsideDiameter() / 2.0);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DiskBaseRect"));
        }

        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
