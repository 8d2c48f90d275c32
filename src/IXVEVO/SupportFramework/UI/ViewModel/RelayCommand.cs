using System;
using System.Windows.Input;

namespace IXVEVO.SupportFramework.UI.ViewModel
{
    /// <summary>
    /// A command that hands its parameter on to an action.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        // The command can always execute, so it never changes.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
