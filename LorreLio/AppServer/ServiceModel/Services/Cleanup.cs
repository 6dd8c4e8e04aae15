using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	/// <summary>
	/// Asks the server to remove the customer's deleted and expired cloud datasets.
	/// </summary>
	[Route("/cleanup")]
	public class Cleanup : IReturn<CleanupResponse>
	{
		public string CustomerUuId { get; set; }
	}

	public class CleanupResponse
	{
		public bool Result { get; set; }
	}
}
