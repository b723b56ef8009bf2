/*
 * WPF command that can always run and shows help for the active command when executed; its
 * CanExecuteChanged subscribers are forwarded to CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;
using BrareRio;

namespace BrareRio.Revit.Infra {
    public class HelpCommand : ICommand {
        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) {
            return true;
        }
        public void Execute(object parameter) {
            ExternalCommandBase.showHelpForActiveCommand();
        }
    }
}
