/*
 * Holds integer pixel positions with value equality through ==, != and Equals, plus a float
 * position that keeps default struct equality.
 */
namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// A pixel position.
    /// </summary>
    public struct DcPoint
    {
        /// <summary>
        /// Chaining to this() initializes the struct first, so its auto-properties can be assigned
        /// in the constructor.
        /// </summary>
        public DcPoint(int x, int y)
            : this()
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public static bool operator ==(DcPoint left, DcPoint right)
        {
            return left.X == right.X && left.Y == right.Y;
        }

        public static bool operator !=(DcPoint left, DcPoint right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is DcPoint && this == (DcPoint)obj;
        }

        public override int GetHashCode()
        {
            // X fills the low bits and Y is shifted 16 bits up. For example, (1, 2) hashes to 1 ^
            // 131072 = 131073. Equal points always hash alike.
            return X ^ (Y << 16);
        }
    }

    /// <summary>
    /// A position in fractional units, such as inches.
    /// </summary>
    public struct DcPointF
    {
        public float X { get; set; }

        public float Y { get; set; }
    }
}
