/*
 * Request to /datachangeprocessing that names a customer and a batch of upload uuids, with a
 * Processing flag. The reply holds a result flag and an UploadsNotFound array of ids.
 */
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/datachangeprocessing")]
	public class DataChangeProcessing : IReturn<DataChangeProcessingResponse>
	{
		public string CustomerUuId { get; set; }
		public string[] UploadUuIds { get; set; }
		public bool Processing { get; set; }
	}

	public class DataChangeProcessingResponse
	{
		public bool Result { get; set; }
		public string[] UploadsNotFound { get; set; }
	}
}
