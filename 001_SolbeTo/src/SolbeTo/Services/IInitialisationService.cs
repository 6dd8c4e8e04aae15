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
        /// accepted and message let the caller tell a pending request from a failure.
        /// </summary>
        Task<(bool result, bool accepted, string message)> SaveNewCustomerKeys(string requestId, string deviceId);
    }
}
