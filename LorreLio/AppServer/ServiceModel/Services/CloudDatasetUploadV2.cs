/*
 * Second version of the upload request, posted to /clouddatasetuploadv2, with the person given as
 * Initials. It is answered by one Boolean result.
 */
using ServiceStack;
using LorreLio.AppServer.ServiceModel.DataLayer;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/clouddatasetuploadv2")]
	public class CloudDatasetUploadV2 : IReturn<CloudDatasetUploadResponseV2>
	{
		public string CustomerUuId { get; set; }
		public string Initials { get; set; }
		public CloudDataset Metadata { get; set; }
	}

	public class CloudDatasetUploadResponseV2
	{
		public bool Result { get; set; }
	}
}
