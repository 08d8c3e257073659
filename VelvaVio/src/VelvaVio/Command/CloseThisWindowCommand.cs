using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace VelvaVio.Command
{
    /// <summary>
    /// Used to close a window from a button.
    /// </summary>
    public class CloseThisWindowCommand : ICommand
    {
        /// <summary>
        /// Gets the instance of <see cref="CloseThisWindowCommand"/>.
        /// </summary>
        public static readonly ICommand Instance = new CloseThisWindowCommand();

        /// <summary>
        /// Private so all bindings share the single Instance.
        /// </summary>
        private CloseThisWindowCommand()
        {
        }

        #region ICommand Members

        /// <summary>
        /// Determines whether this instance can execute.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// 	<c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            // Only a Window parameter can be closed; anything else, including null, disables the
            // command.
            return parameter is Window;
        }

        /// <summary>
        /// Occurs when [can execute changed].
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers are dropped: CanExecute depends only on the parameter, so there is no
            // change to announce.
            add { }
            remove { }
        }

        /// <summary>
        /// Executes the specified command parameter which should be the Window to close.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        public void Execute(object parameter)
        {
            if (this.CanExecute(parameter))
            {
                ((Window)parameter).Close();
            }
        }
        #endregion
    }
}
