/*
 * Request to /newcustomergetstatus that looks up a registration by RequestId, returning a success
 * flag and a numeric status.
 */
using ServiceStack;
using LorreLio.AppServer.ServiceModel.DataLayer;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/newcustomergetstatus")]
	public class NewCustomerGetStatus : IReturn<NewCustomerGetStatusResponse>
	{
		public string RequestId { get; set; }
	}

	public class NewCustomerGetStatusResponse
	{
		public bool Succeeded { get; set; }
		public int CustomerStatus { get; set; }
	}
}
