// Stand-in for the App Center SDK (not served): the program starts it with its analytics and crash
// services; this one keeps the settings and sends nothing.
using System;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        None
    }

    public static class AppCenter
    {
        /// <summary>How much the SDK would log.</summary>
        public static LogLevel LogLevel { get; set; }

        /// <summary>Starts the given services for the app secret; here nothing is collected or sent.</summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>The analytics service, named in AppCenter.Start.</summary>
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>The crash report service, named in AppCenter.Start.</summary>
    public static class Crashes
    {
    }
}
