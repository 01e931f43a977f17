using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace DralaNia
{
    /// <summary>
    /// Native Windows calls used by the app.
    /// </summary>
    class win32
    {
        public enum MessageBoxCheckFlags : uint
        {
            MB_OK = 0x00,
            MB_OKCANCEL = 0x01,
            MB_YESNO = 0x04,

            MB_ICONHAND = 0x0010,
            MB_ICONQUESTION = 0x0020,
            MB_ICONEXCLAMATION = 0x0030,
            MB_ICONINFORMATION = 0x0040
        }


        /// <summary>
        /// Extended version of the Windows API MessageBox function that takes a
        /// registry value and displays a "Do not show this message again" checkbox.
        /// </summary>
        /// <remarks>See http://msdn2.microsoft.com/en-us/library/bb762127.aspx for details</remarks>
        [DllImport("shlwapi.dll", EntryPoint = "#185", ExactSpelling = true)]
        public static extern int SHMessageBoxCheck(
          [In] IntPtr hwnd,
          [In] string pszText,
          [In] string pszTitle,
          [In] MessageBoxCheckFlags uType,
          [In] int iDefault,
          [In] string pszRegVal
        );
    }
}
