/*
 * Request to /newcustomer sending institution, device, user name, email, licence count and
 * comments. The reply gives success, a duplicate flag, a numeric status, and the RequestId that
 * the status, step 2 and finalize requests take.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/newcustomer")]
	public class NewCustomer : IReturn<NewCustomerResponse>
	{
		public string Institution { get; set; }
		public string DeviceId { get; set; }
		public string UserName { get; set; }
		public string Email { get; set; }
		public int Licences { get; set; }
		public string Comments { get; set; }
	}

	public class NewCustomerResponse
	{
		public bool Succeeded { get; set; }
		public bool DuplicateRegistration { get; set; }
		public int CustomerStatus { get; set; }
		public string RequestId { get; set; }
	}
}
