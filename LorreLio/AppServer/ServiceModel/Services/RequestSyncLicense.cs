/*
 * Request to /requestlicense with institution uuid and name, a numeric customer id, user details,
 * a device licence count and comments. Its reply type is empty and carries no data.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/requestlicense")]
	public class RequestSyncLicense : IReturn<RequestSyncLicenseResponse>
	{
		public string InstitutionUuid { get; set; }
		public int CustomerId { get; set; }
		public string InstitutionName { get; set; }
		public string UserName { get; set; }
		public string UserEmail { get; set; }
		public int DeviceLicenses { get; set; }
		public string Comments { get; set; }
	}

	public class RequestSyncLicenseResponse
	{
	}
}
