using System;

namespace SolbeTo.Statistics
{
    /// <summary>
    /// Raised by a statistics panel when it could not fetch its figures.
    /// </summary>
    public class StatisticsErrorArgs : EventArgs
    {
        public StatisticsErrorArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
