/*
 * An ICommand that runs a given action and ignores the command parameter. CanExecute always
 * returns true, so the CanExecuteChanged accessors simply discard subscriptions and the event is
 * never raised.
 */
using System;
using System.Windows.Input;

namespace Velretra.MireZo.UI.Utils
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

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
