using System;
using System.Linq;
using System.Windows.Input;

namespace Torritix.RALVORIA.ImageUploader.Client.Core
{
    /// <summary>
    /// A command that runs a delegate; it may run when every predicate passes. WPF asks again
    /// whenever CommandManager suggests it (CommandManager.InvalidateRequerySuggested).
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object>[] _canExecute;

        public RelayCommand(Action<object> execute, params Predicate<object>[] canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute.All(p => p(parameter));
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
