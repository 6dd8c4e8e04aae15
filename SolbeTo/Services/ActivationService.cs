/*
 * Asks a PolicyServiceClient at the globals service's web server for a temporary activation code
 * for a personnel init. The request sends the institution guid with that init, and the method logs
 * the result flag.
 */
using System.Threading.Tasks;
using SolbeTo.WebClients;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Services;
using ServiceStack;

namespace SolbeTo.Services
{
    public class ActivationService : IActivationService
    {
        private readonly IGlobalsService _globalsService;
        private readonly ILoggingService _loggingService;

        public ActivationService(IGlobalsService globalsService, ILoggingService loggingService)
        {
            _globalsService = globalsService;
            _loggingService = loggingService;
        }

        /// <summary>
        /// An empty string means the server gave no code.
        /// </summary>
        public async Task<string> GetTemporaryCode(string persInit)
        {
            // The using block disposes the client only after the awaited send has completed.
            using (var client = new PolicyServiceClient(_globalsService.WebServer.AbsoluteUri))
            {
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, _globalsService);

                var response = await client.SendAsync(new TemporaryActivationCode
                {
                    CustomerUuId = _globalsService.InstitutionGuid.ToString(),
                    PersInit = persInit
                });

                _loggingService.Info("GetTemporaryCode: " + response.Result);
                // Because ?? binds tighter than ?:, Result true with a null Code gives an empty
                // string, and Result false gives an empty string whatever Code holds.
                return response.Result ? response.Code ?? string.Empty : string.Empty;
            }
        }
    }
}
