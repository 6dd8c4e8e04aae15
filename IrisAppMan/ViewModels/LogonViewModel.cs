/*
 * Runs the start-up logon in a fixed order: database connection setup and a reachability test,
 * OrmLite registration, licence verification owned by the main window, a pending-upgrade check,
 * then single sign-on with the Windows user name or, failing that, a modal logon form. Each
 * failing step logs and, in most cases, shows a message through the page dialog service, and
 * DoLogon returns false. Only reaching the end returns true. The form's callbacks send credential
 * checks and password changes to GlobalsService.CredRules and copy the typed user name and
 * password into GlobalsService.
 */
using Corema.Data.Rules;
using Difo.Data.Access;
using Difo.Data.Rules;
using IrisAppMan.Internal;
using IrisAppMan.Services;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using Prism.Mvvm;
using ServiceStack.Data;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Sqlite;
using ServiceStack.OrmLite.SqlServer;
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Interop;
using WinApp.Forms;
using IrisAppMan.Properties;

namespace IrisAppMan.ViewModels
{
    public class LogonViewModel : BindableBase
    {
        private readonly ILoggingService _loggingService;
        private readonly Services.IPageDialogService _pageDialogService;

        public LogonViewModel(ILoggingService loggingService, Services.IPageDialogService pageDialogService)
        {
            _loggingService = loggingService;
            _pageDialogService = pageDialogService;
        }

        /// <summary>
        /// Log the user on.
        /// </summary>
        public bool DoLogon()
        {
            // Batch mode skips every step, including the licence and credential checks, and
            // reports success.
            if (App.BatchMode)
            {
                return true;
            }

            try
            {
                _loggingService.Info("DoLogon");
                Corema.Data.Rules.DbConfig.InitDbConn();
            }
            catch (Exception ex)
            {
                // A failure here is only logged; no message is shown to the user before returning
                // false.
                _loggingService.Error(ex, "Error calling DbConfig.InitDbConn");
                return false;
            }

            if (!DatabaseIsReachable())
            {
                _pageDialogService.ShowError(Resources.CannotConnectToDatabaseMessage);
                return false;
            }

            _loggingService.Info("RegisterServiceStack");
            RegisterServiceStack();

            _loggingService.Info("Validate licence");
            XmlLicense xmlLicense = new XmlLicense();

            // Returns false without logging or showing anything when there is no main window to
            // own the dialogs.
            if (Application.Current == null || Application.Current.MainWindow == null)
            {
                return false;
            }

            // The native handle of the WPF main window lets the WinForms licence and logon dialogs
            // be owned by it.
            WindowWrapper parentWindow = new WindowWrapper(
                new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle); 

            if (!WinApp.Forms.License.Verify(xmlLicense, parentWindow, false))
            {
                _loggingService.Info("Failed licence check");
                _pageDialogService.ShowError(Resources.LicenceCheckFailedMessage);
                return false;
            }

            try
            {
                _loggingService.Info("Check for pending upgrades");
                // Both a pending upgrade and an exception thrown while checking block logon; the
                // exception case is reported as an invalid software version.
                if (Corema.Data.Rules.DbConfig.DbUpgradePending())
                {
                    _pageDialogService.Show(Resources.PendingDBUpdates, Resources.PendingDBUpdatesTitle);
                    return false;
                }
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex, "InvalidSoftwareVersion");
                _pageDialogService.Show(Resources.InvalidSoftwareVersion, Resources.PendingDBUpdatesTitle);
                return false;
            }

