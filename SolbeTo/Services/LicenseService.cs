/*
 * Wraps the policy web service's licence calls as async methods, each opening its own
 * PolicyServiceClient for the given baseUrl and disposing it when the call ends. Every method
 * first calls SetupProxy. Methods that take an apiKey then call SetupCredentials with it before
 * building one request object from their arguments and sending it. No client or state is shared
 * between calls, so callers pass the institution and endpoint details each time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolbeTo.WebClients;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Services;
using ServiceStack;

namespace SolbeTo.Services
{
    public class LicenseService : ILicenseService
    {
        /// <summary>
        /// Sends no apiKey: only the proxy is set up before the request, and the response is
        /// returned unchanged.
        /// </summary>
        public async Task<HasSyncLicenceResponseV3> GetCredentials(string institutionUuid, string baseUrl, string appManagerVersion, string deviceId)
        {
            // The await sits inside the using block, so the client is disposed only after the
            // response has arrived.
            using (var client = new PolicyServiceClient(baseUrl))
            {
                ServicesProcedures.SetupProxy(client);
                return await client.SendAsync(new HasSyncLicenceV3 { InstitutionUuid = institutionUuid, AppManagerVersion = appManagerVersion, DeviceId = deviceId});
            }
        }

        /// <summary>
        /// Returns no result; the licenses count is sent as DeviceLicenses along with the requester
        /// details.
        /// </summary>
        public async Task RequestAppLicence(string institutionUuid, string baseUrl, string institutionName, string userName, string userEmail, int licenses, string comments, string serverIdentifier)
        {
            using (var client = new PolicyServiceClient(baseUrl))
            {
                ServicesProcedures.SetupProxy(client);
                await client.SendAsync(new RequestSyncLicenceV2 { InstitutionUuid = institutionUuid, InstitutionName = institutionName, UserName = userName, UserEmail = userEmail, DeviceLicenses = licenses, Comments = comments, ServerIdentifier = serverIdentifier });
            }
        }

        /// <summary>
        /// The flag selects exactly one group, never both or neither: true sends
        /// IncludeActiveLicenses true and IncludeInactiveLicenses false, and false does the
        /// reverse. This is the only method that uses GetAsync rather than SendAsync.
        /// </summary>
        public async Task<ListLicensesResponseV2> GetListOfLicensesAsync(string institutionUuid, string baseUrl, string apiKey, bool activeLicenses)
        {
            using (var client = new PolicyServiceClient(baseUrl))
            {
                ServicesProcedures.SetupProxy(client);
                // Proxy setup comes first, then credentials built from apiKey, and both are done
                // before the request is sent.
                ServicesProcedures.SetupCredentials(client, apiKey);
                return await client.GetAsync(new ListLicensesV2 { InstitutionUuid = institutionUuid, IncludeActiveLicenses = activeLicenses, IncludeInactiveLicenses = !activeLicenses });
            }
        }

        public async Task DeactivateDevicesAsync(string institutionUuid, string persInit, IEnumerable<string> deviceIds, string baseUrl, string apiKey)
        {

            using (var client = new PolicyServiceClient(baseUrl))
            {
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, apiKey);
                // ToList enumerates deviceIds once while the request is built, so a null sequence
                // throws before anything is sent.
                await client.SendAsync(new DeactivateDevices { InstitutionUuid = institutionUuid, DeviceIds = deviceIds.ToList(), PersInit = persInit });
            }
        }

        /// <summary>
        /// Like GetCredentials, this call is made without any apiKey credentials.
        /// </summary>
        public async Task<SyncActivationResponse> ActivateSync(string institutionUuId, string baseUrl)
        {
            using (var client = new PolicyServiceClient(baseUrl))
            {
                ServicesProcedures.SetupProxy(client);
                return await client.SendAsync(new SyncActivation { InstitutionUuId = institutionUuId });
            }
        }

        public async Task<bool> RequestLicense(int quantity, int customerId, string persInit, string baseUrl, string apiKey)
        {
            using (var client = new PolicyServiceClient(baseUrl))
            {
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, apiKey);
                // The response object is not returned; only its boolean Result is passed back.
                var result =  await client.SendAsync(new RequestNewLicence { CustomerId = customerId, Quantity = quantity, PersInit = persInit });
                return result.Result;
            }
        }

        public async Task<bool> CheckServerIdentity(string currentIdentity, string institutionUuId, string baseUrl, string apiKey)
        {
            using (var client = new PolicyServiceClient(baseUrl))
            {
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, apiKey);
                // currentIdentity travels as IrisDbServerIdentity, and the caller gets only the
                // Success flag.
                var result = await client.SendAsync(new CheckIdentityV2 { InstitutionUuid = institutionUuId, IrisDbServerIdentity = currentIdentity });
                return result.Success;
            }
        }


        public async Task SaveAssetName(string institutionUuid, IEnumerable<string> deviceIds, string assetName, string baseUrl, string apiKey)
        {
            using (var client = new PolicyServiceClient(baseUrl))
            {
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, apiKey);
                // The same asset name is applied to every device in the list in one request.
                await client.SendAsync(new EditAssetName { InstitutionUuid = institutionUuid, DeviceIds = deviceIds.ToList(), AssetName = assetName });
            }
        }

        public async Task SaveNote(string institutionUuid, IEnumerable<string> deviceIds, string note, string baseUrl, string apiKey)
        {
            using (var client = new PolicyServiceClient(baseUrl))
            {
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, apiKey);
                // The note text is sent as Notes for all listed devices in one request.
                await client.SendAsync(new EditLicenseNotes { InstitutionUuid = institutionUuid, DeviceIds = deviceIds.ToList(), Notes = note });
            }
        }
    }
}
