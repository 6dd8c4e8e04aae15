/*
 * Request to /haslicense with an institution uuid, answered by an API key, a numeric customer id
 * and a flag for publishing public data.
 */
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/haslicense")]
	public class HasSyncLicence : IReturn<HasSyncLicenceResponse>
	{
		public string InstitutionUuid { get; set; }
	}
	public class HasSyncLicenceResponse
	{
		public string ApiKey { get; set; }
		public int CustomerId { get; set; }
		public bool CanPublishPublicData { get; set; }
	}
}
