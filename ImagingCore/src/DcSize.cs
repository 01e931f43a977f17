/*
 * Holds sizes in whole pixels, with value equality through ==, != and Equals, and in float
 * fractional units with default struct equality.
 */
namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// A size in pixels.
    /// </summary>
    public struct DcSize
    {
        /// <summary>
        /// The default (0, 0), so a test like size == DcSize.Empty checks for a zero size.
        /// </summary>
        public static readonly DcSize Empty = new DcSize();

        public DcSize(int width, int height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public static bool operator ==(DcSize left, DcSize right)
        {
            return left.Width == right.Width && left.Height == right.Height;
        }

        public static bool operator !=(DcSize left, DcSize right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is DcSize && this == (DcSize)obj;
        }

        public override int GetHashCode()
        {
            // Width fills the low bits and Height is shifted 16 bits up. For example, (100, 200)
            // gives 100 ^ 13107200 = 13107300. Equal sizes always hash alike.
            return Width ^ (Height << 16);
        }
    }

    /// <summary>
    /// A size in fractional units, such as inches.
    /// </summary>
    public struct DcSizeF
    {
        public float Width { get; set; }

        public float Height { get; set; }
    }
}
