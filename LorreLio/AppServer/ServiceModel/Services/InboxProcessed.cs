/*
 * Request to /inboxprocessed that identifies an upload by numeric customer and collection ids, a
 * PersInit and an upload uuid, answered by a result flag.
 */
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/inboxprocessed")]
	public class InboxProcessed : IReturn<InboxProcessedResponse>
	{
		public int CustomerId { get; set; }
		public int CollectionId { get; set; }
		public string PersInit { get; set; }
		public string UploadUuId { get; set; }
	}

	public class InboxProcessedResponse
	{
		public bool Result { get; set; }
	}
}
