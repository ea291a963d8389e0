using System;
using System.Windows.Input;

namespace Seldelio.Common.Command
{
    /// <summary>
    /// Command that runs an action when its condition holds. WPF asks the condition again whenever
    /// CommandManager suggests a requery, e.g. after CommandManager.InvalidateRequerySuggested.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// The condition; the parameter is not used.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return this.canExecute();
        }

        /// <summary>
        /// Runs the action; the parameter is not used.
        /// </summary>
        public void Execute(object parameter)
        {
            this.execute();
        }
    }

    /// <summary>
    /// Command that passes its parameter, as T, to its action and to its condition. Without a
    /// condition it can always execute.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// The condition for the parameter, or true when there is none.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute((T)parameter);
        }

        /// <summary>
        /// Runs the action with the parameter.
        /// </summary>
        public void Execute(object parameter)
        {
            this.execute((T)parameter);
        }
    }
}
