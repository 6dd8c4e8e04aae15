/*
 * Request and reply for /existingcustomerinstallactivation, where a client sends an activation
 * code, an email and a device id.
 */
using ServiceStack;
using LorreLio.AppServer.ServiceModel.DataLayer;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/existingcustomerinstallactivation")]
	public class ExistingCustomerInstallActivation : IReturn<ExistingCustomerInstallActivationResponse>
	{
		public string ActivationCode { get; set; }
		public string ActivationEmail { get; set; }
		public string DeviceId { get; set; }
	}

	public class ExistingCustomerInstallActivationResponse
	{
		/// <summary>
		/// Each outcome has its own Boolean rather than a single status code, so a client checks
		/// each flag in turn. The connection string and API key travel in the same reply.
		/// </summary>
		public bool CustomerNotFound { get; set; }
		public bool EmailNotFound { get; set; }
		public bool Succeeded { get; set; }

		public string ConnectionString { get; set; }
		public string ApiKey { get; set; }
		public bool UnknownUser { get; set; }
		public bool ServerErrorTryAgain { get; set; }
		public bool NotEnoughLicenses { get; set; }
	}
}
