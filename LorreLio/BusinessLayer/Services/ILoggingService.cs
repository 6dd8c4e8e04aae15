using System;

namespace LorreLio.BusinessLayer.Services
{
    /// <summary>
    /// The log the business layer writes to; the App Manager hands in its LoggingService.
    /// </summary>
    public interface ILoggingService
    {
        void Info(string message);

        void Error(Exception exception, string message);
    }
}
