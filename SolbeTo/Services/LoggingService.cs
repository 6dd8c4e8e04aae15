/*
 * Mirrors log messages to the console and to NLog, and exposes the path of the NLog file target.
 */
using System;
using SolbeTo.Internal;
using LorreLio.BusinessLayer.Services;
using NLog;

namespace SolbeTo.Services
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
            Console.WriteLine(exception.Message);
            // Only the NLog entry gets the app version appended; the console shows the plain
            // message.
            Logger.Error(exception, message.AddAppVersion());
        }

        public string LogPath()
        {
            // Casts the target named "logfile" to FileTarget; FixedText is null when the file name
            // contains layout renderers.
            var target = (NLog.Targets.FileTarget)NLog.LogManager.Configuration.FindTargetByName("logfile");
            return ((NLog.Layouts.SimpleLayout)target.FileName).FixedText;
        }
    }
}
