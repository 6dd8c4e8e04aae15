/*
 * Request to /newcustomerfinalize that pairs an activation code and a RequestId with a connection
 * string, a customer uuid, a CustomerUser list and a device id.
 */
using System.Collections.Generic;
using ServiceStack;
using LorreLio.AppServer.ServiceModel.DataLayer;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/newcustomerfinalize")]
	public class NewCustomerFinalize : IReturn<NewCustomerFinalizeResponse>
	{
		public string ActivationCode { get; set; }
		public string RequestId { get; set; }
		public string ConnectionString { get; set; }
		public string CustomerUuid { get; set; }
		public List<CustomerUser> Users { get; set; }
		public string DeviceId { get; set; }
	}

	public class NewCustomerFinalizeResponse
	{
		/// <summary>
		/// Outcomes come back as separate flags, with the RegisteredEmail and ApiKey values
		/// alongside them in the same reply.
		/// </summary>
		public bool CustomerAlreadyExists { get; set; }
		public bool CustomerFinalized { get; set; }
		public bool EmailNotFound { get; set; }
		public string RegisteredEmail { get; set; }

		public string ApiKey { get; set; }
	}
}
