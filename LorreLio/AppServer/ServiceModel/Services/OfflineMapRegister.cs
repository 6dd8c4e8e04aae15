/*
 * Request to /offlinemapregister that describes an offline map for a customer and collection. It
 * gives a display name, FileSize as a long, cloud and original file names, attribution name,
 * extended name and URL, and a public flag; the reply is a result flag.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/offlinemapregister")]
	public class OfflineMapRegister : IReturn<OfflineMapRegisterResponse>
	{
		public int CustomerId { get; set; }
		public int CollectionId { get; set; }
		public string MapName { get; set; }
		public long FileSize { get; set; }
		public string CloudFileName { get; set; }
		public string PersInit { get; set; }
		public string OriginalFileName { get; set; }
		public string AttributionName { get; set; }
		public string AttributionNameExtended { get; set; }
		public string AttributionUrl { get; set; }
		public bool IsPublic { get; set; }
	}

	public class OfflineMapRegisterResponse
	{
		public bool Result { get; set; }
	}
}
