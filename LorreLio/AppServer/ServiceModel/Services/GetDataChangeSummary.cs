/*
 * Request to /getsummary for one upload of a customer, which returns its summary as a single
 * string.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/getsummary")]
	public class GetDataChangeSummary : IReturn<GetDataChangeSummaryResponse>
	{
		public string CustomerUuId { get; set; }
		public string UploadUuId { get; set; }
	}

	public class GetDataChangeSummaryResponse
	{
		public string Summary { get; set; }
	}
}
