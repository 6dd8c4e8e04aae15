/*
 * Starts the WPF application in one of two modes, chosen by the first command-line argument. A
 * recognised maintenance keyword runs one static service call with the remaining arguments and
 * shuts down without showing any UI. Anything else runs normal startup: it starts App Center,
 * hooks a global dispatcher exception handler, makes sure a persisted device id exists, and hands
 * control to the bootstrapper. The _pendingChanges flag links startup to exit, so the cleanup of
 * temp, cache and lock folders in OnExit runs only after a normal startup.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using Prism.DryIoc;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.EntityFrameworkCore.Internal;
using NLog;
using ServiceStack;
using SolbeTo.Internal;
using SolbeTo.Properties;
using SolbeTo.Services;

namespace SolbeTo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts true and is cleared only at the end of the maintenance-keyword checks, so a
        /// maintenance run leaves it true and OnExit does no cleanup for that run.
        /// </summary>
        private bool _pendingChanges = true;

        /// <summary>
        /// True whenever arguments were given but none of them matched a maintenance keyword.
        /// </summary>
        public static bool BatchMode { get; set; }

        public static string[] Args { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Each keyword branch reads its parameters by position. Any() only guards index 0, so
            // a keyword given with too few values throws IndexOutOfRangeException. For example,
            // "ENCRYPT a b c" passes a, b and c. Returning right after Shutdown keeps
            // base.OnStartup and the bootstrapper from running.
            if (e.Args.Any() && e.Args[0] == "ENCRYPT")
            {
               TaskSchedulerService.CreateEncryptPasswordLogFile(e.Args[1], e.Args[2], e.Args[3]);
               Application.Current.Shutdown();
               return;
            }
            if (e.Args.Any() && e.Args[0] == "PENDINGCHANGESCLEANUP")
            {
                PendingChangesCleanupService.Cleanup(e.Args[1], e.Args[2], e.Args[3]);
                Application.Current.Shutdown();
                return;
            }
            if (e.Args.Any() && e.Args[0] == "PENDINGCHANGESANALYZE")
            {
                // This command needs six values after the keyword, so seven arguments in total;
                // the neighbouring branches need four to nine values each.
                PendingChangesCleanupService.AnalyzeTaskResult(e.Args[1], e.Args[2], e.Args[3], e.Args[4], e.Args[5],e.Args[6]);
                Application.Current.Shutdown();
                return;
            }
            if (e.Args.Any() && e.Args[0] == "PENDINGCHANGESFIXNEWITEMS")
            {
                PendingChangesCleanupService.FixNewItems(e.Args[1], e.Args[2], e.Args[3], e.Args[4], e.Args[5], e.Args[6], e.Args[7], e.Args[8]);
                Application.Current.Shutdown();
                return;
            }
            if (e.Args.Any() && e.Args[0] == "PENDINGCHANGESFIXNEWIMAGES")
            {
                PendingChangesCleanupService.FixNewImages(e.Args[1], e.Args[2], e.Args[3], e.Args[4], e.Args[5], e.Args[6], e.Args[7], e.Args[8], e.Args[9]);
                Application.Current.Shutdown();
                return;
            }
            if (e.Args.Any() && e.Args[0] == "PENDINGCHANGESFIXNEWEVENTENTRIES")
            {
                PendingChangesCleanupService.FixNewEventEntries(e.Args[1], e.Args[2], e.Args[3], e.Args[4], e.Args[5], e.Args[6], e.Args[7], e.Args[8]);
                Application.Current.Shutdown();
                return;
            }
            if (e.Args.Any() && e.Args[0] == "PENDINGCHANGESNEWOBJECTID")
            {
                PendingChangesCleanupService.GetNewObjectId(e.Args[1], e.Args[2], e.Args[3], e.Args[4]);
                Application.Current.Shutdown();
                return;
            }
            if (e.Args.Any() && e.Args[0] == "PENDINGCHANGESNEWITEMID")
            {
                PendingChangesCleanupService.GetNewItemId(e.Args[1], e.Args[2], e.Args[3], e.Args[4]);
                Application.Current.Shutdown();
                return;
            }
            if (e.Args.Any() && e.Args[0] == "PENDINGCHANGESNEWEVENTID")
            {
                PendingChangesCleanupService.GetNewEventId(e.Args[1], e.Args[2], e.Args[3], e.Args[4]);
                Application.Current.Shutdown();
                return;
            }
            if (e.Args.Any() && e.Args[0] == "PENDINGCHANGESFIXNEWINSPECTIONITEMS")
            {
                PendingChangesCleanupService.FixNewInspectionItems(e.Args[1], e.Args[2], e.Args[3], e.Args[4], e.Args[5], e.Args[6], e.Args[7]);
                Application.Current.Shutdown();
                return;
            }
            if (e.Args.Any() && e.Args[0] == "PENDINGCHANGESFIXNEWTASKITEMS")
            {
                PendingChangesCleanupService.FixNewTaskItems(e.Args[1], e.Args[2], e.Args[3], e.Args[4], e.Args[5], e.Args[6], e.Args[7]);
                Application.Current.Shutdown();
                return;
            }

            // Reached only when no maintenance keyword matched, which lets OnExit do its cleanup
            // for this run.
            _pendingChanges = false;
            BatchMode = e.Args.Length != 0;
            Args = e.Args;

            #region Initialize AppCenter

            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;

            // Analytics and crash reporting are started before base.OnStartup and the
            // bootstrapper, so failures raised during UI construction can be reported.
            AppCenter.Start("<app-center-secret>", typeof(Analytics), typeof(Crashes));

            #endregion


            base.OnStartup(e);

            // The handler is attached only on the normal path, so maintenance runs never show its
            // message boxes.
            Application.Current.DispatcherUnhandledException += ApplicationOnDispatcherUnhandledException;

            // The id is generated once and written with Save, so later runs reuse it. Its value is
            // a fixed prefix, a space and a new GUID.
            if (string.IsNullOrEmpty(RoamingSettings.Default.DeviceId))
            {
                Logger.Info("Generate DeviceId".AddAppVersion());
                RoamingSettings.Default.DeviceId = $"{"IrisBGAppMan"} {Guid.NewGuid()}";
                RoamingSettings.Default.Save();
            }

            Logger.Info("Run the bootstrapper:".AddAppVersion() + ", IrisVersion: " + FileHelpers.GetIrisVersion());
            Bootstrapper bootstrapper = new Bootstrapper();
            bootstrapper.Run();
        }

        /// <summary>
        /// Checks run in a fixed order: type-initialisation failure, then network-type exceptions,
        /// then a SQL connection failure, then everything else. Only the network cases set Handled,
        /// so the app keeps running after them. In the type-initialisation and generic branches
        /// Handled stays false, so WPF still treats the exception as unhandled after the prompt.
        /// </summary>
        private void ApplicationOnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Error(e.Exception, "ApplicationOnDispatcherUnhandledException");

            if (e.Exception is System.TypeInitializationException)
            {
                MessageBoxResult prompt = MessageBox.Show(SolbeTo.Properties.Resources.TypeInitializationExceptionMessage, SolbeTo.Properties.Resources.GlobalExceptionTitle.AddAppVersion(), MessageBoxButton.YesNo);
                if (prompt == MessageBoxResult.Yes)
                {
                    SendSupportEmail();
                }
                return;
            }
            if (e.Exception is WebException || e.Exception is WebServiceException || e.Exception is NetworkNotReadyException)
            {
                MessageBox.Show(SolbeTo.Properties.Resources.NetworkError, SolbeTo.Properties.Resources.GlobalExceptionTitleNetwork.AddAppVersion(), MessageBoxButton.OK);
                e.Handled = true;
                return;
            }

            // Only a SqlException whose inner Win32Exception carries native code 53 is shown as a
            // network error; any other SQL error falls through to the generic prompt.
            if (e.Exception is SqlException sqlException)
            {
                if (sqlException.InnerException is System.ComponentModel.Win32Exception win32Exception)
                {
                    if (win32Exception.NativeErrorCode == 53) //53	ERROR_BAD_NETPATH	The network path was not found.
                    {
                        MessageBox.Show(SolbeTo.Properties.Resources.NetworkError, SolbeTo.Properties.Resources.GlobalExceptionTitleNetwork.AddAppVersion(), MessageBoxButton.OK);
                        e.Handled = true;
                        return;
                    }
                }
                
            }
            
            MessageBoxResult promptEx = MessageBox.Show(SolbeTo.Properties.Resources.GlobalExceptionMessage, SolbeTo.Properties.Resources.GlobalExceptionTitle.AddAppVersion(), MessageBoxButton.YesNo);
            if (promptEx == MessageBoxResult.Yes)
            {
                SendSupportEmail();
            }
        }
        
        /// <summary>
        /// Builds a mail popup with the support recipient and attaches each log file only if it
        /// currently exists, so the mail can be sent with no attachments. Every failure is logged
        /// and swallowed, so a call from the exception handler cannot raise a second exception.
        /// </summary>
        public static void SendSupportEmail()
        {
            try
            {
                var irisBcgLogLFileName = Path.Combine(FileHelpers.GetCompanyFolder(), "SolbeToLogFile.txt");
                // SpecialFolder.Personal resolves to the user's Documents folder on Windows.
                var irisLogLFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "iris.log");

                MAPI mail = new MAPI();
                if (File.Exists(irisBcgLogLFileName))
                {
                    mail.AddAttachment(irisBcgLogLFileName);
                }
                if (File.Exists(irisLogLFileName))
                {
                    mail.AddAttachment(irisLogLFileName);
                }
                mail.AddRecipientTo("support@helpdesk.example");
                // The prompt text is formatted with the app's own log path, even when that file
                // was not found and not attached.
                mail.SendMailPopup(SolbeTo.Properties.Resources.SendEmailPromptTitle, SolbeTo.Properties.Resources.SendEmailPromptFormat.FormatExt(irisBcgLogLFileName));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, nameof(SendSupportEmail));
            }
        }
        /// <summary>
        /// Cleanup is skipped for maintenance runs and in debug mode. Both early returns also skip
        /// base.OnExit and leave the temp, cache and lock folders on disk.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (_pendingChanges)
            {
                return;
            }

            if (Settings.Default.SettingsDebugMode)
            {
                return;
            }

            try
            {
                // Each subfolder of the temp folder is deleted in its own try, so a folder that is
                // locked or in use does not stop the others from being removed. The outer catch
                // covers a base folder that is missing or unreadable.
                string[] dirs = Directory.GetDirectories(FileHelpers.GetBaseWorkingTempFolder());
                foreach (string dir in dirs)
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch { }
                }
            }
            catch { }

            try
            {
                // Runs even if the temp-folder cleanup failed, because each cleanup step has its
                // own try.
                FileHelpers.DeleteExpiredCacheFiles();
            }
            catch { }

            try
            {
                // The lock folder is removed recursively as the last cleanup step, and any error
                // is ignored.
                Directory.Delete(FileHelpers.GetLockFolder(), true);
            }
            catch { }

            base.OnExit(e);
        }
    }
}
