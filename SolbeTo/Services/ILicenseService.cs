/*
 * Declares calls to the licence server: fetching credentials, requesting licences, listing them,
 * deactivating devices, activating sync, checking the server identity, and saving asset names and
 * notes for device lists. Every method takes a base url or web server uri, and most also take an
 * API key.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LorreLio.AppServer.ServiceModel.Services;

namespace SolbeTo.Services
{
    public interface ILicenseService
    {
        Task<HasSyncLicenceResponseV3> GetCredentials(string institutionUuid, string baseUrl, string appManagerVersion, string deviceId);
        /// <summary>
        /// RequestAppLicence takes the institution, contact details, a licence count, comments and
        /// a server identifier, and returns a bare Task.
        /// </summary>
        Task RequestAppLicence(string institutionUuid, string baseUrl, string institutionName, string userName,
            string userEmail, int licenses, string comments, string serverIdentifier);
        Task<ListLicensesResponseV2> GetListOfLicensesAsync(string institutionUuid, string baseUrl, string apiKey, bool activeLicenses);
        Task DeactivateDevicesAsync(string institutionUuid, string persInit, IEnumerable<string> deviceIds, string baseUrl, string apiKey);
        Task<SyncActivationResponse> ActivateSync(string institutionUuId, string baseUrl);
        Task<bool> RequestLicense(int quantity, int customerId, string persInit, string baseUrl, string apiKey);
        Task<bool> CheckServerIdentity(string currentIdentity, string institutionUuId, string baseUrl, string apiKey);
        Task SaveAssetName(string institutionUuid, IEnumerable<string> deviceIdList, string assetName, string webServerAbsoluteUri, string apiKey);
        Task SaveNote(string institutionUuid, IEnumerable<string> deviceIdList, string note, string webServerAbsoluteUri, string apiKey);
    }
}
