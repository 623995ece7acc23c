using System;
using System.Windows.Input;

namespace sidekick.UI.Common
{
    /// <summary>
    /// ICommand that runs a delegate. It can always execute, since no caller passes a condition.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object?> _execute;

        public RelayCommand(Action<object?> execute)
        {
            _execute = execute;
        }

        public RelayCommand(Action execute) : this(_ => execute())
        {
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _execute(parameter);
    }
}
