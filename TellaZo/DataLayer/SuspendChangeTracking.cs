using System;

namespace TellaZo.DataLayer
{
    /// <summary>
    /// While an instance is not disposed, setters on this thread do not mark entities changed, so
    /// rows read from a database start unchanged. Scopes may nest.
    /// </summary>
    public sealed class SuspendChangeTracking : IDisposable
    {
        [ThreadStatic]
        private static int _depth;

        private bool _disposed;

        public SuspendChangeTracking()
        {
            _depth++;
        }

        public static bool IsActive => _depth > 0;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _depth--;
        }
    }
}
