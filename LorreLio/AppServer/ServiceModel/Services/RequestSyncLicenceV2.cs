/*
 * Request to /requestlicencev2 with institution, user name and email, device licence count,
 * comments and a ServerIdentifier. The reply type has no members, so the client gets back no data.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/requestlicencev2")]
	public class RequestSyncLicenceV2 : IReturn<RequestSyncLicenceResponseV2>
	{
		public string InstitutionUuid { get; set; }
		public string InstitutionName { get; set; }
		public string UserName { get; set; }
		public string UserEmail { get; set; }
		public int DeviceLicenses { get; set; }
		public string Comments { get; set; }
		public string ServerIdentifier { get; set; }
	}

	public class RequestSyncLicenceResponseV2
	{
	}
}
