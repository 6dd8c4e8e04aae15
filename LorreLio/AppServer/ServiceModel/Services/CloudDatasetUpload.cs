/*
 * Request to /clouddatasetupload that sends a CloudDataset's metadata for a customer uuid and a
 * PersInit, answered by one success flag.
 */
using ServiceStack;
using LorreLio.AppServer.ServiceModel.DataLayer;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/clouddatasetupload")]
	public class CloudDatasetUpload : IReturn<CloudDatasetUploadResponse>
	{
		public string CustomerUuId { get; set; }
		public string PersInit { get; set; }
		public CloudDataset Metadata { get; set; }
	}

	public class CloudDatasetUploadResponse
	{
		public bool Result { get; set; }
	}
}
