/*
 * Request to /newcustomerstep2, sent with a RequestId and a device id. The reply has one flag for
 * each outcome, plus a connection string and an API key.
 */
using ServiceStack;
using LorreLio.AppServer.ServiceModel.DataLayer;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/newcustomerstep2")]
	public class NewCustomerRegistrationStep2 : IReturn<NewCustomerRegistrationStep2Response>
	{
		public string RequestId { get; set; }
		public string DeviceId { get; set; }
	}

	public class NewCustomerRegistrationStep2Response
	{
		public bool Succeeded { get; set; }
		public bool HasConnectionString { get; set; }
		public bool RegistrationNotFound { get; set; }
		public bool CustomerStatusNotAccepted { get; set; }
		public bool CustomerNotFound { get; set; }

		public string ConnectionString { get; set; }
		public string ApiKey { get; set; }
	}
}
