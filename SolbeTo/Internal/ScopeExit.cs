/*
 * Runs a given action when the returned object is disposed, as at the end of a using block.
 */
using System;

namespace SolbeTo.Internal
{
    public class ScopeExit : IDisposable
    {
        readonly Action _action;

        private ScopeExit(Action action)
        {
            _action = action;
        }

        public static ScopeExit OnExitScope(Action action)
        {
            return new ScopeExit(action);
        }

        public void Dispose()
        {
            // A null action does nothing, and each repeated Dispose call runs the action again.
            _action?.Invoke();
        }
    }
}
