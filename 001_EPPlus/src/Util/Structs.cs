/*
 * Plain integer point and rectangle value types marked Serializable. RECT stores its four edges
 * rather than an origin and a size, so Left 10 and Right 30 give a width of 20.
 */
using System;

namespace EPPlus.Util
{
    [Serializable()]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }

    // Left, Top, Right, Bottom 方向を統一しておく
    [Serializable()]
    public struct RECT
    {
        // 左上の座標
        public int Left;
        /// <summary>
        /// Top edge, the y-coordinate of the upper-left corner.
        /// </summary>
        public int Top;

        // 右下の座標
        public int Right;
        /// <summary>
        /// Bottom edge, the y-coordinate of the lower-right corner.
        /// </summary>
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }
    }
}
