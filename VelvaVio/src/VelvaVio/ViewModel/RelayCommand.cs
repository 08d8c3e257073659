/*
 * Wraps a parameterless action and an optional condition as a WPF ICommand, ignoring the command
 * parameter. CanExecuteChanged fires only when RaiseCanExecuteChanged is called.
 */
using System;
using System.Windows.Input;

namespace VelvaVio.ViewModel
{
    public class RelayCommand : ICommand
    {
        #region Fields

        readonly Action _execute;
        readonly Func<bool> _canExecute;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            // A null action is rejected at construction, so Execute never has to check it.
            _execute = execute ?? throw new ArgumentNullException("execute");
            _canExecute = canExecute;
        }
        #endregion

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            // With no condition supplied, the command is always enabled.
            return this._canExecute == null || this._canExecute();
        }

        public void Execute(object parameter)
        {
            this._execute();
        }
        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// Callers must invoke this whenever the condition's result may have changed, because this
        /// class raises CanExecuteChanged from nowhere else.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }

        #endregion // ICommand Members   
    }
}
