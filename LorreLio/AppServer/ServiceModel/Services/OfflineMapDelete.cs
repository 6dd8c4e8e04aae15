/*
 * Request to /offlinemapdelete that names an offline map by uuid under a numeric customer id, with
 * a PersInit, answered by a result flag.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/offlinemapdelete")]
	public class OfflineMapDelete : IReturn<OfflineMapDeleteResponse>
	{
		public int CustomerId { get; set; }
		public string MapUuid { get; set; }
		public string PersInit { get; set; }
	}

	public class OfflineMapDeleteResponse
	{
		public bool Result { get; set; }
	}
}
