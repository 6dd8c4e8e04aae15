/*
 * Request to /editclouddatasetgroup that carries one Group value for a list of collection ids,
 * with the institution and the caller's AppVersion. The reply is a result flag.
 */
using System.Collections.Generic;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/editclouddatasetgroup")]
	public class EditCloudDatasetGroup : IReturn<EditCloudDatasetGroupResponse>
	{
		public string InstitutionUuid { get; set; }
		public List<int> CollIds { get; set; }
		public string AppVersion { get; set; }
		public string Group { get; set; }
	}

	public class EditCloudDatasetGroupResponse
	{
		public bool Result { get; set; }
	}
}
