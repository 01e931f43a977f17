/*
 * Binds WPF buttons and menus to two delegates, without a command class for each action.
 */
using System;
using System.Windows.Input;

namespace ScanManager
{
    /// <summary>
    /// ICommand over two delegates: the action takes the command parameter, the check takes none.
    /// </summary>
    public sealed class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action<object> execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // The event is forwarded to CommandManager.RequerySuggested, so WPF calls CanExecute
            // again on its own input and focus changes; this class cannot raise the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute();
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
