/*
 * Wraps a delegate as an ICommand that can always run; Execute passes the command parameter
 * straight to the delegate given at construction.
 */
using System;
using System.Windows.Input;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Common
{
    /// <summary>
    /// The click action of a support link; always available.
    /// </summary>
    public class SupportLinkCommand : ICommand
    {
        private readonly Action<object> _execute;

        public SupportLinkCommand(Action<object> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Never raised here, as CanExecute never changes.
        /// </summary>
        public event EventHandler CanExecuteChanged;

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
