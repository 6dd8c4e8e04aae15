/*
 * Version 2 of the licence listing, on /listlicensesv2. The request is unchanged, and the reply
 * returns LicenseActivationReduxV2 entries that add last login time and app version.
 */
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;
using System.Collections.Generic;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/listlicensesv2")]
	public class ListLicensesV2 : IReturn<ListLicensesResponseV2>
	{
		public string InstitutionUuid { get; set; }
		public bool IncludeActiveLicenses { get; set; }
		public bool IncludeInactiveLicenses { get; set; }
	}
	public class ListLicensesResponseV2
	{
		public AppLicenseRedux License { get; set; }
		public List<LicenseActivationReduxV2> Activations { get; set; }
	}
}
