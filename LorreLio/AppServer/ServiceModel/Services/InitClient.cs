/*
 * Request to /initclient that sends a customer's uuid, name, email, contact name and PersInit,
 * answered by the customer's numeric id.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/initclient")]
	public class InitClient : IReturn<InitClientResponse>
	{
		public string CustomerUuid { get; set; }
		public string CustomerName { get; set; }
		public string CustomerEmail { get; set; }
		public string ContactName { get; set; }
		public string PersInit { get; set; }
	}

	public class InitClientResponse
	{
		public int CustomerId;
	}
}
