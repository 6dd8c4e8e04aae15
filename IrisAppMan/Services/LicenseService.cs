/*
 * Wraps calls to a remote licensing service that speaks XML. Each method opens its own client on
 * the given base URL, routes it through the system proxy, sends one request and disposes the
 * client after the awaited reply arrives. Six methods also attach the API key as the client
 * credential; GetCredentials, RequestAppLicence and ActivateSync send none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorreLio.AppServer.ServiceModel.Services;
using ServiceStack;

namespace IrisAppMan.Services
{
	public class LicenseService : ILicenseService
	{
		public async Task<HasSyncLicenceResponse> GetCredentials(string institutionUuid, string baseUrl)
		{
			// Asks whether the institution holds a sync licence and returns the reply unchanged.
			using (var client = new XmlServiceClient(baseUrl))
			{
				ServicesProcedures.SetupProxy(client);
				var response = await client.SendAsync<HasSyncLicenceResponse>(
						new HasSyncLicence
						{
							InstitutionUuid = institutionUuid
						});

				return response;
			}
		}

		/// <summary>
		/// Sends a request for a number of device licences along with the requester's details and
		/// the server identifier; the reply is awaited but never read.
		/// </summary>
		public async Task RequestAppLicence(
			string institutionUuid,
			string baseUrl,
			string institutionName, 
			string userName, 
			string userEmail, 
			int licenses, 
			string comments,
			string serverIdentifier)
		{
			using (var client = new XmlServiceClient(baseUrl))
			{
				ServicesProcedures.SetupProxy(client);

				await client.SendAsync<RequestSyncLicenceResponseV2>(
					new RequestSyncLicenceV2()
					{
						InstitutionUuid = institutionUuid,
						InstitutionName = institutionName,
						UserName = userName,
						UserEmail = userEmail,
						DeviceLicenses = licenses,
						Comments = comments,
						ServerIdentifier = serverIdentifier
					});
			}
		}

		/// <summary>
		/// The flag selects exactly one group: true lists only active licences and false lists only
		/// inactive ones, so no single call returns both.
		/// </summary>
		public async Task<ListLicensesResponse> GetListOfLicensesAsync(string institutionUuid, string baseUrl, string apiKey, bool activeLicenses)
		{
			using (var client = new XmlServiceClient(baseUrl))
			{
				ServicesProcedures.SetupProxy(client);
				ServicesProcedures.SetupCredentials(client, apiKey);
				// GetAsync sends this request as an HTTP GET, unlike the other calls here, which
				// go through SendAsync.
				var response = await client.GetAsync(new ListLicenses
				{
					InstitutionUuid = institutionUuid,
					IncludeActiveLicenses = activeLicenses,
					IncludeInactiveLicenses = !activeLicenses
				});

				return response;
			}
		}

		public async Task DeactivateDevicesAsync(
			string institutionUuid,
			string persInit,
			IEnumerable<string> deviceIds,
			string baseUrl, 
			string apiKey)
		{
			using (var client = new XmlServiceClient(baseUrl))
			{
				ServicesProcedures.SetupProxy(client);
				ServicesProcedures.SetupCredentials(client, apiKey);

				// The device ids are copied into a list before sending, so a lazy sequence is
				// enumerated once here, and a null sequence throws before any request goes out.
				await client.SendAsync<DeactivateDevicesResponse>(
					new DeactivateDevices()
					{
						InstitutionUuid = institutionUuid,
						DeviceIds = deviceIds.ToList(),
						PersInit = persInit
					});
			}
		}

		public async Task<SyncActivationResponse> ActivateSync(string institutionUuId, string baseUrl)
		{
			using (var client = new XmlServiceClient(baseUrl))
			{
				ServicesProcedures.SetupProxy(client);
				var response = await client.SendAsync<SyncActivationResponse>(
					new SyncActivation
					{
						InstitutionUuId = institutionUuId
					});

				return response;
			}
		}

		public async Task<bool> RequestLicense(int quantity, int customerId, string persInit, string baseUrl, string apiKey)
		{
			using (var client = new XmlServiceClient(baseUrl))
			{
				ServicesProcedures.SetupProxy(client);
				ServicesProcedures.SetupCredentials(client, apiKey);

				// Sends the quantity and customer id with the requester's initials and returns the
				// reply's Result flag.
				var response = await client.SendAsync<RequestNewLicenceResponse>(
					new RequestNewLicence()
					{
						CustomerId = customerId,
						Quantity = quantity,
						PersInit = persInit
					});

				return response.Result;
			}
		}

		public async Task<bool> CheckServerIdentity(string currentIdentity, string institutionUuId, string baseUrl, string apiKey)
		{
			using (var client = new XmlServiceClient(baseUrl))
			{
				ServicesProcedures.SetupProxy(client);
				ServicesProcedures.SetupCredentials(client, apiKey);
				// Sends the caller's current database server identity for the institution and
				// returns the reply's Success flag.
				var response = await client.SendAsync<CheckIdentityResponse>(
					new CheckIdentity()
					{
						InstitutionUuid = institutionUuId,
						IrisDbServerIdentity = currentIdentity
					});

				return response.Success;
			}
		}

		/// <summary>
		/// This method and SaveNote each send a single value together with all the given device ids
		/// in one request, copying the ids into a list first.
		/// </summary>
		public async Task SaveAssetName(string institutionUuid, IEnumerable<string> deviceIds, string assetName, string baseUrl, string apiKey)
		{
			using (var client = new XmlServiceClient(baseUrl))
			{
				ServicesProcedures.SetupProxy(client);
				ServicesProcedures.SetupCredentials(client, apiKey);

				await client.SendAsync<EditAssetNameResponse>(
					new EditAssetName()
					{
						InstitutionUuid = institutionUuid,
						DeviceIds = deviceIds.ToList(),
						AssetName = assetName
					});
			}
		}

		public async Task SaveNote(string institutionUuid, IEnumerable<string> deviceIds, string note, string baseUrl, string apiKey)
		{
			using (var client = new XmlServiceClient(baseUrl))
			{
				ServicesProcedures.SetupProxy(client);
				ServicesProcedures.SetupCredentials(client, apiKey);

				await client.SendAsync<EditLicenseNotesResponse>(
					new EditLicenseNotes()
					{
						InstitutionUuid = institutionUuid,
						DeviceIds = deviceIds.ToList(),
						Notes = note
					});
			}
		}
	}
}
