using System;
using System.Windows.Input;

namespace Evvovik.Shared.Tools
{
    /// <summary>
    /// A command that is always enabled and runs the given action.
    /// </summary>
    public class UiCommand : ICommand
    {
        private readonly Action _execute;

        public UiCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
