/*
 * Wraps two delegates as a WPF command: Execute and CanExecute pass the parameter straight to
 * them, and subscribers to CanExecuteChanged are forwarded to CommandManager.RequerySuggested, so
 * WPF asks again for availability whenever it requeries commands.
 */
using System;
using System.Windows.Input;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// A command that hands its work and its availability to the delegates it is given.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> m_execute;
        private readonly Predicate<object> m_canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            m_execute = execute;
            m_canExecute = canExecute;
        }

        /// <summary>
        /// The command raises no event itself; WPF decides when availability is asked again.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            m_execute(parameter);
        }
    }
}
