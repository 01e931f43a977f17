/*
 * Bit flags for stock icon options; each is a distinct power of two, so they combine with bitwise
 * OR.
 */
using System;

namespace DralaNia.VistaBridge.UI
{
    [Flags]
    public enum StockIconOptions : uint
    {
        Small = 0x1,
        ShellSize = 0x4,
        Handle = 0x100,
        SystemIndex = 0x4000,
        LinkOverlay = 0x8000,
        Selected = 0x10000,
    }
}
