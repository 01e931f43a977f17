/*
 * Declares kernel32 GlobalLock and GlobalUnlock, which DoAction uses while copying device-mode
 * bytes into unmanaged memory.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Mivolix.Action.Print {

    // Unmanaged methods
    internal static class UnsafeNativeMethods { 

        [DllImport( "kernel32.dll" )]
        public extern static IntPtr GlobalLock(IntPtr hMem);

        [DllImport( "kernel32.dll" )]
        public extern static int GlobalUnlock(IntPtr hMem);
    }
}
