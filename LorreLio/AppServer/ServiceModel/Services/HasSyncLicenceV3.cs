/*
 * Version 3 of the licence check, on /haslicenseV3, which adds a DeviceId to the V2 request. The
 * reply still holds the API key, customer id and publishing flag.
 */
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/haslicenseV3")]
	public class HasSyncLicenceV3 : IReturn<HasSyncLicenceResponseV3>
	{
		public string InstitutionUuid { get; set; }
		public string AppManagerVersion { get; set; }
		public string DeviceId { get; set; }
	}
	public class HasSyncLicenceResponseV3
	{
		public string ApiKey { get; set; }
		public int CustomerId { get; set; }
		public bool CanPublishPublicData { get; set; }
	}
}
