/*
 * Version 2 of login, on /apploginv2. It adds a CurrentDeviceId beside DeviceId in the request and
 * a CanRememberMe flag to the reply; the other fields match the first login request.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/apploginv2")]
	public class LoginV2 : IReturn<LoginResponseV2>
	{
		public string UserName { get; set; }
		public string Password { get; set; }
		public string ApiKey { get; set; }
		public string AppVersion { get; set; }
		public string OsInfo { get; set; }
		public string DeviceId { get; set; }
		public string CurrentDeviceId { get; set; }
		public string CustomerUuId { get; set; }
	}

	public class LoginResponseV2
	{
		public bool Result { get; set; }
		public string PersInit { get; set; }
		public bool DeactivatedAccount { get; set; }
		public bool CanRememberMe { get; set; }
	}
}
