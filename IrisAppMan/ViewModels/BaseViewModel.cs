/*
 * Holds shared busy, error-dialog and cancellation state for view models as bindable properties
 * that raise change notifications through Prism's SetProperty. StartWaiting hides the content,
 * marks the model busy and returns a BaseViewModelWaiter built around this instance. StopWaiting
 * undoes both. ShowError swaps the content for a dialog that carries the message, and
 * DismissErrorCommand or DismissError brings the content back. Cancellation is only a flag:
 * CancelProcessCommand sets IsCancelled, and BeforeStartProcess clears it before a new run.
 */
using System;
using Prism.Mvvm;
using Prism.Commands;

namespace IrisAppMan.ViewModels
{
    public class BaseViewModel : BindableBase
    {
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                SetProperty(ref _isBusy, value);
                // IsIdle is always rewritten as the inverse of the new value, even when
                // SetProperty saw no change, so the two stay opposite unless IsIdle is set
                // directly.
                IsIdle = !value;
            }
        }

        /// <summary>
        /// Starts true to match IsBusy, which starts false.
        /// </summary>
        private bool _isIdle = true;
        public bool IsIdle
        {
            get { return _isIdle; }
            set => SetProperty(ref _isIdle, value);
        }

        private string _progressMessage;
        public string ProgressMessage
        {
            get { return _progressMessage; }
            set => SetProperty(ref _progressMessage, value);
        }

        private double _progressValue;
        public double ProgressValue
        {
            get { return _progressValue; }
            set => SetProperty(ref _progressValue, value);
        }

        private string _waitMessage;
        public string WaitMessage
        {
            get { return _waitMessage; }
            set => SetProperty(ref _waitMessage, value);
        }

        /// <summary>
        /// Content is visible by default; StartWaiting and ShowError hide it, and StopWaiting and
        /// dismissing the error show it again.
        /// </summary>
        private bool _showContent = true;
        public bool ShowContent
        {
            get { return _showContent; }
            set => SetProperty(ref _showContent, value);
        }

        private bool _showDialog;
        public bool ShowDialog
        {
            get { return _showDialog; }
            set => SetProperty(ref _showDialog, value);
        }


        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set => SetProperty(ref _errorMessage, value);
        }

        protected void ShowError(string errorMessage)
        {
            ErrorMessage = errorMessage;
            ShowDialog = true;
            ShowContent = false;
        }

        protected void DismissError()
        {
            ExecuteDismissErrorCommand();
        }

        /// <summary>
        /// This overload leaves WaitMessage as it was. The returned waiter is constructed with this
        /// view model.
        /// </summary>
        protected BaseViewModelWaiter StartWaiting()
        {
            IsBusy = true;
            ShowContent = false;
            return new BaseViewModelWaiter(this);
        }

        protected BaseViewModelWaiter StartWaiting(String message)
        {
            WaitMessage = message;
            return StartWaiting();
        }

        /// <summary>
        /// WaitMessage is not cleared here, so the last message stays until a later
        /// StartWaiting(message) replaces it.
        /// </summary>
        internal void StopWaiting()
        {
            ShowContent = true;
            IsBusy = false;
        }

        private DelegateCommand _dismissErrorCommand;

        public DelegateCommand DismissErrorCommand
        {
            get
            {
                // Created on first access and then reused, so bindings always see the same command
                // instance.
                return _dismissErrorCommand
                    ?? (_dismissErrorCommand = new DelegateCommand(ExecuteDismissErrorCommand));
            }
        }

        private void ExecuteDismissErrorCommand()
        {
            ShowDialog = false;
            // Reset to an empty string, not null.
            ErrorMessage = String.Empty;
            ShowContent = true;
        }

        private bool _isCancelled;
        public bool IsCancelled
        {
            get { return _isCancelled; }
            set { SetProperty(ref _isCancelled, value); }
        }

        private DelegateCommand _cancelProcessCommand;

        public DelegateCommand CancelProcessCommand
        {
            get { return _cancelProcessCommand ?? (_cancelProcessCommand = new DelegateCommand(CancelProcess)); }
        }

        /// <summary>
        /// Only raises the flag; running work must check IsCancelled itself in order to stop.
        /// </summary>
        protected virtual void CancelProcess()
        {
            IsCancelled = true;
        }

        protected virtual void BeforeStartProcess()
        {
            IsCancelled = false;
        }
    }
}
