/*
 * Starts the WPF application through Prism's DryIoc bootstrapper. CreateShell registers the
 * services, optionally starts batch processing on a background task, and builds the main window
 * with its singleton view model. InitializeShell then reads the persisted customer status to
 * decide what to do. Statuses before installation go through the new-customer wizard steps, which
 * save a new status to roaming settings and re-enter InitializeShell so the switch runs again. An
 * installed customer has the global services initialised against the server connection string,
 * logs on and passes the version checks before the main window is shown, while declined dialogs
 * and failed steps generally shut the application down.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using DryIoc;
using SolbeTo.Batch;
using SolbeTo.Internal;
using SolbeTo.Services;
using SolbeTo.ViewModels;
using SolbeTo.Views;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Helpers;
using LorreLio.BusinessLayer.Services;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NLog;
using Prism.DryIoc;
using Prism.Modularity;
using Prism.Regions;
using ServiceStack;

namespace SolbeTo
{
    /// <summary>
    /// Prism calls CreateShell to build the shell and then InitializeShell once the shell exists;
    /// ConfigureModuleCatalog supplies the module that fills the content region.
    /// </summary>
    internal class Bootstrapper : DryIocBootstrapper
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every service is registered before the Resolve calls at the end of this method, because
        /// MainWindow and MainWindowViewModel get their dependencies from the container; moving a
        /// registration below them would leave it unavailable for those resolves.
        /// </summary>
        protected override DependencyObject CreateShell()
        {
            Container.Register<ILoggingService, LoggingService>();
            Container.Register<IUsersService, UsersService>();
            // Singleton so the state that Initialize fills in during InitializeShell, such as the
            // institution GUID and web server, belongs to the same instance every later resolve
            // receives.
            Container.Register<IGlobalsService, GlobalsService>(Reuse.Singleton);
            Container.Register<IPageDialogService, PageDialogService>();
            Container.Register<ILicenseService, LicenseService>();
            Container.Register<IInitialisationService, InitialisationService>();
            Container.Register<IDatasetServices, DatasetServices>();
            Container.Register<ICloudService, CloudService>();
            Container.Register<IActivationService, ActivationService>();
            Container.Register<IBarcodeActionService, BarcodeActionService>();
            Container.Register<IDownloadHandHeldUploadsService, DownloadHandHeldUploadsService>();
            Container.Register<ICollectionService, CollectionService>();
            Container.Register<IInstitutionService, InstitutionService>();
            Container.Register<IOfflineMapsService, OfflineMapsService>();
            Container.Register<IExportToCsvService, ExportToCsvService>();
            Container.Register<ISolrivoVersionService, SolrivoVersionService>();
            Container.Register<IDataChangesConversionService, DataChangesConversionService>();
            Container.Register<ILogonService, LogonService>();
            Container.Register<ITaskSchedulerService, TaskSchedulerService>();
            Container.Register<IExternalTaskService, ExternalTaskService>();
            Container.Register<IPendingChangesService, PendingChangesService>();
            Container.Register<IPendingChangesCompareService, PendingChangesCompareService>();
            Container.Register<ISettingsService, SettingsService>();
            Container.Register<ISyncService, SyncService>();
            // Singleton so the instance set as the window's DataContext is the same one any other
            // resolve receives.
            Container.Register<MainWindowViewModel>(Reuse.Singleton);

            RegisterLicenseHelper.Register();

            if (App.BatchMode)
            {
                // Batch work runs on a thread-pool task with the container and the command-line
                // arguments, alongside shell creation and InitializeShell; it is not awaited, so
                // CreateShell carries on at once.
                Task.Run(() => { BatchEntryPoint.Run(Container, App.Args); });
            }

            // The window is created and given its view model here but not shown; InitializeShell
            // shows it only after logon and the version checks succeed.
            var shell = Container.Resolve<MainWindow>();
            shell.DataContext = Container.Resolve<MainWindowViewModel>();
            return shell;
        }

        /// <summary>
        /// async void because it overrides a void method, so Prism does not wait for it; the wizard
        /// branches call it again after changing the stored status, and each call re-reads
        /// RoamingSettings.Default.CustomerStatus from the start.
        /// </summary>
        protected override async void InitializeShell()
        {
            Log.Info("InitializeShell");

            var status = RoamingSettings.Default.CustomerStatus;
            switch (status)
            {
                case CustomerStatus.None:
                    // We don't have the customer request id, yet!
                    // Ask the servers if the customer has already been accepted
                    await NewCustomerWizardStep1();
                    break;
                case CustomerStatus.Requested:
                case CustomerStatus.Accepted:
                case CustomerStatus.AcceptedWithConnectionString:
                    // The stored status may lag behind the server, so the server is asked for the
                    // current one and only that value picks the branch below; a value other than
                    // the three handled just reaches break, without shutting down or showing the
                    // window.
                    var customerStatus = await Container.Resolve<IInitialisationService>().GetNewCustomerStatus();
                    if (customerStatus == CustomerStatus.AcceptedWithConnectionString)
                    {
                        // The server already holds the connection string, so saving the keys marks
                        // the install as Installed and re-entering InitializeShell takes the
                        // Installed branch.
                        if (await NewCustomerWizardStep2())
                        {
                            InitializeShell();
                        }
                        else
                        {
                            Application.Current.Shutdown();
                        }
                    }
                    else if (customerStatus == CustomerStatus.Accepted)
                    {
                        // Accepted without a connection string: the user must enter one in a
                        // dialog before the customer is initialised.
                        if (await NewCustomerWizardStep2AskForConnectionString())
                        {
                            InitializeShell();
                        }
                        else
                        {
                            Application.Current.Shutdown();
                        }
                    }
                    else if (customerStatus == CustomerStatus.Requested)
                    {
                        MessageBox.Show(Properties.Resources.WeAreProcessingYourOrder,
                            Properties.Resources.WeWillContactYouTitle);
                        Application.Current.Shutdown();
                    }

                    break;
                case CustomerStatus.Installed:
                    // Resolved once for the whole branch; as a singleton, the initialisation done
                    // here is what the rest of the application sees.
                    var gs = Container.Resolve<IGlobalsService>();
                    try
                    {
                        // On a first login from an upgraded app manager, there won't be a connection string
                        if (string.IsNullOrEmpty(ServerConnectionStringService.Get()))
                        {
                            if (Container.Resolve<IPageDialogService>()
                                .ShowEditConnectionStringForUsersUpgradingFromFormerAppManager(string.Empty))
                            {
                                await gs.Initialize();
                                // The newly entered connection string is sent to the cloud
                                // together with the institution GUID, web server URI and API key;
                                // gs must be initialised first because those values are read from
                                // it.
                                await Container.Resolve<ISettingsService>().UpdateConnectionStringInTheCloud(
                                    gs.InstitutionGuid.ToString(), ServerConnectionStringService.Get(),
                                    gs.WebServer.AbsoluteUri, RoamingSettings.Default.ApiKey);
                            }
                            else
                            {
                                Application.Current.Shutdown();
                                return;
                            }
                        }
                        else
                        {
                            await gs.Initialize();
                        }
                    }
                    catch (System.Data.SqlClient.SqlException e)
                    {
                        // Let's see if this is a connection issue to
                        // an on-site server coming up after a boot
                        if (e.InnerException is System.ComponentModel.Win32Exception win32Exception &&
                            win32Exception.NativeErrorCode == 53)
                        {
                            // A native error code of 53 inside the SqlException is rethrown as
                            // NetworkNotReadyException, which skips the dialog below so that an
                            // unreachable server is not treated as a wrong password.
                            throw new NetworkNotReadyException(e.Message, e);
                        }

                        // the password may be a new one
                        if (Container.Resolve<IPageDialogService>().ShowEditConnectionString(string.Empty))
                        {
                            await gs.Initialize();
                            // Same cloud update as the upgrade path, so the corrected connection
                            // string replaces the one stored remotely.
                            await Container.Resolve<ISettingsService>().UpdateConnectionStringInTheCloud(
                                gs.InstitutionGuid.ToString(), ServerConnectionStringService.Get(),
                                gs.WebServer.AbsoluteUri, RoamingSettings.Default.ApiKey);
                        }
                        else
                        {
                            Application.Current.Shutdown();
                            return;
                        }
                    }

                    // initialise basic services and show logon window
                    if (!Container.Resolve<IPageDialogService>().ShowLogon())
                    {
                        // Cancelling logon ends the application before any version check runs.
                        Application.Current.Shutdown();
                        return;
                    }

                    var vs = Container.Resolve<ISolrivoVersionService>();
                    // One check yields three flags tested in order of severity: a critical error
                    // always shuts down, while each warning shuts down only if the user agrees to
                    // open the downloads page, and declining a warning lets startup continue.
                    var vr = await vs.CanRunThisVersion();
                    if (vr.StopAppWithCriticalError)
                    {
                        if (MessageBox.Show(Properties.Resources.VersionCheckCriticalMessage,
                                Properties.Resources.VersionCheckCriticalTitle, MessageBoxButton.OKCancel) ==
                            MessageBoxResult.OK)
                        {
                            // The downloads page opens only on OK, but the application shuts down
                            // whichever button is pressed.
                            System.Diagnostics.Process.Start("https://www.vendor.example/downloads/");
                        }

                        Application.Current.Shutdown();
                        return;
                    }

                    if (vr.ShowUpgradeLimitFuncWarning && MessageBox.Show(
                            Properties.Resources.VersionUpgradeLimitFuncWarningMessage,
                            Properties.Resources.VersionUpgradeLimitFuncWarningTitle,
                            MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        System.Diagnostics.Process.Start("https://www.vendor.example/downloads/");
                        Application.Current.Shutdown();
                        return;
                    }

                    if (vr.ShowUpgradeWarning && MessageBox.Show(Properties.Resources.VersionUpgradeWarningMessage,
                            Properties.Resources.VersionUpgradeWarningTitle,
                            MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        System.Diagnostics.Process.Start("https://www.vendor.example/downloads/");
                        Application.Current.Shutdown();
                        return;
                    }

                    Log.Info("Show main window");

                    // In batch mode the window is never shown and the update check against the
                    // server is skipped; nothing is shown either when MainWindow is null.
                    if (!App.BatchMode && Application.Current.MainWindow != null)
                    {
                        var gv = await vs.CheckForUpdate();
                        if (gv.IsBehindTheServer && MessageBox.Show(gv.VersionStatusMessage,
                                Properties.Resources.VersionUpgradeWarningTitle,
                                MessageBoxButton.YesNo) ==
                            MessageBoxResult.Yes)
                        {
                            System.Diagnostics.Process.Start("https://www.vendor.example/downloads/");
                            Application.Current.Shutdown();
                            return;
                        }

                        Application.Current.MainWindow.Show();
                    }

                    break;
                default:
                    // Any status value not listed above is logged and ends the application.
                    Log.Error($"Could not start app. CustomerStatus is {status}");
                    Application.Current.Shutdown();
                    break;
            }
        }

        /// <summary>
        /// Registers this device with the server and saves the returned status before branching, so
        /// the re-entered InitializeShell reads it; an Accepted or AcceptedWithConnectionString
        /// result is saved but neither re-enters nor shuts down here.
        /// </summary>
        private async Task NewCustomerWizardStep1()
        {
            var saveCustomerStatus = await Container.Resolve<IInitialisationService>()
                .ProcessNewCustomerOrNewInstall(RoamingSettings.Default.DeviceId);
            RoamingSettings.Default.CustomerStatus = saveCustomerStatus;
            RoamingSettings.Default.Save();
            if (saveCustomerStatus == CustomerStatus.Installed)
            {
                InitializeShell();
            }
            else if (saveCustomerStatus == CustomerStatus.None ||
                     saveCustomerStatus == CustomerStatus.Requested)
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Sends the saved request id and device id; on success Installed is persisted so the
        /// caller's repeated InitializeShell reaches the installed branch, and on failure only the
        /// server message is logged and the caller shuts down.
        /// </summary>
        private async Task<bool> NewCustomerWizardStep2()
        {
            var step2 = await Container.Resolve<IInitialisationService>().SaveNewCustomerKeys(
                RoamingSettings.Default.CustomerRequestId, RoamingSettings.Default.DeviceId);
            if (step2.Installed)
            {
                RoamingSettings.Default.CustomerStatus = CustomerStatus.Installed;
                RoamingSettings.Default.Save();
                return true;
            }

            Log.Error($"NewCustomerWizardStep2 failed: {step2.Message}");
            return false;
        }

        private async Task<bool> NewCustomerWizardStep2AskForConnectionString()
        {
            var cswp = new InitialisationDialogStep2(
                new ConnectionStringDialogViewModel());
            var step2 = cswp.ShowDialog();
            // ShowDialog returns null or false when the dialog is closed without confirming; the
            // application is then shut down with exit code -1 before false is returned.
            if (step2 == null || step2.Value == false)
            {
                Application.Current.Shutdown(-1);
                return false;
            }

            // Globals are initialised with the newly entered connection string before the customer
            // is set up, and the boolean result decides whether the caller re-enters
            // InitializeShell; the stored CustomerStatus is left unchanged here.
            await Container.Resolve<IGlobalsService>().Initialize();

            return await Container.Resolve<IInitialisationService>().InitialiseNewCustomer(
                RoamingSettings.Default.CustomerRequestId, RoamingSettings.Default.DeviceId);
        }

        /// <summary>
        /// ContentModule is added by type, so Prism constructs it with the container and region
        /// manager and calls its Initialize.
        /// </summary>
        protected override void ConfigureModuleCatalog()
        {
            ((ModuleCatalog)ModuleCatalog).AddModule(typeof(ContentModule));
        }
    }
}
