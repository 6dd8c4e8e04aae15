/*
 * Base view-model holding busy, error-dialog and cancellation state that views bind to, with each
 * setter raising change notification through SetProperty. A derived class wraps long work in a
 * using block around StartWaiting, which marks the model busy and hides content. Disposing the
 * returned waiter calls back into StopWaiting, which restores content and clears the wait message.
 * ShowError hides content behind a dialog, and either the dismiss command or DismissError reverses
 * that. Cancellation is a flag: the cancel command sets it and BeforeStartProcess clears it.
 */
using Prism.Commands;
using Prism.Mvvm;


namespace SolbeTo.ViewModels
{
    public class BaseViewModel : BindableBase, ISCancellable
    {
        private bool _isBusy;
        /// <summary>
        /// Starts true so a new model reads as idle before IsBusy is ever set.
        /// </summary>
        private bool _isIdle = true;
        private string _progressMessage;
        private double _progressValue;
        private string _waitMessage;
        /// <summary>
        /// Starts true so content stays visible until waiting or an error hides it.
        /// </summary>
        private bool _showContent = true;
        private bool _showDialog;
        private string _errorMessage;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                SetProperty(ref _isBusy, value);
                // IsIdle mirrors the negation of each value set here, but setting IsIdle directly
                // bypasses this link.
                IsIdle = !value;
            }
        }

        public bool IsIdle
        {
            get { return _isIdle; }
            set { SetProperty(ref _isIdle, value); }
        }

        public string ProgressMessage
        {
            get { return _progressMessage; }
            set { SetProperty(ref _progressMessage, value); }
        }

        public double ProgressValue
        {
            get { return _progressValue; }
            set { SetProperty(ref _progressValue, value); }
        }

        public string WaitMessage
        {
            get { return _waitMessage; }
            set { SetProperty(ref _waitMessage, value); }
        }

        public bool ShowContent
        {
            get { return _showContent; }
            set { SetProperty(ref _showContent, value); }
        }

        public bool ShowDialog
        {
            get { return _showDialog; }
            set { SetProperty(ref _showDialog, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        protected void ShowError(string errorMessage)
        {
            ErrorMessage = errorMessage;
            ShowDialog = true;
            ShowContent = false;
        }

        protected void DismissError()
        {
            // Uses the command's handler, so code and the bound dismiss button reset the same
            // three properties.
            ExecuteDismissErrorCommand();
        }

        protected BaseViewModelWaiter StartWaiting()
        {
            IsBusy = true;
            ShowContent = false;
            return new BaseViewModelWaiter(this);
        }

        protected BaseViewModelWaiter StartWaiting(string message)
        {
            // Set before the busy flags change, so the message is already in place when the
            // waiting view appears.
            WaitMessage = message;
            return StartWaiting();
        }

        internal void StopWaiting()
        {
            ShowContent = true;
            IsBusy = false;
            // Cleared so a later StartWaiting without a message does not show the old text.
            WaitMessage = string.Empty;
        }

        #region Dismiss Error command
        private DelegateCommand _dismissErrorCommand;

        public DelegateCommand DismissErrorCommand
        {
            // Created on first read and then cached, so every read returns the same instance.
            get { return _dismissErrorCommand ?? (_dismissErrorCommand = new DelegateCommand(ExecuteDismissErrorCommand)); }
        }

        private void ExecuteDismissErrorCommand()
        {
            ShowDialog = false;
            ErrorMessage = string.Empty;
            ShowContent = true;
        }
        #endregion

        private bool _isCancelled;

        public bool IsCancelled
        {
            get { return _isCancelled; }
            set { SetProperty(ref _isCancelled, value); }
        }


        #region Cancel Process command
        private DelegateCommand _cancelProcessCommand;
        public DelegateCommand CancelProcessCommand
        {
            get { return _cancelProcessCommand ?? (_cancelProcessCommand = new DelegateCommand(CancelProcess)); }
        }

        protected virtual void CancelProcess()
        {
            IsCancelled = true;
        }

        protected virtual void BeforeStartProcess()
        {
            // Resets the flag so a cancel from an earlier run does not carry into the next one.
            IsCancelled = false;
        }
        #endregion
    }
}
