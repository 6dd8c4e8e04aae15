/*
 * Runs a sync job from the command line when the first argument is SYNCH, logging on first and
 * sending data to an inbox through SyncService. Main logs the command, blocks on the asynchronous
 * Synch and logs any exception it throws instead of rethrowing it.
 */
using System;
using System.Threading.Tasks;
using WinApp.Forms;
using SolbeTo.Services;

namespace IrisAppManTerm
{
    class Program
    {
        static LoggingService _loggingService = new LoggingService();
        static  void Main(string[] args)
        {

            _loggingService.Info($"IrisAppManTerm: {args[0]}");
            try
            {
                if (args[0] == "SYNCH")
                {
                    // Wait blocks until the sync finishes so the process stays alive; a failure
                    // arrives wrapped in an AggregateException and is logged by the catch below.
                    Synch(args).Wait();
                }
            }
            catch (Exception exception)
            {
                _loggingService.Error(exception, $"IrisAppManTerm: EXCEPTION{args[0]}");
            }
        }

        private static async Task Synch(string[] args)
        {
            Corema.Data.Rules.DbConfig.InitDbConn();
            var credRules = new Corema.Data.Rules.UserCredDataSetRules();
            
            _loggingService.Info("Try Single sign-on");
            // Single sign-on is tried first, and args[2] and the password are read only if it
            // fails. The App Manager passes the password on standard input, not as args[3].
            if (GlobalsService.CredRules.Logon(Environment.UserName, string.Empty, AppConfig.GlobalOptions.SingleSignOn))
            {
                _loggingService.Info("Try Single sign-on returned true");
            }
            else if (!credRules.Logon(args[2], args.Length > 3 ? args[3] : Console.In.ReadLine()))
            {
                _loggingService.Info("IrisAppManTerm: Login failed");
                return;
            }
            // Both logon paths reach this call, so it runs after single sign-on or after a
            // password logon.
            GlobalsService.CredRules.LogonOk(Corema.Data.Rules.UserCredDataSetRules.UserInit);
            var syncService = new SyncService(new LoggingService());
            // args[1] is passed as the send target, and each progress message is logged with the
            // program prefix.
            await syncService.SendToInbox(args[1], new Progress<string>(s => { _loggingService.Info($"IrisAppManTerm: {s}");}));
            // The job id becomes the process exit code; a failed login returns earlier and leaves
            // the exit code unset.
            Environment.ExitCode = syncService.JobId;
        }
    }
}
