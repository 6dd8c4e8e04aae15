/*
 * Request to /datachangedelete that identifies one upload of a customer by its UploadUuid,
 * answered by one result flag.
 */
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/datachangedelete")]
	public class DeleteDataChange : IReturn<DeleteDataChangeResponse>
	{
		public string CustomerUuId { get; set; }
		public string UploadUuid { get; set; }
	}

	public class DeleteDataChangeResponse
	{
		public bool Result { get; set; }
	}
}
