/*
 * Writes each message both to the console and to one NLog logger held in a static field.
 */
using LorreLio.BusinessLayer.Services;
using NLog;
using System;

namespace IrisAppMan.Services
{
    public class LoggingService : ILoggingService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();


        public void Info(string message)
        {
            Console.WriteLine(message);

            Logger.Info(message);
        }

        public void Error(Exception exception, string message)
        {
            Console.WriteLine(message);
            // Only the exception's message reaches the console; NLog receives the full exception.
            Console.WriteLine(exception.Message);

            Logger.Error(exception, message);
        }
    }
}
