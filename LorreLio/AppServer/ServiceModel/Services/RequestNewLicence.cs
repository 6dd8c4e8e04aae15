/*
 * Request to /requestnewlicence asking for a Quantity of licences for a numeric customer id with a
 * PersInit, answered by a result flag.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/requestnewlicence")]
	public class RequestNewLicence : IReturn<RequestNewLicenceResponse>
	{
		public int CustomerId { get; set; }
		public int Quantity { get; set; }
		public string PersInit { get; set; }
	}

	public class RequestNewLicenceResponse
	{
		public bool Result { get; set; }
	}
}
