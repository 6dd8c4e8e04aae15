using System;

namespace SolbeTo.Internal
{
    /// <summary>
    /// A value with the time it was saved. The default instance holds no time, so it is never
    /// recent.
    /// </summary>
    public struct StateTimestamp<T>
    {
        private readonly DateTime _savedAt;

        public StateTimestamp(T savedStateInfo)
        {
            SavedStateInfo = savedStateInfo;
            _savedAt = DateTime.Now;
        }

        public T SavedStateInfo { get; }

        public bool IsRecent(double milliseconds)
        {
            return (DateTime.Now - _savedAt).TotalMilliseconds < milliseconds;
        }
    }
}
