/*
 * Request to /editlicensenotes that carries one Notes text for a list of device ids of an
 * institution, answered by one result flag.
 */
using System.Collections.Generic;
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/editlicensenotes")]
	public class EditLicenseNotes : IReturn<EditLicenseNotesResponse>
	{
		public List<string> DeviceIds { get; set; }
		public string InstitutionUuid { get; set; }
		public string Notes { get; set; }
	}

	public class EditLicenseNotesResponse
	{
		public bool Result { get; set; }
	}
}
