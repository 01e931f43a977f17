using System;

namespace VistaBridge.UI
{
    /// <summary>
    /// Each member is its own bit, so values combine with OR: Handle | SystemIndex gives 0x4100,
    /// and Small | ShellSize gives 0x5.
    /// </summary>
    [Flags]
    public enum StockIconOptions : uint
    {
        /// <summary>
        /// Display the default icon size
        /// </summary>
        Small = 0x000000001,

        /// <summary>
        /// Get the shell size. Required to set the icon size = 48
        /// </summary>
        ShellSize = 0x000000004,

        /// <summary>
        /// This causes the function to return a handle to the icon, if requested.
        /// </summary>
        Handle = 0x000000100,

        /// <summary>
        /// Retrieves the index to the icon in the system image list.
        /// </summary>
        SystemIndex = 0x000004000,

        /// <summary>
        /// This causes the icon to be returned with the link overlay added.
        /// We recommend that you use the <c>SHGetFileInfo</c> function 
        /// to retrieve the link overlay explicitly.
        /// </summary>
        LinkOverlay = 0x0008000,

        /// <summary>
        /// This returns the icon in its "selected" state.
        /// </summary>
        Selected = 0x000010000
    }
}
