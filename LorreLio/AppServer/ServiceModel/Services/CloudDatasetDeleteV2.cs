using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	/// <summary>
	/// Removes one cloud dataset of the customer, found by CollectionId and FileName; Initials name
	/// the user who asked for it.
	/// </summary>
	[Route("/clouddatasetdeletev2")]
	public class CloudDatasetDeleteV2 : IReturn<CloudDatasetDeleteResponseV2>
	{
		public int CollectionId { get; set; }
		public string CustomerUuid { get; set; }
		public string FileName { get; set; }
		public string Initials { get; set; }
	}

	public class CloudDatasetDeleteResponseV2
	{
		public bool Result { get; set; }
	}
}
