// Stand-in for Prism.Commands (not served): commands that call a delegate, usable from code
// (Execute, CanExecute) and from bindings (ICommand).
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Commands that run a delegate from code or through ICommand; here RaiseCanExecuteChanged
    /// calls handlers on the calling thread, unlike Prism, which posts them to the synchronization
    /// context captured at construction.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>Tells bound controls to ask CanExecute again.</summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter) => CanExecuteWith(parameter);

        void ICommand.Execute(object parameter) => ExecuteWith(parameter);

        protected abstract bool CanExecuteWith(object parameter);

        protected abstract void ExecuteWith(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// A null canExecute here means always executable; Prism's two-argument constructor throws
        /// on null.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute == null || _canExecute();

        public void Execute() => _execute();

        protected override bool CanExecuteWith(object parameter) => CanExecute();

        protected override void ExecuteWith(object parameter) => Execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(T parameter) => _execute(parameter);

        // A binding without CommandParameter passes null, which becomes the default of T.
        protected override bool CanExecuteWith(object parameter) => CanExecute(parameter == null ? default : (T)parameter);

        protected override void ExecuteWith(object parameter) => Execute(parameter == null ? default : (T)parameter);
    }
}
