using System;
using System.Windows.Input;

namespace cytaRia
{
    public class DelegateCommand : ICommand
    {
        readonly Action execute;
        readonly Func<bool> canExecute;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// A null canExecute lets the command run always.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute();
        }

        public void InvalidateCanExecute()
        {
            this.RaiseEvent(CanExecuteChanged);
        }
    }
}
