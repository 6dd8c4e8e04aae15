/*
 * Opens the online help page in the default handler when F1 is pressed in a view wired to
 * OnKeyDown.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using NLog;

namespace SolbeTo.Services
{
    public static class HelpService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)
                {
                    OpenHelp();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed so a help launch error never escapes the key
                // handler.
                Logger.Error(ex, "F1 help file failed");
            }
        }

        public static void OpenHelp()
        {
            var url = "https://support.appman-help.example/Help/Appman/index.htm";
            Process.Start(url);
        }
    }
}