            _loggingService.Info("Try Single sign-on");
            // Tries the current Windows user with an empty password, passing the configured single
            // sign-on option as the third argument.
            if (GlobalsService.CredRules.Logon(Environment.UserName, String.Empty, WinApp.Forms.AppConfig.GlobalOptions.SingleSignOn))
            {
                _loggingService.Info("Try Single sign-on returned true");
                GlobalsService.CredRules.LogonOk(UserCredDataSetRules.UserInit);
                // On both paths collection 1 is selected, and the user must then hold read-write
                // access to the inbox form role before logon is complete.
                GlobalsService.CredRules.SetCollID(1);
                if (!GlobalsService.CredRules.IsUserInRole("WinApp.Forms.InboxForm", AccessLevel.ReadWrite))
                {
                    _loggingService.Info("User without access: " + Environment.UserName);
                    _pageDialogService.ShowError(Resources.UserWithoutAccessToAppMessage);
                    return false;
                }
            }
            else
            {
                _loggingService.Info("Try Single sign-on returned false, show logon form");
                // force the user to login
                using (LogonForm frm = new LogonForm())
                {
                    frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    frm.LogonAction += new LogonForm.LogonEventHandler(frm_LogonAction);
                    frm.ChangePasswordAction += new LogonForm.ChangePasswordEventHandler(frm_ChangePasswordAction);
                    try
                    {
                        // Any exception while reading the stored last user is swallowed, and the
                        // form opens without a pre-filled name.
                        frm.LastUser = WinApp.Forms.AppConfig.GlobalOptions.LastUser;
                    }
                    catch
                    {
                    }

                    // Password changes are offered only when the LDAP configuration string has
                    // length zero.
                    frm.AllowPasswordChange = Corema.Data.Rules.DbConfig.LDAPConfig.Length == 0;

                    // Any result other than DialogResult.Yes, such as closing the form, records a
                    // failed initial logon and ends DoLogon with false.
                    if (frm.ShowDialog(parentWindow) != System.Windows.Forms.DialogResult.Yes)
                    {
                        GlobalsService.CredRules.LogonError(UserCredDataSetRules.UserInitFail);
                        return false;
                    }

                    frm.LogonAction -= new LogonForm.LogonEventHandler(frm_LogonAction);
                    frm.ChangePasswordAction -= new LogonForm.ChangePasswordEventHandler(frm_ChangePasswordAction);

                    GlobalsService.CredRules.LogonOk(UserCredDataSetRules.UserInit);
                    GlobalsService.CredRules.SetCollID(1);
                    if (!GlobalsService.CredRules.IsUserInRole("WinApp.Forms.InboxForm", AccessLevel.ReadWrite))
                    {
                        _loggingService.Info("User without access: " + frm.LastUser);
                        _pageDialogService.ShowError(Resources.UserWithoutAccessToAppMessage);
                        return false;
                    }

                    _loggingService.Info("Login success");
                }
            }

            return true;
        }


        /// <summary>
        /// Opens a SQL Server connection with the configured string and disposes it at once. Only
        /// SqlException maps to false; other exception types propagate to DoLogon's caller.
        /// </summary>
        private bool DatabaseIsReachable()
        {
            try
            {
                using (var conn = new SqlConnection(Corema.Data.Rules.DbConfig.ConnString))
                {
                    conn.Open();
                }
                return true;
            }
            catch (SqlException)
            {
                return false;
            }

        }

        private void frm_LogonAction(object sender, LogonEventArgs e)
        {
            // The user id and password are stored in GlobalsService whether or not the logon
            // succeeded.
            e.Success = GlobalsService.CredRules.Logon(e.UserId, e.Password);
            GlobalsService.UserName = e.UserId;
            GlobalsService.Password = e.Password;
        }

        private void frm_ChangePasswordAction(object sender, LogonEventArgs e)
        {
            e.Success = GlobalsService.CredRules.ChangePassword(e.UserId, e.Password);
        }

        public static void RegisterServiceStack()
        {
            // Builds the extended SQL Server dialect from a DataSetAccess connection, then sets
            // OrmLite's global dialect to the standard SqlServerOrmLiteDialectProvider instance.
            SqlServerOrmLiteDialectProviderEx.Instance = new SqlServerOrmLiteDialectProviderEx(new DataSetAccess().DbConnection);
            OrmLiteConfig.DialectProvider = ServiceStack.OrmLite.SqlServer.SqlServerOrmLiteDialectProvider.Instance;

            var dbFactory = new OrmLiteConnectionFactory();
            // Registers the named connections SERVER and LOCAL, both with an empty connection
            // string, and then registers this factory with ConnectionFactory.
            dbFactory.RegisterConnection("SERVER", string.Empty, SqlServerOrmLiteDialectProviderEx.Instance);
            dbFactory.RegisterConnection("LOCAL", string.Empty, SqliteOrmLiteDialectProviderEx.Instance);
            ConnectionFactory.RegisterFactory(dbFactory);
        }
    }
}
