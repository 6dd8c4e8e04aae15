/*
 * Version 2 of the inbox request, on /inboxprocessedv2. It names the customer by uuid instead of a
 * numeric id and adds a Job string and a SetStatusToSynced flag; the reply is a result flag.
 */
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/inboxprocessedv2")]
	public class InboxProcessedV2 : IReturn<InboxProcessedResponseV2>
	{
		public string CustomerUuId { get; set; }
		public int CollectionId { get; set; }
		public string Initials { get; set; }
		public string UploadUuId { get; set; }
		public string Job { get; set; }
		public bool SetStatusToSynced { get; set; }
	}

	public class InboxProcessedResponseV2
	{
		public bool Result { get; set; }
	}
}
