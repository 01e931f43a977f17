/*
 * Adapts a pair of delegates to WPF's ICommand so a bound control can call typed callbacks. The
 * explicit ICommand members receive object parameters, convert them through Cast and forward them
 * to the typed CanExecute and Execute, which just call the stored delegates. Re-query notification
 * comes from CommandManager.RequerySuggested and is not raised by this class.
 */
using System;
using System.Windows.Input;

namespace EPPlus.Util
{
    /// <summary>
    /// MVVMパターンのコマンドをサポートするICommandの実装
    /// 
    /// ViewModelにCommandプロパティを作り、UI(XAML)側でButtonのCommandプロパティにバインドすることで、
    /// コードビハインドに処理を書くことなく実行できる。
    /// </summary>
    public sealed class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T,bool> _canExecute;

        private static readonly bool IS_VALUE_TYPE = typeof(T).IsValueType;

        /// <summary>
        /// With no predicate given, the command is always enabled.
        /// </summary>
        public DelegateCommand(Action<T> execute) : this(execute, (o) => true) { }

        public DelegateCommand(Action<T> execute, Func<T,bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// CanExecuteに渡す引数を判定し、実行する価値があるか判定する
        /// </summary>
        public bool CanExecute(T parameter)
        {
            return _canExecute(parameter);
        }

        /// <summary>
        /// 恐ろしくシンプルな作り。コマンドを実行するだけ。
        /// </summary>
        public void Execute(T parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Handlers are attached to the global RequerySuggested event, so WPF re-evaluates
        /// CanExecute on its own input cues; this class has no method that forces a re-query.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #region ICommand Members

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(Cast(parameter));
        }

        void ICommand.Execute(object parameter)
        {
            Execute(Cast(parameter));
        }

        #endregion

        #region Helpers

        private T Cast(object parameter)
        {
            // A null parameter for a value type such as int becomes default(T), here 0, instead of
            // failing the unboxing cast. For reference types null passes through, and a non-null
            // object of another type throws InvalidCastException.
            if (parameter == null && IS_VALUE_TYPE) return default(T);
            return (T)parameter;
        }

        #endregion
    }
}
