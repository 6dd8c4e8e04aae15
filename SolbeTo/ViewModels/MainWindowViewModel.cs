using System;
using System.Threading.Tasks;
using System.Windows;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.BusinessLayer.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using SolbeTo.Messages;
using SolbeTo.Properties;
using SolbeTo.Services;

namespace SolbeTo.ViewModels
{
    /// <summary>
    /// The shell: page navigation in the content region, the menu commands, and the device licence
    /// and server identity checks that run once the window has loaded after the logon.
    /// </summary>
    public class MainWindowViewModel : BaseViewModel
    {
        public const string ContentRegion = "ContentRegion";

        private readonly IRegionManager _regionManager;
        private readonly IPageDialogService _pageDialogService;
        private readonly IGlobalsService _globalsService;
        private readonly ILicenseService _licenseService;
        private readonly ILoggingService _loggingService;

        public MainWindowViewModel(IRegionManager regionManager, IPageDialogService pageDialogService,
            IGlobalsService globalsService, ILicenseService licenseService, ILoggingService loggingService,
            IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _pageDialogService = pageDialogService;
            _globalsService = globalsService;
            _licenseService = licenseService;
            _loggingService = loggingService;

            NavigateCommand = new DelegateCommand<string>(Navigate);
            AboutCommand = new DelegateCommand(() => _pageDialogService.ShowAboutPage());
            SettingsCommand = new DelegateCommand(ShowSettings);
            ChangePincodeCommand = new DelegateCommand(() => _pageDialogService.ShowChangePincode());
            BatchProcessingCommand = new DelegateCommand(() => _pageDialogService.ShowBatchProcessingDialog());
            HelpCommand = new DelegateCommand(HelpService.OpenHelp);
            ExitCommand = new DelegateCommand(() => Application.Current.Shutdown());

            eventAggregator.GetEvent<ShowSettingsEvent>().Subscribe(ShowSettings);
        }

        /// <summary>
        /// Takes the name a page is registered for navigation under.
        /// </summary>
        public DelegateCommand<string> NavigateCommand { get; }

        public DelegateCommand AboutCommand { get; }

        public DelegateCommand SettingsCommand { get; }

        public DelegateCommand ChangePincodeCommand { get; }

        public DelegateCommand BatchProcessingCommand { get; }

        public DelegateCommand HelpCommand { get; }

        /// <summary>
        /// Ends the app; the window logs out when the dispatcher shuts down.
        /// </summary>
        public DelegateCommand ExitCommand { get; }

        private void Navigate(string page)
        {
            _regionManager.RequestNavigate(ContentRegion, page);
        }

        private void ShowSettings()
        {
            _pageDialogService.ShowSettingsDialog();
        }

        /// <summary>
        /// This device must hold an active licence of the institution, first as the server has it
        /// and else by binding the device to the institution's licences, and the Iris database must
        /// be the one the server knows for the institution. A refusal, or a check that cannot be
        /// made, is told and ends the app; false then.
        /// </summary>
        public async Task<bool> Init()
        {
            _loggingService.Info("mwvm:Init");
            using (StartWaiting(Resources.LoadingPleaseWait))
            {
                try
                {
                    var state = await _globalsService.CheckLicenseAndSaveLocally(_licenseService);
                    if (state != LicenseState.Active)
                    {
                        state = await _globalsService.RestoreLicense(_licenseService);
                    }

                    if (state != LicenseState.Active)
                    {
                        Refuse(Resources.LicenceCheckFailedMessage);
                        return false;
                    }

                    if (!await _licenseService.CheckServerIdentity(_globalsService.GetDbServerIdentity(),
                            _globalsService.InstitutionGuid.ToString(), _globalsService.WebServer.AbsoluteUri,
                            RoamingSettings.Default.ApiKey))
                    {
                        Refuse(Resources.InvalidServerIdentity);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    _loggingService.Error(ex, "mwvm:Init");
                    Refuse(ex.Message);
                    return false;
                }

                // The licence answer saved the customer id; the binding of a new device set it on
                // the globals already.
                if (RoamingSettings.Default.CustomerId > 0)
                {
                    _globalsService.CustomerId = RoamingSettings.Default.CustomerId;
                }
            }

            return true;
        }

        private void Refuse(string message)
        {
            _loggingService.Info("mwvm:refused, " + message);
            _pageDialogService.ShowError(message);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The server keeps no session, so logging out closes the Iris database connection that
        /// the globals held for the session.
        /// </summary>
        public void Logout()
        {
            _loggingService.Info("mwvm:Logout");
            _globalsService.DatabaseConnection?.Close();
        }
    }
}
