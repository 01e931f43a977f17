using System;
using System.Windows;
using System.Windows.Interop;
using static EPPlus.Util.NativeMethod.Constants;

namespace EPPlus.Util
{
    /// <summary>
    /// Title-bar and system-menu changes for dialogs. They need the window handle, so they are
    /// called from OnSourceInitialized or later.
    /// </summary>
    public static class WindowHelper
    {
        /// <summary>Removes one command (SC_xxx) from the window's system menu.</summary>
        public static void DeleteSystemMenu(this Window window, uint command)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            NativeMethod.DeleteMenu(NativeMethod.GetSystemMenu(hwnd, false), command, MF_BYCOMMAND);
        }

        public static void HideMinimizeAndMaximizeButtons(this Window window)
        {
            ClearStyle(window, WS_MINIMIZEBOX | WS_MAXIMIZEBOX);
        }

        public static void HideMinimizeButton(this Window window)
        {
            ClearStyle(window, WS_MINIMIZEBOX);
        }

        /// <summary>Takes the icon out of the title bar, as a dialog frame has none.</summary>
        public static void RemoveIcon(this Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            int exStyle = NativeMethod.GetWindowLong(hwnd, GWL_EXSTYLE);
            NativeMethod.SetWindowLong(hwnd, GWL_EXSTYLE, exStyle | WS_EX_DLGMODALFRAME);
            NativeMethod.SendMessage(hwnd, WM_SETICON, new IntPtr(ICON_SMALL), IntPtr.Zero);
            NativeMethod.SendMessage(hwnd, WM_SETICON, new IntPtr(ICON_BIG), IntPtr.Zero);
            NativeMethod.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }

        private static void ClearStyle(Window window, int bits)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            int style = NativeMethod.GetWindowLong(hwnd, GWL_STYLE);
            NativeMethod.SetWindowLong(hwnd, GWL_STYLE, style & ~bits);
        }
    }
}
