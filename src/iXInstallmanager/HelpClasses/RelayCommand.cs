/*
 * Wraps an execute delegate and an optional can-execute predicate as a WPF ICommand, so view
 * models can expose actions to bindings.
 */
using System;
using System.Windows.Input;

namespace iXInstallmanager.HelpClasses
{
/// <summary>
/// Implementation of class for use commands in WPF with mvvm
/// </summary>
	public class RelayCommand : ICommand
    {
        private readonly Action<Object> _execute;
        private readonly Predicate<Object> _canExecute;

        public RelayCommand(Action<Object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<Object> execute, Predicate<Object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;

        }

        public bool CanExecute(Object parameters)
        {
            // With no predicate, the command is always enabled.
            return _canExecute == null ? true : _canExecute(parameters);
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscribers are forwarded to CommandManager, so WPF re-evaluates CanExecute whenever
            // it suggests a requery, for example after input or focus changes.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(Object parameters)
        {
            _execute(parameters);
        }
    }
}
