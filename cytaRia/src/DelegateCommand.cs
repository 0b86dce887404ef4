using System;
using System.Windows.Input;

namespace cytaRia
{
    public class DelegateCommand : ICommand
    {
        readonly Action execute;
        readonly Func<bool> canExecute;
        readonly Action<object> executeWithParameter;
        readonly Func<object, bool> canExecuteWithParameter;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// A null canExecute lets the command run always.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// A command that hands its parameter on; a null canExecute lets it run always.
        /// </summary>
        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            executeWithParameter = execute;
            canExecuteWithParameter = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            if (executeWithParameter != null)
                return canExecuteWithParameter == null || canExecuteWithParameter(parameter);
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            if (executeWithParameter != null)
            {
                executeWithParameter(parameter);
                return;
            }
            execute();
        }

        public void InvalidateCanExecute()
        {
            this.RaiseEvent(CanExecuteChanged);
        }
    }
}
