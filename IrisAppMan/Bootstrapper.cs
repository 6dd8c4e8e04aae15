/*
 * Starts the WPF application through Prism's DryIoc bootstrapper. CreateShell registers the
 * services and builds the main window, then InitializeShell decides whether the app continues.
 * First it checks the file version of a DLL next to the entry assembly, then it runs a logon, and
 * it shuts the application down if either fails. Prism calls CreateShell before InitializeShell,
 * so everything InitializeShell resolves is already registered.
 */
using DryIoc;
using IrisAppMan.Batch;
using IrisAppMan.Services;
using IrisAppMan.ViewModels;
using IrisAppMan.Views;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories.MultiTenant;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace IrisAppMan
{
    internal class Bootstrapper : DryIocBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            // we can register our services here

            Container.Register<ILoggingService, LoggingService>();
            Container.Register<IUsersService, UsersService>();
            // Only this service and the main window view model are singletons. The others have no
            // reuse argument, which DryIoc treats as transient, giving a new instance on every
            // resolve.
            Container.Register<IGlobalsService, GlobalsService>(Reuse.Singleton);
            Container.Register<IPageDialogService, PageDialogService>();
            Container.Register<ILicenseService, LicenseService>();
            Container.Register<IInitialisationService, InitialisationService>();
            Container.Register<IDatasetServices, DatasetServices>();
            Container.Register<ICloudService, CloudService>();
            Container.Register<IActivationService, ActivationService>();
            Container.Register<IBarcodeActionService, BarcodeActionService>();
            Container.Register<ISyncService, SyncService>();
            Container.Register<IDownloadHandHeldUploadsService, DownloadHandHeldUploadsService>();
            Container.Register<ICollectionService, CollectionService>();
            Container.Register<IInstitutionService, InstitutionService>();
            Container.Register<IOfflineMapsService, OfflineMapsService>();

            // register global Mainwindow Viewmodel
            Container.Register<MainWindowViewModel>(Reuse.Singleton);

            // now create the Main Window with Regions and Manager
            var mainWindow = Container.Resolve<MainWindow>();

            // Because the view model is a singleton, InitializeShell later resolves this same
            // instance to run the logon.
            mainWindow.DataContext = Container.Resolve<MainWindowViewModel>();

            return mainWindow;
        }

        protected override void InitializeShell()
        {
            _logger.Info("InitializeShell");

            // The version check runs before the logon. When it fails, currentVersion may be empty,
            // and the process exits with code -1.
            if (!TestIrisVersion(out var currentVersion))
            {
                System.Windows.MessageBox.Show("This version of IrisBG handheld sync requires IrisBG Desktop version 3.6.4. Your current version is " + currentVersion + ". Please install compatible version or contact support for more details.");
                Application.Current.Shutdown(-1);
                return;
            }

            // SetCompatibleTextRenderingDefault must run before any Windows Forms window is
            // created, or it throws.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            // do logon first
            if (!Container.Resolve<MainWindowViewModel>().GetLogonViewModel().DoLogon())
            {
                _logger.Info("Logon failed");
                // A failed logon exits with the default code 0, unlike the version failure.
                Application.Current.Shutdown();
                return;
            }

            // Batch jobs start only after the version check and logon, on a thread-pool thread,
            // and are not awaited. The main window is still created and registered as the shell,
            // so the application keeps running, but it is not shown.
            if (App.BatchMode)
            {
                Task.Run(() => BatchEntryPoint.Run(Container, App.Args));
            }

            _logger.Info("Show main window");
            if (!App.BatchMode)
            {
                // This relies on WPF making the first window created, here the shell resolved in
                // CreateShell, the application's MainWindow.
                Application.Current.MainWindow.Show();
            }
        }

        protected override void ConfigureModuleCatalog()
        {
            ((ModuleCatalog)ModuleCatalog).AddModule(typeof(ContentModule));
        }

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private static bool TestIrisVersion(out string currentVersion)
        {
            _logger.Info("TestIrisVersion");

            // misc checks
            try
            {
                // A missing file or an unset entry assembly throws, and the catch below turns that
                // into false.
                var curFileVersion = FileVersionInfo.GetVersionInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Corema.SysConfig.dll"));
                currentVersion = curFileVersion.FileVersion.Replace("." + curFileVersion.FilePrivatePart, string.Empty);
                return curFileVersion.FileVersion.StartsWith("3.6.4");
            }
            catch (Exception ex)
            {
                // Any exception leads to a false result with an empty version string.
                _logger.Error(ex, "InitializeShell exception");
                currentVersion = string.Empty;
                return false;
            }
        }
    }
}
