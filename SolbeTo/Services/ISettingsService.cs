/*
 * Declares an internal contract, since no access modifier is given, for updating a customer's
 * connection string in the cloud.
 */
using System.Threading.Tasks;

namespace SolbeTo.Services
{
    interface ISettingsService
    {
        Task<bool> UpdateConnectionStringInTheCloud(string customerUuId, string connectionString, string baseUrl, string apiKey);
    }
}
