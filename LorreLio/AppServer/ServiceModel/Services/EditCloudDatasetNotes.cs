/*
 * Request to /editclouddatasetnotes that carries Notes text for a single collection id of an
 * institution, answered by a result flag.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/editclouddatasetnotes")]
	public class EditCloudDatasetNotes : IReturn<EditCloudDatasetNotesResponse>
	{
		public string InstitutionUuid { get; set; }
		public int CollId { get; set; }
		public string Notes { get; set; }
	}

	public class EditCloudDatasetNotesResponse
	{
		public bool Result { get; set; }
	}
}
