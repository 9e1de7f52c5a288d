using System;
using System.Windows.Input;

namespace CalvoLio.Utils
{
    /// <summary>
    /// An ICommand that runs CommandAction when CanExecuteFunc (if set) allows it.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        public Func<bool> CanExecuteFunc { get; set; }

        public Action CommandAction { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        public void Execute(object parameter)
        {
            CommandAction?.Invoke();
        }
    }
}
