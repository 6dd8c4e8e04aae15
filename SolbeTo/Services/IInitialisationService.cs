using System.Threading.Tasks;
using LorreLio.AppServer.ServiceModel.Services;

namespace SolbeTo.Services
{
    public interface IInitialisationService
    {
        /// <summary>
        /// Returns the customer id for an existing institution.
        /// </summary>
        Task<int> InitialiseCustomer(string institutionUuId, string persInit, string baseUrl);
        Task<bool> InitialiseNewCustomer(string customerRequestId, string deviceId);
        Task<CustomerStatus> ProcessNewCustomerOrNewInstall(string deviceId);
        Task<CustomerStatus> GetNewCustomerStatus();
        /// <summary>
        /// Installed is false when the keys were not saved; Message then tells why.
        /// </summary>
        Task<(bool Installed, bool hasConnectionString, string Message)> SaveNewCustomerKeys(string requestId, string deviceId);
    }
}
