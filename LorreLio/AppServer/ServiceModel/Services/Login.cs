/*
 * Request to /applogin carrying user name, password, API key, app version, OS info, device id and
 * customer uuid. The reply gives a result flag, the PersInit string and whether the account is
 * deactivated.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/applogin")]
	public class Login : IReturn<LoginResponse>
	{
		public string UserName { get; set; }
		public string Password { get; set; }
		public string ApiKey { get; set; }
		public string AppVersion { get; set; }
		public string OsInfo { get; set; }
		public string DeviceId { get; set; }
		public string CustomerUuId { get; set; }
	}

	public class LoginResponse
	{
		public bool Result { get; set; }
		public string PersInit { get; set; }
		public bool DeactivatedAccount { get; set; }
	}
}
