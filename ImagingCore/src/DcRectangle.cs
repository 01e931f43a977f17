/*
 * Holds rectangles as a position plus a size, in whole pixels or in double fractional units.
 * Neither type checks that Width and Height are non-negative or that the rectangle lies inside a
 * bitmap.
 */
namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// A rectangle of pixels.
    /// </summary>
    public struct DcRectangle
    {
        /// <summary>
        /// this() initializes every auto-property before they are assigned here.
        /// </summary>
        public DcRectangle(int x, int y, int width, int height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    /// <summary>
    /// A rectangle in fractional units, such as a recognition area in inches.
    /// </summary>
    public struct DcRectangleF
    {
        /// <summary>
        /// The default value, with X, Y, Width and Height all 0.
        /// </summary>
        public static readonly DcRectangleF Empty = new DcRectangleF();

        public DcRectangleF(double x, double y, double width, double height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
