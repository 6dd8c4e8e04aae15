/*
 * Token from StartWaiting whose Dispose calls the parent's StopWaiting, ending the busy state when
 * a using block closes.
 */
using System;

namespace SolbeTo.ViewModels
{
    public class BaseViewModelWaiter : IDisposable
    {
        private readonly BaseViewModel _parent;

        public BaseViewModelWaiter(BaseViewModel parent)
        {
            _parent = parent;
        }

        public void Dispose()
        {
            _parent?.StopWaiting();
        }
    }
}
