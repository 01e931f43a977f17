using System;
using System.Windows;
using System.Windows.Interop;

namespace EPPlus.Util
{
    /// <summary>
    /// Screen size and resolution checks. Sizes in pixels come from the screen; the minimum the
    /// program needs is given in WPF units (1/96 inch).
    /// </summary>
    public static class ScreenUtil
    {
        private static readonly double MinScreenWidth = 1024;
        private static readonly double MinScreenHeight = 600;

        /// <summary>True when the primary screen is large enough for the main window.</summary>
        public static bool CheckScreenSize()
        {
            return SystemParameters.PrimaryScreenWidth >= MinScreenWidth && SystemParameters.PrimaryScreenHeight >= MinScreenHeight;
        }

        /// <summary>True when the screen that shows the window is large enough for it.</summary>
        public static bool CheckScreenSize(Window window)
        {
            int width, height, dpiX, dpiY;
            GetScreenSize(window, out width, out height);
            GetScreenDpi(window, out dpiX, out dpiY);
            return width * 96.0 / dpiX >= MinScreenWidth && height * 96.0 / dpiY >= MinScreenHeight;
        }

        /// <summary>The system resolution in dots per inch.</summary>
        public static void GetScreenDpi(out int dpiX, out int dpiY)
        {
            using (var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiX = (int)graphics.DpiX;
                dpiY = (int)graphics.DpiY;
            }
        }

        /// <summary>The resolution the window is drawn at; the system resolution before it has a handle.</summary>
        public static void GetScreenDpi(Window window, out int dpiX, out int dpiY)
        {
            var source = PresentationSource.FromVisual(window);
            if (source?.CompositionTarget == null)
            {
                GetScreenDpi(out dpiX, out dpiY);
                return;
            }
            var toDevice = source.CompositionTarget.TransformToDevice;
            dpiX = (int)Math.Round(96.0 * toDevice.M11);
            dpiY = (int)Math.Round(96.0 * toDevice.M22);
        }

        /// <summary>The pixel size of the screen that shows most of the window.</summary>
        public static void GetScreenSize(Window window, out int width, out int height)
        {
            var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
            width = screen.Bounds.Width;
            height = screen.Bounds.Height;
        }

        /// <summary>Millimetres to WPF units, for example 25.4 mm gives 96.</summary>
        public static double MM2PX(double mm)
        {
            return mm * 96.0 / 25.4;
        }
    }
}
