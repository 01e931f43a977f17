using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using EPPlus.Util;

namespace ScanManager
{
    /// <summary>
    /// The mouse position in screen coordinates, also while WPF does not track the mouse (during
    /// DoDragDrop), read from Windows.
    /// </summary>
    public static class CursorInfo
    {
        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref POINT point);

        /// <summary>
        /// The cursor position in screen pixels, as PointFromScreen of the visual expects it.
        /// </summary>
        public static Point GetScreenPosition(Visual visual)
        {
            var point = new POINT();
            GetCursorPos(ref point);
            return new Point(point.X, point.Y);
        }
    }
}
