/*
 * An ICommand that runs a fixed Action. Whether it can execute is decided once at construction and
 * never changes. OnExecuteChange raises CanExecuteChanged for subclasses, yet CanExecute still
 * returns the constructor's value.
 */
using System;
using System.Windows.Input;

namespace ASMS2.UI
{
    public class CommandHandler : ICommand
    {
        private Action _action;
        private bool _canExecute;
        public CommandHandler(Action action, bool canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public event EventHandler CanExecuteChanged;
        protected void OnExecuteChange()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        public void Execute(object parameter)
        {
            _action();
        }
    }
}
