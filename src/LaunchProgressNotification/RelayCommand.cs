/*
 * Adapts delegates to WPF's ICommand so buttons can bind to plain methods; without a canExecute
 * predicate the command is always enabled.
 */
using System;
using System.Windows.Input;

namespace LaunchProgressNotification
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException("execute");
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Forwards subscriptions to CommandManager, so WPF re-queries CanExecute after input
            // events without this class raising anything.
            add { CommandManager.RequerySuggested  += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
