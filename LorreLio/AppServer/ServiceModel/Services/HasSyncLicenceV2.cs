/*
 * Version 2 of the licence check, on /haslicenseV2. The request adds an AppManagerVersion string,
 * while the reply keeps the first version's three fields.
 */
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/haslicenseV2")]
	public class HasSyncLicenceV2 : IReturn<HasSyncLicenceResponseV2>
	{
		public string InstitutionUuid { get; set; }
		public string AppManagerVersion { get; set; }
	}
	public class HasSyncLicenceResponseV2
	{
		public string ApiKey { get; set; }
		public int CustomerId { get; set; }
		public bool CanPublishPublicData { get; set; }
	}
}
