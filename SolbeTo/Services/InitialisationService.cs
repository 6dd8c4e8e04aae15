/*
 * Drives customer onboarding against the remote policy service and records each outcome in
 * RoamingSettings. ProcessNewCustomerOrNewInstall shows the initialisation dialog and either
 * activates an install for an existing customer or files a new-customer request, storing its
 * request id, which GetNewCustomerStatus later sends to poll the request. SaveNewCustomerKeys
 * fetches the API key and an optional connection string, and InitialiseNewCustomer finalises the
 * customer with the local database details and user list. Most methods refresh the web server
 * address before building a PolicyServiceClient; InitialiseNewCustomer reuses the current one and
 * InitialiseCustomer takes a base URL.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SolbeTo.Internal;
using SolbeTo.Properties;
using SolbeTo.Views;
using SolbeTo.WebClients;
using TellaZo.DataLayer.Model;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using ServiceStack;

namespace SolbeTo.Services
{
    public class InitialisationService : IInitialisationService
    {
        private readonly IGlobalsService _globalsService;
        private readonly ILoggingService _loggingService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IUsersService _usersService;

        public InitialisationService(IGlobalsService globalsService, 
            ILoggingService loggingService, 
            IPageDialogService pageDialogService,
            IUsersService usersService)
        {
            _globalsService = globalsService;
            _loggingService = loggingService;
            _pageDialogService = pageDialogService;
            _usersService = usersService;
        }

        public async Task<CustomerStatus> ProcessNewCustomerOrNewInstall(string deviceId)
        {
            var d = new InitialisationDialog();

            d.ShowDialog();
            // Cancelling the dialog shuts the application down; Shutdown does not stop this
            // method, so it still returns None.
            if (!d.PressedOk)
            {
                Application.Current.Shutdown();
                return CustomerStatus.None;
            }
                
            _loggingService.Info("Initialise new customer " + d.UserEmail);
            
            if (d.IsActivation)
            {
                // this is a new install for an EXISTING customer
                _loggingService.Info("ProcessNewCustomerOrNewInstall activate new installation");

                // Refreshes WebServer from the router for the current InstitutionGuid; that call
                // does not throw, falling back to a default address.
                _globalsService.InitializeWebServer();
                using (var p = new PolicyServiceClient(_globalsService.WebServer.AbsoluteUri))
                {
                    ServicesProcedures.SetupProxy(p);

                    var req = new ExistingCustomerInstallActivation
                    {
                        ActivationCode = d.ActivationCode,
                        ActivationEmail = d.ActivationEmail,
                        DeviceId = deviceId
                    };

                    var resp = await p.SendAsync(req).ConfigureAwait(true);
                    // On success the settings receive the server's connection string and API key
                    // and the customer is marked Installed.
                    if (resp.Succeeded)
                    {
                        //update settings
                        RoamingSettings.Default.ConnectionString = resp.ConnectionString;
                        RoamingSettings.Default.ApiKey = resp.ApiKey;
                        RoamingSettings.Default.CustomerStatus = CustomerStatus.Installed;
                        RoamingSettings.Default.Save();

                        return CustomerStatus.Installed;
                    }

                    // A failed activation reports an error and shuts down, then falls through to
                    // return None after the using block.
                    _pageDialogService.Show(Resources.ExistingCustomerInstallationFailed, Resources.ExistingCustomerInstallationTitle);
                    Application.Current.Shutdown();
                }
            }
            else
            {
                _loggingService.Info("ProcessNewCustomerOrNewInstall, brand new customer " + d.UserEmail);

                _globalsService.InitializeWebServer();
                using (var p = new PolicyServiceClient(_globalsService.WebServer.AbsoluteUri))
                {
                    ServicesProcedures.SetupProxy(p);

                    // this is a brand new customer record, they must be contacted before they can have
                    // a working installation.
                    var req = new NewCustomer
                    {
                        Institution = d.InstitutionName,
                        UserName = d.UserName,
                        Email = d.UserEmail,
                        Comments = d.UserComments,
                        Licences = d.Licenses,
                        DeviceId = RoamingSettings.Default.DeviceId,
                    };

                    // The request takes the device id from RoamingSettings, not from the deviceId
                    // argument that the activation branch uses.
                    var resp = await p.SendAsync(req).ConfigureAwait(true);
                    // Only a successful reply whose status is Requested counts; its request id is
                    // stored because GetNewCustomerStatus sends it back later.
                    if (resp.Succeeded && resp.CustomerStatus == (int)CustomerStatus.Requested)
                    {
                        RoamingSettings.Default.CustomerRequestId = resp.RequestId;
                        RoamingSettings.Default.Save();

                        _pageDialogService.Show(Resources.WeWillContactYou, Resources.WeWillContactYouTitle);
                        return CustomerStatus.Requested;
                    }
                    
                    // Duplicates are checked only after the Requested case fails; duplicate and
                    // other failures both return None, with different messages.
                    if (resp.DuplicateRegistration)
                    {
                        _pageDialogService.Show(Resources.NewCustomerDuplicated, Resources.WeWillContactYouTitle);
                        return CustomerStatus.None;
                    }

                    _pageDialogService.Show(Resources.NewCustomerFailed, Resources.WeWillContactYouTitle);
                    return CustomerStatus.None;
                }
            }

            return CustomerStatus.None;
        }
        
        public async Task<CustomerStatus> GetNewCustomerStatus()
        {
            _globalsService.InitializeWebServer();
            using (var p = new PolicyServiceClient(_globalsService.WebServer.AbsoluteUri))
            {
                ServicesProcedures.SetupProxy(p);

                var resp = await p.SendAsync(new NewCustomerGetStatus
                {
                    RequestId = RoamingSettings.Default.CustomerRequestId
                });

                // On failure settings stay as they were and None is returned; on success the
                // integer status is cast to CustomerStatus and stored, so values outside the enum
                // pass through unchanged.
                if (resp.Succeeded)
                {
                    RoamingSettings.Default.CustomerStatus = (CustomerStatus)resp.CustomerStatus;
                    RoamingSettings.Default.Save();

                    return (CustomerStatus)resp.CustomerStatus;
                }
            }

            return CustomerStatus.None;
        }

        public async Task<(bool Installed, bool hasConnectionString, string Message)> SaveNewCustomerKeys(string requestId, string deviceId)
        {
            _globalsService.InitializeWebServer();
            using (var p = new PolicyServiceClient(_globalsService.WebServer.AbsoluteUri))
            {
                ServicesProcedures.SetupProxy(p);

                var req = new NewCustomerRegistrationStep2
                {
                    RequestId = requestId,
                    DeviceId = deviceId
                };

                var resp = await p.SendAsync(req).ConfigureAwait(true);
                if (resp.Succeeded)
                {
                    // The stored connection string is replaced only when the reply carries one;
                    // the API key is written on every success.
                    if (resp.HasConnectionString)
                    {
                        RoamingSettings.Default.ConnectionString = resp.ConnectionString;
                    }

                    RoamingSettings.Default.ApiKey = resp.ApiKey;
                    RoamingSettings.Default.Save();

                    return (true, resp.HasConnectionString, string.Empty);
                }

                // Failure reasons are checked in this order, so if several flags are set the first
                // matching message wins; with none set the message is empty.
                if (resp.CustomerNotFound)
                {
                    return (false, false, Resources.NewCustomerNotFound);
                }

                if (resp.CustomerStatusNotAccepted)
                {
                    return (false, false, Resources.NewCustomerStatusNotAccepted);
                }

                if (resp.RegistrationNotFound)
                {
                    return (false, false, Resources.NewCustomerRegistrationNotFound);
                }

                return (false, false,string.Empty);
            }
        }

        public async Task<bool> InitialiseNewCustomer(string customerRequestId, string deviceId)
        {
            // Uses the WebServer already resolved rather than refreshing it, so Initialize or
            // InitializeWebServer must have run first.
            using (var p = new PolicyServiceClient(_globalsService.WebServer.AbsoluteUri))
            {
                ServicesProcedures.SetupProxy(p);

                // Sends this machine's server connection string, the institution GUID and the
                // handheld user list so the service can finalise the customer.
                var req = new NewCustomerFinalize
                {
                    RequestId = customerRequestId,
                    ConnectionString = ServerConnectionStringService.Get(),
                    CustomerUuid = _globalsService.InstitutionGuid.ToString(),
                    Users = _usersService.GetHandheldUserList(-1),
                    DeviceId = deviceId,
                };

                var resp = await p.SendAsync(req).ConfigureAwait(true);
                // Replies are checked in order: an existing customer returns false quietly, a
                // missing email shows the registered address and shuts down, finalisation marks
                // the customer Installed and stores the API key, and anything else returns false.
                if (resp.CustomerAlreadyExists)
                {
                    _loggingService.Info("InitialiseNewCustomer, CustomerAlreadyExists is true...");
                    return false;
                }

                if (resp.EmailNotFound)
                {
                    _loggingService.Info("InitialiseNewCustomer, EmailNotFound is true: " + resp.RegisteredEmail);

                    _pageDialogService.Show(
                        string.Format(Resources.NewCustomerFailedEmailNotFoundFormat,
                            resp.RegisteredEmail),
                        Resources.NewCustomerFailedTitle);
                    
                    Application.Current.Shutdown();
                    return false;
                }

                if (resp.CustomerFinalized)
                {
                    _loggingService.Info("InitialiseNewCustomer, Customer finalized");
                    RoamingSettings.Default.CustomerStatus = CustomerStatus.Installed;
                    RoamingSettings.Default.ApiKey = resp.ApiKey;
                    RoamingSettings.Default.Save();
                    return true;
                }
            }

            return false;
        }

        public async Task<int> InitialiseCustomer(string institutionUuId, string persInit, string baseUrl)
        {
            Institution inst;
            // Needs SqlServerOrmLiteDialectProviderEx.Instance set by RegisterServiceStack. Every
            // institution is loaded and the GUID text matched case-insensitively; First throws
            // InvalidOperationException when nothing matches, as does the personnel lookup below.
            using (var repoSite = new InstitutionRepo("SERVER", SqlServerOrmLiteDialectProviderEx.Instance.GetConnection()))
            {
                inst = repoSite.FetchAll().First(i => i.InstUuid.ToUpper() == institutionUuId.ToUpper());
            }

            Personnel pers;
            using (var repoPers = new PersonnelRepo("SERVER", SqlServerOrmLiteDialectProviderEx.Instance.GetConnection()))
            {
                pers = repoPers.FetchAll().First(p => p.PersInit.ToUpper() == persInit.ToUpper());
            }

            using (var p = new PolicyServiceClient(baseUrl))
            {
                // The contact email falls back to the DefaultContactEmail app setting only when
                // EMail is null; an empty string is sent as it is.
                var resp = await p.SendAsync(new InitClient
                {
                    CustomerUuid = institutionUuId,
                    PersInit = persInit,
                    ContactName = pers.FullName,
                    CustomerEmail = pers.EMail ?? ConfigurationManager.AppSettings["DefaultContactEmail"],
                    CustomerName = inst.Instname,
                }).ConfigureAwait(true);

                return resp.CustomerId;
            }
        }
    }
}
