/*
 * An ICommand that runs an action, enabled while its predicate holds (always, without one).
 */
using System;
using System.Windows.Input;

namespace AddressableStrings.Utils
{
    public class DelegateCommand : ICommand
    {
        readonly Action _execute;
        readonly Predicate<object> _canExecute;

        public DelegateCommand(Action execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// WPF asks again whenever CommandManager suggests it.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
