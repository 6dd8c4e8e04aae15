/*
 * Sends a customer's new connection string to a cloud service and reports whether the service
 * accepted it. Each call logs its start and builds its own policy client.
 */
namespace SolbeTo.Services
{
    using System;
    using ServiceStack;
    using System.Threading.Tasks;
    using LorreLio.AppServer.ServiceModel.Services;
    using LorreLio.BusinessLayer.Services;
    using SolbeTo.WebClients;

    public class SettingsService : ISettingsService
    {
        private readonly ILoggingService _loggingService;
    
        public SettingsService(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }


        public async Task<bool> UpdateConnectionStringInTheCloud(string customerUuId, string connectionString, string baseUrl, string apiKey)
        {
            _loggingService.Info("UpdateConnectionStringInTheCloud started...");
            // The using block disposes the client once the awaited call finishes, including when
            // it throws.
            using (var policyClient = new PolicyServiceClient(baseUrl))
            {
                ServicesProcedures.SetupProxy(policyClient);
                ServicesProcedures.SetupCredentials(policyClient, apiKey);
                // Exceptions from this request are not caught here and reach the caller; otherwise
                // the response's Result flag is returned.
                var result = await policyClient.GetAsync(new UpdateConnectionString
                {
                    CustomerUuid = customerUuId,
                    ConnectionString = connectionString,
                });
                return result.Result;
            }
        }
    } 
}
