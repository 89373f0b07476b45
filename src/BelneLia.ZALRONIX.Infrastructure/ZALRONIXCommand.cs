/*
 * Wraps an action and an optional predicate as a WPF ICommand, casting the command parameter to T
 * for both. CanExecuteChanged subscribes handlers to CommandManager.RequerySuggested, so WPF asks
 * CanExecute again whenever it requeries commands.
 */
using System;
using System.Windows.Input;

namespace BelneLia.ZALRONIX.Infrastructure
{
    /// <summary>A command that runs a delegate, enabled while its predicate allows; re-queried by WPF's command manager.</summary>
    public class ZALRONIXCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public ZALRONIXCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public ZALRONIXCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled; a parameter that is not a T makes
            // the cast throw.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}

namespace BelneLia.ZALRONIX.Infrastructure.Enums
{
}

namespace BelneLia.ZALRONIX.Infrastructure.Extensions
{
}

namespace BelneLia.ZALRONIX.Infrastructure.Interfaces
{
}
