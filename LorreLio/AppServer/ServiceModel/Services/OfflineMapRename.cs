/*
 * Request to /offlinemaprename that gives a map uuid, within a customer and collection, a NewName,
 * answered by a result flag.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/offlinemaprename")]
	public class OfflineMapRename : IReturn<OfflineMapRenameResponse>
	{
		public int CustomerId { get; set; }
		public int CollectionId { get; set; }
		public string MapUuid { get; set; }
		public string PersInit { get; set; }
		public string NewName { get; set; }
	}

	public class OfflineMapRenameResponse
	{
		public bool Result { get; set; }
	}
}
