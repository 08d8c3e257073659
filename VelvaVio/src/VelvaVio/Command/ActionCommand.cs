/*
 * Wraps a parameterless delegate as a WPF ICommand that ignores its parameter.
 */
using System;
using System.Windows.Input;

    namespace VelvaVio.Command
    {
        public class ActionCommand : ICommand
        {
            readonly System.Action _action;

            public ActionCommand(System.Action action)
            {
                _action = action;
            }

            public void Execute(object parameter)
            {
                _action();
            }

            public bool CanExecute(object parameter)
            {
                // Always true, so this command never disables the controls bound to it.
                return true;
            }

            public event EventHandler CanExecuteChanged;
        }
    }
