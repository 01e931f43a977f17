/*
 * Exposes six shared RoutedCommand objects that views reference by the same instance; the commands
 * hold no logic, so what each does depends on the CommandBindings that handle it.
 */
using System.Windows.Input;

namespace EPPlus.Util
{
    /// <summary>
    /// アプリケーション全体で定義されているコマンドを集める
    /// </summary>
    public static class Commands
    {
        public static RoutedCommand OkCommand = new RoutedCommand();
        public static RoutedCommand EditCommand = new RoutedCommand();
        public static RoutedCommand SelectCommand = new RoutedCommand();
        public static RoutedCommand UnselectCommand = new RoutedCommand();
        public static RoutedCommand ReadCommand = new RoutedCommand();
        public static RoutedCommand WriteCommand = new RoutedCommand();
    }
}
