/*
 * Forwards each command property and window action to the member of the same name in
 * System.Windows.SystemCommands. Callers in this program reach those commands through the
 * EPPlus.Port name.
 */
using System.Windows;
using System.Windows.Input;

namespace EPPlus.Port
{
    /// <summary>
    /// Back-port of the window commands that .NET 4.5 added as System.Windows.SystemCommands.
    /// </summary>
    public static class SystemCommands
    {
        /// <summary>
        /// The full System.Windows prefix is required because this class is itself named
        /// SystemCommands. An unqualified name inside it would bind to this class.
        /// </summary>
        public static RoutedCommand CloseWindowCommand { get { return System.Windows.SystemCommands.CloseWindowCommand; } }

        public static RoutedCommand MaximizeWindowCommand { get { return System.Windows.SystemCommands.MaximizeWindowCommand; } }

        public static RoutedCommand MinimizeWindowCommand { get { return System.Windows.SystemCommands.MinimizeWindowCommand; } }

        public static RoutedCommand RestoreWindowCommand { get { return System.Windows.SystemCommands.RestoreWindowCommand; } }

        public static void CloseWindow(Window window)
        {
            System.Windows.SystemCommands.CloseWindow(window);
        }

        public static void MaximizeWindow(Window window)
        {
            System.Windows.SystemCommands.MaximizeWindow(window);
        }

        public static void MinimizeWindow(Window window)
        {
            System.Windows.SystemCommands.MinimizeWindow(window);
        }

        public static void RestoreWindow(Window window)
        {
            System.Windows.SystemCommands.RestoreWindow(window);
        }
    }
}
