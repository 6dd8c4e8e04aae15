/*
 * Each method opens a client through ServicesProcedures.CreateClient, sends one request and
 * disposes the client. ErrorMessage holds the text for a failed Login or SendNewPincode. A
 * successful Login stores PersInit, which ChangePincode then sends as LogonInit, so a PIN change
 * needs a logon first. Only Login catches connection errors; the other two let every exception
 * reach the caller.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using SolbeTo.Properties;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Services;
using ServiceStack;

namespace SolbeTo.Services
{
    /// <summary>
    /// Logs the cloud user on with user name and PIN code; after a logon the user's initials are
    /// the globals' PersInit.
    /// </summary>
    public class LogonService : ILogonService
    {
        private readonly IGlobalsService _globalsService;
        private readonly ILoggingService _loggingService;

        public LogonService(IGlobalsService globalsService, ILoggingService loggingService)
        {
            _globalsService = globalsService;
            _loggingService = loggingService;
        }

        /// <summary>
        /// Taken from every logon response that arrives, a refused one included; a connection
        /// failure leaves it as it was.
        /// </summary>
        public bool CanRememberMe { get; set; }

        /// <summary>
        /// Cleared at the start of Login and SendNewPincode only, so ChangePincode can leave an
        /// older message in place.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public async Task<bool> Login(string userId, string pinCode, string deviceId)
        {
            ErrorMessage = string.Empty;
            // Only the user id is logged, not the PIN code.
            _loggingService.Info("Login " + userId);

            LoginResponseV2 response;
            try
            {
                using (var client = ServicesProcedures.CreateClient(_globalsService))
                {
                    response = await client.SendAsync(new LoginV2
                    {
                        UserName = userId,
                        Password = pinCode,
                        ApiKey = RoamingSettings.Default.ApiKey,
                        AppVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion,
                        OsInfo = Environment.OSVersion.VersionString,
                        DeviceId = deviceId,
                        CurrentDeviceId = _globalsService.DeviceId,
                        CustomerUuId = _globalsService.InstitutionGuid.ToString()
                    });
                }
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // Only web-service and connection errors are caught here; any other exception
                // reaches the caller.
                _loggingService.Error(ex, "Login failed");
                ErrorMessage = Resources.CannotConnectToWebServicesError;
                return false;
            }

            // Stored before the result is checked, so the remember-me choice follows even a
            // refused logon.
            CanRememberMe = response.CanRememberMe;

            if (!response.Result)
            {
                // A deactivated account gets its own message; every other refusal gets the general
                // logon failure text.
                ErrorMessage = response.DeactivatedAccount ? Resources.LogonDeactivatedAccount : Resources.LogonFailed;
                return false;
            }

            // PersInit is only replaced on success, so a failed logon keeps the previous user's
            // initials.
            _globalsService.PersInit = response.PersInit;
            return true;
        }

        public async Task<bool> SendNewPincode(string user)
        {
            ErrorMessage = string.Empty;

            // Connection errors are not caught here and surface to the caller as exceptions.
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                var response = await client.SendAsync(new ResetPinCode
                {
                    CustomerUuId = _globalsService.InstitutionGuid.ToString(),
                    LogonInit = user,
                    DeviceId = _globalsService.DeviceId
                });

                // An invalid e-mail in the setup is reported ahead of the general failure.
                if (response.InvalidEmailInSetup)
                {
                    ErrorMessage = Resources.ResetPinCodeInvalidEmail;
                }
                else if (!response.Result)
                {
                    ErrorMessage = Resources.ResetPinCodeFailed;
                }

                // The server's result is returned as it stands, whatever message was set.
                return response.Result;
            }
        }

        /// <summary>
        /// Changes the PIN code of the user logged on.
        /// </summary>
        public async Task<bool> ChangePincode(string oldPincode, string newPincode)
        {
            // No ErrorMessage is set here; false is the only sign of a refused change.
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                var response = await client.SendAsync(new ChangePinCode
                {
                    CustomerUuId = _globalsService.InstitutionGuid.ToString(),
                    LogonInit = _globalsService.PersInit,
                    DeviceId = _globalsService.DeviceId,
                    OldPinCode = oldPincode,
                    NewPinCode = newPincode
                });

                return response.Result;
            }
        }
    }
}
