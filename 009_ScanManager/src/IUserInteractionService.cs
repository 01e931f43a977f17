/*
 * Abstracts user-facing dialogs (keyed dialogs, change confirmation, file selection and message
 * boxes) and returns the standard WPF result types.
 */
using System.Windows;

namespace ScanManager
{
    public interface IUserInteractionService
    {
        bool? ShowDialog(string dialogKey);
        MessageBoxResult ConfirmBeforeChanges();
        string[] ShowOpenFileDialog(string filter, bool multiSelect);
        MessageBoxResult ShowMessageBox(string messageBoxText, MessageBoxButton button, MessageBoxImage image, MessageBoxResult result, MessageBoxOptions options);
    }
}
